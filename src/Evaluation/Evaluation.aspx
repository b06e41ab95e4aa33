<%@ Page Title="Evaluation" Language="C#" AutoEventWireup="true" CodeBehind="Evaluation.aspx.cs" Inherits="ElreDor.Evaluation.Evaluation" MasterPageFile="~/SiteMaster.Master" MaintainScrollPositionOnPostback="true" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<link href="/lib/select2/dist/css/select2.min.css" rel="stylesheet" />
<div class="container-fluid py-3">
    <div id="loader" style="display:none"></div>
    <h4 class="mb-3"><asp:Label ID="lbHeading" runat="server" Text="Employee Evaluation" /></h4>

    <div class="card mb-3"><div class="card-body">
        <div class="row g-3">
            <div class="col-md-4">
                <asp:Label ID="lblEmployeeName" runat="server" Text="Employee name" CssClass="form-label" AssociatedControlID="txtEmployeeName" />
                <asp:TextBox ID="txtEmployeeName" runat="server" CssClass="form-control" ReadOnly="true" />
            </div>
            <div class="col-md-4" id="divEvaluatorName" runat="server">
                <asp:Label ID="lblEvaluatorName" runat="server" Text="Evaluator(s)" CssClass="form-label" AssociatedControlID="lstEvaluators" />
                <asp:ListBox ID="lstEvaluators" runat="server" SelectionMode="Multiple" CssClass="form-select select2-multi" />
                <asp:CustomValidator ID="cvEvaluators" runat="server" OnServerValidate="cvEvaluators_ServerValidate" ValidationGroup="View2Group"
                    ErrorMessage="Please select at least one evaluator." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblPosition" runat="server" Text="Position" CssClass="form-label" AssociatedControlID="ddlPositions" />
                <asp:DropDownList ID="ddlPositions" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlPositions_SelectedIndexChanged" />
            </div>
            <div class="col-md-4" id="divReviewPeriod" runat="server">
                <asp:Label ID="lblReviewPeriod" runat="server" Text="Review period" CssClass="form-label d-block" />
                <asp:RadioButton ID="rbMidYear" runat="server" GroupName="ReviewPeriod" Text="Mid Year" CssClass="me-3" />
                <asp:RadioButton ID="rbYearEnd" runat="server" GroupName="ReviewPeriod" Text="Year End" />
                <asp:CustomValidator ID="cvReviewPeriod" runat="server" ClientValidationFunction="validateReviewPeriod" ValidationGroup="View2Group"
                    ErrorMessage="Please select a review period." CssClass="text-danger" Display="Dynamic" />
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
                <asp:Label ID="lblChargeabilityUtilizationGoal" runat="server" Text="Chargeability / utilization goal" CssClass="form-label" AssociatedControlID="txtChargeabilityGoal" />
                <asp:TextBox ID="txtChargeabilityGoal" runat="server" CssClass="form-control" ReadOnly="true" />
            </div>
        </div>

        <div id="divMidYearMetaHeader" runat="server" visible="false" class="mt-4"><h6 class="border-bottom pb-1">Mid Year</h6></div>
        <div class="row g-3">
            <div class="col-md-3" id="divMidHoursWorked" runat="server" visible="false">
                <asp:Label ID="lblMidHoursWorked" runat="server" Text="Hours worked" CssClass="form-label" AssociatedControlID="txtMidHoursWorked" />
                <asp:TextBox ID="txtMidHoursWorked" runat="server" CssClass="form-control" />
            </div>
            <div class="col-md-3" id="divMidDateOfReview" runat="server" visible="false">
                <asp:Label ID="lblMidDateOfReview" runat="server" Text="Date of review" CssClass="form-label" AssociatedControlID="txtMidDateOfReview" />
                <asp:TextBox ID="txtMidDateOfReview" runat="server" CssClass="form-control datepickerinput" />
            </div>
            <div class="col-md-3" id="divMidChargeabilityGoal" runat="server" visible="false">
                <asp:Label ID="lblMidChargeabilityGoal" runat="server" Text="Engagements considered" CssClass="form-label" AssociatedControlID="lstEngagementsConsideredClient" />
                <asp:ListBox ID="lstEngagementsConsideredClient" runat="server" SelectionMode="Multiple" CssClass="form-select select2-multi" />
                <asp:CustomValidator ID="cvEngagementsConsideredMid" runat="server" OnServerValidate="cvEngagementsConsideredMid_ServerValidate" ValidationGroup="EngagementsGroup"
                    ErrorMessage="Please select the engagements considered." CssClass="text-danger" Display="Dynamic" />
                <asp:CustomValidator ID="cvEngagementsConsideredMidManager" runat="server" ClientValidationFunction="validateEngagementsMid" ValidationGroup="EngagementsGroup"
                    ErrorMessage="Please select the engagements considered." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-3" id="divMidActualChargeability" runat="server" visible="false">
                <asp:Label ID="lblMidActualChargeability" runat="server" Text="Actual chargeability" CssClass="form-label" AssociatedControlID="txtMidActualChargeability" />
                <asp:TextBox ID="txtMidActualChargeability" runat="server" CssClass="form-control" />
            </div>
        </div>

        <div id="divYearEndMetaHeader" runat="server" class="mt-4"><h6 class="border-bottom pb-1">Year End</h6></div>
        <div class="row g-3 mt-1">
            <div class="col-md-3" id="divYearHoursWorked" runat="server">
                <asp:Label ID="lblHoursWorked" runat="server" Text="Hours worked" CssClass="form-label" AssociatedControlID="txtHoursWorked" />
                <asp:TextBox ID="txtHoursWorked" runat="server" CssClass="form-control" />
                <asp:RequiredFieldValidator ID="rfvHoursWorked" runat="server" ControlToValidate="txtHoursWorked" Enabled="false"
                    ErrorMessage="Hours worked is required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-3" id="divYearDateOfReview" runat="server">
                <asp:Label ID="lblDateOfReview" runat="server" Text="Date of review" CssClass="form-label" AssociatedControlID="txtDateOfReview" />
                <asp:TextBox ID="txtDateOfReview" runat="server" CssClass="form-control date-picker" />
                <asp:RequiredFieldValidator ID="rfvDateOfReview" runat="server" ControlToValidate="txtDateOfReview" Enabled="false"
                    ErrorMessage="Date of review is required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-3" id="divYearEngagementsConsidered" runat="server">
                <asp:Label ID="lblEngagementsConsideredYearEnd" runat="server" Text="Engagements considered" CssClass="form-label" AssociatedControlID="lstEngagementsConsideredClientYearEnd" />
                <asp:ListBox ID="lstEngagementsConsideredClientYearEnd" runat="server" SelectionMode="Multiple" CssClass="form-select select2-multi" />
                <asp:CustomValidator ID="cvEngagementsConsideredYearEnd" runat="server" OnServerValidate="cvEngagementsConsideredYearEnd_ServerValidate" ValidationGroup="EngagementsGroup"
                    ErrorMessage="Please select the engagements considered." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-3" id="divYearActualChargeability" runat="server">
                <asp:Label ID="lblActualChargeability" runat="server" Text="Actual chargeability" CssClass="form-label" AssociatedControlID="txtActualChargeability" />
                <asp:TextBox ID="txtActualChargeability" runat="server" CssClass="form-control" />
                <asp:RequiredFieldValidator ID="rfvActualChargeability" runat="server" ControlToValidate="txtActualChargeability" Enabled="false"
                    ErrorMessage="Actual chargeability is required." CssClass="text-danger" Display="Dynamic" />
            </div>
        </div>
    </div></div>

    <asp:HiddenField ID="hdn_Employee" runat="server" />
    <asp:HiddenField ID="hdn_Manager" runat="server" />
    <asp:HiddenField ID="hdn_Emp_Manager" runat="server" />
    <asp:HiddenField ID="hdn_Status" runat="server" />
    <asp:HiddenField ID="hdn_EvaluatorFeedbackAllowed" runat="server" />
    <asp:HiddenField ID="hdnMidEvalId" runat="server" />
    <asp:HiddenField ID="hdnYearEvalId" runat="server" />
    <asp:HiddenField ID="hdnEngagements" runat="server" />

    <div id="divProjectLeads" runat="server" class="card mb-3">
        <div class="card-header">Evaluators and engagements</div>
        <div class="card-body p-0">
            <table class="table table-sm mb-0">
                <thead class="table-light"><tr><th>Evaluator</th><th>Engagement considered</th><th>Involvement</th></tr></thead>
                <tbody>
                <asp:Repeater ID="rptProjectLeads" runat="server">
                    <ItemTemplate><tr><td><%# Eval("Item2") %></td><td><%# Eval("Item3") %></td><td><%# Eval("Item4") %></td></tr></ItemTemplate>
                </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>

    <div class="card mb-3">
        <div class="card-header">Goals</div>
        <div class="card-body p-0">
            <table class="table table-sm mb-0">
                <thead class="table-light"><tr><th>#</th><th>SMART goal</th><th>Importance</th><th>Actions</th><th>Timeline</th><th>Measurement</th><th>Resources</th><th>Mid Year reflection</th><th>Year End reflection</th></tr></thead>
                <tbody>
                <asp:Repeater ID="rptGoals" runat="server">
                    <ItemTemplate><tr><td><%# Eval("GoalNumber") %></td><td><%# Eval("SmartGoalDescription") %></td><td><%# Eval("Importance") %></td><td><%# Eval("Actions") %></td><td><%# Eval("Timeline") %></td><td><%# Eval("Measurement") %></td><td><%# Eval("Resources") %></td><td><%# Eval("MidYearReflection") %></td><td><%# Eval("YearEndReflection") %></td></tr></ItemTemplate>
                </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>

    <div id="divToggleEmployeeRating" runat="server">
    <asp:Repeater ID="rptCategories" runat="server" OnItemDataBound="rptCategories_ItemDataBound">
        <ItemTemplate>
            <div class="card mb-3">
                <div class="card-header fw-bold"><asp:Literal ID="LiteralCategory" runat="server" Text='<%# Eval("Category") %>' /></div>
                <div class="card-body p-0">
                    <table class="table table-bordered mb-0 align-middle">
                        <thead class="table-light">
                            <tr>
                                <th style="width:35%">Question</th>
                                <th>Employee rating</th>
                                <th id="thEmployeeNote" runat="server"><asp:Literal ID="litEmployeeNoteHeader" runat="server" Text="Note" /></th>
                                <th id="thEvaluator" runat="server">Evaluator rating</th>
                                <th id="thManagerNote" runat="server"><asp:Literal ID="litManagerNoteHeader" runat="server" Text="Evaluator Note" /></th>
                                <th id="thMidEmployee" runat="server" visible="false">Mid Year employee rating</th>
                                <th id="thMidEvaluator" runat="server" visible="false">Mid Year evaluator rating</th>
                                <th id="thMidEvaluatorNote" runat="server" visible="false">Mid Year evaluator note</th>
                            </tr>
                        </thead>
                        <tbody>
                        <asp:Repeater ID="rptQuestions" runat="server" OnItemDataBound="rptQuestions_ItemDataBound">
                            <ItemTemplate>
                                <tr>
                                    <td>
                                        <asp:HiddenField ID="hfQuestionId" runat="server" Value='<%# Eval("ID") %>' />
                                        <asp:Literal ID="LiteralQuestion" runat="server" Text='<%# Eval("Question") %>' />
                                    </td>
                                    <td id="tdEmployee" runat="server">
                                        <asp:UpdatePanel ID="upEmployeeRating" runat="server" UpdateMode="Conditional">
                                            <ContentTemplate>
                                                <asp:DropDownList ID="ddlEmployeeRatingMidYear" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlRating_SelectedIndexChanged1" />
                                                <asp:RequiredFieldValidator ID="rfvEmployeeRatingMidYear" runat="server" ControlToValidate="ddlEmployeeRatingMidYear" ValidationGroup="View2Group"
                                                    ErrorMessage="Rating is required." CssClass="text-danger" Display="Dynamic" />
                                            </ContentTemplate>
                                        </asp:UpdatePanel>
                                    </td>
                                    <td id="tdEmployeeNote" runat="server">
                                        <asp:TextBox ID="txtNote" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                                        <asp:RequiredFieldValidator ID="rfvNote" runat="server" ControlToValidate="txtNote" Enabled="false"
                                            ErrorMessage="Note is required." CssClass="text-danger" Display="Dynamic" />
                                    </td>
                                    <td id="tdEvaluator" runat="server">
                                        <asp:UpdatePanel ID="upEvaluatorRating" runat="server" UpdateMode="Conditional">
                                            <ContentTemplate>
                                                <asp:DropDownList ID="ddlEvaluatorRatingMidYear" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlRatingEvaluator_SelectedIndexChanged" />
                                                <asp:RequiredFieldValidator ID="rfvEvaluatorRatingMidYear" runat="server" ControlToValidate="ddlEvaluatorRatingMidYear"
                                                    ErrorMessage="Rating is required." CssClass="text-danger" Display="Dynamic" />
                                            </ContentTemplate>
                                        </asp:UpdatePanel>
                                    </td>
                                    <td id="tdManagerNote" runat="server">
                                        <asp:TextBox ID="txtManagerNote" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                                        <asp:RequiredFieldValidator ID="rfvManagerNote" runat="server" ControlToValidate="txtManagerNote" Enabled="false"
                                            ErrorMessage="Note is required." CssClass="text-danger" Display="Dynamic" />
                                    </td>
                                    <td id="tdMidEmployee" runat="server" visible="false"><asp:Label ID="lblMidEmployeeRating" runat="server" /></td>
                                    <td id="tdMidEvaluator" runat="server" visible="false"><asp:Label ID="lblMidEvaluatorRating" runat="server" /></td>
                                    <td id="tdMidEvaluatorNote" runat="server" visible="false"><asp:TextBox ID="txtMidEvaluatorNote" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" ReadOnly="true" /></td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                        </tbody>
                    </table>
                </div>
            </div>
        </ItemTemplate>
    </asp:Repeater>
    </div>

    <div class="d-flex gap-2 mb-4">
        <div id="btnManagerdiv" runat="server" visible="false">
            <asp:Button ID="btnManagerSave" runat="server" Text="Save" CssClass="btn btn-secondary" CommandArgument="Save" CausesValidation="false" OnClick="btnManager_Click" />
            <asp:Button ID="btnManager" runat="server" Text="Submit" CssClass="btn btn-primary" CommandArgument="Submitted" CausesValidation="true" OnClick="btnManager_Click" />
        </div>
        <div id="btnHRdiv" runat="server" visible="false">
            <asp:Button ID="btnHr" runat="server" Text="Forward to line manager" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnHr_Click" />
        </div>
        <div id="btndiv" runat="server">
            <asp:Button ID="btnSave" runat="server" Text="Save draft" CssClass="btn btn-secondary" CommandArgument="Draft" CausesValidation="false" OnClick="btnSubmit_Click" />
            <asp:Button ID="btnSubmit" runat="server" Text="Submit" CssClass="btn btn-primary" CommandArgument="Submit" ValidationGroup="View2Group" OnClick="btnSubmit_Click" />
        </div>
    </div>
