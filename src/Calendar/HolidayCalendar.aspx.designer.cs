namespace ElreDor.Calendar
{
    public partial class HolidayCalendar
    {
        /// <summary>
        /// hdn_Admin control.
        /// </summary>
        protected global::System.Web.UI.WebControls.HiddenField hdn_Admin;

        /// <summary>
        /// pnl_Admin control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Panel pnl_Admin;

        /// <summary>
        /// lblK1Deadline control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblK1Deadline;

        /// <summary>
        /// txtK1Deadline control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtK1Deadline;

        /// <summary>
        /// LabelCountry control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label LabelCountry;

        /// <summary>
        /// DropDownListCountry control.
        /// </summary>
        protected global::System.Web.UI.WebControls.DropDownList DropDownListCountry;

        /// <summary>
        /// lblCompanyNickName control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Label lblCompanyNickName;

        /// <summary>
        /// txtNotes control.
        /// </summary>
        protected global::System.Web.UI.WebControls.TextBox txtNotes;

        /// <summary>
        /// btnCancel control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnCancel;

        /// <summary>
        /// btnSave control.
        /// </summary>
        protected global::System.Web.UI.WebControls.Button btnSave;
    }
}
