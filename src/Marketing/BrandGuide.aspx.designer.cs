namespace ElreDor.Marketing
{
    public partial class BrandGuide
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;
    }
}
