/*
 * Lets a user request time off and withdraw earlier requests, and lets an Admin or HR user do the
 * same for another employee. Page_Load binds the employee dropdown and then picks an employee from
 * session. Categories, recipients, the request grid and holiday dates are all loaded for that
 * selected value. btnSend_Click reads the balance from the database and then checks the 90-day
 * hiring rule for vacation, the remaining balance and per-day conflicts. It then stores a Pending
 * request and mails recipients. Withdrawal goes through the static WithdrawLeaveApplication, which
 * checks MayActFor, restores the hours and removes timesheet rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using System.Web.Services;
using System.Web.Script.Serialization;

namespace ElreDor.Timesheet
{
    public partial class UserTimeOutRequest : System.Web.UI.UserControl
    {
        private readonly string connectionString = DbConfig.GetConnectionString();
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        EmployeeAvailabilityClass employeeAvailability = new EmployeeAvailabilityClass();

        /// <summary>
        /// JSON array of yyyy-MM-dd strings for the markup. The "[]" default keeps it valid JSON on
        /// postbacks where LoadHolidayDates does not run, which is every postback except a change
        /// of employee.
        /// </summary>
        protected string HolidayDatesJson = "[]"; 

        readonly UserClass _userClass = new UserClass();

        SendMail _SendMail = new SendMail();
        readonly TimeOffClass _TimeOff = new TimeOffClass();
        readonly UserTimeOutRequestClass _leaveRequestClass = new UserTimeOutRequestClass();
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                PageLoaderHelper.ShowPageLoader(this.Page);
                GenericHelper.SetEmployeeDropdownEnabled(ddlEmployee);
                if (!this.Page.IsPostBack)
                {
                    // Binding happens only on the first load. SetSelectedUser must come after
                    // BindUserDropdown because it looks for its value among the bound items, and
                    // every loader after it reads ddlEmployee.SelectedValue.
                    GenericHelper.BindUserDropdown(ddlEmployee);
                    SetSelectedUser();
                    LeaveEntitlementBalance();
                    FirstPos();
                    BindRepeater();
                    LoadHolidayDates();
                    // Copies the final selection into a hidden field for the client side.
                    hdnUserId.Value = ddlEmployee.SelectedValue;
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and shown as a generic toastr without rethrowing, so the
                // control still renders with whatever was bound before the failure.
                _ErrorLog.InsertErrorlog(ex);
                string script = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);

            }
        }

        private void LoadHolidayDates()
        {
            // Holidays are fetched per selected employee, and each date is written as yyyy-MM-dd
            // before the list is serialized into HolidayDatesJson.
            var holidayTable = _leaveRequestClass.GetHolidayDates(Convert.ToInt32(ddlEmployee.SelectedValue));
            var holidayDates = new List<string>();

            foreach (DataRow row in holidayTable.Rows)
            {
                DateTime date = Convert.ToDateTime(row["HolidayDate"]);
                holidayDates.Add(date.ToString("yyyy-MM-dd")); // format to match JS Date
            }

            HolidayDatesJson = new JavaScriptSerializer().Serialize(holidayDates);
        }

        #region "Method FirstPos"
        /// <summary>
        /// WHen page is loaded first time to bind the data to the dropdwon.
        /// </summary>

        private void FirstPos()
        {
            // The category list depends on the selected employee, which is why
            // ddlEmployee_SelectedIndexChanged calls this again.
            GetUserEmails();
            GetLeaveCategory();
            GetLeaveShowTime();
        }
        #endregion

        #region "Emplyee Availability"
        private void BindRepeater()
        {
            try
            {
                // Fills the grid with the selected employee's requests. The page loader shown in
                // Page_Load is hidden only once this succeeds.
                long userId = Convert.ToInt64(ddlEmployee.SelectedValue);
                DataSet ds = employeeAvailability.GetUserLeaveStatusByUserId(userId);
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this.Page);

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string script = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);

            }
        }


        #endregion

        private void GetUserEmails()
        {
            var users = _CommonClass.GetUserEmails().Tables[0];
            _FillControls.FillListBox(lstTo, users, "Name", "Id", "", "", "");

            // Set multiple listed emails as selected
            List<string> selectedNames = new List<string>
            {
                 "admin@portal.example",
                 "approver@portal.example"
            };
            // SetSelectedItems compares against each item's display text, so the preselection
            // takes effect only where the Name column holds exactly these strings.
            SetSelectedItems(lstTo, selectedNames);
        }

        private void ApplyUnpaidLeaveRule()
        {
            if (ddlCategory.Items.Count == 0) return;

            decimal vacationBalance = 0;
            decimal.TryParse(lblEmployeeVacationLeaveBalance.Text.Replace(" hrs", ""), out vacationBalance);

            // If balance > 0, remove unpaid leave option
            if (vacationBalance > 0)
            {
                var unpaidItem = ddlCategory.Items.FindByValue("8");
                if (unpaidItem != null)
                {
                    ddlCategory.Items.Remove(unpaidItem);
                }
            }
        }

        private void GetLeaveCategory()
        {
            // Leave categories are fetched per employee, so the list can differ between employees.
            var category = _CommonClass.GetLeaveCategoryByUserID(Convert.ToInt32(ddlEmployee.SelectedValue)).Tables[0];
            _FillControls.FillDropDownList(ddlCategory, category, "Name", "Id", "Select", "0", "0");
        }
        private void GetLeaveShowTime()
        {
            var ShowTime = _CommonClass.GetLeaveShowTime().Tables[0];
            _FillControls.FillDropDownList(ddlShowTime, ShowTime, "Name", "Id", "Select", "0", "0");
        }
        /// <summary>
        /// Needs EnableSession because MayActFor reads the signed-in user from session. The UserId
        /// argument plays no part: the owner is read from the stored request row. Each outcome,
        /// including refusal, is returned as a message string rather than an exception.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string WithdrawLeaveApplication(int applicationId,int UserId)
        {
            UserTimeOutRequestClass obj = new UserTimeOutRequestClass();
            DataTable dt = obj.GetLeaveDetails(applicationId);
            // An empty result ends here before anything is changed.
            if (dt.Rows.Count == 0) return "Invalid or already withdrawn Time Off request.";
            DataRow row = dt.Rows[0];
            // Only the owner of the request, or an Admin or HR user, gets past this point.
            if (!GenericHelper.MayActFor(Convert.ToInt64(row["UserId"])))
                return "You are not allowed to withdraw this Time Off request.";

            int categoryId = Convert.ToInt32(row["CategoryID"]);
            decimal days = Convert.ToDecimal(row["EmpAppliedLeaves"]);

            // The category and applied amount are read before withdrawing so the same amount can
            // be added back to that category's balance.
            obj.WithdrawLeaveApplication(applicationId);
            obj.UpdateLeaveBalance(Convert.ToInt32(row["UserId"]), categoryId, days);

            // The timesheet rows are deleted on a separate connection after the balance update; no
            // transaction in this method spans the three steps.
            string cs = DbConfig.GetConnectionString();
            using (SqlConnection con = new SqlConnection(cs))
            {
                using (SqlCommand cmd = new SqlCommand("DeleteApprovedLeaveTimeSheet", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", applicationId);
                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }

            return "Time Off request withdrawn successfully and hours restored.";
        }

        public static string GetUserEmail(int userId)
        {
            var _obj = new UserTimeOutRequestClass();
            string Email = _obj.GetUserEmail(userId);
            return Email;
        }

        private void LeaveEntitlementBalance()
        {
        }

        // Helper to safely convert + add "hrs"
        private string GetValue(DataRow row, string columnName)
        {
            return row[columnName] != DBNull.Value ? row[columnName].ToString() + " hrs" : "0 hrs";
        }
        protected void btnSend_Click(object sender, EventArgs e)
        {
            try
            {
                decimal newLeaveBalance;
                // The balances are read from the database; the form's hidden fields only show them.
                decimal available = new TimeOffClass().GetEmployeeLeaveBalance(Convert.ToInt64(ddlEmployee.SelectedValue), Convert.ToInt64(ddlCategory.SelectedValue));
                // The hidden fields are overwritten with server values, so later reads of them see
                // the database balance; only hdnTotalHours still comes from the form. For example,
                // 40 available and 16 requested gives 24, while 48 requested gives -8.
                hdnAvailableBalance.Value = available.ToString();
                hdnNewBalance.Value = (available - decimal.Parse(hdnTotalHours.Value)).ToString();
                newLeaveBalance = decimal.Parse(hdnNewBalance.Value);
                string selectedLeaveCategory = ddlCategory.SelectedItem.Text.ToLower();
                DateTime endDate = DateTime.Now;
                // Despite its name, endDate holds the parsed start date, and both the 90-day rule
                // and the year calculation use it. An unparseable start date ends the handler
                // without any message.
                if (!DateTime.TryParse(txtStartDate.Text, out endDate))
                        return; 

                if (ddlCategory.SelectedItem.Text.Contains("Vacation (Paid Time Off)"))
                {
                    // An unparseable hiring date also returns silently. Example: a start date
                    // exactly 90 days after hiring equals hiringDate.AddDays(90) and passes, while
                    // a start 89 days after hiring is refused.
                    if (!DateTime.TryParse(ElreDor.Classes.SessionState._User.HiringDate, out DateTime hiringDate))
                        return;

                    // Check if within 90 days of hiring date
                    if (hiringDate.AddDays(90) > endDate)
                    {
                        string errormsg = "You are not eligible to request time off within 90 days of your hiring date.";

                        // Show error toastr
                        string s = $@"
toastr.error('{errormsg}', 'Error', {{ timeOut: 3000 }});
setTimeout(function () {{
    window.location.href = window.location.href;
}}, 3200);
";

                        // The page reloads after 3200 ms, just after the 3000 ms toast closes.
                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "HiringDateError", s, true);
                        return;

                    }
                }

                // Only a category whose lowercased text contains "unpaid" may take the balance
                // below zero.
                if (newLeaveBalance < 0 && !selectedLeaveCategory.Contains("unpaid"))
                {
                    string script = $@"
toastr.error('Balance is not available', 'Error', {{ timeOut: 3000 }});
setTimeout(function () {{
    window.location.href = window.location.href;
}}, 3200);
";
                    ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "BalanceError", script, true);
                    return; // Stop the code here myself
                }

                long userId = Convert.ToInt64(ddlEmployee.SelectedValue);
                // This is the email of the selected employee, not of the signed-in user.
                var UserEmail = GetUserEmail(Convert.ToInt32(ddlEmployee.SelectedValue));
                bool isFullDay = chk_IsFullDay.Checked;
                string endTime;
                string startTime;
                // A full-day request stores bare dates. Otherwise each end is the date and time
                // text joined by a space, with no parsing.
                if (isFullDay)
                {
                    startTime = txtStartDate.Text;
                    endTime = txtEnd.Text;

                }
                else
                {
                    startTime = txtStartDate.Text + " " + txtStartTime.Text;
                    endTime = txtEnd.Text + " " + txtEndTime.Text;
                }

                DateTime requestedDate = DateTime.Now;
                bool isRejected = false;
                string status = "Pending";
                int categoryId = int.Parse(ddlCategory.SelectedValue);
                int currentYear = DateTime.Now.Year;
                // A start in any later year counts as next year, and a start in the current or an
                // earlier year counts as the current year; with current year Y, a start in Y+2
                // still gives Y+1.
                int yearApplied = endDate.Year > currentYear ? currentYear + 1 : currentYear;
                // Drops the first five characters of the category text and then removes any
                // current or next year number. For a text "<year> Vacation (Paid Time Off)" this
                // gives "Vacation (Paid Time Off)", and modifiedBalanceType below becomes
                // "Vacation". A text shorter than five characters throws, which the catch turns
                // into the generic error.
                string balanceType = ddlCategory.SelectedItem.Text.Substring(5);
                balanceType = balanceType.Replace(currentYear.ToString(), "").Replace((currentYear + 1).ToString(), "").Trim();
                string YearApplied = string.Format("{0} {1}", yearApplied, balanceType);

                var yearApplied1 = YearApplied;
                int showTimeId = int.Parse(ddlShowTime.SelectedValue);
                string showTime = ddlShowTime.SelectedItem.Text;
                string subject = txtSubject.Text;
                string note = txtdescription.Text;
                decimal hoursApplied;
                decimal availableBalance;
                decimal newBalanceHour;
                // The balances now hold the server values set above. An empty or non-numeric
                // hdnTotalHours throws FormatException, which also lands in the generic error.
                hoursApplied = decimal.Parse(hdnTotalHours.Value);
                availableBalance = decimal.Parse(hdnAvailableBalance.Value);
                newBalanceHour = decimal.Parse(hdnNewBalance.Value);
                string modifiedBalanceType = ddlCategory.SelectedItem.Text.Substring(5);
                modifiedBalanceType = modifiedBalanceType.Replace(" (Paid Time Off)", "");


                //Condiion to check if the requested date already exists in the timesheet table.
                using (SqlConnection con = new SqlConnection(connectionString))
                {
                    int userId1 = Convert.ToInt32(ddlEmployee.SelectedValue);

                    // Parse the date strings to DateTime objects
                    if (DateTime.TryParse(txtStartDate.Text.Trim(), out DateTime fromDate) &&
                        DateTime.TryParse(txtEnd.Text.Trim(), out DateTime toDate))
                    {
                        // Use the class's GetConflictingLeaveDates method
                        List<DateTime> conflictDates = GetConflictingLeaveDates(userId1, fromDate, toDate);

                        // The return sits inside the loop, so only the earliest conflicting day is
                        // reported and nothing is stored.
                        if (conflictDates.Count > 0)
                        {
                            foreach (DateTime date in conflictDates)
                            {
                                Console.WriteLine($"Time Off request already applied on: {date.ToShortDateString()}");
                                string conflictMsg = $"Time Off request already applied on: {date.ToShortDateString()}";
                                string script = $@"
toastr.error('{conflictMsg}', 'Error', {{ timeOut: 3000 }});
setTimeout(function () {{
    window.location.href = window.location.href;
}}, 3200);
";
                                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "LeaveDuplicate", script, true);
                                return;
                            }
                        }
                        else
                        {
                            // No conflicts, proceed with the leave request
                            Console.WriteLine("No conflicts. You can request for Time Off.");
                        }
                    }
                    else
                    {
                        // Handle invalid date format
                        Console.WriteLine("Invalid date format. Please enter a valid date.");
                    }
                }

                // The request is stored as Pending and not rejected, together with the database
                // balance, the requested hours and the resulting balance.
                employeeAvailability.InsertEmployeeAvailabilityForApproval(userId, startTime, endTime, requestedDate, isFullDay, isRejected, status, categoryId, YearApplied, showTimeId, showTime, subject, note, availableBalance, hoursApplied, newBalanceHour, modifiedBalanceType, UserEmail);

                string leaveDetails = "From: " + startTime + " To: " + endTime;
                // The link is built from the current request's scheme and host. The trailing slash
                // is trimmed so that joining the page path leaves exactly one slash.
                string siteUrl = System.Web.HttpContext.Current.Request.Url.Scheme + "://" + System.Web.HttpContext.Current.Request.Url.Authority + "/";
                siteUrl = siteUrl.TrimEnd('/'); // Remove any trailing slash
                string getmessageUrl = siteUrl + "/Timesheet/ManageTimeOutRequest.aspx"; // Ensure only one `/`


                var Users = _userClass.GetAllRecipientEmails();//Get active user emails.

                // No mail is sent when the recipient list is empty; the request is still stored.
                if (Users.Count > 0)
                {
                    _SendMail.leaveRequestMail(ddlEmployee.SelectedItem.ToString(), ddlCategory.SelectedItem.Text.Substring(5), startTime, endTime, "New Time Off Request Submitted by " + ddlEmployee.SelectedItem.ToString(), Users, Server.MapPath("~/Template/"), getmessageUrl);
                }

                BindRepeater();

                string msg = "Request sent successfully";

                // The reload after the toast rebinds everything through the first-load path.
                string script1 = $@"
toastr.success('{msg}', 'Success', {{ timeOut: 3000 }});
setTimeout(function () {{
    hidePageLoader();
    window.location.href = window.location.href;
}}, 3200);
";

                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "RequestSuccess", script1, true);


            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";

                string script = $@"
toastr.error('{msg}', 'Error', {{ timeOut: 3000 }});
setTimeout(function () {{
    window.location.href = window.location.href;
}}, 3200);
";

                // The Guid makes each error script key unique, so a second registration in the
                // same response is not dropped.
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "ShowLeaveError_" + Guid.NewGuid().ToString(), script, true);
            }
   
        }


        protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator rows carry no data item, so only item rows are
            // formatted. A null FromDate or ToDate would throw in Convert.ToDateTime.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView drv = (DataRowView)e.Item.DataItem;

                TableCell tdFromDate = (TableCell)e.Item.FindControl("tdFromDate");
                DateTime FromDate = Convert.ToDateTime(drv["FromDate"]);
                tdFromDate.Text = FromDate.ToString("MM/dd/yyyy hh:mm tt");


                TableCell tdToDate = (TableCell)e.Item.FindControl("tdToDate");
                DateTime ToDate = Convert.ToDateTime(drv["ToDate"]);
                tdToDate.Text = ToDate.ToString("MM/dd/yyyy hh:mm tt");
            }
        }


        protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Withdraw")
            {
                HiddenField hfLeaveData = (HiddenField)e.Item.FindControl("hfLeaveData");

                if (hfLeaveData != null && !string.IsNullOrEmpty(hfLeaveData.Value))
                {
                    // The hidden field is expected to hold "start|end|status". Any other number of
                    // parts skips the withdrawal without a message.
                    string[] data = hfLeaveData.Value.Split('|');

                    if (data.Length == 3)
                    {
                        string startDate = data[0];
                        string endDate = data[1];
                        string status = data[2];

                        string leaveDetails = "From: " + startDate + " To: " + endDate;

                        // The id comes from the command argument, and WithdrawLeaveApplication
                        // applies the same ownership check as its other callers.
                        int applicationId = Convert.ToInt32(e.CommandArgument);

                        WithdrawLeaveApplication(applicationId, Convert.ToInt32(ddlEmployee.SelectedValue));


                        // Only an approved request also has its timesheet records deleted and the
                        // admins notified.
                        if (status == "Approved")
                        {
                            employeeAvailability.DeleteTimesheetRecords(Convert.ToInt32(applicationId));
                            var Emails = _userClass.GetAdminEmails();
                            _SendMail.WithDrawRequestMail(ddlEmployee.SelectedItem.Text, leaveDetails, "Time Off Request Withdrawal Notification –  " + ddlEmployee.SelectedItem.Text, Emails, Server.MapPath("~/Template/"));
                        }
                        LeaveEntitlementBalance();
                        BindRepeater();
                        string msg = "Time Off request withdrawn successfully and hours restored.";

                        string script = $@"
    toastr.success('{msg}', 'Success', {{ timeOut: 3000 }});

    setTimeout(function () {{
        hidePageLoader();
        window.location.href = window.location.href;  // safer refresh
    }}, 3200);
";

                        ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "RequestSuccess", script, true);


                    }
                }
            }

        }

        private void SetSelectedItems(ListBox listBox, List<string> itemsToSelect)
        {
            // Matching is by exact, case-sensitive text. Items are only ever selected here, never
            // cleared.
            foreach (ListItem item in listBox.Items)
            {
                if (itemsToSelect.Contains(item.Text)) // Compare by Name instead of Value
                {
                    item.Selected = true;
                }
            }
        }
        protected string FormatDate(object dateValue)
        {
            // Only string values are parsed, so a value that is already a DateTime, or is null,
            // gives an empty string.
            string dateString = dateValue as string;
            DateTime parsedDate;

            if (dateString != null && DateTime.TryParse(dateString, out parsedDate))
            {
                return parsedDate.ToString("MM/dd/yyyy"); // Format as MM/dd/yyyy
            }

            return string.Empty; // Handle invalid date or null values
        }
        protected void txtEnd_TextChanged(object sender, EventArgs e)
        {
            DateTime startDate, endDate;
            // Nothing happens unless both dates parse. An end date earlier than the start is
            // cleared with an error toast, and an equal date is accepted.
            if (!string.IsNullOrEmpty(txtEnd.Text) && !string.IsNullOrEmpty(txtStartDate.Text) &&
    DateTime.TryParse(txtStartDate.Text, out startDate) &&
    DateTime.TryParse(txtEnd.Text, out endDate))
            {
                if (endDate < startDate)
                {
                    string script = "toastr.error('End Date cannot be earlier than Start Date.');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);

                    txtEnd.Text = "";
                    return;
                }
            }
        }
        #region "Conditions"

        /// <summary>
        /// This method check for the conflicting days.
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="fromDate"></param>
        /// <param name="toDate"></param>
        /// <returns></returns>
        public List<DateTime> GetConflictingLeaveDates(int userId, DateTime fromDate, DateTime toDate)
        {
            List<DateTime> conflictDates = new List<DateTime>();
            // Both ends are inclusive and times are dropped, so three consecutive days cost three
            // HasConflictingLeave calls. A start after the end gives an empty list.
            for (DateTime date = fromDate.Date; date <= toDate.Date; date = date.AddDays(1))
            {
                if (_leaveRequestClass.HasConflictingLeave(userId, date))
                {
                    conflictDates.Add(date);
                }
            }
            return conflictDates;
        }
        #endregion
        #region "Controll Emplyee selection"
        private void SetSelectedUser()
        {
            // Retrieve the selected user or fallback to the logged-in user
            string selectedUser = ElreDor.Classes.SessionState._User.OtherUser != 0 ? ElreDor.Classes.SessionState._User.OtherUser.ToString() : null;

            // An OtherUser of 0 means no other employee was chosen, so the signed-in user's own id
            // is used.
            string selectedValue = string.IsNullOrEmpty(selectedUser) || selectedUser == "0"
                ? ElreDor.Classes.SessionState._User.UserId.ToString()
                : selectedUser;

            // Ensure the dropdown has the selected user
            if (ddlEmployee.Items.FindByValue(selectedValue) != null)
            {
                ddlEmployee.SelectedValue = selectedValue;
                return;
            }
            else
            {
                // Fallback to the logged-in user
                string fallbackValue = ElreDor.Classes.SessionState._User.UserId.ToString();
                // When neither id is in the list the selection is left unchanged. In both fallback
                // cases OtherUser is reset to the signed-in user, while the early return above
                // leaves it as it was.
                if (ddlEmployee.Items.FindByValue(fallbackValue) != null)
                {
                    ddlEmployee.SelectedValue = fallbackValue;
                }
            }

            // Ensure session variables are updated
            ElreDor.Classes.SessionState._User.OtherUser = Convert.ToInt32(ElreDor.Classes.SessionState._User.UserId);
        }

        protected void ddlEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlEmployee.SelectedValue != "")
                hdnUserId.Value = ddlEmployee.SelectedValue;
            // Stores the choice in session so that SetSelectedUser on a later first load reselects
            // this employee. Everything that depends on the employee is then reloaded.
            ElreDor.Classes.SessionState._User.OtherUser = Convert.ToInt32(ddlEmployee.SelectedValue);
            ElreDor.Classes.SessionState._User.OtherUserName = ddlEmployee.SelectedItem.Text;
            // Optional: Perform actions based on the selected user
            GetUserEmail(Convert.ToInt32(ddlEmployee.SelectedValue));
            LeaveEntitlementBalance();
            FirstPos();
            BindRepeater();
            LoadHolidayDates();
        }
        #endregion
    }
}
