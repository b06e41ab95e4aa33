namespace ElreDor.Document
{
    public partial class MailingLabels
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;
    }
}
