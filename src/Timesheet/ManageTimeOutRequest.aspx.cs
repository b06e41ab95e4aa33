/*
 * Lets an approver review every user's time-off request in a repeater and approve, reject or edit
 * it. BindRepeater loads all requests through EmployeeAvailabilityClass, and each handler reruns
 * it after a successful change so the list shows the new state. The approve handlers read a
 * pipe-delimited row payload from a hidden field or command argument, set the status, write
 * timesheet entries where needed and mail the employee. A rejection posts back through a hidden
 * button, with its values in hidden fields; ItemDataBound wires each reject link to a client
 * modal. An edit first rereads the stored request so the mail can show the old and new times, and
 * failures are logged and reported with toastr scripts.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Timesheet
{
    public partial class ManageTimeOutRequest : System.Web.UI.Page
    {
        /// <summary>
        /// Helper instances are created once per page request. The approve handlers share
        /// _SendMail, while the rejection path builds its own SendMail.
        /// </summary>
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        EmployeeAvailabilityClass employeeAvailability = new EmployeeAvailabilityClass();
        SendMail _SendMail = new SendMail();
        private readonly UserTimeOutRequestClass _leaveRequestClass = new UserTimeOutRequestClass();
        /// <summary>
        /// Shows the loader on every request, and only BindRepeater hides it, after a successful
        /// bind. The list is bound on first load only, because the postback handlers rebind after
        /// they change data.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PageLoaderHelper.ShowPageLoader(this);
            if (!Page.IsPostBack)
            {
                BindRepeater();
            }
        }

        private void BindRepeater()
        {
            try
            {
                // Binds the first table of the returned DataSet. If the call fails or returns no
                // tables, the catch below logs it and shows a generic toastr error, and the loader
                // is left visible.
                DataSet ds = employeeAvailability.GetAllUserLeaves();
                Repeater1.DataSource = ds.Tables[0];
                Repeater1.DataBind();
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Runs for each repeater row and points both reject links at the client modal, passing
        /// that row's id, email, date range and user name.
        /// </summary>
        protected void TimeOffRequest_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items have no data row, so only data items are handled.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView dr = (DataRowView)e.Item.DataItem;

                string rowId = dr["ID"].ToString();
                string EmailEmployee = dr["email_id"].ToString();
                string userFromTime = dr["UserFromTime"].ToString();
                string userToTime = dr["UserToTime"].ToString();
                // Builds the "From: x To: y" text in the shape that btnHiddenPostback cuts apart
                // on the "From:" and "To:" markers.
                string dateRange = "From: " + userFromTime + " To: " + userToTime;
                string UserName = dr["UserName"].ToString();

                // Get the reject link buttons
                LinkButton lnkReject1 = (LinkButton)e.Item.FindControl("lnkReject1");
                LinkButton lnkReject2 = (LinkButton)e.Item.FindControl("lnkReject2");

                // Values are escaped so that quotes or backslashes in names or emails cannot end
                // the single-quoted JavaScript literals built below.
                string jsRowId = HttpUtility.JavaScriptStringEncode(rowId);
                string jsEmail = HttpUtility.JavaScriptStringEncode(EmailEmployee);
                string jsDateRange = HttpUtility.JavaScriptStringEncode(dateRange);
                string jsUserName = HttpUtility.JavaScriptStringEncode(UserName);

                // Assign click event to open modal
                if (lnkReject1 != null)
                {
                    // The trailing "return false" cancels the link's own postback, so a click only
                    // opens the modal.
                    lnkReject1.OnClientClick = $"openRejectModal('{jsRowId}','{jsEmail}','{jsDateRange}','{jsUserName}'); return false;";
                }
                if (lnkReject2 != null)
                {
                    lnkReject2.OnClientClick = $"openRejectModal('{jsRowId}','{jsEmail}','{jsDateRange}','{jsUserName}'); return false;";
                }
            }
        }
        /// <summary>
        /// Completes a rejection from values in hidden fields posted with the form. It marks the
        /// request Rejected with the reason, deletes its timesheet records, mails the employee and
        /// rebinds.
        /// </summary>
        protected void btnHiddenPostback_Click(object sender, EventArgs e)
        {
            try
            {

                string rowId = IdUser.Value;
                string initiatorComments = Reasonreject.Value;
                string email = EmailEmployee.Value;
                string username = hdnUserName.Value;
                string dateRange = hdnDateRange.Value;
                // Takes the text between the markers, e.g. "From: A To: B" gives "A" and "B". If
                // "To:" is absent, the length goes negative, Substring throws, and the catch below
                // reports it.
                string fromDatetime = dateRange.Substring(dateRange.IndexOf("From:") + 5, dateRange.IndexOf("To:") - (dateRange.IndexOf("From:") + 5)).Trim();
                string toDatetime = dateRange.Substring(dateRange.IndexOf("To:") + 3).Trim();
                // ✅ Parse original DateTime values
                DateTime parsedFrom;
                // Text that does not parse leaves DateTime.MinValue, whose time is midnight, so
                // FormatDateTimeSmart renders it as a date only.
                DateTime.TryParse(fromDatetime, out parsedFrom);
                DateTime parsedTo;
                DateTime.TryParse(toDatetime, out parsedTo);

                // ✅ Format them for display
                string userFromTime = FormatDateTimeSmart(parsedFrom);
                string userToTime = FormatDateTimeSmart(parsedTo);

                string displayRange = $"From: {userFromTime} To: {userToTime}";

                // Convert.ToInt32 throws on a non-numeric id, which the catch handles. When the
                // update returns false, nothing further happens and no message is shown.
                bool update = employeeAvailability.UpdateApprovalStatus(Convert.ToInt32(rowId), "Rejected", SessionState._User.UserName, initiatorComments);
                if (update)
                {
                    // Timesheet records are deleted only after the status change has succeeded.
                    employeeAvailability.DeleteTimesheetRecords(Convert.ToInt32(rowId));
                    SendMail objMail = new SendMail();
                    objMail.LeaveRejectiondMail(username, displayRange, "Time Off request not approved", email, initiatorComments, Server.MapPath("~/Template/"));
                    BindRepeater();
                    string msg = "toastr.success('Request Rejected Successfully');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", msg, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Approves every visible, checked row in one postback and picks the unpaid or regular
        /// approval mail for each row from its leave category.
        /// </summary>
        protected void btn_ApproveAll_Click(object sender, EventArgs e)
        {
            try
            {
                bool anySelected = false;
                bool anyUpdated = false;

                foreach (RepeaterItem item in Repeater1.Items)
                {
                    CheckBox chkRow = (CheckBox)item.FindControl("chkRow");
                    // A checked box is skipped when it is not visible, so rows with a hidden
                    // checkbox are never batch-approved.
                    if (chkRow != null && chkRow.Visible && chkRow.Checked)
                    {
                        anySelected = true;

                        HiddenField hfLeaveData = (HiddenField)item.FindControl("hfLeaveData");
                        if (hfLeaveData != null)
                        {
                            // The payload is "id|email|from|to|userName|category". A row with any
                            // other field count is skipped, but it still counts as selected.
                            string[] parts = hfLeaveData.Value.Split('|');
                            if (parts.Length == 6)
                            {
                                string rowId = parts[0];
                                string email = parts[1];
                                string fromDatetime = parts[2];
                                string toDatetime = parts[3];
                                string userName = parts[4];
                                string baseLeaveCategoryName = parts[5];

                                string dateRange = $"From: {FormatDateTimeSmart(fromDatetime)} To: {FormatDateTimeSmart(toDatetime)}";

                                // This is a case-insensitive substring test, so any category whose
                                // name contains "unpaid time off" gets the unpaid approval mail.
                                bool isUnpaidBase =
                                    !string.IsNullOrEmpty(baseLeaveCategoryName) &&
                                    baseLeaveCategoryName.ToLower().Contains("unpaid time off");

                                bool update = employeeAvailability.UpdateApprovalStatus(
                                    Convert.ToInt32(rowId),
                                    "Approved",
                                    SessionState._User.UserName
                                );

                                // The timesheet call and the mail run only after a successful
                                // status update, and anyUpdated records that at least one row
                                // changed.
                                if (update)
                                {
                                    anyUpdated = true;
                                    employeeAvailability.UpdateApprovalTimesheet(
                                        Convert.ToInt32(rowId),
                                        "Approved",
                                        SessionState._User.UserName
                                    );

                                    if (isUnpaidBase)
                                    {
                                        
                                        _SendMail.LeaveApprovedUnPaidMail(userName, dateRange, "Time Off Request Approved", email, Server.MapPath("~/Template/"));
                                    }
                                    else
                                    {
                                       
                                        _SendMail.LeaveApprovedMail(userName, dateRange, "Time Off Request Approved", email, Server.MapPath("~/Template/"));
                                    }


                                }
                            }
                        }




                    }
                }

                // Returns before rebinding when nothing was checked, so the list stays as posted.
                if (!anySelected)
                {
                    string msg = "Please select at least one request to approve";
                    string script = "toastr.error('" + msg + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                    return;
                }

                // Rebinds before the toast is queued. The success toast appears when at least one
                // row updated, and the failure toast when none did.
                BindRepeater();

                if (anyUpdated)
                {
                    string successMsg = "toastr.success('All selected requests were approved.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "batchSuccess", successMsg, true);
                }
                else
                {
                    string failMsg = "toastr.error('No requests were updated.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "batchFailure", failMsg, true);
                }

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Approves the single row whose LinkButton raised the event. The button's NamingContainer
        /// is the RepeaterItem that holds the same hfLeaveData payload the batch approval reads.
        /// </summary>
        protected void btnApprove_Click(object sender, EventArgs e)
        {
            try
            {

                LinkButton btn = (LinkButton)sender;
                RepeaterItem item = (RepeaterItem)btn.NamingContainer;

                // --- Find the hidden field that stores the row data ---
                HiddenField hfLeaveData = (HiddenField)item.FindControl("hfLeaveData");
                if (hfLeaveData != null)
                {
                    string[] parts = hfLeaveData.Value.Split('|');
                    if (parts.Length >= 0)
                    {
                        // Only the first five fields are used. A payload with fewer fields throws
                        // IndexOutOfRangeException, which the catch below logs and reports.
                        string rowId = parts[0];
                        string email = parts[1];
                        string fromDatetime = parts[2];
                        string toDatetime = parts[3];
                        string userName = parts[4];
                        string dateRange = "From: " + FormatDateTimeSmart(fromDatetime) + " To: " + FormatDateTimeSmart(toDatetime);

                        bool update = employeeAvailability.UpdateApprovalStatus(Convert.ToInt32(rowId), "Approved", SessionState._User.UserName);
                        if (update)
                        {
                            // Insert Timesheets for the approved date range
                            employeeAvailability.UpdateApprovalTimesheet(Convert.ToInt32(rowId), "Approved", SessionState._User.UserName);
                            // Sends the regular approval mail without reading the category field.
                            _SendMail.LeaveApprovedMail(userName, dateRange, "Time Off Request Approved", email, Server.MapPath("~/Template/"));
                            BindRepeater();
                            string msg = "toastr.success('Request Approved Successfully');";
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", msg, true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Returns a parsable string as MM/dd/yyyy. Any non-string value, such as a boxed DateTime
        /// or DBNull, gives null from the "as" cast, so the result is an empty string.
        /// </summary>
        protected string FormatDate(object dateValue)
        {
            string dateString = dateValue as string; // Ensure it's a string

            if (dateString != null && DateTime.TryParse(dateString, out DateTime parsedDate))
            {
                return parsedDate.ToString("MM/dd/yyyy");
            }

            return string.Empty; // Return empty if invalid
        }

        /// <summary>
        /// Page method that client script can call with session enabled. It returns the user's
        /// holiday dates as "yyyy-MM-dd" strings in table order, and Convert.ToDateTime throws when
        /// a HolidayDate cell is DBNull.
        /// </summary>
        [System.Web.Services.WebMethod(EnableSession = true)]
        public static List<string> GetHolidayDates(int userId)
        {
            var leaveClass = new UserTimeOutRequestClass();
            DataTable dt = leaveClass.GetHolidayDates(userId);

            var dateList = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                DateTime holidayDate = Convert.ToDateTime(row["HolidayDate"]);
                dateList.Add(holidayDate.ToString("yyyy-MM-dd"));
            }

            return dateList;
        }

        /// <summary>
        /// For "EditLeave", splits the command argument "id|from|to|hours|description" into its
        /// parts; any other command name is ignored.
        /// </summary>
        protected void TimeOff_ActionCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "EditLeave")
            {
                string[] parts = e.CommandArgument.ToString().Split('|');

                string id = parts[0];
                string fromTime = parts[1];
                string toTime = parts[2];
                string appliedHours = parts[3];
                string description = parts[4];
            }
        }

        /// <summary>
        /// Saves an edited request. It reads the stored request for the old times and user details,
        /// parses the new range from the posted form, updates through TimeOffClass, mails the
        /// employee and admins, then rebinds and closes the modal.
        /// </summary>
        protected void btnSaveEditLeave_Click(object sender, EventArgs e)
        {
            try
            {
                // Both hidden fields must hold numbers. Empty or invalid text throws, and this
                // method's catch only logs, so the user sees no message.
                long leaveId = Convert.ToInt64(hfEditLeaveId.Value);
                decimal oldApplied = Convert.ToDecimal(hfOldApplied.Value);
                string oldFromTime = string.Empty;
                string oldToTime = string.Empty;
                string userName = string.Empty;
                string userEmail = string.Empty;
                string categoryName = string.Empty;

                // --- Get old leave data ---
                DataTable dt = _leaveRequestClass.GetLeaveDetailsWithUser(leaveId);
                // When no row is found, the old times and user details stay empty. The mail call
                // below substitutes fallbacks only for the name and category.
                if (dt.Rows.Count > 0)
                {
                    DataRow row = dt.Rows[0];
                    oldFromTime = Convert.ToDateTime(row["FromTime"]).ToString("MM/dd/yyyy HH:mm");
                    oldToTime = Convert.ToDateTime(row["ToTime"]).ToString("MM/dd/yyyy HH:mm");
                    userName = Convert.ToString(row["user_name"]);
                    userEmail = Convert.ToString(row["Email_ID"]);
                    categoryName = Convert.ToString(row["CategoryName"]);

                }

                // --- Get new values from inputs ---
                string fromDate = Request.Form["editFromDate"];
                string toDate = Request.Form["editToDate"];
                string fromTime = Request.Form["editFromTime"];
                string toTime = Request.Form["editToTime"];

                // ParseExact needs exactly MM/dd/yyyy plus a 24-hour HH:mm time in invariant
                // culture. A value in any other shape, such as one with AM/PM, throws.
                DateTime fromDateTime = DateTime.ParseExact(fromDate + " " + fromTime, "MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                DateTime toDateTime = DateTime.ParseExact(toDate + " " + toTime, "MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);

                // --- NEW FIELDS ---
                string description = Request.Form["editDescription"];
                string appliedHoursText = Request.Form["editAppliedHours"];

                // Hours keep the old applied value unless the posted text parses as a decimal, so
                // a blank or non-numeric entry leaves the hours unchanged.
                decimal appliedHours = oldApplied; // fallback

                // Convert hours input properly
                if (!string.IsNullOrWhiteSpace(appliedHoursText))
                {
                    if (decimal.TryParse(appliedHoursText, out decimal parsedHours)) appliedHours = parsedHours;
                }

                // --- Call DAL method ---
                TimeOffClass.UpdateLeaveTimeOnly(
                    leaveId,
                    fromDateTime,
                    toDateTime,
                    oldApplied,
                    appliedHours,
                    description
                );

                // --- Email Notification ---

                // Build email recipient list (employee + admins)
                List<string> recipientEmails = new List<string>();
                if (!string.IsNullOrWhiteSpace(userEmail))
                {
                    recipientEmails.Add(userEmail);
                }
                // Admin addresses are added after the employee's, skipping blanks and exact
                // case-sensitive duplicates, so the employee always comes first.
                List<string> adminEmails1 = new UserClass().GetAdminEmails();
                if (adminEmails1 != null && adminEmails1.Count > 0)
                {
                    foreach (string adminEmail in adminEmails1)
                    {
                        if (!string.IsNullOrWhiteSpace(adminEmail) && !recipientEmails.Contains(adminEmail))
                        {
                            recipientEmails.Add(adminEmail);
                        }
                    }
                }


                // Send email ONLY if at least 1 recipient exists
                if (recipientEmails.Count > 0)
                {
                    // Format dates for email
                    string newFromTimeFormatted = fromDateTime.ToString("MM/dd/yyyy HH:mm");
                    string newToTimeFormatted = toDateTime.ToString("MM/dd/yyyy HH:mm");

                    // The old times are the stored values read before the update. A missing
                    // session user is named "Admin", and an empty category becomes "N/A".
                    _SendMail.LeaveRequestUpdatedMail(
                        string.IsNullOrWhiteSpace(userName) ? "User" : userName,
                        oldFromTime,
                        oldToTime,
                        newFromTimeFormatted,
                        newToTimeFormatted,
                        string.IsNullOrWhiteSpace(categoryName) ? "N/A" : categoryName,
                        SessionState._User != null ? SessionState._User.UserName : "Admin",
                        "Time Off Request Updated – " + userName,
                        recipientEmails,
                        Server.MapPath("~/Template/")
                    );
                }

                // --- Refresh UI ---
                BindRepeater();

                // Closes the edit modal client-side and shows success; this runs only when every
                // step above finished without an exception.
                ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "closeModal",
                    "$('#editLeaveModal').modal('hide'); toastr.success('Leave updated successfully');",
                    true
                );

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Approves a request from a LinkButton whose CommandArgument is
        /// "id|email|userName|to|from". The split runs before the try, so an argument with fewer
        /// than five fields throws outside this handler's error handling.
        /// </summary>
        protected void btnApproveUnpaid_Click(object sender, EventArgs e)
        {
            LinkButton btn = (LinkButton)sender;
            string[] dataParts = btn.CommandArgument.Split('|');
            string rowId = dataParts[0];
            string email = dataParts[1];
            string userName = dataParts[2];
            string toDatetime = dataParts[3];
            string fromDatetime = dataParts[4];
            // The dates are put into the range exactly as posted, without FormatDateTimeSmart.
            string dateRange = "From: " + fromDatetime + " To: " + toDatetime;

            try
            {
                // The timesheet call and the unpaid approval mail follow only a successful status
                // update.
                bool update = employeeAvailability.UpdateApprovalStatus(Convert.ToInt32(rowId), "Approved", SessionState._User.UserName);
                if (update)
                {
                    // Insert Unpaid Timesheets for weekends/holidays
                    employeeAvailability.UpdateApprovalTimesheet(Convert.ToInt32(rowId), "Approved", SessionState._User.UserName);
                    _SendMail.LeaveApprovedUnPaidMail(userName, dateRange, "Time Off Request Approved", email, Server.MapPath("~/Template/"));
                    BindRepeater();
                    string msg = "toastr.success('Request Approved Successfully');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", msg, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Works like the unpaid approval but uses UpdatePaidApprovalStatus, makes no separate
        /// timesheet call, and sends the paid approval mail.
        /// </summary>
        protected void btnApprovePaid_Click(object sender, EventArgs e)
        {
            LinkButton btn = (LinkButton)sender;
            string[] dataParts = btn.CommandArgument.Split('|');
            string rowId = dataParts[0];
            string email = dataParts[1];
            string userName = dataParts[2];
            string toDatetime = dataParts[3];
            string fromDatetime = dataParts[4];
            string dateRange = "From: " + fromDatetime + " To: " + toDatetime;

            try
            {
                bool update = employeeAvailability.UpdatePaidApprovalStatus(Convert.ToInt32(rowId), "Approved", SessionState._User.UserName);
                if (update)
                {
                    _SendMail.LeaveApprovedPaidMail(userName, dateRange, "Time Off Request Approved", email, Server.MapPath("~/Template/"));
                    BindRepeater();
                    string msg = "toastr.success('Request Approved Successfully');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", msg, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Parses the text with the current culture. A time of exactly midnight gives the date
        /// only; any other time adds a 12-hour clock, so 14:30 becomes "MM/dd/yyyy 02:30 PM".
        /// Unparsable text is returned as given.
        /// </summary>
        private string FormatDateTimeSmart(string value)
        {
            if (DateTime.TryParse(value, out DateTime dt))
            {
                if (dt.TimeOfDay == TimeSpan.Zero)
                    return dt.ToString("MM/dd/yyyy");           // date only
                else
                    return dt.ToString("MM/dd/yyyy hh:mm tt");  // date + time
            }
            return value; // fallback
        }

        /// <summary>
        /// Applies the same midnight rule to a value that is already parsed; the rejection path
        /// uses this overload.
        /// </summary>
        private string FormatDateTimeSmart(DateTime dt)
        {
            if (dt.TimeOfDay == TimeSpan.Zero)
                return dt.ToString("MM/dd/yyyy");           // date only
            else
                return dt.ToString("MM/dd/yyyy hh:mm tt");  // date + time
        }
    }
}