</div>
<script src="/lib/select2/dist/js/select2.min.js"></script>
<script type="text/javascript">
    // Mono's validation script has no ValidatorEnable, which the code-behind's startup scripts call.
    if (typeof window.ValidatorEnable !== 'function') {
        window.ValidatorEnable = function (val, enable) {
            if (!val) return;
            val._enabled = !!enable;
            val.enabled = enable ? "True" : "False";
            if (typeof val.evaluationfunction === 'string') val.evaluationfunction = window[val.evaluationfunction];
            if (window.Page_Validators && window.Page_Validators.indexOf(val) < 0) window.Page_Validators.push(val);
            if (!enable && window.ValidatorUpdateDisplay) window.ValidatorUpdateDisplay(val, true);
        };
    }
    function validateReviewPeriod(sender, args) {
        args.IsValid = document.getElementById('<%= rbMidYear.ClientID %>').checked || document.getElementById('<%= rbYearEnd.ClientID %>').checked;
    }
    function validateEngagementsMid(sender, args) {
        var lb = document.getElementById('<%= lstEngagementsConsideredClient.ClientID %>');
        args.IsValid = !lb || lb.disabled || ($(lb).val() || []).length > 0;
    }
    $(function () {
        if ($.fn.select2) { $('.select2-multi').each(function () { $(this).select2({ width: '100%' }); }); }
    });
</script>
</asp:Content>
