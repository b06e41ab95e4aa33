namespace ElreDor.Evaluation
{
    public partial class AddUpdateEmployeeGoals
    {
        protected global::System.Web.UI.WebControls.Label lblEmployeeName;
        protected global::System.Web.UI.WebControls.TextBox txtEmployeeName;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divEvaluatorName;
        protected global::System.Web.UI.WebControls.Label lblEvaluatorName;
        protected global::System.Web.UI.WebControls.HiddenField hfIsViewMode;
        protected global::System.Web.UI.WebControls.HiddenField hfRejectedForSelectedManager;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedManagerIds;
        protected global::System.Web.UI.WebControls.ListBox ddlManager;
        protected global::System.Web.UI.WebControls.CustomValidator cvManager;
        protected global::System.Web.UI.WebControls.Label lblPosition;
        protected global::System.Web.UI.WebControls.TextBox txtPosition;
        protected global::System.Web.UI.WebControls.Label lblFullTimeHireDate;
        protected global::System.Web.UI.WebControls.TextBox txtFullTimeHireDate;
        protected global::System.Web.UI.WebControls.Label lblLastPromotionDate;
        protected global::System.Web.UI.WebControls.TextBox txtLastPromotionDate;
        protected global::System.Web.UI.WebControls.Label lblDateOfReview;
        protected global::System.Web.UI.WebControls.DropDownList ddlReviewYear;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divBox;
        protected global::System.Web.UI.WebControls.HiddenField hfSelectedManagerId;
        protected global::System.Web.UI.WebControls.Repeater rptManagers;
        protected global::System.Web.UI.WebControls.HiddenField hfActiveGoal;
        protected global::System.Web.UI.WebControls.Repeater rptGoalTabs;
        protected global::System.Web.UI.WebControls.LinkButton btnAddGoal;
        protected global::System.Web.UI.WebControls.Repeater rptGoals;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnUpdate;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.Button btnSaveSelfMidYear;
        protected global::System.Web.UI.WebControls.Button btnSubmitSelfMidYear;
        protected global::System.Web.UI.WebControls.Button btnSaveSelfYearEnd;
        protected global::System.Web.UI.WebControls.Button btnSubmitSelfYearEnd;
        protected global::System.Web.UI.WebControls.HiddenField hfAllowSelfMidYear;
        protected global::System.Web.UI.WebControls.HiddenField hfAllowSelfYearEnd;
    }
}
