namespace ElreDor.Document
{
    public partial class Compliance
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;
    }
}
