/*
 * Lists notifications twenty per page: Admins get every notification and other users only their
 * own. The current page index lives in view state, so Prev and Next postbacks change it and
 * rebind. The binding step clamps the index into range, then hands the list to a PagedDataSource
 * that slices out that page. Three public helpers format a date, a time and a link for display.
 */
using ElreDor.Classes;
using ElreDor.Classes.Settings;
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Notifications
{
    public partial class ViewAllNotifications : System.Web.UI.Page
    {
        #region Instance Methods
        // Instance of AnnouncementClass for data access
        private AnnouncementClass _AnnouncementClass = new AnnouncementClass();

        // Instance of ErrorLog for logging errors to the database
        private ErrorLog _ErrorLog = new ErrorLog();

        // Number of notifications to display per page
        private const int PageSize = 20;
        #endregion

        #region Events
        // Page_Load event - runs when the page loads
        protected void Page_Load(object sender, EventArgs e)
        {
            // This runs on the initial request only; after that, the page index changes only
            // through the Prev and Next handlers.
            if (!IsPostBack)
            {
                // Initialize CurrentPage to 0 (start of pagination)
                CurrentPage = 0;


                // Binds notifications for the current page
                BindNotifications();
                
            }

        }

      
        #endregion

        #region Methods
        // Fetches and binds notifications to the Repeater based on current page
        private void BindNotifications()
        {
            try
            {

               // Fetch notifications from DB using the AnnouncementClass
               
                List<NotificationModel> notifications;

                // Only the exact role "Admin" gets the unfiltered list; Hr and every other role
                // are filtered by their own user ID.
                if (SessionState._User.role == "Admin")
                {
                    // Admin sees all notifications
                    notifications = _AnnouncementClass.GetNotifications();
                }
                else
                {
                    // Other roles see only the current user's notifications
                    notifications = _AnnouncementClass.GetNotifications(SessionState._User.UserId);
                }

                // Check if there are any notifications to display
                if (notifications != null && notifications.Count > 0)
                {
                    // Calculate total number of pages needed
                    int totalPages = (int)Math.Ceiling(notifications.Count / (double)PageSize);

                    // Prevent CurrentPage from going below 0 or above last page index
                    if (CurrentPage < 0) CurrentPage = 0;
                    // Example: 45 notifications give Ceiling(45 / 20.0) = 3 pages, with indices 0
                    // to 2. A stored index of 3, reached after Next on the last page, is pulled
                    // back to 2, which also covers a list that shrank between postbacks.
                    if (CurrentPage >= totalPages) CurrentPage = totalPages - 1;

                    // Create PagedDataSource to enable ASP.NET pagination
                    PagedDataSource pds = new PagedDataSource();
                    pds.DataSource = notifications;          // Source of data
                    pds.AllowPaging = true;                  // Enable paging
                    pds.PageSize = PageSize;                 // Number of items per page
                    // PagedDataSource keeps the full list but exposes only up to 20 items starting
                    // at CurrentPage * 20, so index 2 in the example shows items 40 to 44.
                    pds.CurrentPageIndex = CurrentPage;      // Set current page index

                    // Bind paged data to Repeater
                    rptAllAnnouncements.DataSource = pds;
                    rptAllAnnouncements.DataBind();

                    // Hide "no notifications" label
                    lblNotfication.Visible = false;

                    // Show the pager if there is more than one page
                    pagerWrapper.Visible = pds.PageCount > 1;

                    // Set Prev and Next button states based on boundaries
                    btnPrev.Enabled = !pds.IsFirstPage;
                    // With a single page both buttons are disabled, and the pager wrapper is
                    // hidden as well.
                    btnNext.Enabled = !pds.IsLastPage;

                    // Update the page info label (e.g., "Page 1 of 3")
                    lblPageInfo.Text = $"Page {CurrentPage + 1} of {pds.PageCount}";
                }
                else
                {
                    // No notifications to display
                    rptAllAnnouncements.DataSource = null;
                    // Binding null empties any rows left from an earlier page.
                    rptAllAnnouncements.DataBind();

                    // Show label indicating no notifications
                    lblNotfication.Visible = true;
                    lblNotfication.Text = "No Notifications at the Moment";

                    // Hide pager controls since no notifications exist
                    pagerWrapper.Visible = false;
                }

                
            }
                

            catch (Exception ex)
            {
                // Handle any errors by logging and showing toast
                _ErrorLog.InsertErrorlog(ex);

                var errorMessage = "Something went wrong. Please try again.";
                // The fixed key registers this toast script only once per request, however many
                // times the catch runs.
                string script = " toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        // Property to store the current page in ViewState
        protected int CurrentPage
        {
            // An unset ViewState entry reads as 0, so the getter works before Page_Load's first
            // assignment. The value travels with the page between postbacks and belongs to one
            // page view, not to the user.
            get { return (int)(ViewState["CurrentPage"] ?? 0); }
            set { ViewState["CurrentPage"] = value; }
        }

        #region Control Events
        // Handles Previous button click
        protected void btnPrev_Click(object sender, EventArgs e)
        {
            // The guard keeps the index from going negative, and BindNotifications would clamp it
            // as well.
            if (CurrentPage > 0)
            {
                CurrentPage--;         // Decrease page index
                BindNotifications();   // Re-bind notifications
            }
        }

        // Handles Next button click
        protected void btnNext_Click(object sender, EventArgs e)
        {
            // There is no upper bound here: BindNotifications pulls an index past the last page
            // back to the last page.
            CurrentPage++;         // Increase page index
            BindNotifications();   // Re-bind notifications
        }
        #endregion

        // Formats date for display in the UI
        public string GetFormattedDate(object dateObj)
        {
            // Null and DBNull both render as an empty string, so a row without a value shows a
            // blank.
            if (dateObj == null || dateObj == DBNull.Value)
                return "";

            // Convert string to DateTime first
            DateTime dt = Convert.ToDateTime(dateObj);

            // Format as "MMMM dd, dddd" (e.g., "September 08, Monday")
            return dt.ToString("MMMM dd, dddd");
        }

        // Formats time for display in the UI
        public string GetFormattedTime(object dateObj)
        {

            // Null handling is the same as in the date helper. The hh and tt parts give a 12-hour
            // clock with the current culture's AM/PM designator, so 14:05 becomes 02:05PM in an
            // English culture.
            if (dateObj == null || dateObj == DBNull.Value)
                return "";

            // Convert string to DateTime first
            DateTime dt = Convert.ToDateTime(dateObj);

            // Format as "hh:mmtt" (e.g., "10:30AM")
            return dt.ToString("hh:mmtt");
        }

        /// <summary>
        /// Constructs the full URL for a notification
        /// </summary>
        public string GetNotificationLink(object notificationType)
        {

            // A null type yields "#", a link to the current page. Otherwise the value is appended
            // to the request's scheme, host and port, dropping the current path and query, so it
            // must begin with a slash to form a valid URL.
            if (notificationType == null)
                return "#";

            // Get root URL of the application (e.g., http://localhost:49882)
            string rootUrl = HttpContext.Current.Request.Url
                             .GetLeftPart(UriPartial.Authority);

            // Combine with relative path from DB
            return rootUrl + notificationType.ToString();
        }


        #endregion


    }
}
