namespace ElreDor.Calendar
{
    public partial class UserCalendar
    {
        /// <summary>
        /// step2 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl step2;

        /// <summary>
        /// step3 control.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl step3;
    }
}
