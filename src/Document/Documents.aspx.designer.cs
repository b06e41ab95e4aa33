namespace ElreDor.Document
{
    public partial class Documents
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanelDocs;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;

        protected global::System.Web.UI.WebControls.Repeater rptDocumentCards;
    }
}
