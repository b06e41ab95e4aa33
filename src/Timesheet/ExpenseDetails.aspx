<%@ Page Title="Expense Approvals" Language="C#" AutoEventWireup="true" CodeBehind="ExpenseDetails.aspx.cs" Inherits="ElreDor.Timesheet.ExpenseDetails" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>

<script runat="server">
    // Link of a summary row to the claims of that employee and period.
    protected string DetailUrl(object dataItem)
    {
        var row = (System.Data.DataRowView)dataItem;
        return "UserExpenseDetail.aspx?EmployeeID=" + HttpUtility.UrlEncode(Convert.ToString(row["User_Id"]))
            + "&UserName=" + HttpUtility.UrlEncode(Convert.ToString(row["UserName"]))
            + "&Status=" + HttpUtility.UrlEncode(Convert.ToString(row["Status"]))
            + "&DateRange=" + HttpUtility.UrlEncode(Convert.ToString(row["DateRange"]))
            + "&TotalExpenseClaim=" + HttpUtility.UrlEncode(Convert.ToString(row["TotalExpenseClaim"]))
            + "&UserEmail=" + HttpUtility.UrlEncode(Convert.ToString(row["email_id"]))
            + "&Currency=" + HttpUtility.UrlEncode(Convert.ToString(row["Currency"]));
    }
