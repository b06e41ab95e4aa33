namespace ElreDor.Document
{
    public partial class OfficeTraining
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;
    }
}
