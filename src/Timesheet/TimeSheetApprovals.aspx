<%@ Page Title="Timesheet Approvals" Language="C#" AutoEventWireup="true" CodeBehind="TimeSheetApprovals.aspx.cs" Inherits="ElreDor.Timesheet.TimeSheetApprovals" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <style>
        .status { padding: 2px 8px; border-radius: 10px; font-size: 12px; }
        .stat-warning { background: #fff3cd; } .stat-success { background: #d1e7dd; } .stat-info { background: #cff4fc; } .stat-default { background: #e2e3e5; }
        .ts-tabs a { padding: 6px 14px; border: 1px solid #dee2e6; border-bottom: 0; text-decoration: none; }
        .ts-tabs a.active { background: #0d6efd; color: #fff; }
    </style>
    <div class="container-fluid py-3">
        <h4>Timesheet Approvals</h4>
        <asp:HiddenField ID="hfActiveTab" runat="server" Value="#Pending" />
        <div class="ts-tabs d-flex gap-1 mb-0">
            <a id="tabPending" runat="server" href="#Pending" onclick="return tsTab('#Pending');">Pending</a>
            <a id="tabUnsubmitted" runat="server" href="#Unsubmitted" onclick="return tsTab('#Unsubmitted');">Unsubmitted</a>
            <a id="tabArchive" runat="server" href="#Archive" onclick="return tsTab('#Archive');">Archive</a>
        </div>
        <div class="border p-2 mb-2 d-flex flex-wrap align-items-end gap-2">
            <div>
                <label class="form-label small mb-0">Period</label>
                <asp:DropDownList ID="ddlDateRange" runat="server" CssClass="form-select form-select-sm" onchange="tsPeriodChanged(this);"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="rfvDateRange" runat="server" ControlToValidate="ddlDateRange" InitialValue="0" ErrorMessage="Select a period" CssClass="text-danger small" Display="Dynamic" ValidationGroup="filter"></asp:RequiredFieldValidator>
            </div>
            <div>
                <label class="form-label small mb-0">Range</label>
                <asp:TextBox ID="txtPeriodRange" runat="server" CssClass="form-control form-control-sm" ReadOnly="true"></asp:TextBox>
                <asp:RequiredFieldValidator ID="rfvPeriodRange" runat="server" ControlToValidate="txtPeriodRange" Enabled="false" ErrorMessage="Select a range" Display="Dynamic"></asp:RequiredFieldValidator>
            </div>
            <div><label class="form-label small mb-0">From (MM/dd/yyyy)</label><asp:TextBox ID="txtStartDate" runat="server" CssClass="form-control form-control-sm"></asp:TextBox></div>
            <div><label class="form-label small mb-0">To (MM/dd/yyyy)</label><asp:TextBox ID="txtEndDate" runat="server" CssClass="form-control form-control-sm"></asp:TextBox></div>
            <asp:Button ID="btnFilter" runat="server" Text="Filter" CssClass="btn btn-primary btn-sm" OnClick="btnFilter_Click" ValidationGroup="filter" />
            <asp:Button ID="btn_ApproveAll" runat="server" Text="Approve selected" CssClass="btn btn-success btn-sm" OnClick="btn_ApproveAll_Click" OnClientClick="return confirm('Approve the selected timesheets?');" />
        </div>

        <div class="ts-pane" id="panePending">
        <table class="table table-sm table-bordered align-middle">
            <thead class="table-light"><tr><th><asp:CheckBox ID="chkAll" runat="server" onclick="$('.chkRow input').prop('checked', this.checked);" /></th><th>Employee</th><th>Period</th><th>Manager</th><th>Working hrs</th><th>Non-working hrs</th><th>Expenses</th><th>Status</th><th></th></tr></thead>
            <tbody>
            <asp:Repeater ID="RepeaterPending" runat="server" OnItemDataBound="RepeaterArchive_ItemDataBound">
                <ItemTemplate>
                    <tr>
                        <td><asp:CheckBox ID="CategoryID" runat="server" CssClass="chkRow" />
                            <asp:HiddenField ID="hfEmployeeID" runat="server" Value='<%# Eval("User_Id") %>' />
                            <asp:HiddenField ID="hfEmailID" runat="server" Value='<%# Eval("email_id") %>' />
                            <asp:HiddenField ID="hfEmployeenName" runat="server" Value='<%# Eval("EmployeeID") %>' />
                            <asp:HiddenField ID="hfDateRange" runat="server" Value='<%# Eval("Timings") %>' /></td>
                        <td><a href='<%# DetailUrl(Container.DataItem) %>'><%# Eval("EmployeeID") %></a></td>
                        <td><%# Eval("Timings") %></td><td><%# Eval("TeamManager") %></td>
                        <td><%# Eval("TotalWorkingHours") %></td><td><%# Eval("TotalNonWorkingHours") %></td><td><%# Eval("TotalExpenseClaim") %></td>
                        <td><span class='<%# Eval("CssClass") %>'><%# Eval("Status") %></span></td>
                        <td><asp:LinkButton ID="lnkReject" runat="server" CssClass="btn btn-outline-danger btn-sm">Reject</asp:LinkButton></td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
        </div>
        <div class="ts-pane" id="paneUnsubmitted" style="display:none">
        <table class="table table-sm table-bordered align-middle">
            <thead class="table-light"><tr><th></th><th>Employee</th><th>Period</th><th>Manager</th><th>Working hrs</th><th>Non-working hrs</th><th>Expenses</th><th>Status</th><th></th></tr></thead>
            <tbody>
            <asp:Repeater ID="RepeaterUnsubmitted" runat="server">
                <ItemTemplate>
                    <tr><td></td><td><%# Eval("EmployeeID") %></td><td><%# Eval("Timings") %></td><td><%# Eval("TeamManager") %></td>
                        <td><%# Eval("TotalWorkingHours") %></td><td><%# Eval("TotalNonWorkingHours") %></td><td><%# Eval("TotalExpenseClaim") %></td>
                        <td><span class='<%# Eval("CssClass") %>'><%# Eval("Status") %></span></td><td></td></tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
        </div>
        <div class="ts-pane" id="paneArchive" style="display:none">
        <table class="table table-sm table-bordered align-middle">
            <thead class="table-light"><tr><th></th><th>Employee</th><th>Period</th><th>Manager</th><th>Working hrs</th><th>Non-working hrs</th><th>Expenses</th><th>Status</th><th></th></tr></thead>
            <tbody>
            <asp:Repeater ID="RepeaterArchive" runat="server" OnItemDataBound="RepeaterArchive_ItemDataBound">
                <ItemTemplate>
                    <tr><td></td><td><a href='<%# DetailUrl(Container.DataItem) %>'><%# Eval("EmployeeID") %></a></td><td><%# Eval("Timings") %></td><td><%# Eval("TeamManager") %></td>
                        <td><%# Eval("TotalWorkingHours") %></td><td><%# Eval("TotalNonWorkingHours") %></td><td><%# Eval("TotalExpenseClaim") %></td>
                        <td><span class='<%# Eval("CssClass") %>'><%# Eval("Status") %></span></td>
                        <td><asp:LinkButton ID="lnkReject" runat="server" CssClass="btn btn-outline-danger btn-sm">Reject</asp:LinkButton></td></tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
        </div>

        <asp:HiddenField ID="IdEmployee" runat="server" />
        <asp:HiddenField ID="EmailEmployee" runat="server" />
        <asp:HiddenField ID="Reasonreject" runat="server" />
        <asp:HiddenField ID="UserName" runat="server" />
        <asp:HiddenField ID="hdnDateRange" runat="server" />
        <asp:Button ID="btnHiddenPostback" runat="server" CssClass="d-none" OnClick="btnHiddenPostback_Click" />
    </div>

    <div class="modal fade" id="rejectModal" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
        <div class="modal-header"><h5 class="modal-title">Reject timesheet of <span id="rejectName"></span></h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
        <div class="modal-body"><label class="form-label">Reason</label><textarea id="rejectReason" class="form-control" rows="3"></textarea></div>
        <div class="modal-footer"><button type="button" class="btn btn-danger" onclick="submitReject();">Reject</button></div>
    </div></div></div>

    <script>
        function tsTab(tab) { $('#hfActiveTab').val(tab); __doPostBack('TabClick', ''); return false; }
        function tsPeriodChanged(ddl) {
            var v = $(ddl).val() || ''; var p = v.split('-');
            if (p.length === 2) { $('#txtStartDate').val($.trim(p[0])); $('#txtEndDate').val($.trim(p[1])); }
        }
        function openRejectModal(userId, email, employeeName, dateRange) {
            $('#IdEmployee').val(userId); $('#EmailEmployee').val(email); $('#UserName').val(employeeName); $('#hdnDateRange').val(dateRange);
            $('#rejectName').text(employeeName); $('#rejectReason').val('');
            bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).show();
        }
        function submitReject() {
            var r = $.trim($('#rejectReason').val());
            if (!r) { toastr.error('Please enter a reason.'); return; }
            $('#Reasonreject').val(r); $('#btnHiddenPostback').click();
        }
        $(function () {
            var t = $('#hfActiveTab').val() || '#Pending';
            $('.ts-tabs a').removeClass('active'); $('.ts-tabs a[href="' + t + '"]').addClass('active');
            $('.ts-pane').hide(); $('#pane' + t.substring(1)).show();
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
<script runat="server">
    protected string DetailUrl(object item)
    {
        var r = (System.Data.DataRowView)item;
        return "/Timesheet/TimeSheetDetail.aspx?EmployeeID=" + HttpUtility.UrlEncode(r["User_Id"].ToString())
            + "&UserName=" + HttpUtility.UrlEncode(r["EmployeeID"].ToString()) + "&UserEmail=" + HttpUtility.UrlEncode(r["email_id"].ToString())
            + "&DateRange=" + HttpUtility.UrlEncode(r["Timings"].ToString()) + "&Status=" + HttpUtility.UrlEncode(r["Status"].ToString())
            + "&Timings=" + HttpUtility.UrlEncode(r["Timings"].ToString()) + "&TotalWorkingHours=" + HttpUtility.UrlEncode(r["TotalWorkingHours"].ToString())
            + "&TotalNonWorkingHours=" + HttpUtility.UrlEncode(r["TotalNonWorkingHours"].ToString()) + "&TotalExpenseClaim=" + HttpUtility.UrlEncode(r["TotalExpenseClaim"].ToString());
    }
</script>
