namespace ElreDor.Document
{
    public partial class Employment
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;
    }
}
