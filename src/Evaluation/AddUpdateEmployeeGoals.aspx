<%@ Page Title="Goals" Language="C#" AutoEventWireup="true" CodeBehind="AddUpdateEmployeeGoals.aspx.cs" Inherits="ElreDor.Evaluation.AddUpdateEmployeeGoals" MasterPageFile="~/SiteMaster.Master" MaintainScrollPositionOnPostback="true" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<link href="/lib/select2/dist/css/select2.min.css" rel="stylesheet" />
<div class="container-fluid py-3">
    <h4 class="mb-3">Goals</h4>
    <div class="card mb-3"><div class="card-body">
        <div class="row g-3">
            <div class="col-md-4">
                <asp:Label ID="lblEmployeeName" runat="server" Text="Employee name" CssClass="form-label" AssociatedControlID="txtEmployeeName" />
                <asp:TextBox ID="txtEmployeeName" runat="server" CssClass="form-control" ReadOnly="true" />
            </div>
            <div class="col-md-4" id="divEvaluatorName" runat="server">
                <asp:Label ID="lblEvaluatorName" runat="server" Text="Evaluator(s)" CssClass="form-label" AssociatedControlID="ddlManager" />
                <asp:HiddenField ID="hfIsViewMode" runat="server" />
                <asp:HiddenField ID="hfRejectedForSelectedManager" runat="server" />
                <asp:HiddenField ID="hfSelectedManagerIds" runat="server" />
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
                <asp:DropDownList ID="ddlReviewYear" runat="server" CssClass="form-select" AutoPostBack="true" OnSelectedIndexChanged="ddlReviewYear_SelectedIndexChanged" />
            </div>
        </div>
    </div></div>
    <div id="divBox" runat="server" class="card mb-3">
        <div class="card-header">Evaluators</div>
        <div class="card-body">
            <asp:HiddenField ID="hfSelectedManagerId" runat="server" />
            <div class="accordion" id="accordionManagers">
            <asp:Repeater ID="rptManagers" runat="server" OnItemDataBound="rptManagers_ItemDataBound" OnItemCommand="rptManagers_ItemCommand">
                <ItemTemplate>
                    <div class="accordion-item">
                        <h2 class="accordion-header">
                            <asp:LinkButton ID="btnSelectManager" runat="server" CssClass="accordion-button collapsed" CausesValidation="false" CommandName="SelectManager" CommandArgument='<%# Eval("ManagerId") %>'
                                data-target='<%# "#mgr" + Eval("ManagerId") %>' data-managerid='<%# Eval("ManagerId") %>'><%# Eval("ManagerName") %></asp:LinkButton>
                        </h2>
                        <div id='mgr<%# Eval("ManagerId") %>' class="accordion-collapse collapse"><div class="accordion-body p-0">
                            <table class="table table-sm mb-0"><thead class="table-light"><tr><th>Goal</th><th>SMART goal</th><th>Success factor</th><th>Mid Year rating</th><th>Mid Year comment</th><th>Year End rating</th><th>Year End comment</th><th>Status</th><th>Rejection comment</th></tr></thead><tbody>
                            <asp:Repeater ID="rptGoals" runat="server">
                                <ItemTemplate><tr><td><%# Eval("GoalNumber") %></td><td><%# Eval("SmartGoalDescription") %></td><td><%# Eval("SuccessFactor") %></td><td><%# Eval("MidYearRating") %></td><td><%# Eval("MidYearDescription") %></td><td><%# Eval("YearEndRating") %></td><td><%# Eval("YearEndDescription") %></td><td><%# Eval("ApprovalStatus") %></td><td><%# Eval("RejectionComment") %></td></tr></ItemTemplate>
                            </asp:Repeater>
                            </tbody></table>
                        </div></div>
                    </div>
                </ItemTemplate>
            </asp:Repeater>
            </div>
        </div>
    </div>
    <asp:HiddenField ID="hfActiveGoal" runat="server" />
    <ul class="nav nav-tabs" id="settingsTabs" role="tablist">
        <asp:Repeater ID="rptGoalTabs" runat="server">
            <ItemTemplate>
                <li class="nav-item"><a class="nav-link<%# Container.ItemIndex == 0 ? " active" : "" %>" data-bs-toggle="tab" data-goal='<%# Eval("GoalNumber") %>' href='#goal<%# Eval("GoalNumber") %>'>Goal <%# Eval("GoalNumber") %></a></li>
            </ItemTemplate>
        </asp:Repeater>
        <li class="nav-item ms-auto"><asp:LinkButton ID="btnAddGoal" runat="server" CssClass="nav-link" CausesValidation="false" OnClick="btnAddGoal_Click">+ Add goal</asp:LinkButton></li>
    </ul>
    <div class="tab-content border border-top-0 p-3 mb-3">
        <asp:Repeater ID="rptGoals" runat="server" OnItemDataBound="rptGoals_ItemDataBound">
            <ItemTemplate>
                <div class="tab-pane fade goal-card<%# Container.ItemIndex == 0 ? " show active" : "" %>" id='goal<%# Eval("GoalNumber") %>'>
                    <asp:HiddenField ID="hfGoalNumber" runat="server" Value='<%# Eval("GoalNumber") %>' />
                    <asp:HiddenField ID="hfParentEmployeeGoalId" runat="server" Value='<%# Eval("ParentEmployeeGoalId") %>' />
                    <div class="row g-3">
                    <div class="col-md-6">
                        <label class="form-label">Success factor</label>
                        <asp:DropDownList ID="ddlSuccessFactor" runat="server" CssClass="form-select" />
                        <asp:RequiredFieldValidator ID="rfvddlSuccessFactor" runat="server" ControlToValidate="ddlSuccessFactor" ValidationGroup='<%# "Goal" + Eval("GoalNumber") %>' ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">SMART goal</label>
                        <asp:TextBox ID="txtSmartGoal" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                        <asp:RequiredFieldValidator ID="rfvtxtSmartGoal" runat="server" ControlToValidate="txtSmartGoal" ValidationGroup='<%# "Goal" + Eval("GoalNumber") %>' ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Why is it important?</label>
                        <asp:TextBox ID="txtImportance" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                        <asp:RequiredFieldValidator ID="rfvtxtImportance" runat="server" ControlToValidate="txtImportance" ValidationGroup='<%# "Goal" + Eval("GoalNumber") %>' ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Actions</label>
                        <asp:TextBox ID="txtActions" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                        <asp:RequiredFieldValidator ID="rfvtxtActions" runat="server" ControlToValidate="txtActions" ValidationGroup='<%# "Goal" + Eval("GoalNumber") %>' ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Timeline</label>
                        <asp:TextBox ID="txtTimeline" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                        <asp:RequiredFieldValidator ID="rfvtxtTimeline" runat="server" ControlToValidate="txtTimeline" ValidationGroup='<%# "Goal" + Eval("GoalNumber") %>' ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Measurement</label>
                        <asp:TextBox ID="txtMeasurement" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                        <asp:RequiredFieldValidator ID="rfvtxtMeasurement" runat="server" ControlToValidate="txtMeasurement" ValidationGroup='<%# "Goal" + Eval("GoalNumber") %>' ErrorMessage="Required." CssClass="text-danger" Display="Dynamic" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Resources</label>
                        <asp:TextBox ID="txtResources" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Mid Year rating</label>
                        <asp:DropDownList ID="ddlMidYearRating" runat="server" CssClass="form-select" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Mid Year reflection</label>
                        <asp:TextBox ID="txtMidReflection" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Year End rating</label>
                        <asp:DropDownList ID="ddlYearEndRating" runat="server" CssClass="form-select" />
                    </div>
                    <div class="col-md-6">
                        <label class="form-label">Year End reflection</label>
                        <asp:TextBox ID="txtYearReflection" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" />
                    </div>
                    </div>
                    <asp:Panel ID="pnlRatingsSection" runat="server" CssClass="mt-3 border-top pt-3 self-ratings" Visible="false">
                        <h6>My ratings</h6>
                        <div class="row g-3">
                            <asp:Panel ID="pnlSelfMidYear" runat="server" CssClass="col-md-6">
                                <label class="form-label">My Mid Year rating</label>
                                <asp:DropDownList ID="ddlSelfMidYearRating" runat="server" CssClass="form-select mb-1" />
                                <asp:TextBox ID="txtSelfMidYearComment" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" placeholder="Comment" />
                            </asp:Panel>
                            <asp:Panel ID="pnlSelfYearEnd" runat="server" CssClass="col-md-6">
                                <label class="form-label">My Year End rating</label>
                                <asp:DropDownList ID="ddlSelfYearEndRating" runat="server" CssClass="form-select mb-1" />
                                <asp:TextBox ID="txtSelfYearEndComment" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2" placeholder="Comment" />
                            </asp:Panel>
                        </div>
                    </asp:Panel>
                    <div class="mt-2 text-end"><asp:LinkButton ID="btnDeleteGoal" runat="server" CssClass="btn btn-sm btn-outline-danger" CausesValidation="false" CommandArgument='<%# Eval("GoalNumber") %>' OnClick="btnDeleteGoal_Click" OnClientClick="return confirm('Delete this goal?');"
                        Visible='<%# CanDeleteGoal(Eval("GoalNumber"), Eval("ApprovalStatus")) %>'>Delete goal</asp:LinkButton></div>
                </div>
            </ItemTemplate>
        </asp:Repeater>
    </div>
    <div class="d-flex flex-wrap gap-2 mb-4">
        <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-secondary" CausesValidation="false" OnClick="btnSave_Click" OnClientClick="syncManagerIds();" />
        <asp:Button ID="btnUpdate" runat="server" Visible="false" Text="Update and resubmit" CssClass="btn btn-warning" CausesValidation="false" OnClick="btnSave_Click" OnClientClick="syncManagerIds();" />
        <asp:Button ID="btnSubmit" runat="server" Text="Submit" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSave_Click" OnClientClick="syncManagerIds();" />
        <asp:Button ID="btnSaveSelfMidYear" runat="server" Visible="false" Text="Save Mid Year rating" CssClass="btn btn-secondary" CausesValidation="false" OnClick="btnSaveSelfMidYear_Click" />
        <asp:Button ID="btnSubmitSelfMidYear" runat="server" Visible="false" Text="Submit Mid Year rating" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSubmitSelfMidYear_Click" />
        <asp:Button ID="btnSaveSelfYearEnd" runat="server" Visible="false" Text="Save Year End rating" CssClass="btn btn-secondary" CausesValidation="false" OnClick="btnSaveSelfYearEnd_Click" />
        <asp:Button ID="btnSubmitSelfYearEnd" runat="server" Visible="false" Text="Submit Year End rating" CssClass="btn btn-primary" CausesValidation="false" OnClick="btnSubmitSelfYearEnd_Click" />
    </div>
    <asp:HiddenField ID="hfAllowSelfMidYear" runat="server" />
    <asp:HiddenField ID="hfAllowSelfYearEnd" runat="server" />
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
        // A set its evaluator sent back stays editable for the update and resubmit.
        if (document.getElementById('<%= hfIsViewMode.ClientID %>').value === '1' && document.getElementById('<%= hfRejectedForSelectedManager.ClientID %>').value !== '1') {
            $('.tab-content :input').not('[type=hidden]').not('.self-ratings :input').prop('disabled', true);
        }
    });
    function initManagerSelect2() { if ($.fn.select2) { var $d = $('#<%= ddlManager.ClientID %>'); if (!$d.hasClass('select2-hidden-accessible')) $d.select2({ width: '100%' }); } }
    function syncManagerSelect2() { var $d = $('#<%= ddlManager.ClientID %>'); if ($d.hasClass('select2-hidden-accessible')) $d.trigger('change.select2'); syncManagerIds(); }
    function syncManagerIds() { var v = $('#<%= ddlManager.ClientID %>').val() || []; document.getElementById('<%= hfSelectedManagerIds.ClientID %>').value = v.join(','); }
    $(function () { initManagerSelect2(); $('#<%= ddlManager.ClientID %>').on('change', syncManagerIds); });
</script>
</asp:Content>
