namespace ElreDor.UserProfile
{
    public partial class UserProfile
    {
        protected global::System.Web.UI.WebControls.TextBox txtPreferredName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFullName;
        protected global::System.Web.UI.WebControls.TextBox txtFullName;
        protected global::System.Web.UI.WebControls.DropDownList ddlJobTitle;
        protected global::System.Web.UI.WebControls.DropDownList ddlEmploymentType;
        protected global::System.Web.UI.WebControls.TextBox txtWorkingHours;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator revWorkingHours;
        protected global::System.Web.UI.WebControls.RangeValidator rvWorkingHours;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEmail;
        protected global::System.Web.UI.WebControls.RegularExpressionValidator revEmail;
        protected global::System.Web.UI.WebControls.TextBox txtBusinessContact;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvBusinessContact;
        protected global::System.Web.UI.WebControls.TextBox txtMobileContact;
        protected global::System.Web.UI.WebControls.Label lblLocation;
        protected global::System.Web.UI.WebControls.DropDownList ddlLocation;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvLocation;
        protected global::System.Web.UI.WebControls.Label lblManagerDisplay;
        protected global::System.Web.UI.WebControls.ListBox ddlManager;
        protected global::System.Web.UI.WebControls.HiddenField hfManagerIds;
        protected global::System.Web.UI.WebControls.Label lblFullTimeHireDate;
        protected global::System.Web.UI.WebControls.TextBox txtFullTimeHireDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFullTimeHireDate;
        protected global::System.Web.UI.WebControls.Label lblLastPromotionDate;
        protected global::System.Web.UI.WebControls.TextBox txtLastPromotionDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvLastPromotionDate;
        protected global::System.Web.UI.WebControls.HiddenField hfHasSecurityAnswer;
        protected global::System.Web.UI.WebControls.HiddenField hfSecurityQuestion1;
        protected global::System.Web.UI.WebControls.HiddenField hfSecurityQuestion2;
        protected global::System.Web.UI.WebControls.HiddenField hfSecurityQuestion3;
        protected global::System.Web.UI.WebControls.Label lblSecurityQuestion1;
        protected global::System.Web.UI.WebControls.TextBox txtSecurityAnswer1;
        protected global::System.Web.UI.WebControls.Label lblSecurityQuestion2;
        protected global::System.Web.UI.WebControls.TextBox txtSecurityAnswer2;
        protected global::System.Web.UI.WebControls.Label lblSecurityQuestion3;
        protected global::System.Web.UI.WebControls.TextBox txtSecurityAnswer3;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
