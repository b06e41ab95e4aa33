namespace ElreDor.Services
{
    public partial class CheckList
    {
        protected global::System.Web.UI.WebControls.DropDownList ddlServices;
        protected global::System.Web.UI.WebControls.DropDownList ddlsubServices;
        protected global::System.Web.UI.WebControls.Button btnAddContact;
        protected global::System.Web.UI.WebControls.TextBox txtContactName;
        protected global::System.Web.UI.WebControls.DropDownList ddlPrioritylevel;
    }
}
