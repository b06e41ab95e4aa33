namespace ElreDor
{
    public partial class TaxForm
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.Label lblStateName;
        protected global::System.Web.UI.WebControls.DropDownList ddlStateHQ;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvStateHQ;
        protected global::System.Web.UI.WebControls.Label lblEntityType;
        protected global::System.Web.UI.WebControls.DropDownList ddlEntityType;
        protected global::System.Web.UI.WebControls.Label lblFormType;
        protected global::System.Web.UI.WebControls.DropDownList ddlFormType;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFormType;
        protected global::System.Web.UI.WebControls.Label lblFormName;
        protected global::System.Web.UI.WebControls.TextBox txtFormName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvFormName;
        protected global::System.Web.UI.WebControls.Label lblDescription;
        protected global::System.Web.UI.WebControls.TextBox txtDescription;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl EditStateDateDetail;
        protected global::System.Web.UI.WebControls.Label lblDueDate;
        protected global::System.Web.UI.WebControls.TextBox txtDueDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvDueDate1;
        protected global::System.Web.UI.WebControls.Label lblExtendedDueDate;
        protected global::System.Web.UI.WebControls.TextBox txtExtendedDueDate;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvExtendedDueDate1;
        protected global::System.Web.UI.WebControls.Label lblExtendedMonth;
        protected global::System.Web.UI.WebControls.TextBox txtExtendedMonth;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvExtendedMonth1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl AddStateDateDetail;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Button btnAddContact;
        protected global::System.Web.UI.WebControls.Repeater rptDateDetail;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnUpdate;
        protected global::System.Web.UI.WebControls.ValidationSummary ValidationSummary1;
    }
}
