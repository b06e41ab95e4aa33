<%@ Page Title="Goal Approval" Language="C#" AutoEventWireup="true" CodeBehind="EmployeeGoalsApproval.aspx.cs" Inherits="ElreDor.Evaluation.EmployeeGoalsApproval" MasterPageFile="~/SiteMaster.Master" MaintainScrollPositionOnPostback="true" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<link href="/lib/select2/dist/css/select2.min.css" rel="stylesheet" />
<div class="container-fluid py-3">
    <h4 class="mb-3">Goal Approval</h4>
    <div class="card mb-3"><div class="card-body">
        <div class="row g-3">
            <div class="col-md-4">
                <asp:Label ID="lblEmployeeName" runat="server" Text="Employee name" CssClass="form-label" AssociatedControlID="txtEmployeeName" />
                <asp:TextBox ID="txtEmployeeName" runat="server" CssClass="form-control" ReadOnly="true" />
                <asp:HiddenField ID="hdnEmail" runat="server" />
            </div>
            <div class="col-md-4" id="divEvaluatorName" runat="server">
                <asp:Label ID="lblEvaluatorName" runat="server" Text="Evaluator(s)" CssClass="form-label" AssociatedControlID="ddlManager" />
                <asp:HiddenField ID="hfIsViewMode" runat="server" />
                <asp:ListBox ID="ddlManager" runat="server" SelectionMode="Multiple" CssClass="form-select" />
                <asp:CustomValidator ID="cvManager" runat="server" OnServerValidate="cvManager_ServerValidate" ErrorMessage="Please select an evaluator." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblPosition" runat="server" Text="Position" CssClass="form-label" AssociatedControlID="txtPosition" />
                <asp:TextBox ID="txtPosition" runat="server" CssClass="form-control" ReadOnly="true" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblFullTimeHireDate" runat="server" Text="Full-time hire date" CssClass="form-label" AssociatedControlID="txtFullTimeHireDate" />
                <asp:TextBox ID="txtFullTimeHireDate" runat="server" CssClass="form-control" ReadOnly="true" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblLastPromotionDate" runat="server" Text="Last promotion date" CssClass="form-label" AssociatedControlID="txtLastPromotionDate" />
                <asp:TextBox ID="txtLastPromotionDate" runat="server" CssClass="form-control" ReadOnly="true" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblDateOfReview" runat="server" Text="Review year" CssClass="form-label" AssociatedControlID="ddlReviewYear" />
                <asp:DropDownList ID="ddlReviewYear" runat="server" CssClass="form-select" Enabled="false" />
            </div>
        </div>
    </div></div>
    <asp:HiddenField ID="hfActiveGoal" runat="server" />
    <ul class="nav nav-tabs" id="settingsTabs" role="tablist">
        <asp:Repeater ID="rptGoalTabs" runat="server">
            <ItemTemplate>
                <li class="nav-item"><a class="nav-link<%# Container.ItemIndex == 0 ? " active" : "" %>" data-bs-toggle="tab" data-goal='<%# Eval("GoalNumber") %>' href='#goal<%# Eval("GoalNumber") %>'>Goal <%# Eval("GoalNumber") %></a></li>
            </ItemTemplate>
        </asp:Repeater>
    </ul>
    <div class="tab-content border border-top-0 p-3 mb-3">
        <asp:Repeater ID="rptGoals" runat="server" OnItemDataBound="rptGoals_ItemDataBound" OnItemCommand="rptGoals_ItemCommand">
            <ItemTemplate>
                <div class="tab-pane fade goal-card<%# Container.ItemIndex == 0 ? " show active" : "" %>" id='goal<%# Eval("GoalNumber") %>'>
                    <asp:HiddenField ID="hfGoalNumber" runat="server" Value='<%# Eval("GoalNumber") %>' />
                    <div class="row g-3">
                    <div class="col-md-6">
                        <label class="form-label fw-semibold">Success factor</label>
                        <div><asp:Label ID="lblSuccessFactor" runat="server" /></div>
                    </div>
                    <div class="col-md-6">
                        <label class="form-label fw-semibold">SMART goal</label>
                        <div><asp:Label ID="lblSmartGoal" runat="server" /></div>
                    </div>
                    <div class="col-md-6">
                        <label class="form-label fw-semibold">Why is it important?</label>
                        <div><asp:Label ID="lblImportance" runat="server" /></div>
                    </div>
                    <div class="col-md-6">
                        <label class="form-label fw-semibold">Actions</label>
                        <div><asp:Label ID="lblActions" runat="server" /></div>
                    </div>
                    <div class="col-md-6">
                        <label class="form-label fw-semibold">Timeline</label>
                        <div><asp:Label ID="lblTimeline" runat="server" /></div>
                    </div>
                    <div class="col-md-6">
                        <label class="form-label fw-semibold">Measurement</label>
                        <div><asp:Label ID="lblMeasurement" runat="server" /></div>
                    </div>
                    <div class="col-md-6">
                        <label class="form-label fw-semibold">Resources</label>
                        <div><asp:Label ID="lblResources" runat="server" /></div>
                    </div>
                    <asp:DropDownList ID="ddlSuccessFactor" runat="server" CssClass="d-none" />
                    <asp:TextBox ID="txtSmartGoal" runat="server" CssClass="d-none" /><asp:TextBox ID="txtImportance" runat="server" CssClass="d-none" /><asp:TextBox ID="txtActions" runat="server" CssClass="d-none" />
                    <asp:TextBox ID="txtTimeline" runat="server" CssClass="d-none" /><asp:TextBox ID="txtMeasurement" runat="server" CssClass="d-none" /><asp:TextBox ID="txtResources" runat="server" CssClass="d-none" />
                    </div>
                    <asp:HiddenField ID="hfEmployeeGoalId" runat="server" Value='<%# Eval("EmployeeGoalId") %>' />
                    <asp:Panel ID="pnlRatingsSection" runat="server" CssClass="mt-3 border-top pt-3">
                        <div class="row g-3">
                            <asp:Panel ID="pnlSelfMidWrap" runat="server" CssClass="col-md-6">
                                <label class="form-label">Employee Mid Year self rating</label>
                                <asp:DropDownList ID="ddlEmployeeSelfMidYearRating" runat="server" CssClass="form-select mb-1" Enabled="false" />
                                <asp:TextBox ID="txtEmployeeSelfMidYearComment" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" ReadOnly="true" />
                            </asp:Panel>
                            <asp:Panel ID="pnlSelfYearWrap" runat="server" CssClass="col-md-6">
                                <label class="form-label">Employee Year End self rating</label>
                                <asp:DropDownList ID="ddlEmployeeSelfYearEndRating" runat="server" CssClass="form-select mb-1" Enabled="false" />
                                <asp:TextBox ID="txtEmployeeSelfYearEndComment" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" ReadOnly="true" />
                            </asp:Panel>
                            <asp:Panel ID="pnlMidYearRatingWrap" runat="server" CssClass="col-md-6">
                                <label class="form-label">Evaluator Mid Year rating</label>
                                <asp:DropDownList ID="ddlMidYearRating" runat="server" CssClass="form-select" />
                                <asp:RequiredFieldValidator ID="rfvddlMidYearRating" runat="server" ControlToValidate="ddlMidYearRating" ValidationGroup="Evaluation" ErrorMessage="Mid Year rating is required." CssClass="text-danger" Display="Dynamic" />
                            </asp:Panel>
                            <asp:Panel ID="pnlMidReflectionWrap" runat="server" CssClass="col-md-6">
                                <label class="form-label">Evaluator Mid Year comment</label>
                                <asp:TextBox ID="txtMidReflection" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                                <asp:RequiredFieldValidator ID="rfvtxtMidReflection" runat="server" ControlToValidate="txtMidReflection" ValidationGroup="Evaluation" ErrorMessage="Mid Year comment is required." CssClass="text-danger" Display="Dynamic" />
                                <asp:Label ID="lblMidReflection" runat="server" CssClass="small text-muted" />
                            </asp:Panel>
                            <asp:Panel ID="pnlYearEndRatingWrap" runat="server" CssClass="col-md-6">
                                <label class="form-label">Evaluator Year End rating</label>
                                <asp:DropDownList ID="ddlYearEndRating" runat="server" CssClass="form-select" />
                                <asp:RequiredFieldValidator ID="rfvddlYearEndRating" runat="server" ControlToValidate="ddlYearEndRating" ValidationGroup="Evaluation" ErrorMessage="Year End rating is required." CssClass="text-danger" Display="Dynamic" />
                            </asp:Panel>
                            <asp:Panel ID="pnlYearReflectionWrap" runat="server" CssClass="col-md-6">
                                <label class="form-label">Evaluator Year End comment</label>
                                <asp:TextBox ID="txtYearReflection" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                                <asp:RequiredFieldValidator ID="rfvtxtYearReflection" runat="server" ControlToValidate="txtYearReflection" ValidationGroup="Evaluation" ErrorMessage="Year End comment is required." CssClass="text-danger" Display="Dynamic" />
                                <asp:Label ID="lblYearReflection" runat="server" CssClass="small text-muted" />
                            </asp:Panel>
                            <asp:Panel ID="pnlEvaluatorMidYear" runat="server" CssClass="col-md-6">
                                <asp:DropDownList ID="ddlEvaluatorMidYearRating" runat="server" CssClass="form-select mb-1" />
                                <asp:TextBox ID="txtEvaluatorMidYearComment" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                            </asp:Panel>
                            <asp:Panel ID="pnlEvaluatorYearEnd" runat="server" CssClass="col-md-6">
                                <asp:DropDownList ID="ddlEvaluatorYearEndRating" runat="server" CssClass="form-select mb-1" />
                                <asp:TextBox ID="txtEvaluatorYearEndComment" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                            </asp:Panel>
                        </div>
                    </asp:Panel>
                    <asp:Panel ID="pnlGoalActions" runat="server" CssClass="mt-2 text-end">
                        <asp:LinkButton ID="btnApproveGoal" runat="server" CssClass="btn btn-sm btn-success" CausesValidation="false" CommandName="ApproveGoal" CommandArgument='<%# Eval("EmployeeGoalId") %>'>Approve</asp:LinkButton>
                        <asp:LinkButton ID="btnRejectGoal" runat="server" CssClass="btn btn-sm btn-outline-danger" CausesValidation="false" CommandName="RejectGoal" CommandArgument='<%# Eval("EmployeeGoalId") %>'>Reject</asp:LinkButton>
                    </asp:Panel>
                </div>
            </ItemTemplate>
        </asp:Repeater>
    </div>
    <div class="d-flex flex-wrap gap-2 mb-4">
        <asp:Button ID="btnSaveEvaluation" runat="server" Text="Save ratings" CssClass="btn btn-secondary" CausesValidation="false" OnClick="btnSaveEvaluation_Click" />
        <asp:Button ID="btnSubmitEvaluation" runat="server" Text="Submit ratings" CssClass="btn btn-primary" ValidationGroup="Evaluation" OnClick="btnSubmitEvaluation_Click" />
        <asp:Button ID="btnApprove" runat="server" Text="Approve all" CssClass="btn btn-success" CausesValidation="false" OnClick="btnApprove_Click" />
        <asp:Button ID="btnReject" runat="server" Text="Reject" CssClass="btn btn-outline-danger" CausesValidation="false" OnClick="btnReject_Click" />
    </div>
    <div class="modal fade" id="rejectModal" tabindex="-1" aria-hidden="true">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Reject goals</h5><button type="button" class="btn-close" data-bs-dismiss="modal" aria-label="Close"></button></div>
            <div class="modal-body">
                <label class="form-label">Comment</label>
                <asp:TextBox ID="txtRejectionComment" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="3" />
                <asp:RequiredFieldValidator ID="rfvRejectionComment" runat="server" ControlToValidate="txtRejectionComment" ValidationGroup="Reject" ErrorMessage="Please enter a comment." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnConfirmReject" runat="server" Text="Reject" CssClass="btn btn-danger" ValidationGroup="Reject" OnClick="btnConfirmReject_Click" />
            </div>
        </div></div>
    </div>
</div>
<script src="/lib/select2/dist/js/select2.min.js"></script>
<script type="text/javascript">
    function activeGoalField() { return document.getElementById('<%= hfActiveGoal.ClientID %>'); }
    function showGoalTab(n) {
        var a = document.querySelector('#settingsTabs a[href="#goal' + n + '"]');
        if (a && window.bootstrap) { bootstrap.Tab.getOrCreateInstance(a).show(); }
    }
    $(function () {
        $(document).on('shown.bs.tab', '#settingsTabs a[data-bs-toggle="tab"]', function () { var f = activeGoalField(); if (f) f.value = $(this).data('goal'); });
        var f = activeGoalField(); if (f && f.value) showGoalTab(f.value);
        if (document.getElementById('<%= hfIsViewMode.ClientID %>').value === '1') {
            $('.tab-content :input').not('[type=hidden]').prop('disabled', true);
        }
    });
    function showRejectModal() { bootstrap.Modal.getOrCreateInstance(document.getElementById('rejectModal')).show(); }
    function hideRejectModal() { var m = bootstrap.Modal.getInstance(document.getElementById('rejectModal')); if (m) m.hide(); }
</script>
</asp:Content>
