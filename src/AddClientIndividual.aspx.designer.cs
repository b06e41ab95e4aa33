namespace ElreDor
{
    public partial class AddClientIndividual
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl DivError;
        protected global::System.Web.UI.WebControls.MultiView MultiView1;
        protected global::System.Web.UI.WebControls.TextBox txtFirstName;
        protected global::System.Web.UI.WebControls.TextBox txtLastName;
        protected global::System.Web.UI.WebControls.TextBox txtSignedDate;
        protected global::System.Web.UI.WebControls.TextBox txtTaxNumber;
        protected global::System.Web.UI.WebControls.DropDownList ddlCode;
        protected global::System.Web.UI.WebControls.TextBox txtPhone;
        protected global::System.Web.UI.WebControls.TextBox txtTag;
        protected global::System.Web.UI.WebControls.TextBox txtClientNameTimesheet;
        protected global::System.Web.UI.WebControls.TextBox txtDOB;
        protected global::System.Web.UI.WebControls.TextBox txtEmail;
        protected global::System.Web.UI.WebControls.TextBox txtNotes;
        protected global::System.Web.UI.WebControls.TextBox txtAccountNumber;
        protected global::System.Web.UI.WebControls.TextBox txtLocator;
        protected global::System.Web.UI.WebControls.DropDownList ddlCountry;
        protected global::System.Web.UI.WebControls.DropDownList ddlStateHQ;
        protected global::System.Web.UI.WebControls.DropDownList ddlLifecycleStage;
        protected global::System.Web.UI.WebControls.DropDownList ddLevel;
        protected global::System.Web.UI.WebControls.Repeater rptContacts;
        protected global::System.Web.UI.WebControls.Repeater rptPortalDetails;
        protected global::System.Web.UI.WebControls.HiddenField hdnPortalDetailsJson;
        protected global::System.Web.UI.WebControls.HiddenField hdnEditPortalIndex;
        protected global::System.Web.UI.WebControls.HiddenField hdnMdlPortalID;
        protected global::System.Web.UI.WebControls.HiddenField hdnMdlPortalName;
        protected global::System.Web.UI.WebControls.HiddenField hdnMdlPortalUserName;
        protected global::System.Web.UI.WebControls.HiddenField hdnMdlPortalPassword;
        protected global::System.Web.UI.WebControls.HiddenField hdnMdlPortalLink;
        protected global::System.Web.UI.WebControls.HiddenField hdnMdlPortalIsActive;
        protected global::ElreDor.Stubs.MultiFileUpload FileUpload1;
        protected global::System.Web.UI.WebControls.Repeater Rpt_Files;
        protected global::System.Web.UI.WebControls.DropDownList ddlMailingCountry;
        protected global::System.Web.UI.WebControls.TextBox txtMailingAddress1;
        protected global::System.Web.UI.WebControls.TextBox txtMailingAddress2;
        protected global::System.Web.UI.WebControls.TextBox txtMailingCity;
        protected global::System.Web.UI.WebControls.DropDownList ddlMailingState;
        protected global::System.Web.UI.WebControls.TextBox txtMailingZip;
        protected global::System.Web.UI.WebControls.TextBox txtMailingPostalCode;
        protected global::System.Web.UI.WebControls.TextBox txtMailingProvince;
        protected global::System.Web.UI.WebControls.CheckBox cbSameAsMailing;
        protected global::System.Web.UI.WebControls.DropDownList ddlPermanentCountry;
        protected global::System.Web.UI.WebControls.TextBox txtPermanentAddress1;
        protected global::System.Web.UI.WebControls.TextBox txtPermanentAddress2;
        protected global::System.Web.UI.WebControls.TextBox txtPermanentCity;
        protected global::System.Web.UI.WebControls.DropDownList ddlPermanentState;
        protected global::System.Web.UI.WebControls.TextBox txtPermanentZip;
        protected global::System.Web.UI.WebControls.TextBox txtPermanentPostalCode;
        protected global::System.Web.UI.WebControls.TextBox txtPermanentProvince;
    }
}
