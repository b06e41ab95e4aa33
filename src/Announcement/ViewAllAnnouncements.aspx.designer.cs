namespace ElreDor.Announcement
{
    public partial class ViewAllAnnouncements
    {
        protected global::System.Web.UI.WebControls.LinkButton btnPrev;
        protected global::System.Web.UI.WebControls.LinkButton btnNext;
        protected global::System.Web.UI.WebControls.Label lblPageInfo;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl pagerWrapper;
        protected global::System.Web.UI.UpdatePanel upAnnouncements;
        protected global::System.Web.UI.WebControls.Label lblNotfication;
        protected global::System.Web.UI.WebControls.Repeater rptAllAnnouncements;
    }
}
