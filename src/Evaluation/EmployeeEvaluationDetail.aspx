<%@ Page Title="My Evaluations" Language="C#" AutoEventWireup="true" CodeBehind="EmployeeGoalsDetail.aspx.cs" Inherits="ElreDor.EmployeeGoalsDetail" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <div class="d-flex justify-content-between align-items-center mb-3">
        <h4 class="mb-0">My Evaluations</h4>
        <a class="btn btn-primary" href="/Evaluation/Evaluation.aspx?IsEvaluation=1">New self-evaluation</a>
    </div>
    <div class="row g-2 mb-3">
        <div class="col-md-4"><asp:Label ID="lblProjectLead" runat="server" Text="Employee" CssClass="form-label" /><asp:DropDownList ID="ddlEmployee" runat="server" CssClass="form-select" /></div>
        <div class="col-md-3"><asp:Label ID="lblStart" runat="server" Text="Start date" CssClass="form-label" /><asp:TextBox ID="txtStartDate" runat="server" CssClass="form-control" TextMode="Date" /></div>
        <div class="col-md-3"><asp:Label ID="lblEnd" runat="server" Text="End date" CssClass="form-label" /><asp:TextBox ID="txtEndDate" runat="server" CssClass="form-control" TextMode="Date" /></div>
    </div>
    <div id="DivError" runat="server" class="text-danger"></div>
    <table class="table table-bordered table-hover align-middle">
        <thead class="table-light">
            <tr><th>#</th><th>Employee</th><th>Evaluator</th><th>Year</th><th>Mid Year</th><th>Year End</th><th>Status</th><th>Action</th></tr>
        </thead>
        <tbody>
        <asp:Repeater ID="Repeater1" runat="server">
            <ItemTemplate>
                <tr>
                    <td><%# Container.ItemIndex + 1 %></td>
                    <td><%# Eval("EmployeeName") %></td>
                    <td><%# Eval("EvaluatorName") %></td>
                    <td><%# Eval("ReviewYear") %></td>
                    <td><%# Eval("MidStatus") %></td>
                    <td><%# Eval("YearEndStatus") %></td>
                    <td><%# GetStatusText(Container.DataItem) %></td>
                    <td class="text-nowrap">
                        <a class="btn btn-sm btn-primary" href="<%# GetViewRatingUrl(Container.DataItem) %>" style='<%# ShouldShowViewRating(Container.DataItem) ? "" : "display:none" %>'>View</a>
                        <asp:LinkButton ID="lnkDeleteDraft" runat="server" CssClass="btn btn-sm btn-outline-danger" Text="Delete draft"
                            CommandArgument='<%# GetDeleteDraftCommandArgument(Container.DataItem) %>' OnCommand="lnkDeleteDraft_Command"
                            Visible='<%# ShouldShowDeleteDraft(Container.DataItem) %>' OnClientClick="return confirm('Delete this draft evaluation?');" />
                        <asp:LinkButton ID="lnkAssignEvaluator" runat="server" CssClass="btn btn-sm btn-outline-secondary" Text="Assign evaluator"
                            CommandArgument='<%# GetAssignEvaluatorArgs(Container.DataItem) %>' OnCommand="lnkAssignEvaluator_Command" />
                    </td>
                </tr>
            </ItemTemplate>
        </asp:Repeater>
        </tbody>
    </table>

    <div class="modal fade" id="assignEvaluatorModal" tabindex="-1" aria-hidden="true">
        <div class="modal-dialog">
            <div class="modal-content">
                <div class="modal-header"><h5 class="modal-title">Assign evaluator</h5><button type="button" class="btn-close" data-bs-dismiss="modal" aria-label="Close"></button></div>
                <div class="modal-body">
                    <asp:HiddenField ID="hfAssignEmployeeId" runat="server" />
                    <asp:HiddenField ID="hfAssignYear" runat="server" />
                    <asp:Label ID="lblAssignEvaluator" runat="server" Text="Evaluator(s)" CssClass="form-label" AssociatedControlID="lstAssignEvaluator" />
                    <asp:ListBox ID="lstAssignEvaluator" runat="server" SelectionMode="Multiple" CssClass="form-select" Rows="8" />
                </div>
                <div class="modal-footer">
                    <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                    <asp:Button ID="btnAssignEvaluatorSubmit" runat="server" CssClass="btn btn-primary" Text="Assign" OnClick="btnAssignEvaluatorSubmit_Click" />
                </div>
            </div>
        </div>
    </div>
</div>
<script type="text/javascript">
    function showAssignEvaluatorModal() { bootstrap.Modal.getOrCreateInstance(document.getElementById('assignEvaluatorModal')).show(); }
    // The code-behind shows the page loader on every request but hides it only on the first load.
    window.addEventListener('load', function () { if (window.hidePageLoader) hidePageLoader(); });
    function hideAssignEvaluatorModal() { var m = bootstrap.Modal.getInstance(document.getElementById('assignEvaluatorModal')); if (m) m.hide(); }
</script>
</asp:Content>
