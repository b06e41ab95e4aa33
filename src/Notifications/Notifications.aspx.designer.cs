namespace ElreDor.Notifications
{
    public partial class Notifications
    {
        /// <summary>
        /// chkIsHighPriority control.
        /// </summary>
        protected global::System.Web.UI.WebControls.CheckBox chkIsHighPriority;

        /// <summary>
        /// txtTitle control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtTitle;

        /// <summary>
        /// rfvTitle control.
        /// </summary>
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvTitle;

        /// <summary>
        /// txtEndDate control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtEndDate;

        /// <summary>
        /// rfvEndDate control.
        /// </summary>
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvEndDate;

        /// <summary>
        /// txtMessage control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtMessage;

        /// <summary>
        /// rfvMessage control.
        /// </summary>
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvMessage;

        /// <summary>
        /// btnSubmit control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnSubmit;

        /// <summary>
        /// btnUpdate control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnUpdate;

        /// <summary>
        /// hdnAnnouncementId control.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hdnAnnouncementId;

        /// <summary>
        /// rptAnnouncements control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Repeater rptAnnouncements;
    }
}
