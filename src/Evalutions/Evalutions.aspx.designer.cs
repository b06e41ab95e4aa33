namespace ElreDor.Evalutions
{
    public partial class Evalutions
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlEmployeeName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEmployeeName;
        protected global::System.Web.UI.WebControls.DropDownList ddlCategory;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvCategory;
        protected global::System.Web.UI.WebControls.DropDownList ddlQuestion;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvQuestion;
        protected global::System.Web.UI.WebControls.TextBox txtEmployeeRatingMidYear;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEmployeeRatingMidYear;
        protected global::System.Web.UI.WebControls.RangeValidator rvEmployeeRatingMidYear;
        protected global::System.Web.UI.WebControls.TextBox txtEvaluatorRatingMidYear;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEvaluatorRatingMidYear;
        protected global::System.Web.UI.WebControls.RangeValidator rvEvaluatorRatingMidYear;
        protected global::System.Web.UI.WebControls.TextBox txtEmployeeRatingYearEnd;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEmployeeRatingYearEnd;
        protected global::System.Web.UI.WebControls.RangeValidator rvEmployeeRatingYearEnd;
        protected global::System.Web.UI.WebControls.TextBox txtEvaluatorRatingYearEnd;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEvaluatorRatingYearEnd;
        protected global::System.Web.UI.WebControls.RangeValidator rvEvaluatorRatingYearEnd;
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
