namespace ElreDor
{
    public partial class UserDashboard
    {
        protected global::System.Web.UI.WebControls.Label lblTotaltask;

        protected global::System.Web.UI.WebControls.Label lblInProgresstask;

        protected global::System.Web.UI.WebControls.Label lblPendingtask;

        protected global::System.Web.UI.WebControls.Label lblOpentask;

        protected global::System.Web.UI.WebControls.Label lblOnHoldtask;

        protected global::System.Web.UI.WebControls.Label lblClosedtask;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl exampleAccordion;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl NotificationAccordion;

        protected global::System.Web.UI.WebControls.Repeater Repeater1;

        protected global::System.Web.UI.WebControls.Panel pnlLeadCo;

        protected global::System.Web.UI.WebControls.Repeater Repeater2;
    }
}