</script>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <style>
        .status { padding: 2px 8px; border-radius: 10px; font-size: 12px; }
        .stat-warning { background: #fff3cd; } .stat-success { background: #d1e7dd; } .stat-info { background: #cff4fc; } .stat-default { background: #e2e3e5; }
        .exp-tabs { list-style: none; display: flex; gap: .25rem; padding: 0; margin: 0 0 .75rem; border-bottom: 1px solid #dee2e6; }
        .exp-tabs a { display: block; padding: .5rem 1rem; text-decoration: none; color: #495057; border-bottom: 3px solid transparent; }
        .exp-tabs a.active { color: #0d6efd; border-bottom-color: #0d6efd; font-weight: 600; }
    </style>
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3 flex-wrap gap-2">
            <h4 class="mb-0">Expense Approvals</h4>
            <div class="d-flex gap-2 align-items-center flex-wrap">
                <asp:DropDownList ID="ddlDateRange" runat="server" CssClass="form-select form-select-sm" style="width: auto;"></asp:DropDownList>
                <asp:RequiredFieldValidator ID="rfvDateRange" runat="server" ControlToValidate="ddlDateRange" ErrorMessage="Please select a period." CssClass="text-danger small" Display="Dynamic" ValidationGroup="filter"></asp:RequiredFieldValidator>
                <asp:Button ID="btnFilter" runat="server" Text="Filter" CssClass="btn btn-outline-primary btn-sm" OnClick="btnFilter_Click" ValidationGroup="filter" />
                <asp:Button ID="btn_ApproveAll" runat="server" Text="Approve selected" CssClass="btn btn-success btn-sm" OnClick="btn_ApproveAll_Click" CausesValidation="false" />
                <div class="dropdown" id="actionsDropdownWrapper" runat="server">
                    <button class="btn btn-outline-secondary btn-sm dropdown-toggle" type="button" data-bs-toggle="dropdown" id="btnActions">Actions</button>
                    <ul class="dropdown-menu dropdown-menu-end">
                        <li><asp:LinkButton ID="btnMarkPending" runat="server" CssClass="dropdown-item" OnClick="btnMarkPending_Click" CausesValidation="false">Mark Pending</asp:LinkButton></li>
                        <li><asp:LinkButton ID="btnMarkApproved" runat="server" CssClass="dropdown-item" OnClick="btnMarkApproved_Click" CausesValidation="false">Mark Approved</asp:LinkButton></li>
                    </ul>
                </div>
                <div class="dropdown">
                    <button class="btn btn-outline-secondary btn-sm dropdown-toggle" type="button" data-bs-toggle="dropdown" id="btnExports">Export</button>
                    <ul class="dropdown-menu dropdown-menu-end">
                        <li><asp:LinkButton ID="btnExportExcel" runat="server" CssClass="dropdown-item" OnClick="btnExportExcel_Click" CausesValidation="false">Excel</asp:LinkButton></li>
                        <li><asp:LinkButton ID="btnExportPdf" runat="server" CssClass="dropdown-item" OnClick="btnExportPdf_Click" CausesValidation="false">Receipts PDF</asp:LinkButton></li>
                        <li><asp:LinkButton ID="btnExportZip" runat="server" CssClass="dropdown-item" OnClick="btnExportZip_Click" CausesValidation="false">ZIP bundle</asp:LinkButton></li>
                    </ul>
                </div>
            </div>
        </div>

        <asp:HiddenField ID="hfActiveTab" runat="server" Value="#Pending" />
        <asp:HiddenField ID="hfSelectedEmployeeIds" runat="server" />
        <asp:HiddenField ID="IdEmployee" runat="server" />
        <asp:HiddenField ID="EmailEmployee" runat="server" />
        <asp:HiddenField ID="Reasonreject" runat="server" />
        <asp:HiddenField ID="UserName" runat="server" />
        <asp:Button ID="btnHiddenPostback" runat="server" CssClass="d-none" OnClick="btnHiddenPostback_Click" CausesValidation="false" />

        <ul class="exp-tabs">
            <li><a id="tabPending" runat="server" href="#Pending" class="active" data-tab="#Pending">Pending</a></li>
            <li><a id="tabUnsubmitted" runat="server" href="#Unsubmitted" data-tab="#Unsubmitted">Unsubmitted</a></li>
            <li><a id="tabArchive" runat="server" href="#Archive" data-tab="#Archive">Archive</a></li>
        </ul>

        <div class="exp-pane" data-pane="#Pending">
            <table class="table table-sm table-hover align-middle">
                <thead><tr><th style="width:30px;"><asp:CheckBox ID="chkAll" runat="server" CssClass="chk-all" /></th><th>Employee</th><th>Period</th><th class="text-end">Total</th><th>Currency</th><th>Status</th><th></th></tr></thead>
                <tbody>
                <asp:Repeater ID="RepeaterPending" runat="server">
                    <ItemTemplate>
                        <tr class="exp-row" data-userid='<%# Eval("User_Id") %>' data-range='<%# Eval("DateRange") %>' data-name='<%# Eval("UserName") %>'>
                            <td><asp:CheckBox ID="CategoryID" runat="server" CssClass="row-chk" /></td>
                            <td><a href='<%# DetailUrl(Container.DataItem) %>'><%# Eval("UserName") %></a>
                                <asp:HiddenField ID="hfEmployeeID" runat="server" Value='<%# Eval("User_Id") %>' />
                                <asp:HiddenField ID="hfDateRange" runat="server" Value='<%# Eval("DateRange") %>' />
                                <asp:HiddenField ID="hfEmailID" runat="server" Value='<%# Eval("email_id") %>' />
                                <asp:HiddenField ID="hfEmployeenName" runat="server" Value='<%# Eval("UserName") %>' /></td>
                            <td><%# Eval("DateRange") %></td>
                            <td class="text-end"><%# Eval("TotalExpenseClaim", "{0:N2}") %></td>
                            <td><%# Eval("Currency") %></td>
                            <td><span class='<%# Eval("CssClass") %>'><%# Eval("Status") %></span></td>
                            <td><asp:LinkButton ID="lnkReject" runat="server" CssClass="btn btn-link btn-sm p-0 text-danger" CausesValidation="false"
                                    OnClientClick='<%# "openRejectModal(\"" + Eval("User_Id") + "\",\"" + HttpUtility.JavaScriptStringEncode(Convert.ToString(Eval("email_id"))) + "\",\"" + Eval("EmployeeID") + "\"); return false;" %>'>Reject</asp:LinkButton></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
                </tbody>
            </table>
        </div>

        <div class="exp-pane" data-pane="#Unsubmitted" style="display:none;">
            <table class="table table-sm table-hover align-middle">
                <thead><tr><th style="width:30px;"><asp:CheckBox ID="chkAllUnsubmitted" runat="server" CssClass="chk-all" /></th><th>Employee</th><th>Period</th><th class="text-end">Total</th><th>Currency</th><th>Status</th></tr></thead>
                <tbody>
                <asp:Repeater ID="RepeaterUnsubmitted" runat="server">
                    <ItemTemplate>
                        <tr class="exp-row" data-userid='<%# Eval("User_Id") %>' data-range='<%# Eval("DateRange") %>' data-name='<%# Eval("UserName") %>'>
                            <td><asp:CheckBox ID="CategoryID" runat="server" CssClass="row-chk" /></td>
                            <td><a href='<%# DetailUrl(Container.DataItem) %>'><%# Eval("UserName") %></a>
                                <asp:HiddenField ID="hfEmployeeID" runat="server" Value='<%# Eval("User_Id") %>' />
                                <asp:HiddenField ID="hfDateRange" runat="server" Value='<%# Eval("DateRange") %>' />
                                <asp:HiddenField ID="hfEmailID" runat="server" Value='<%# Eval("email_id") %>' />
                                <asp:HiddenField ID="hfEmployeenName" runat="server" Value='<%# Eval("UserName") %>' /></td>
                            <td><%# Eval("DateRange") %></td>
                            <td class="text-end"><%# Eval("TotalExpenseClaim", "{0:N2}") %></td>
                            <td><%# Eval("Currency") %></td>
                            <td><span class='<%# Eval("CssClass") %>'><%# Eval("Status") %></span></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
                </tbody>
            </table>
        </div>

        <div class="exp-pane" data-pane="#Archive" style="display:none;">
            <table class="table table-sm table-hover align-middle">
                <thead><tr><th style="width:30px;"><asp:CheckBox ID="chkAllArchive" runat="server" CssClass="chk-all" /></th><th>Employee</th><th>Period</th><th class="text-end">Total</th><th>Currency</th><th>Status</th><th></th></tr></thead>
                <tbody>
                <asp:Repeater ID="RepeaterArchive" runat="server" OnItemDataBound="RepeaterArchive_ItemDataBound">
                    <ItemTemplate>
                        <tr class="exp-row" data-userid='<%# Eval("User_Id") %>' data-range='<%# Eval("DateRange") %>' data-name='<%# Eval("UserName") %>'>
                            <td><asp:CheckBox ID="CategoryID" runat="server" CssClass="row-chk" /></td>
                            <td><a href='<%# DetailUrl(Container.DataItem) %>'><%# Eval("UserName") %></a>
                                <asp:HiddenField ID="hfEmployeeID" runat="server" Value='<%# Eval("User_Id") %>' />
                                <asp:HiddenField ID="hfDateRange" runat="server" Value='<%# Eval("DateRange") %>' />
                                <asp:HiddenField ID="hfEmailID" runat="server" Value='<%# Eval("email_id") %>' />
                                <asp:HiddenField ID="hfEmployeenName" runat="server" Value='<%# Eval("UserName") %>' /></td>
                            <td><%# Eval("DateRange") %></td>
                            <td class="text-end"><%# Eval("TotalExpenseClaim", "{0:N2}") %></td>
                            <td><%# Eval("Currency") %></td>
                            <td><span class='<%# Eval("CssClass") %>'><%# Eval("Status") %></span></td>
                            <td><asp:LinkButton ID="lnkReject" runat="server" CssClass="btn btn-link btn-sm p-0 text-danger" CausesValidation="false">Reject</asp:LinkButton></td>
                        </tr>
                    </ItemTemplate>
                </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>

    <div class="modal fade" id="rejectModal" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
        <div class="modal-header"><h5 class="modal-title">Send expenses back to the employee</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
        <div class="modal-body"><div class="small text-muted mb-2" id="rejectWho"></div><label class="form-label" for="rejectReason">Reason</label><textarea id="rejectReason" class="form-control" rows="3"></textarea></div>
        <div class="modal-footer"><button type="button" class="btn btn-danger" id="btnConfirmReject" onclick="submitReject();">Reject</button></div>
    </div></div></div>

    <script>
        var rejectRange = '';
        // The row's period goes into the period list, which the server reads for the rejection.
        function openRejectModal(userId, emailId, employeeId) {
            var ev = window.event, row = ev ? $(ev.target || ev.srcElement).closest('tr') : $();
            rejectRange = row.data('range') || '';
            $('#IdEmployee').val(userId); $('#EmailEmployee').val(emailId); $('#UserName').val(row.data('name') || '');
            $('#rejectReason').val(''); $('#rejectWho').text((row.data('name') || '') + ' ' + rejectRange);
            bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).show();
        }
        function submitReject() {
            var r = $.trim($('#rejectReason').val());
            if (!r) { toastr.error('Please enter a reason.'); return; }
            $('#Reasonreject').val(r);
            if (rejectRange && $('#ddlDateRange option').filter(function () { return this.value === rejectRange; }).length) { $('#ddlDateRange').val(rejectRange); }
            bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).hide();
            $('#btnHiddenPostback').click();
        }
        function activePane() { return $('.exp-pane[data-pane="' + ($('#hfActiveTab').val() || '#Pending') + '"]'); }
        function syncSelectedIds() {
            var ids = [];
            activePane().find('.row-chk input:checked').each(function () {
                var id = String($(this).closest('tr').data('userid'));
                if ($.inArray(id, ids) < 0) { ids.push(id); }
            });
            $('#hfSelectedEmployeeIds').val(ids.join(','));
        }
        $(function () {
            var tab = $('#hfActiveTab').val() || '#Pending';
            $('.exp-tabs a').removeClass('active').filter('[data-tab="' + tab + '"]').addClass('active');
            $('.exp-pane').hide(); activePane().show();
            if (tab !== '#Pending') { $('#btn_ApproveAll').hide(); }
            $('.exp-tabs a').on('click', function (e) {
                e.preventDefault();
                $('#hfActiveTab').val($(this).data('tab'));
                __doPostBack('TabClick', '');
            });
            $('.chk-all input').on('change', function () {
                $(this).closest('table').find('.row-chk input').prop('checked', this.checked);
                syncSelectedIds();
            });
            $(document).on('change', '.row-chk input', syncSelectedIds);
            syncSelectedIds();
        });
    </script>
</asp:Content>
