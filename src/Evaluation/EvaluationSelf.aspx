<%@ Page Title="Evaluation" Language="C#" AutoEventWireup="true" CodeBehind="EvaluationSelf.aspx.cs" Inherits="ElreDor.Evaluation.EvaluationSelf" MasterPageFile="~/SiteMaster.Master" MaintainScrollPositionOnPostback="true" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <div id="loader" style="display:none"></div>
    <h4 class="mb-3"><asp:Label ID="lbHeading" runat="server" Text="Employee Evaluation" /></h4>
    <div class="card mb-3"><div class="card-body">
        <div class="row g-3">
            <div class="col-md-4">
                <asp:Label ID="lblEmployeeName" runat="server" Text="Employee name" CssClass="form-label" AssociatedControlID="txtEmployeeName" />
                <asp:TextBox ID="txtEmployeeName" runat="server" CssClass="form-control" ReadOnly="true" />
                <asp:RequiredFieldValidator ID="rfvEmployeeName" runat="server" ControlToValidate="txtEmployeeName" ValidationGroup="View2Group" ErrorMessage="Employee name is required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4" id="divEvaluatorName" runat="server">
                <asp:Label ID="lblEvaluatorName" runat="server" Text="Evaluator" CssClass="form-label" AssociatedControlID="ddlEvaluator" />
                <asp:DropDownList ID="ddlEvaluator" runat="server" CssClass="form-select" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblPosition" runat="server" Text="Position" CssClass="form-label" AssociatedControlID="ddlPositions" />
                <asp:DropDownList ID="ddlPositions" runat="server" CssClass="form-select" OnSelectedIndexChanged="ddlPositions_SelectedIndexChanged" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblReviewPeriod" runat="server" Text="Review period" CssClass="form-label d-block" />
                <asp:RadioButton ID="rbMidYear" runat="server" GroupName="ReviewPeriod" Text="Mid Year" CssClass="me-3" />
                <asp:RadioButton ID="rbYearEnd" runat="server" GroupName="ReviewPeriod" Text="Year End" />
                <asp:CustomValidator ID="cvReviewPeriod" runat="server" ClientValidationFunction="validateReviewPeriod" ValidationGroup="View2Group"
                    ErrorMessage="Please select a review period." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblFullTimeHireDate" runat="server" Text="Full-time hire date" CssClass="form-label" AssociatedControlID="txtFullTimeHireDate" />
                <asp:TextBox ID="txtFullTimeHireDate" runat="server" CssClass="form-control" />
                <asp:RequiredFieldValidator ID="rfvFullTimeHireDate" runat="server" ControlToValidate="txtFullTimeHireDate" ValidationGroup="View2Group" ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblLastPromotionDate" runat="server" Text="Last promotion date" CssClass="form-label" AssociatedControlID="txtLastPromotionDate" />
                <asp:TextBox ID="txtLastPromotionDate" runat="server" CssClass="form-control" />
                <asp:RequiredFieldValidator ID="rfvLastPromotionDate" runat="server" ControlToValidate="txtLastPromotionDate" ValidationGroup="View2Group" ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblHoursWorked" runat="server" Text="Hours worked (Mid Year / Year End)" CssClass="form-label" />
                <div class="d-flex gap-2">
                    <asp:TextBox ID="txtHoursWorkedMidYear" runat="server" CssClass="form-control" />
                    <asp:TextBox ID="txtHoursWorkedYearEnd" runat="server" CssClass="form-control" />
                </div>
                <asp:RequiredFieldValidator ID="rfvHoursWorked" runat="server" ControlToValidate="txtHoursWorkedMidYear" ValidationGroup="ManagerGroup" ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtHoursWorkedYearEnd" ValidationGroup="ManagerGroup" ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblDateOfReview" runat="server" Text="Date of review" CssClass="form-label" AssociatedControlID="txtDateOfReview" />
                <asp:TextBox ID="txtDateOfReview" runat="server" CssClass="form-control date-picker" />
                <asp:RequiredFieldValidator ID="rfvDateOfReview" runat="server" ControlToValidate="txtDateOfReview" ValidationGroup="ManagerGroup" ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblChargeabilityGoal" runat="server" Text="Chargeability goal" CssClass="form-label" AssociatedControlID="txtChargeabilityGoal" />
                <asp:TextBox ID="txtChargeabilityGoal" runat="server" CssClass="form-control" />
                <asp:RequiredFieldValidator ID="rfvChargeabilityGoal" runat="server" ControlToValidate="txtChargeabilityGoal" ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
            </div>
            <div class="col-md-4">
                <asp:Label ID="lblActualChargeability" runat="server" Text="Actual chargeability" CssClass="form-label" AssociatedControlID="txtActualChargeability" />
                <asp:TextBox ID="txtActualChargeability" runat="server" CssClass="form-control" />
                <asp:RequiredFieldValidator ID="rfvActualChargeability" runat="server" ControlToValidate="txtActualChargeability" ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
            </div>
        </div>
    </div></div>

    <asp:HiddenField ID="hdn_Employee" runat="server" />
    <asp:HiddenField ID="hdn_Manager" runat="server" />
    <asp:HiddenField ID="hdn_Emp_Manager" runat="server" />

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

    <asp:Repeater ID="rptCategories" runat="server" OnItemDataBound="rptCategories_ItemDataBound">
        <ItemTemplate>
            <div class="card mb-3">
                <div class="card-header fw-bold"><asp:Literal ID="LiteralCategory" runat="server" Text='<%# Eval("Category") %>' /></div>
                <div class="card-body p-0">
                    <table class="table table-bordered mb-0 align-middle">
                        <thead class="table-light">
                            <tr>
                                <th style="width:35%">Question</th>
                                <th id="thEmployee" runat="server">Employee rating (Mid Year / Year End)</th>
                                <th>Evaluator rating (Mid Year / Year End)</th>
                                <th id="thNote" runat="server">Note</th>
                            </tr>
                        </thead>
                        <tbody>
                        <asp:Repeater ID="rptQuestions" runat="server" OnItemDataBound="rptQuestions_ItemDataBound">
                            <ItemTemplate>
                                <tr>
                                    <td><asp:Literal ID="LiteralQuestion" runat="server" Text='<%# Eval("Question") %>' /></td>
                                    <td id="tdEmployee" runat="server">
                                        <asp:UpdatePanel ID="upEmployeeRating" runat="server" UpdateMode="Conditional">
                                            <ContentTemplate>
                                                <asp:DropDownList ID="ddlEmployeeRatingMidYear" runat="server" CssClass="form-select mb-1" AutoPostBack="true" OnSelectedIndexChanged="ddlRating_SelectedIndexChanged1" />
                                                <asp:RequiredFieldValidator ID="rfvEmployeeRatingMidYear" runat="server" ControlToValidate="ddlEmployeeRatingMidYear" ValidationGroup="View2Group"
                                                    ErrorMessage="Rating is required." CssClass="text-danger" Display="Dynamic" />
                                                <asp:DropDownList ID="ddlEmployeeRatingYear" runat="server" CssClass="form-select" />
                                            </ContentTemplate>
                                        </asp:UpdatePanel>
                                    </td>
                                    <td id="tdEvaluator" runat="server">
                                        <asp:UpdatePanel ID="upEvaluatorRating" runat="server" UpdateMode="Conditional">
                                            <ContentTemplate>
                                                <asp:DropDownList ID="ddlEvaluatorRatingMidYear" runat="server" CssClass="form-select mb-1" AutoPostBack="true" OnSelectedIndexChanged="ddlRatingEvaluator_SelectedIndexChanged1" />
                                                <asp:RequiredFieldValidator ID="rfvEvaluatorRatingMidYear" runat="server" ControlToValidate="ddlEvaluatorRatingMidYear" ValidationGroup="ManagerGroup"
                                                    ErrorMessage="Rating is required." CssClass="text-danger" Display="Dynamic" />
                                                <asp:DropDownList ID="ddlEvaluatorRatingYear" runat="server" CssClass="form-select" />
                                            </ContentTemplate>
                                        </asp:UpdatePanel>
                                    </td>
                                    <td id="tdNote" runat="server">
                                        <asp:TextBox ID="txtNote" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                                        <asp:RequiredFieldValidator ID="rfvNote" runat="server" ControlToValidate="txtNote" Enabled="false" ValidationGroup="ManagerGroup"
                                            ErrorMessage="Note is required." CssClass="text-danger" Display="Dynamic" />
                                    </td>
                                </tr>
                            </ItemTemplate>
                        </asp:Repeater>
                        </tbody>
                    </table>
                </div>
            </div>
        </ItemTemplate>
    </asp:Repeater>

    <div class="d-flex gap-2 mb-4">
        <div id="btnManagerdiv" runat="server" visible="false">
            <asp:Button ID="btnManager" runat="server" Text="Submit" CssClass="btn btn-primary" ValidationGroup="ManagerGroup" OnClick="btnManager_Click" />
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
</script>
</asp:Content>
