namespace ElreDor.Evaluation
{
    public partial class EvaluationSelf
    {
        protected global::System.Web.UI.WebControls.Label lbHeading;
        protected global::System.Web.UI.WebControls.Label lblEmployeeName;
        protected global::System.Web.UI.WebControls.TextBox txtEmployeeName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEmployeeName;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divEvaluatorName;
        protected global::System.Web.UI.WebControls.Label lblEvaluatorName;
        protected global::System.Web.UI.WebControls.DropDownList ddlEvaluator;
        protected global::System.Web.UI.WebControls.Label lblPosition;
        protected global::System.Web.UI.WebControls.DropDownList ddlPositions;
        protected global::System.Web.UI.WebControls.Label lblReviewPeriod;
        protected global::System.Web.UI.WebControls.RadioButton rbMidYear;
        protected global::System.Web.UI.WebControls.RadioButton rbYearEnd;
        protected global::System.Web.UI.WebControls.CustomValidator cvReviewPeriod;
        protected global::System.Web.UI.WebControls.Label lblFullTimeHireDate;
        protected global::System.Web.UI.WebControls.TextBox txtFullTimeHireDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFullTimeHireDate;
        protected global::System.Web.UI.WebControls.Label lblLastPromotionDate;
        protected global::System.Web.UI.WebControls.TextBox txtLastPromotionDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvLastPromotionDate;
        protected global::System.Web.UI.WebControls.Label lblHoursWorked;
        protected global::System.Web.UI.WebControls.TextBox txtHoursWorkedMidYear;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvHoursWorked;
        protected global::System.Web.UI.WebControls.TextBox txtHoursWorkedYearEnd;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected global::System.Web.UI.WebControls.Label lblDateOfReview;
        protected global::System.Web.UI.WebControls.TextBox txtDateOfReview;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvDateOfReview;
        protected global::System.Web.UI.WebControls.Label lblChargeabilityGoal;
        protected global::System.Web.UI.WebControls.TextBox txtChargeabilityGoal;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvChargeabilityGoal;
        protected global::System.Web.UI.WebControls.Label lblActualChargeability;
        protected global::System.Web.UI.WebControls.TextBox txtActualChargeability;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvActualChargeability;
        protected global::System.Web.UI.WebControls.HiddenField hdn_Employee;
        protected global::System.Web.UI.WebControls.HiddenField hdn_Manager;
        protected global::System.Web.UI.WebControls.HiddenField hdn_Emp_Manager;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divProjectLeads;
        protected global::System.Web.UI.WebControls.Repeater rptProjectLeads;
        protected global::System.Web.UI.WebControls.Repeater rptCategories;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl btnManagerdiv;
        protected global::System.Web.UI.WebControls.Button btnManager;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl btnHRdiv;
        protected global::System.Web.UI.WebControls.Button btnHr;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl btndiv;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
