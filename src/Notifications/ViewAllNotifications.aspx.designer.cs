namespace ElreDor.Notifications
{
    public partial class ViewAllNotifications
    {
        /// <summary>
        /// lblNotfication control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblNotfication;

        /// <summary>
        /// upNotifications control.
        /// </summary>
        protected global::System.Web.UI.UpdatePanel upNotifications;

        /// <summary>
        /// rptAllAnnouncements control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Repeater rptAllAnnouncements;

        /// <summary>
        /// pagerWrapper control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl pagerWrapper;

        /// <summary>
        /// btnPrev control.
        /// </summary>
        protected global::System.Web.UI.WebControls.LinkButton btnPrev;

        /// <summary>
        /// lblPageInfo control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblPageInfo;

        /// <summary>
        /// btnNext control.
        /// </summary>
        protected global::System.Web.UI.WebControls.LinkButton btnNext;
    }
}
