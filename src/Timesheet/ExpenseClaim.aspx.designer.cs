namespace ElreDor.Timesheet
{
    public partial class ExpenseClaim
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlEmployee;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;

        protected global::System.Web.UI.WebControls.CheckBox chkIsExpenseByOffice;

        protected global::System.Web.UI.WebControls.Label lblProject;

        protected global::System.Web.UI.WebControls.DropDownList ddlProject;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvProject;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.DropDownList ddlExpenseType;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvExpenseType;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl mileDiv;

        protected global::System.Web.UI.WebControls.Label lblMile;

        protected global::System.Web.UI.WebControls.TextBox txtMile;

        protected global::System.Web.UI.WebControls.Label lblDate;

        protected global::System.Web.UI.WebControls.TextBox TxtDate;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvDate;

        protected global::System.Web.UI.WebControls.Label lblTotalExpenseAmount;

        protected global::System.Web.UI.WebControls.DropDownList ddlCurrency;

        protected global::System.Web.UI.WebControls.TextBox txtTotalExpenseAmount;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvExpenseAmount;

        protected global::System.Web.UI.WebControls.RangeValidator rvExpenseAmount;

        protected global::System.Web.UI.WebControls.Label lblExpenseRecipt;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::ElreDor.Stubs.MultiFileUpload fileUpload;

        protected global::System.Web.UI.WebControls.RequiredFieldValidator cvFileUpload;

        protected global::System.Web.UI.WebControls.Button btnHiddenUpload;

        protected global::System.Web.UI.WebControls.ListView lvUploadedFiles;

        protected global::System.Web.UI.WebControls.Label lblFormType;

        protected global::System.Web.UI.WebControls.TextBox TxtRemarks;

        protected global::System.Web.UI.WebControls.GridView GridViewExpenseFiles;

        protected global::System.Web.UI.WebControls.Button btnSave;

        protected global::System.Web.UI.WebControls.Button btnUpdate;

        protected global::System.Web.UI.WebControls.HiddenField HiddenFieldFileCount;
    }
}
