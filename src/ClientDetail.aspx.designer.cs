namespace ElreDor
{
    public partial class ClientDetail
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientNameLabel;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientIdLabel;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl Span1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl typeField;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl difficultyField;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ssnField;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl taxYearEndField;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl NoClientData;
    }
}
