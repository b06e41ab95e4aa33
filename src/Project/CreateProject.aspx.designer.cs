namespace ElreDor.Project
{
    public partial class CreateProject
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.Label lblProjectName;
        protected global::System.Web.UI.WebControls.DropDownList ddProjectName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvProjectName;
        protected global::System.Web.UI.WebControls.Label lblClient;
        protected global::System.Web.UI.WebControls.DropDownList ddlClient;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvClient;
        protected global::System.Web.UI.WebControls.Label lblLocation;
        protected global::System.Web.UI.WebControls.DropDownList ddlLocation;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvLocation;
        protected global::System.Web.UI.WebControls.Label lblEntity;
        protected global::System.Web.UI.WebControls.DropDownList ddlEntity;
        protected global::System.Web.UI.WebControls.Label lblProjectLead;
        protected global::System.Web.UI.WebControls.DropDownList ddlProjectLead;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvProjectLead;
        protected global::System.Web.UI.WebControls.Label lblLeadDeadline;
        protected global::System.Web.UI.WebControls.TextBox txtLeadDeadline;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator2;
        protected global::System.Web.UI.WebControls.Label lblProjectCoLead;
        protected global::System.Web.UI.WebControls.DropDownList ddlProjectCoLead;
        protected global::System.Web.UI.WebControls.Label lblcoLeadDeadline;
        protected global::System.Web.UI.WebControls.TextBox txtcoLeadDeadline;
        protected global::System.Web.UI.WebControls.Label lblExternalDeadline;
        protected global::System.Web.UI.WebControls.TextBox txtExternalDeadline;
        protected global::System.Web.UI.WebControls.Label lblInternalDeadline;
        protected global::System.Web.UI.WebControls.TextBox txtInternalDeadline;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl FederalTax;
        protected global::System.Web.UI.WebControls.Label lblFederalTaxReturn;
        protected global::System.Web.UI.WebControls.DropDownList ddlFederalTaxReturn;
        protected global::System.Web.UI.WebControls.Label lblDueDate;
        protected global::System.Web.UI.WebControls.TextBox txtDueDate;
        protected global::System.Web.UI.WebControls.Label lblExtension;
        protected global::System.Web.UI.WebControls.CheckBox chkExtension;
        protected global::System.Web.UI.WebControls.Repeater rptServices;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Button btnAddTier;
        protected global::System.Web.UI.WebControls.Repeater TierRepeater;
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
    }
}
