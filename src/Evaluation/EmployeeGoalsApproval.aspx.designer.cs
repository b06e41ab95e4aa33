namespace ElreDor.Evaluation
{
    public partial class EmployeeGoalsApproval
    {
        protected global::System.Web.UI.WebControls.Label lblEmployeeName;
        protected global::System.Web.UI.WebControls.TextBox txtEmployeeName;
        protected global::System.Web.UI.WebControls.HiddenField hdnEmail;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divEvaluatorName;
        protected global::System.Web.UI.WebControls.Label lblEvaluatorName;
        protected global::System.Web.UI.WebControls.HiddenField hfIsViewMode;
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
        protected global::System.Web.UI.WebControls.HiddenField hfActiveGoal;
        protected global::System.Web.UI.WebControls.Repeater rptGoalTabs;
        protected global::System.Web.UI.WebControls.Repeater rptGoals;
        protected global::System.Web.UI.WebControls.Button btnSaveEvaluation;
        protected global::System.Web.UI.WebControls.Button btnSubmitEvaluation;
        protected global::System.Web.UI.WebControls.Button btnApprove;
        protected global::System.Web.UI.WebControls.Button btnReject;
        protected global::System.Web.UI.WebControls.TextBox txtRejectionComment;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvRejectionComment;
        protected global::System.Web.UI.WebControls.Button btnConfirmReject;
    }
}
