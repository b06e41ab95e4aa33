namespace ElreDor.FirmDirectory
{
    public partial class UserEntryDetail
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
