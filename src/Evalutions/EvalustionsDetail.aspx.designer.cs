namespace ElreDor.Evalutions
{
    public partial class EvalustionsDetail
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
    }
}
