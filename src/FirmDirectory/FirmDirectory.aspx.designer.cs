namespace ElreDor.FirmDirectory
{
    public partial class FirmDirectory
    {
        protected global::System.Web.UI.WebControls.TextBox txtFullName;
        protected global::System.Web.UI.WebControls.TextBox txtPrefered;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFullName;
        protected global::System.Web.UI.WebControls.DropDownList ddlEmploymentType;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEmploymentType;
        protected global::System.Web.UI.WebControls.Label lblWorkingHours;
        protected global::System.Web.UI.WebControls.TextBox txtWorkingHours;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvWorkingHours;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator revWorkingHours;
        protected global::System.Web.UI.WebControls.RangeValidator rvWorkingHours;
        protected global::System.Web.UI.WebControls.DropDownList ddlJobTitle;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEmail;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator revEmail;
        protected global::System.Web.UI.WebControls.TextBox txtBusinessContact;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvBusinessContact;
        protected global::System.Web.UI.WebControls.TextBox txtMobileContact;
        protected global::System.Web.UI.WebControls.Label lblLocation;
        protected global::System.Web.UI.WebControls.DropDownList ddlLocation;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvLocation;
        protected global::System.Web.UI.WebControls.ListBox ddlManager;
        protected global::System.Web.UI.WebControls.Label lblFullTimeHireDate;
        protected global::System.Web.UI.WebControls.TextBox txtFullTimeHireDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFullTimeHireDate;
        protected global::System.Web.UI.WebControls.Label lblLastPromotionDate;
        protected global::System.Web.UI.WebControls.TextBox txtLastPromotionDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvLastPromotionDate;
        protected global::System.Web.UI.WebControls.CheckBox chkExceptionalReimbursement;
        protected global::System.Web.UI.WebControls.CheckBox chkEvaluator;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.HiddenField hfUserId;
    }
}
