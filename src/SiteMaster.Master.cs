/*
 * Builds the shared layout for every content page, mostly on the first request. It checks the
 * session user against page access and sends anyone without a user, a role or access to the login
 * page. Otherwise it fills the layout: the user's name, profile link and flags; their availability
 * and the team's; the announcement badge, list and banner; a sidebar menu tree and favourites,
 * both filtered by role; and the security-question dropdowns. For an Admin login, the session's
 * AdminConsoleActive flag switches the user object's role between Admin and Manager. Page_Load and
 * ToggleAdminConsole_Click both read that flag, and the body class and console link follow it.
 * Postback handlers save security answers and availability, toggle the console and log out.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Optimization;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using static ElreDor.Classes.EnumHelper;

namespace ElreDor
{
    public partial class SiteMaster : MasterPage
    {
        /// <summary>
        /// One helper instance per master page instance, so each request gets its own; used by the
        /// announcement and banner methods.
        /// </summary>
        private AnnouncementClass _AnnouncementClass = new AnnouncementClass();
        /// <summary>
        /// Used only to ask whether the missing-timesheet modal should be shown.
        /// </summary>
        private UserDashboardClass _UserDashboardClass = new UserDashboardClass();
        /// <summary>
        /// Every catch block in this class logs through this instance before it shows or redirects.
        /// </summary>
        private ErrorLog _ErrorLog = new ErrorLog();
        /// <summary>
        /// Static, so it is read once when the type is first used and shared by all requests; only
        /// Logout_Click opens a connection with it.
        /// </summary>
        private static string connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Rewrites the body's class list so that AdminView appears once when the console is active
        /// and not at all otherwise. For example, "skin AdminView  dark" with false becomes "skin
        /// dark", and with true becomes "skin dark AdminView". Empty entries are dropped when
        /// splitting, so runs of spaces collapse.
        /// </summary>
        private void ApplyAdminBodyClass(bool isAdminConsole)
        {
            // When there is no body control, the class list is left as it is.
            if (masterBody == null) return;

            // A missing class attribute turns into an empty string, which splits into an empty
            // list.
            var classes = Convert.ToString(masterBody.Attributes["class"]) ?? string.Empty;
            var classList = classes.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // The match ignores case, so "adminview" is also removed before the single canonical
            // entry is added back.
            classList.RemoveAll(className => className.Equals("AdminView", StringComparison.OrdinalIgnoreCase));

            if (isAdminConsole)
                classList.Add("AdminView");

            masterBody.Attributes["class"] = string.Join(" ", classList);
        }

        #region page events

        /// <summary>
        /// Binding runs only on the first request for a page, inside one try, so any exception not
        /// caught by a helper sends the user to login. Registering the currentPage script comes
        /// after that block and so also runs on postbacks, except on the no-access path, which
        /// returns early.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                try
                {
                    // Both a session user and a role are needed; without either, the else branch
                    // redirects to login.
                    if (ElreDor.Classes.SessionState._User != null && ElreDor.Classes.SessionState._User.role != null)
                    {
                        var absolutePath = Request.Url.AbsolutePath;
                        var userRole = ElreDor.Classes.SessionState._User.role;
                        // OriginalRole, when set, outranks the user object's role, which later
                        // lines overwrite with Admin or Manager. So only this value tells whether
                        // the login itself was an Admin. With no OriginalRole, the current role is
                        // used.
                        var originalRole = Session["OriginalRole"]?.ToString() ?? userRole;
                        var isAdminLogin = string.Equals(originalRole, "Admin", StringComparison.OrdinalIgnoreCase);

                        var userClass = new ElreDor.Classes.UserClass();
                        // Access is checked with the role the user object holds before this load's
                        // rewrite, that is, the value left by the last toggle or the last load.
                        if (!userClass.IsPageAccessible(absolutePath, userRole))
                        {
                            // Dropping the session user makes the next request fail the null check
                            // above as well.
                            ElreDor.Classes.SessionState._User = null;
                            // Redirect with false does not end the response, so the return is what
                            // stops the rest of the load from running, and the page is not rendered
                            // so that the redirect's body does not carry its content.
                            Response.Redirect("~/Login.aspx", false);
                            Page.Visible = false;
                            return;
                        }

                        // For an Admin login, the role is worked out again on each first load from
                        // the flag: true gives Admin, false or missing gives Manager. userRole is
                        // updated too, so the sidebar below is built for the rewritten role.
                        if (isAdminLogin)
                        {
                            var isAdminConsole = Session["AdminConsoleActive"] as bool? ?? false;
                            ElreDor.Classes.SessionState._User.role = isAdminConsole ? "Admin" : "Manager";
                            userRole = ElreDor.Classes.SessionState._User.role;
                            ApplyAdminBodyClass(isAdminConsole);
                        }
                        else
                        {
                            ApplyAdminBodyClass(false);
                        }

                        // The setting is false unless it reads "true". The check is skipped on
                        // paths ending in the timesheet and expense-claim segments.
                        bool EnableMissingTimesheetCheck = GetBoolSetting("EnableMissingTimesheetCheck");
                        if (!absolutePath.EndsWith("/Timesheet/Timesheet") && !absolutePath.EndsWith("/Timesheet/ExpenseClaimDetail") && !absolutePath.EndsWith("/Timesheet/ExpenseClaim") && EnableMissingTimesheetCheck)
                        {
                            int UserId = Convert.ToInt32(ElreDor.Classes.SessionState._User.UserId);
                            // A user whose Exception flag is set never gets the missing-timesheet
                            // check.
                            bool Exception = ElreDor.Classes.SessionState._User.Exception;
                            if (!Exception)
                            {
                                LoadMissingTimesheetUsers();
                            }
                        }
                        // The two availability methods and the timesheet check catch their own
                        // errors and show a toast. LoadAnnouncements and LoadHighPriorityMarquee
                        // have no try, so their failures reach the outer catch and redirect to
                        // login.
                        LoadUserAvailabilityStatus();
                        BindUserAvailability();
                        LoadAnnouncements();
                        LoadHighPriorityMarquee();

                        var username = ElreDor.Classes.SessionState._User.UserName;
                        // The same name appears in two header spots and in the hidden field below.
                        usernameDisplay.InnerText = username;
                        usernameDisplay2.InnerText = username;
                        userEmail.InnerText = ElreDor.Classes.SessionState._User.Email;
                        myProfile.HRef = "/UserProfile/UserProfile.aspx?User_Id=" + ElreDor.Classes.SessionState._User.UserId.ToString();
                        hfGlobalUserId.Value = ElreDor.Classes.SessionState._User.UserId.ToString();
                        hfGlobalUserName.Value = username;
                        // Flags reach client script as the strings "1" and "0" through these
                        // hidden fields.
                        hfHasSecurityAnswer.Value = ElreDor.Classes.SessionState._User.HasSecurityAnswer ? "1" : "0";
                        hfHasHasSalt.Value = ElreDor.Classes.SessionState._User.HasSalt ? "1" : "0";
                        // The sidebar and favourites use the role after the Admin or Manager
                        // rewrite, so an Admin outside the console sees the Manager menu.
                        BindSidebarMenu(userClass, userRole);
                        LoadFavoriteMenus();
                        BindSecurityQuestions();
                        // Only Admin logins get the console link; its label and icon show whether
                        // clicking it will enter or leave the console.
                        lnkAdminConsole.Visible = isAdminLogin;
                        if (isAdminLogin)
                        {
                            var isAdminConsole = Session["AdminConsoleActive"] as bool? ?? false;
                            adminConsoleLabel.InnerText = isAdminConsole ? "Exit Admin Console" : "Admin Console";
                            adminConsoleIcon.Attributes["class"] = isAdminConsole ? "fa fa-arrow-left" : "fa fa-shield";
                        }
                    }
                    else
                    {
                        // Without a session user or a role, nothing is bound and the browser is
                        // sent to login, without the page's content.
                        Response.Redirect("~/Login.aspx", false);
                        Page.Visible = false;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while binding is logged and ends in a redirect to login.
                    _ErrorLog.InsertErrorlog(ex);
                    Response.Redirect("~/Login.aspx", false);
                }
            }

            // Takes the last path segment and drops a trailing ".aspx" whatever its case. For
            // example, "/Timesheet/Timesheet.aspx" and "/Timesheet/Timesheet" both give
            // "Timesheet", and a bare "/" gives an empty name.
            var pageName = Path.GetFileName(Request.Url.AbsolutePath);
            if (pageName.EndsWith(".aspx", StringComparison.OrdinalIgnoreCase))
            {
                pageName = Path.GetFileNameWithoutExtension(pageName);
            }

            // The name is JavaScript-encoded so quotes in it cannot end the single-quoted literal.
            // The fixed key means the script is registered once per response.
            ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                "SetCurrentPage",
                $"var currentPage = '{HttpUtility.JavaScriptStringEncode(pageName)}';",
                true
            );
        }

        /// <summary>
        /// Fills the three dropdowns only for a user who has no security answers yet. Each dropdown
        /// gets the same questions plus an item at index 0 whose empty value the save handler
        /// treats as nothing chosen.
        /// </summary>
        private void BindSecurityQuestions()
        {
            if (SessionState._User == null || SessionState._User.HasSecurityAnswer)
            {
                return;
            }

            var userClass = new UserClass();
            var questions = userClass.GetSecurityQuestions();
            // With no questions, the dropdowns stay empty and the save handler's required check
            // fails.
            if (questions == null || questions.Rows.Count == 0)
            {
                return;
            }

            ddlSecurityQuestion1.DataSource = questions;
            ddlSecurityQuestion1.DataTextField = "Question";
            ddlSecurityQuestion1.DataValueField = "Id";
            ddlSecurityQuestion1.DataBind();
            ddlSecurityQuestion1.Items.Insert(0, new ListItem("-- Select Question --", ""));

            // Each later dropdown is bound to its own copy of the table rather than the instance
            // bound to the first.
            ddlSecurityQuestion2.DataSource = questions.Copy();
            ddlSecurityQuestion2.DataTextField = "Question";
            ddlSecurityQuestion2.DataValueField = "Id";
            ddlSecurityQuestion2.DataBind();
            ddlSecurityQuestion2.Items.Insert(0, new ListItem("-- Select Question --", ""));

            ddlSecurityQuestion3.DataSource = questions.Copy();
            ddlSecurityQuestion3.DataTextField = "Question";
            ddlSecurityQuestion3.DataValueField = "Id";
            ddlSecurityQuestion3.DataBind();
            ddlSecurityQuestion3.Items.Insert(0, new ListItem("-- Select Question --", ""));
        }

        /// <summary>
        /// Validation runs in a fixed order, and the first failure shows one toast and stops.
        /// First, all three questions and answers must be present. Then the questions must differ,
        /// each trimmed answer must have at least 4 characters, and the answers must differ
        /// ignoring case. Only then are the three answers upserted and the session marked.
        /// </summary>
        protected void btnSaveSecurityQuestions_Click(object sender, EventArgs e)
        {
            try
            {
                if (SessionState._User == null)
                {
                    Response.Redirect("~/Login.aspx", false);
                    return;
                }

                var firstQuestionValue = ddlSecurityQuestion1.SelectedValue;
                var secondQuestionValue = ddlSecurityQuestion2.SelectedValue;
                var thirdQuestionValue = ddlSecurityQuestion3.SelectedValue;
                var firstAnswer = txtSecurityAnswer1.Text.Trim();
                var secondAnswer = txtSecurityAnswer2.Text.Trim();
                var thirdAnswer = txtSecurityAnswer3.Text.Trim();

                // The placeholder item's empty value fails here, as do answers that are blank
                // after trimming.
                if (string.IsNullOrWhiteSpace(firstQuestionValue) ||
                    string.IsNullOrWhiteSpace(secondQuestionValue) ||
                    string.IsNullOrWhiteSpace(thirdQuestionValue) ||
                    string.IsNullOrWhiteSpace(firstAnswer) ||
                    string.IsNullOrWhiteSpace(secondAnswer) ||
                    string.IsNullOrWhiteSpace(thirdAnswer))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "SecurityQuestionRequired", "toastr.error('Please select all 3 security questions and enter all 3 answers.');", true);
                    return;
                }

                // Question ids are compared as the raw selected strings.
                if (firstQuestionValue == secondQuestionValue ||
                    firstQuestionValue == thirdQuestionValue ||
                    secondQuestionValue == thirdQuestionValue)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "SecurityQuestionDuplicate", "toastr.error('Please choose 3 different security questions.');", true);
                    return;
                }

                // Lengths are measured after trimming, so "ab  " counts as 2 characters and is
                // rejected.
                if (firstAnswer.Length < 4)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "SecurityAnswer1Length", "toastr.error('Answer 1 must be at least 4 characters long.');", true);
                    return;
                }

                if (secondAnswer.Length < 4)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "SecurityAnswer2Length", "toastr.error('Answer 2 must be at least 4 characters long.');", true);
                    return;
                }

                if (thirdAnswer.Length < 4)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "SecurityAnswer3Length", "toastr.error('Answer 3 must be at least 4 characters long.');", true);
                    return;
                }

                // The comparison ignores case, so "Blue" and "blue" count as the same answer.
                if (string.Equals(firstAnswer, secondAnswer, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(firstAnswer, thirdAnswer, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(secondAnswer, thirdAnswer, StringComparison.OrdinalIgnoreCase))
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "SecurityAnswerDuplicate", "toastr.error('Security answers cannot be the same.');", true);
                    return;
                }

                var userClass = new UserClass();
                // The three upserts are separate calls. If a later one throws, the earlier ones
                // have already run, the session flag stays false and the catch shows the error
                // toast. A non-numeric question value makes Convert.ToInt32 throw into that same
                // catch.
                userClass.UpsertUserSecurityQuestionAnswer(SessionState._User.UserId, Convert.ToInt32(firstQuestionValue), firstAnswer);
                userClass.UpsertUserSecurityQuestionAnswer(SessionState._User.UserId, Convert.ToInt32(secondQuestionValue), secondAnswer);
                userClass.UpsertUserSecurityQuestionAnswer(SessionState._User.UserId, Convert.ToInt32(thirdQuestionValue), thirdAnswer);
                // With the flag set, later first loads skip BindSecurityQuestions, and the hidden
                // field lets the client see the change in this response.
                SessionState._User.HasSecurityAnswer = true;
                SessionState._User = SessionState._User;
                hfHasSecurityAnswer.Value = "1";

                // Closes the modal on the client in the same script that shows the success toast.
                ScriptManager.RegisterStartupScript(this, GetType(), "SecurityQuestionSaved", "$('#SecurityQuestionsModal').modal('hide'); toastr.success('Security questions saved successfully.');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "SecurityQuestionSaveError", "toastr.error('Unable to save security questions.');", true);
            }
        }

        /// <summary>
        /// Asks the dashboard helper whether the current user has any rows in its first table of
        /// users without a timesheet. If it has at least one, the TimeSheetModal is shown once the
        /// DOM is ready. A null result, no tables or no rows show nothing.
        /// </summary>
        private void LoadMissingTimesheetUsers()
        {
            try
            {
                var username = ElreDor.Classes.SessionState._User.UserName;
                DataSet ds = _UserDashboardClass.GetUsersWithoutTimesheet(ElreDor.Classes.SessionState._User.UserId);
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    // Waiting for DOMContentLoaded and checking that the element exists lets the
                    // script run before the modal markup has been parsed.
                    string script = @"
                        document.addEventListener('DOMContentLoaded', function () {
                            var modalEl = document.getElementById('TimeSheetModal');
                            if (modalEl) {
                                var myModal = new bootstrap.Modal(modalEl);
                                myModal.show();
                            }
                        });
                    ";
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "ShowTimeSheetModal",
                        script,
                        true
                    );
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // The key "showErrorMessage" is shared by several methods here, and a repeated key
                // for the same type is not registered again, so one response shows at most one
                // such toast.
                string ErrorMessage = "Something went wrong. Please try again.";
                string script2 = $" toastr.error('{ErrorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script2, true);
            }
        }

        /// <summary>
        /// Shows the user's latest availability record, with the status text encoded and a CSS
        /// class from the shared helper. The time range is shown only when both times are non-empty
        /// and neither is "00:00". For example, 09:00 and 17:00 give " 09:00 - 17:00", while 00:00
        /// and 17:00 clear it. With no record, the controls keep their markup content.
        /// </summary>
        private void LoadUserAvailabilityStatus()
        {
            try
            {
                var availabilityClass = new EmployeeAvailabilityClass();
                var availabilityRecord = availabilityClass.GetLatestAvailability(ElreDor.Classes.SessionState._User.UserId);

                if (availabilityRecord != null)
                {
                    statusText.InnerHtml = HttpUtility.HtmlEncode(availabilityRecord.AvailabilityStatus);
                    statusText.Attributes["class"] = "px-5 " + Utility.GetStatusClassAvailability(availabilityRecord.AvailabilityStatus);
                    if (!string.IsNullOrEmpty(availabilityRecord.FromTime) && !string.IsNullOrEmpty(availabilityRecord.ToTime))
                    {
                        if (availabilityRecord.FromTime != "00:00" && availabilityRecord.ToTime != "00:00")
                        {
                            statusTime.InnerHtml = " " + HttpUtility.HtmlEncode(availabilityRecord.FromTime) + " - " + HttpUtility.HtmlEncode(availabilityRecord.ToTime);
                        }
                        else
                        {
                            statusTime.InnerHtml = "";
                        }
                    }
                    else
                    {
                        statusTime.InnerHtml = "";
                    }
                }

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string ErrorMessage = "Something went wrong. Please try again.";
                string script2 = "toastr.error('" + ErrorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script2, true);
            }
        }

        /// <summary>
        /// Builds one HTML block per user from all availability records and replaces the panel's
        /// content with them. An empty list leaves the panel empty. The user's name is looked up
        /// with one extra call per record.
        /// </summary>
        private void BindUserAvailability()
        {
            try
            {
                var availabilityClass = new EmployeeAvailabilityClass();
                var availabilityList = availabilityClass.GetAllUsersAvailability();
                var availabilityHtml = "";

                foreach (var availability in availabilityList)
                {

                    string statusClass = "";
                    // The status is encoded before the time range is appended, so the added br and
                    // small tags stay markup while the data stays text.
                    string statusDisplay = HttpUtility.HtmlEncode(availability.AvailabilityStatus);
                    statusClass = Utility.GetStatusClassAvailability(availability.AvailabilityStatus);
                    // Show time range for "Available After At"
                    if (availability.AvailabilityStatus == "Available After At" &&
                        !string.IsNullOrEmpty(availability.FromTime) &&
                        !string.IsNullOrEmpty(availability.ToTime))
                    {
                        statusDisplay += $"<br /><small>{HttpUtility.HtmlEncode(availability.FromTime)} - {HttpUtility.HtmlEncode(availability.ToTime)}</small>";
                    }
                    string calendarUrl = $"{HttpContext.Current.Request.Url.Scheme}://{HttpContext.Current.Request.Url.Authority}/Calendar/UserCalendar.aspx?Userid=" + availability.UserId;
                    var userName = availabilityClass.GetUserNameById(availability.UserId);
                    // The emptiness check comes first, so Substring always has a character to
                    // take; an empty name gives an empty avatar letter.
                    var firstLetter = string.IsNullOrEmpty(userName) ? "" : userName.Substring(0, 1).ToUpper();
                    availabilityHtml += $@"
        <div class='media media-single  px-0 py-10'>
            <a href='#'>
             <div class='bg-dark rounded-circle Useravatar'>
                    <div class='avatar2 bg-dark'>{HttpUtility.HtmlEncode(firstLetter)}</div>
                </div>
            </a>
            <div class='media-body text-start mx-0'>
                <h6><a href='#'>{HttpUtility.HtmlEncode(userName)}</a></h6>
            </div>
            <div class='media-right'>
                <a class='btn btn-block {HttpUtility.HtmlAttributeEncode(statusClass)} btn-sm' href='#'>{statusDisplay}</a>
            </div>
        </div>";
                }

                // Assigning the whole string replaces any earlier content, so calling this again
                // after a save does not duplicate entries.
                userAvailabilityDiv.InnerHtml = availabilityHtml;

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string ErrorMessage = "Something went wrong. Please try again.";
                string script2 = "toastr.error('" + ErrorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script2, true);
            }
        }

        /// <summary>
        /// Sets the badge to the number of unread announcements and makes the bell ring only when
        /// that number is above zero. It then appends one list item per announcement, read or not,
        /// each linking to the view-all page. Unread items get the info colour and a light
        /// background, and read ones a muted icon. Titles are HTML-encoded.
        /// </summary>
        private void LoadAnnouncements()
        {
            var announcements = _AnnouncementClass.GetAnnouncementsForUser(ElreDor.Classes.SessionState._User.UserId);
            int unreadCount = announcements.Count(a => !a.IsRead);

            litNotificationCount.Text = unreadCount.ToString();
            if (unreadCount > 0)
            {
                notificationIcon.Attributes["class"] = "mdi mdi-bell faa-ring animated reddot";
            }
            else
            {
                notificationIcon.Attributes["class"] = "mdi mdi-bell";
            }
            foreach (var item in announcements)
            {
                string iconClass = item.IsRead ? "text-muted" : "text-info";
                string spanClass = item.IsRead ? " " : "bg-infolight";
                string readUnreadClass = item.IsRead ? "read-announcement" : "unread-announcement";

                notificationList.Controls.Add(new Literal
                {
                    Text = $"<li class=\"{readUnreadClass} {spanClass}\">" +
                           $"<a href=\"/Announcement/ViewAllAnnouncements.aspx\">" +
                           $"<i class=\"fa fa-circle {iconClass}\"></i>{HttpUtility.HtmlEncode(item.Title)}</a></li>"
                });
            }
        }

        #endregion

        #region event

        /// <summary>
        /// If the remember cookie exists, its token is marked used in SecureTokens and the cookie
        /// is expired. The session is then cleared and abandoned and its cookie expired. Finally a
        /// script removes the stored DataTables state for the tier page and navigates to login in
        /// the browser; there is no server redirect.
        /// </summary>
        protected void Logout_Click(object sender, EventArgs e)
        {
            if (Request.Cookies["BribeTro_Remember"] != null)
            {
                string token = Request.Cookies["BribeTro_Remember"].Value;
                using (var con = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = new SqlCommand(
                        "UPDATE SecureTokens SET IsUsed=1 WHERE Token=@Token", con);
                    // The token goes in as a parameter, never as part of the SQL text.
                    cmd.Parameters.AddWithValue("@Token", token);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                // An expiry in the past makes the browser delete the cookie.
                Response.Cookies["BribeTro_Remember"].Expires = DateTime.UtcNow.AddDays(-1);
            }
            // Clear empties the session for the rest of this request, and Abandon ends it once the
            // request finishes.
            Session.Clear();
            Session.Abandon();
            Response.Cookies["ASP.NET_SessionId"].Expires = DateTime.Now.AddYears(-1);
            string script = "\r\n            <script>\r\n                Object.keys(localStorage).forEach(function(key) {\r\n                    if (key.includes('DataTables_myRepeaterTable_/Project/ManageTier.aspx')) {\r\n                        localStorage.removeItem(key);\r\n                    }\r\n                });\r\n                window.location = '/Login.aspx'; // Redirect after clearing\r\n            </script>";
            // The script already carries its own script tags, so addScriptTags is false here.
            ScriptManager.RegisterStartupScript(this, GetType(), "clearDataTableState", script, false);
        }

        /// <summary>
        /// Flips the session flag, where missing counts as false, so the first click turns it on.
        /// The user object's role is set to match, and the user is sent to the Admin or user
        /// dashboard. On that next first load, Page_Load works the role out again from the same
        /// flag.
        /// </summary>
        protected void ToggleAdminConsole_Click(object sender, EventArgs e)
        {
            bool isActive = Session["AdminConsoleActive"] as bool? ?? false;
            bool newState = !isActive;

            Session["AdminConsoleActive"] = newState;

            if (newState)
            {
                SessionState._User.role = "Admin";
                Response.Redirect("~/Dashboard/Dashboard.aspx", false);
            }
            else
            {
                SessionState._User.role = "Manager";
                Response.Redirect("~/Dashboard/UserDashboard.aspx", false);
            }
        }

        /// <summary>
        /// Maps the chosen radio button to a status. Available and Unavailable clear both time
        /// boxes so those records are saved with empty times, and AvailableAfter keeps the times
        /// entered. The enum description is both the saved status and the class suffix. After
        /// saving, both availability displays are reloaded from storage.
        /// </summary>
        protected void SubmitBtn_Click(object sender, EventArgs e)
        {
            try
            {
                AvailabilityStatus status;

                if (rbAvailable.Checked)
                {
                    status = AvailabilityStatus.Available;
                    fromTime.Text = "";
                    toTime.Text = "";
                }
                else if (rbNotAvailable.Checked)
                {
                    status = AvailabilityStatus.Unavailable;
                    fromTime.Text = "";
                    toTime.Text = "";
                }
                else if (rbAvailableLater.Checked)
                {
                    status = AvailabilityStatus.AvailableAfter;
                }
                else
                {
                    status = AvailabilityStatus.AvailableAfter;
                }

                string description = GetEnumDescription(status);
                statusText.InnerText = description;
                statusText.Attributes["class"] = "m-0 font-weight-500 " + GetEnumDescription(status);

                EmployeeAvailabilityClass availabilityClass = new EmployeeAvailabilityClass();
                availabilityClass.SaveAvailability(ElreDor.Classes.SessionState._User.UserId, description, fromTime.Text, toTime.Text);
                // When a latest record is found, this reload overwrites the status text and class
                // set just above with the stored values.
                LoadUserAvailabilityStatus();
                BindUserAvailability();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string ErrorMessage = "Something went wrong. Please try again.";
                string script2 = "toastr.error('" + ErrorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script2, true);
            }
        }

        /// <summary>
        /// Keeps only high-priority announcements and, for each title, only the most recent by
        /// CreatedDate, so a title posted several times appears once. The titles are joined into
        /// the banner; with none, the banner is hidden and a fallback text is set.
        /// </summary>
        private void LoadHighPriorityMarquee()
        {
            var highPriorityAnnouncements = _AnnouncementClass.GetAnnouncementsHighPriorityForUser(ElreDor.Classes.SessionState._User.UserId)
                                                .Where(a => a.IsHighPriority)
                                                .GroupBy(a => a.Title)
                                                .Select(g => g.OrderByDescending(a => a.CreatedDate).First()) // Latest one for each title
                                                .ToList();

            if (highPriorityAnnouncements.Any())
            {
                var sb = new System.Text.StringBuilder();
                foreach (var a in highPriorityAnnouncements)
                {
                    // Show only title (you can add more details if needed)
                    sb.Append($"?? {HttpUtility.HtmlEncode(a.Title)} |");
                }
                // Each entry ends in " |", and trimming trailing spaces and pipes removes the last
                // separator, so two titles give two entries with one separator between them.
                litHighPriorityAnnouncements.Text = sb.ToString().TrimEnd(' ', '|');
            }
            else
            {
                HighPriorityBanner.Visible = false;
                litHighPriorityAnnouncements.Text = "No high-priority announcements at the moment.";
            }
        }

        /// <summary>
        /// The menu table and the role's allowed ids, compared ignoring case, are built into a
        /// filtered tree, and the rendered HTML becomes the sidebar literal.
        /// </summary>
        private void BindSidebarMenu(UserClass userClass, string userRole)
        {
            var menuDefinition = userClass.GetSidebarMenuDefinition();
            var allowedMenuIds = new HashSet<string>(userClass.GetAllowedMenus(userRole), StringComparer.OrdinalIgnoreCase);
            var menuTree = BuildSidebarMenuTree(menuDefinition, allowedMenuIds);

            litSidebarMenus.Text = RenderSidebarMenu(menuTree);
        }

        /// <summary>
        /// Two passes. The first makes one node per row with a non-blank MenuId, keyed ignoring
        /// case. Null SortOrder becomes 0, null OpenInNewTab false and null RequiresPermission
        /// true. The second attaches each node to its parent when that parent id exists in the map.
        /// Nodes with no parent, a blank one or an unknown one become roots. A null ParentMenuId
        /// converts to an empty string and so gives a root.
        /// </summary>
        private List<SidebarMenuNode> BuildSidebarMenuTree(DataTable menuDefinition, HashSet<string> allowedMenuIds)
        {
            var nodeMap = new Dictionary<string, SidebarMenuNode>(StringComparer.OrdinalIgnoreCase);
            var rootNodes = new List<SidebarMenuNode>();

            foreach (DataRow row in menuDefinition.Rows)
            {
                var menuId = Convert.ToString(row["MenuId"]);
                if (string.IsNullOrWhiteSpace(menuId))
                {
                    continue;
                }

                var node = new SidebarMenuNode
                {
                    MenuId = menuId,
                    ParentMenuId = Convert.ToString(row["ParentMenuId"]),
                    MenuTitle = Convert.ToString(row["MenuTitle"]),
                    MenuUrl = Convert.ToString(row["MenuUrl"]),
                    IconClass = Convert.ToString(row["IconClass"]),
                    CssClass = Convert.ToString(row["CssClass"]),
                    SortOrder = row["SortOrder"] == DBNull.Value ? 0 : Convert.ToInt32(row["SortOrder"]),
                    OpenInNewTab = row["OpenInNewTab"] != DBNull.Value && Convert.ToBoolean(row["OpenInNewTab"]),
                    RequiresPermission = row["RequiresPermission"] == DBNull.Value || Convert.ToBoolean(row["RequiresPermission"])
                };

                // A later row with the same MenuId, in any case, replaces the earlier node.
                nodeMap[node.MenuId] = node;
            }

            foreach (var node in nodeMap.Values)
            {
                if (!string.IsNullOrWhiteSpace(node.ParentMenuId) && nodeMap.ContainsKey(node.ParentMenuId))
                {
                    nodeMap[node.ParentMenuId].Children.Add(node);
                }
                else
                {
                    rootNodes.Add(node);
                }
            }

            return FilterSidebarMenuTree(rootNodes, allowedMenuIds);
        }

        /// <summary>
        /// Recursively sorts siblings by SortOrder and then by title, and filters children before
        /// their parent. A node stays if it needs no permission, if its id is allowed, or if any of
        /// its children survived. For example, a parent P the role may not open, with an allowed
        /// child C, stays as a container holding only C. Each kept node's Children list is replaced
        /// in place with the filtered, sorted list.
        /// </summary>
        private List<SidebarMenuNode> FilterSidebarMenuTree(IEnumerable<SidebarMenuNode> nodes, HashSet<string> allowedMenuIds)
        {
            var visibleNodes = new List<SidebarMenuNode>();

            foreach (var node in nodes.OrderBy(n => n.SortOrder).ThenBy(n => n.MenuTitle))
            {
                var visibleChildren = FilterSidebarMenuTree(node.Children, allowedMenuIds);
                var isAllowed = !node.RequiresPermission || allowedMenuIds.Contains(node.MenuId);

                if (!isAllowed && visibleChildren.Count == 0)
                {
                    continue;
                }

                node.Children.Clear();
                node.Children.AddRange(visibleChildren);
                visibleNodes.Add(node);
            }

            return visibleNodes;
        }

        /// <summary>
        /// Renders each node as an li, recursing into a nested treeview-menu ul for children. With
        /// no URL, a parent links to "#" and a leaf to "javascript:void(0)". Every attribute value
        /// is attribute-encoded inside single quotes, and the id, title and URL are also written as
        /// data attributes.
        /// </summary>
        private string RenderSidebarMenu(IEnumerable<SidebarMenuNode> nodes)
        {
            var html = new System.Text.StringBuilder();

            foreach (var node in nodes)
            {
                var hasChildren = node.Children.Count > 0;
                var href = hasChildren
                    ? (!string.IsNullOrWhiteSpace(node.MenuUrl) ? node.MenuUrl : "#")
                    : (!string.IsNullOrWhiteSpace(node.MenuUrl) ? node.MenuUrl : "javascript:void(0)");

                // Parents get "treeview" and leaves "menu-item"; a row's own CssClass is added
                // after it.
                var classes = new List<string> { hasChildren ? "treeview" : "menu-item" };
                if (!string.IsNullOrWhiteSpace(node.CssClass))
                {
                    classes.Add(node.CssClass);
                }

                html.Append("<li id='")
                    .Append(HttpUtility.HtmlAttributeEncode(node.MenuId))
                    .Append("' class='")
                    .Append(HttpUtility.HtmlAttributeEncode(string.Join(" ", classes.Where(c => !string.IsNullOrWhiteSpace(c)))))
                    .Append("' data-menu-id='")
                    .Append(HttpUtility.HtmlAttributeEncode(node.MenuId))
                    .Append("' data-menu-title='")
                    .Append(HttpUtility.HtmlAttributeEncode(node.MenuTitle))
                    .Append("' data-menu-url='")
                    .Append(HttpUtility.HtmlAttributeEncode(node.MenuUrl ?? string.Empty))
                    .Append("'>");

                html.Append("<a href='")
                    .Append(HttpUtility.HtmlAttributeEncode(href))
                    .Append("'");

                if (node.OpenInNewTab)
                {
                    // Links that open a new tab also get noopener and noreferrer, so the new page
                    // has no handle back to this window.
                    html.Append(" target='_blank' rel='noopener noreferrer'");
                }

                html.Append(">");

                if (!string.IsNullOrWhiteSpace(node.IconClass))
                {
                    html.Append("<i class='")
                        .Append(HttpUtility.HtmlAttributeEncode(node.IconClass))
                        .Append("'></i>");
                }

                html.Append("<span>")
                    .Append(HttpUtility.HtmlEncode(node.MenuTitle))
                    .Append("</span>");

                if (hasChildren)
                {
                    html.Append("<span class='pull-right-container'><i class='fa fa-angle-right pull-right'></i></span>");
                }

                html.Append("</a>");

                if (hasChildren)
                {
                    html.Append("<ul class='treeview-menu'>")
                        .Append(RenderSidebarMenu(node.Children))
                        .Append("</ul>");
                }

                html.Append("</li>");
            }

            return html.ToString();
        }

        /// <summary>
        /// One menu row. Children is filled by the build pass and then replaced by the filtered,
        /// sorted list; it has no setter, so it is never null.
        /// </summary>
        private sealed class SidebarMenuNode
        {
            public string MenuId { get; set; }
            public string ParentMenuId { get; set; }
            public string MenuTitle { get; set; }
            public string MenuUrl { get; set; }
            public string IconClass { get; set; }
            public string CssClass { get; set; }
            public int SortOrder { get; set; }
            public bool OpenInNewTab { get; set; }
            public bool RequiresPermission { get; set; }
            public List<SidebarMenuNode> Children { get; } = new List<SidebarMenuNode>();
        }

        /// <summary>
        /// A missing, empty or whitespace setting gives false, and only "true", in any case, gives
        /// true, so "1" or "yes" read as false.
        /// </summary>
        private bool GetBoolSetting(string key)
        {
            var value = ConfigurationManager.AppSettings[key];
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return value.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads the user's favourites and keeps only those whose MenuId is in the role's allowed
        /// set, whatever RequiresPermission says for that menu. Null Id and SortOrder become 0. The
        /// JSON hidden field gets the list in data order, "[]" when empty, while the HTML is sorted
        /// by SortOrder and then Id. With no favourites left, one placeholder item is rendered.
        /// </summary>
        private void LoadFavoriteMenus()
        {
            FavoritesMenu.Visible = true;
            var favoriteMenus = new UserClass();
            var menuDataTable = favoriteMenus.GetUserFavoriteMenus(Convert.ToInt32(ElreDor.Classes.SessionState._User.UserId));
            var allowedMenuIds = new HashSet<string>(favoriteMenus.GetAllowedMenus(ElreDor.Classes.SessionState._User.role), StringComparer.OrdinalIgnoreCase);
            // The role used here is the one Page_Load may have just rewritten, so an Admin outside
            // the console sees only favourites allowed for Manager.
            var options = menuDataTable.AsEnumerable()
                .Where(row => allowedMenuIds.Contains(Convert.ToString(row["MenuId"])))
                .Select(row => new { Id = row["Id"] != DBNull.Value ? Convert.ToInt32(row["Id"]) : 0, SortOrder = row["SortOrder"] != DBNull.Value ? Convert.ToInt32(row["SortOrder"]) : 0, MenuId = Convert.ToString(row["MenuId"]), MenuTitle = Convert.ToString(row["MenuTitle"]), MenuUrl = Convert.ToString(row["MenuUrl"]) })
                .ToList();

            hfFavoriteMenusJson.Value = new JavaScriptSerializer().Serialize(options);

            if (options.Count == 0)
            {
                litFavoriteMenus.Text = "<li class='favorites-empty'><a href='javascript:void(0)'><i class='fa fa-star-o'></i><span>No favorites added yet</span></a></li>";
                return;
            }

            var html = new System.Text.StringBuilder();
            foreach (var row in options.OrderBy(f => f.SortOrder).ThenBy(f => f.Id))
            {
                html.Append("<li class='menu-item favorite-menu-item' data-menu-id='")
                    .Append(HttpUtility.HtmlAttributeEncode(row.MenuId))
                    .Append("' data-menu-title='")
                    .Append(HttpUtility.HtmlAttributeEncode(row.MenuTitle))
                    .Append("' data-menu-url='")
                    .Append(HttpUtility.HtmlAttributeEncode(row.MenuUrl))
                    .Append("'>")
                    .Append("<a href='")
                    .Append(HttpUtility.HtmlAttributeEncode(row.MenuUrl))
                    .Append("'>")
                    .Append("<i class='fa fa-bars favorite-drag-handle' title='Drag to reorder favorites'></i>")
                    .Append("<span>")
                    .Append(HttpUtility.HtmlEncode(row.MenuTitle))
                    .Append("</span></a></li>");
            }

            litFavoriteMenus.Text = html.ToString();
        }

        #endregion

        #region function
        // Recursively hide all *Menu controls
        private void HideAllMenus(Control parent)
        {
            foreach (Control ctrl in parent.Controls)
            {
                // Only WebControl instances are checked, so HTML controls whose ID ends in Menu
                // are left visible. The suffix match is case-sensitive, and descent continues into
                // children whether or not the parent was hidden.
                var control = ctrl as WebControl;
                if (control != null && control.ID != null && control.ID.EndsWith("Menu"))
                {
                    control.Visible = false;
                }

                // Recursive call only for child controls
                if (ctrl.HasControls())
                {
                    HideAllMenus(ctrl);
                }
            }
        }

        // Recursive FindControl
        private Control FindControlRecursive(Control root, string id)
        {
            // Depth-first and pre-order: the root is tested first, then each child's subtree in
            // order, and the first match wins; null means no match. IDs are compared exactly, case
            // included.
            if (root.ID == id)
                return root;

            foreach (Control ctrl in root.Controls)
            {
                Control found = FindControlRecursive(ctrl, id);
                if (found != null)
                    return found;
            }
            return null;
        }
        #endregion
    }
}
