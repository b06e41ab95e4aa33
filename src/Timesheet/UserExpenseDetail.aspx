<%@ Page Title="Employee Expenses" Language="C#" AutoEventWireup="true" CodeBehind="UserExpenseDetail.aspx.cs" Inherits="ElreDor.Timesheet.UserExpenseDetail" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <style>
        .status { padding: 2px 8px; border-radius: 10px; font-size: 12px; }
        .stat-warning { background: #fff3cd; } .stat-success { background: #d1e7dd; } .stat-info { background: #cff4fc; } .stat-default { background: #e2e3e5; }
    </style>
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-2 flex-wrap gap-2">
            <h4 class="mb-0">Expenses of <asp:Label ID="lblEmployeeID" runat="server"></asp:Label></h4>
            <div class="d-flex gap-2 flex-wrap">
                <a href="/Timesheet/ExpenseDetails.aspx" class="btn btn-outline-secondary btn-sm">Back</a>
                <asp:LinkButton ID="btnExportExcel" runat="server" CssClass="btn btn-outline-primary btn-sm" OnClick="btnExportExcel_Click"><i class="fa fa-file-excel-o"></i> Excel</asp:LinkButton>
                <asp:LinkButton ID="btnExportPdf" runat="server" CssClass="btn btn-outline-primary btn-sm" OnClick="btnExportPdf_Click"><i class="fa fa-file-pdf-o"></i> Receipts PDF</asp:LinkButton>
                <asp:LinkButton ID="btnExportZip" runat="server" CssClass="btn btn-outline-primary btn-sm" OnClick="btnExportZip_Click"><i class="fa fa-file-archive-o"></i> ZIP</asp:LinkButton>
                <asp:LinkButton ID="btnApproveTimesheet" runat="server" CssClass="btn btn-success btn-sm" OnClick="btnApproveTimesheet_Click">Approve</asp:LinkButton>
                <asp:LinkButton ID="btnRejectTimesheet" runat="server" CssClass="btn btn-danger btn-sm" OnClick="btnRejectTimesheet_Click" OnClientClick="openRejectModal(); return false;">Reject</asp:LinkButton>
            </div>
        </div>
        <div class="row g-2 mb-3 small">
            <div class="col-auto">Period: <b><asp:Label ID="lblDateRange" runat="server"></asp:Label></b></div>
            <div class="col-auto">Status: <asp:Label ID="lblStatus" runat="server"></asp:Label></div>
            <div class="col-auto">Total expense claim: <b><asp:Label ID="lblTotalExpenseClaim" runat="server"></asp:Label></b></div>
        </div>
        <asp:HiddenField ID="hfEmailID" runat="server" />
        <asp:HiddenField ID="hfSelectedExpenseIds" runat="server" />
        <asp:HiddenField ID="IdExpense" runat="server" />
        <asp:HiddenField ID="Reasonreject" runat="server" />
        <asp:Button ID="btnHiddenPostback" runat="server" CssClass="d-none" OnClick="btnHiddenPostback_Click" />

        <asp:Repeater ID="rptTasks" runat="server" OnItemDataBound="rptTasks_ItemDataBound">
            <ItemTemplate>
                <div class="card mb-2">
                    <div class="card-header py-1 d-flex justify-content-between"><b><asp:Literal ID="lblDateHeader" runat="server"></asp:Literal></b><span><asp:Literal ID="lblTotalHours" runat="server"></asp:Literal></span></div>
                    <table class="table table-sm mb-0 align-middle">
                        <thead><tr><th style="width:30px;"></th><th>Expense type</th><th>Project</th><th class="text-end">Amount</th><th>Currency</th><th>Miles</th><th>Paid by</th><th>Remarks</th><th>Receipts</th><th>Status</th></tr></thead>
                        <tbody>
                        <asp:Repeater ID="rptDetails" runat="server">
                            <ItemTemplate>
                                <tr><td><input type="checkbox" class="exp-chk" value='<%# Eval("Id") %>' /></td>
                                    <td><%# Eval("Description") %></td><td><%# Eval("Project") %></td>
                                    <td class="text-end"><%# Eval("TotalExpenseAmount") %></td><td><%# Eval("Currency") %></td><td><%# Eval("Mile") %></td>
                                    <td><%# Eval("IsExpenseByOffice") is bool && (bool)Eval("IsExpenseByOffice") ? "Corporate card" : "Personal" %></td>
                                    <td><%# HttpUtility.HtmlEncode(Eval("Remarks")) %></td>
                                    <td class="small"><%# GetFileLink(Eval("ExpenseFiles")) %></td>
                                    <td class="text-nowrap"><%# GetStatusIcon(Eval("Status")) %> <%# Eval("Status") %></td></tr>
                            </ItemTemplate>
                        </asp:Repeater>
                        </tbody>
                    </table>
                </div>
            </ItemTemplate>
        </asp:Repeater>
    </div>

    <div class="modal fade" id="rejectModal" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
        <div class="modal-header"><h5 class="modal-title">Send expenses back to the employee</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
        <div class="modal-body"><label class="form-label" for="rejectReason">Reason</label><textarea id="rejectReason" class="form-control" rows="3"></textarea></div>
        <div class="modal-footer"><button type="button" class="btn btn-danger" id="btnConfirmReject" onclick="submitReject();">Reject</button></div>
    </div></div></div>
    <script>
        function openRejectModal() { $('#rejectReason').val(''); bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).show(); }
        function submitReject() {
            var r = $.trim($('#rejectReason').val());
            if (!r) { toastr.error('Please enter a reason.'); return; }
            $('#Reasonreject').val(r);
            bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).hide();
            $('#btnHiddenPostback').click();
        }
        $(function () {
            $(document).on('change', '.exp-chk', function () {
                $('#hfSelectedExpenseIds').val($('.exp-chk:checked').map(function () { return this.value; }).get().join(','));
            });
        });
    </script>
</asp:Content>
