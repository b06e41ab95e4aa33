namespace ElreDor
{
    public partial class AddClient
    {
        protected global::System.Web.UI.WebControls.Button Button1;
        protected global::System.Web.UI.WebControls.LinkButton Button2;
    }
}
