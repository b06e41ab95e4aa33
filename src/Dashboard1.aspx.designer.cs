namespace ElreDor
{
    public partial class Dashboard1
    {
        protected global::System.Web.UI.WebControls.Repeater Repeater1;
        protected global::System.Web.UI.WebControls.Label lblClientTotal;
        protected global::System.Web.UI.WebControls.Label lblClientLastMonth;
        protected global::System.Web.UI.WebControls.Label lblClientToday;
        protected global::System.Web.UI.WebControls.Label lblEntityTotal;
        protected global::System.Web.UI.WebControls.Label lblEntitylastMonth;
        protected global::System.Web.UI.WebControls.Label lblEntityToday;
        protected global::System.Web.UI.WebControls.Label lblMonthlyOpen;
        protected global::System.Web.UI.WebControls.Label lblMonthlyPending;
        protected global::System.Web.UI.WebControls.Label lblMonthlyInProgress;
        protected global::System.Web.UI.WebControls.Label lblMonthlyOnHold;
        protected global::System.Web.UI.WebControls.Label lblMonthlyClosed;
        protected global::System.Web.UI.WebControls.Literal jsonLiteral;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl exampleAccordion;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl NotificationAccordion;
    }
}
