<%@ Page Title="Expense Claims" Language="C#" AutoEventWireup="true" CodeBehind="ExpenseClaimDetail.aspx.cs" Inherits="ElreDor.Timesheet.ExpenseClaimDetail" MasterPageFile="~/SiteMaster.Master" ClientIDMode="Static" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <style>
        .status { padding: 2px 8px; border-radius: 10px; font-size: 12px; }
        .stat-warning { background: #fff3cd; } .stat-success { background: #d1e7dd; } .stat-info { background: #cff4fc; } .stat-default { background: #e2e3e5; } .stat-danger { background: #f8d7da; }
        .disabled-link { pointer-events: none; opacity: .5; }
        select.aspNetDisabled { pointer-events: none; background-color: #e9ecef; }
    </style>
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3 flex-wrap gap-2">
            <h4 class="mb-0">Expense Claims</h4>
            <div class="d-flex gap-2 align-items-center">
                <asp:DropDownList ID="ddlEmployee" runat="server" CssClass="form-select form-select-sm" AutoPostBack="true" OnSelectedIndexChanged="ddlEmployee_SelectedIndexChanged"></asp:DropDownList>
                <a href="/Timesheet/ExpenseClaim.aspx" class="btn btn-primary btn-sm text-nowrap" id="lnkAddClaim"><i class="fa fa-plus"></i> Add claim</a>
            </div>
        </div>
        <asp:HiddenField ID="IdExpense" runat="server" />
        <asp:HiddenField ID="Reasonreject" runat="server" />
        <asp:Button ID="btnHiddenPostback" runat="server" CssClass="d-none" OnClick="btnHiddenPostback_Click" CausesValidation="false" />

        <div class="table-responsive">
        <table class="table table-sm table-hover align-middle" id="tblClaims">
            <thead><tr><th>Date</th><th>Employee</th><th>Project</th><th>Expense type</th><th class="text-end">Amount</th><th>Currency</th><th>Miles</th><th>Paid by</th><th>Remarks</th><th>Receipts</th><th>Status</th><th></th></tr></thead>
            <tbody>
            <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
                <ItemTemplate>
                    <tr class="claim-row" data-id='<%# Eval("Id") %>'>
                        <td class="text-nowrap"><asp:Literal ID="litDate" runat="server" Text='<%# Eval("Date", "{0:yyyy-MM-dd}") %>'></asp:Literal></td>
                        <td><asp:Literal ID="litUserName" runat="server" Text='<%# Eval("UserName") %>'></asp:Literal></td>
                        <td><%# Eval("Project") %></td>
                        <td><%# Eval("Description") %></td>
                        <td class="text-end"><%# Eval("TotalExpenseAmount") %></td>
                        <td><%# Eval("Currency") %></td>
                        <td><%# Eval("Mile") %></td>
                        <td><%# Eval("IsExpenseByOffice") is bool && (bool)Eval("IsExpenseByOffice") ? "Corporate card" : "Personal" %></td>
                        <td><asp:Literal ID="litRemarks" runat="server" Mode="Encode" Text='<%# Eval("Remarks") %>'></asp:Literal>
                            <%# string.IsNullOrEmpty(Eval("RejectReason") as string) ? "" : "<div class='small text-danger'>Reason: " + HttpUtility.HtmlEncode(Eval("RejectReason")) + "</div>" %></td>
                        <td class="small"><asp:Literal ID="litReceiptLinks" runat="server"></asp:Literal></td>
                        <td><span class='<%# "status " + ("Approved".Equals(Eval("Status")) ? "stat-success" : "Pending".Equals(Eval("Status")) ? "stat-warning" : "In Progress".Equals(Eval("Status")) ? "stat-info" : "Rejected".Equals(Eval("Status")) ? "stat-danger" : "stat-default") %>'><%# Eval("Status") %></span></td>
                        <td class="text-nowrap">
                            <asp:HiddenField ID="hfExpenseId" runat="server" Value='<%# Eval("Id") %>' />
                            <asp:HiddenField ID="hfEmailid" runat="server" Value='<%# Eval("Email_id") %>' />
                            <asp:PlaceHolder ID="phEdit" runat="server">
                                <a id="EditLink" runat="server" href='<%# "ExpenseClaim.aspx?Id=" + Eval("Id") %>' class="btn btn-link btn-sm p-0 me-2" title="Edit"><i class="fa fa-pencil"></i> Edit</a>
                            </asp:PlaceHolder>
                            <asp:LinkButton ID="lnkDelete" runat="server" CommandName="Delete" CommandArgument='<%# Eval("Id") %>' CssClass="btn btn-link btn-sm p-0 me-2 text-danger" OnClientClick="return confirm('Delete this expense claim?');"><i class="fa fa-trash"></i> Delete</asp:LinkButton>
                            <asp:PlaceHolder ID="phReview" runat="server" Visible='<%# ElreDor.Classes.SessionState._User.role == "Admin" && !"Approved".Equals(Eval("Status")) %>'>
                                <asp:LinkButton ID="lnkApprove" runat="server" CommandName="Approve" CommandArgument='<%# Eval("Id") %>' CssClass="btn btn-link btn-sm p-0 me-2 text-success"><i class="fa fa-check"></i> Approve</asp:LinkButton>
                                <a href="javascript:void(0)" class="btn btn-link btn-sm p-0 text-warning" onclick='<%# "openRejectModal(" + Eval("Id") + ");" %>'><i class="fa fa-times"></i> Reject</a>
                            </asp:PlaceHolder>
                        </td>
                    </tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
        </div>
        <p class="text-muted small" id="noClaims" style="display:none;">No expense claims yet.</p>
    </div>

    <div class="modal fade" id="rejectModal" tabindex="-1"><div class="modal-dialog"><div class="modal-content">
        <div class="modal-header"><h5 class="modal-title">Reject expense claim</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
        <div class="modal-body"><label class="form-label" for="rejectReason">Reason</label><textarea id="rejectReason" class="form-control" rows="3"></textarea></div>
        <div class="modal-footer"><button type="button" class="btn btn-danger" id="btnConfirmReject" onclick="submitReject();">Reject</button></div>
    </div></div></div>
    <script>
        function openRejectModal(id) {
            $('#IdExpense').val(id); $('#rejectReason').val('');
            bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).show();
        }
        function submitReject() {
            var r = $.trim($('#rejectReason').val());
            if (!r) { toastr.error('Please enter a reason.'); return; }
            $('#Reasonreject').val(r);
            bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).hide();
            $('#btnHiddenPostback').click();
        }
        $(function () { if (!$('#tblClaims tbody tr').length) { $('#noClaims').show(); } });
    </script>
</asp:Content>
