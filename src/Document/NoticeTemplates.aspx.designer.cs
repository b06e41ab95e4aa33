namespace ElreDor.Document
{
    public partial class NoticeTemplates
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;
    }
}
