/*
 * Runs the time-off request page. It shows the selected employee's leave balances, entitlements
 * and past requests, plus a holiday list for the date picker, and lets requests be submitted or
 * withdrawn. Most lookups key off the employee dropdown, so it must be bound and set before
 * balances, categories, the request list and holidays are loaded. Submitting checks the balance
 * stored in the database and any overlapping requests, inserts a pending request and mails the
 * admin list. Withdrawing marks a request withdrawn, adds its hours back to the matching balance
 * column and removes its timesheet rows through a stored procedure.
 */
using ElreDor.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace ElreDor.Timesheet
{
    public partial class TimeOutRequest : System.Web.UI.Page
    {
        /// <summary>
        /// Read once per page instance and used by the instance queries. The static methods below
        /// fetch their own connection string because they cannot reach instance fields.
        /// </summary>
        readonly string connectionString = DbConfig.GetConnectionString();
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        EmployeeAvailabilityClass employeeAvailability = new EmployeeAvailabilityClass();
        /// <summary>
        /// Stays a JSON empty array until LoadHolidayDates runs. It is protected so the page markup
        /// can read it.
        /// </summary>
        protected string HolidayDatesJson = "[]";
        readonly UserClass _userClass = new UserClass();
        SendMail _SendMail = new SendMail();

        /// <summary>
        /// The page loader is shown on every request but hidden only when BindRepeater succeeds.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                PageLoaderHelper.ShowPageLoader(this);
                GenericHelper.SetEmployeeDropdownEnabled(ddlEmployee);
                // Postbacks skip this block and rely on view state for the controls. Event
                // handlers reload the data themselves.
                if (!Page.IsPostBack)
                {
                    GenericHelper.BindUserDropdown(ddlEmployee);
                    // Order matters here. The employee must be selected before balances are read.
                    // The balance labels must be filled before FirstPos filters the category list,
                    // because ApplyUnpaidLeaveRule reads the vacation balance label.
                    SetSelectedUser();
                    LeaveEntitlementBalance();
                    FirstPos();
                    BindRepeater();
                    LoadHolidayDates();
                }                
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Lists holidays whose Location equals the selected user's Country. Each one becomes a
        /// yyyy-MM-dd string in a JSON array, for example two holidays give a two-element array. No
        /// matching rows give an empty array.
        /// </summary>
        private void LoadHolidayDates()
        {
            DataTable dt = new DataTable();
            using (SqlConnection con = new SqlConnection(DbConfig.GetConnectionString()))
            {
                SqlCommand cmd = new SqlCommand(
                    "SELECT dbo.ZALREVIA_Holidays.Date AS HolidayDate FROM dbo.ZALREVIA_Holidays INNER JOIN dbo.ZALREVIA_User ON dbo.ZALREVIA_Holidays.Location = dbo.ZALREVIA_User.Country WHERE (dbo.ZALREVIA_User.user_id = @Param1)",
                    con
                );
                cmd.Parameters.AddWithValue("@Param1", ddlEmployee.SelectedValue);
                SqlDataAdapter da = new SqlDataAdapter(cmd);
                da.Fill(dt);
            }

            List<string> holidayDates = new List<string>();
            foreach (DataRow row in dt.Rows)
            {
                DateTime holidayDate = Convert.ToDateTime(row["HolidayDate"]);
                holidayDates.Add(holidayDate.ToString("yyyy-MM-dd"));
            }
            HolidayDatesJson = new JavaScriptSerializer().Serialize(holidayDates);
        }

        /// <summary>
        /// Fills the recipients list box, leave categories and show-time choices. None of these
        /// depend on the employee, except that the category list drops unpaid leave using the
        /// balance label.
        /// </summary>
        private void FirstPos()
        {
            GetUserEmails();
            GetLeaveCategory();
            GetLeaveShowTime();
        }
        /// <summary>
        /// Loads the selected user's leave requests into the repeater. Failures are logged and
        /// shown as a toast, and in that case the page loader is left visible.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                long UserId = Convert.ToInt64(ddlEmployee.SelectedValue);
                DataSet ds = employeeAvailability.GetUserLeaveStatusByUserId(UserId);
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Fills the recipient list and preselects a fixed pair of entries. They are matched
        /// against each item's display text, not its value.
        /// </summary>
        private void GetUserEmails()
        {
            DataTable dt = _CommonClass.GetUserEmails().Tables[0];
            _FillControls.FillListBox(lstTo, dt, "Name", "Id", "", "", "");
            SetSelectedItems(lstTo, new List<string>{
                "admin@company.example", "manager@company.example"
                });
        }
        /// <summary>
        /// Drops the unpaid category while the vacation balance is positive. The label text is
        /// reduced to its digits before parsing, so "24.00 hrs" becomes 2400; only whether it is
        /// above zero matters here. A label of just " hrs" yields an empty string, parsing fails,
        /// entitlement stays 0 and unpaid leave stays listed.
        /// </summary>
        private void ApplyUnpaidLeaveRule()
        {
            if (ddlCategory.Items.Count == 0)
            {
                return;
            }
            decimal entitlement = 0;
            decimal.TryParse(new string(lblEmployeeVacationLeaveBalance.Text.Where(char.IsDigit).ToArray()), out entitlement);
            if (entitlement > 0)
            {
                // Matches an exact "Unpaid Leave" text or any text containing "Unpaid", ignoring
                // case. Only the first match is removed.
                var unpaidItem = ddlCategory.Items.Cast<ListItem>().FirstOrDefault(i => i.Text.Equals("Unpaid Leave", StringComparison.OrdinalIgnoreCase) || i.Text.IndexOf("Unpaid", StringComparison.OrdinalIgnoreCase) >= 0);
                if (unpaidItem != null)
                {
                    ddlCategory.Items.Remove(unpaidItem);
                }
            }
        }
        /// <summary>
        /// The list starts with a "Select" item valued "0", so btnSend_Click would parse 0 as the
        /// category if nothing is chosen.
        /// </summary>
        private void GetLeaveCategory()
        {
            DataTable dt = _CommonClass.GetLeaveCategory().Tables[0];
            _FillControls.FillDropDownList(ddlCategory, dt, "Name", "Id", "Select", "0", "0");
            ApplyUnpaidLeaveRule();
        }
        private void GetLeaveShowTime()
        {
            DataTable dt = _CommonClass.GetLeaveShowTime().Tables[0];
            _FillControls.FillDropDownList(ddlShowTime, dt, "Name", "Id", "Select", "0", "0");
        }

       


        /// <summary>
        /// Callable from page script as a page method, and also called directly by
        /// Repeater1_ItemCommand. It returns a status message instead of throwing for expected
        /// refusals.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static string WithdrawLeaveApplication(int applicationId, int UserId)
        {
            string UserEmail = GetUserEmail(UserId);

            string connectionString = DbConfig.GetConnectionString();

            using (SqlConnection con = new SqlConnection(connectionString))
            {
                con.Open();
                // Only a request that is not already withdrawn or rejected is found. This stops a
                // second withdrawal from adding the same hours back twice.
                string selectQuery = "SELECT Id, UserId, CategoryId, EmpAppliedLeaves FROM dbo.ZALREVIA_EmployeeLeaves WHERE(Id = @ApplicationID) AND ApprovalStatus NOT IN ('Withdrawn', 'Rejected')";

                string userId;
                int categoryId;
                decimal hours;
                using (SqlCommand cmd = new SqlCommand(selectQuery, con))
                {
                    cmd.Parameters.AddWithValue("@ApplicationID", applicationId);
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.HasRows)
                        {
                            return "Invalid or already withdrawn leave application.";
                        }

                        reader.Read();
                        userId = reader["UserId"].ToString();
                        categoryId = Convert.ToInt32(reader["CategoryID"]);
                        hours = Convert.ToDecimal(reader["EmpAppliedLeaves"]);
                    }
                }

                // Permission is checked against the request's owner read from the row, not against
                // the UserId argument.
                if (!GenericHelper.MayActFor(Convert.ToInt64(userId)))
                {
                    return "You are not allowed to withdraw this leave application.";
                }

                string LeaveCategory = null;
                // Maps the stored category id to the bracketed balance column it is drawn from.
                // For example, id 4 restores hours into [Sick Time Off]. Any id not listed stops
                // the withdrawal before anything is written.
                switch (categoryId)
                {
                    case 1: LeaveCategory = "Vacation"; break;
                    case 2: LeaveCategory = "Bereavement"; break;
                    case 3: LeaveCategory = "[Jury Duty]"; break;
                    case 4: LeaveCategory = "[Sick Time Off]"; break;
                    case 8: LeaveCategory = "[Unpaid Time Off]"; break; 
                    case 10: LeaveCategory = "[Paid Timeoff by Management]"; break;
                    default: return "Invalid leave category.";
                }
                if (LeaveCategory == null)
                {
                    return "Invalid leave category.";
                }

                string updateLeaveQuery = @"UPDATE dbo.ZALREVIA_EmployeeLeaves 
                                     SET ApprovalStatus = 'Withdrawn' 
                                     WHERE Id = @ApplicationID";

                using (SqlCommand cmd2 = new SqlCommand(updateLeaveQuery, con))
                {
                    cmd2.Parameters.AddWithValue("@ApplicationID", applicationId);
                    cmd2.ExecuteNonQuery();
                }

                // The column name comes only from the fixed switch values above. ISNULL lets a
                // NULL balance start from 0, so withdrawing 8 hours from NULL leaves 8.
                string updateCategoryQuery = @"UPDATE dbo.Employee_LeaveBalance
                                       SET " + LeaveCategory + @" = ISNULL(" + LeaveCategory + @", 0) + @Hours
                                       WHERE UserEmail = @UserEmail";

                using (SqlCommand cmd3 = new SqlCommand(updateCategoryQuery, con))
                {
                    cmd3.Parameters.AddWithValue("@Hours", hours);
                    // The balance row is found by the owner's email from the request row, not the
                    // caller's.
                    cmd3.Parameters.AddWithValue("@UserEmail", GetUserEmail(Convert.ToInt32(userId)));
                    cmd3.ExecuteNonQuery();
                }

                // Runs on a second connection for every withdrawal, whatever the request's
                // approval status was.
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("DeleteApprovedLeaveTimeSheet", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Id", applicationId);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    return "Leave application withdrawn successfully and hours restored.";
                }

            }
        }

        /// <summary>
        /// Returns an empty string when the user has no row or a NULL email. Callers test for empty
        /// rather than null.
        /// </summary>
        public static string GetUserEmail(int userId)
        {
            string email = string.Empty;
            string query = "SELECT Email_id FROM dbo.ZALREVIA_User WHERE user_id = @Param1";

            string connectionString = DbConfig.GetConnectionString();
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand(query, conn))
                {
                    cmd.Parameters.AddWithValue("@Param1", userId);
                    conn.Open();
                    object result = cmd.ExecuteScalar();
                    if (result != null && result != DBNull.Value)
                    {
                        email = result.ToString();
                    }
                }
            }
            return email;
        }

        /// <summary>
        /// Fills the four balance and entitlement label pairs for the selected user. It returns
        /// without touching the labels when no email is found. The RIGHT JOIN keeps the user row
        /// even when no entitlement matches the job title, and the LEFT JOIN keeps it when no
        /// balance row exists. Missing values come back as DBNull, which prints as an empty string,
        /// so such a label reads " hrs".
        /// </summary>
        private void LeaveEntitlementBalance()
        {
            string userEmail = GetUserEmail(Convert.ToInt32(ddlEmployee.SelectedValue));
            if (string.IsNullOrEmpty(userEmail)) return;
            string query = @"
                        SELECT 
                            u.Email_id, 
                            le.Vacation, le.Bereavement, le.[Jury Duty], le.[Sick Time Off],
                            lb.Vacation AS EmpVac, lb.Bereavement AS EmpBereave, 
                            lb.[Jury Duty] AS EmpJury, lb.[Sick Time Off] AS EmpSick 
                        FROM 
                            dbo.Zalrevia_LeaveEntitlements le
                        RIGHT JOIN 
                            dbo.ZALREVIA_User u ON le.PositionTitle = u.JobTitle
                        LEFT JOIN 
                            dbo.Employee_LeaveBalance lb ON u.Email_id = lb.UserEmail
                        WHERE 
                            u.Email_id = @Email
                    ";

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.AddWithValue("@Email", userEmail);
                conn.Open();

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    // Only the first row is used if several match.
                    if (reader.Read())
                    {                       
                        lblEmployeeVacationLeaveBalance.Text = reader["EmpVac"]?.ToString() +" hrs";
                        lblVacationLeaveEntitlement.Text = reader["Vacation"]?.ToString() +" hrs";                        
                        lblEmployeeBereavementLeaveBalance.Text = reader["EmpBereave"]?.ToString() +" hrs";
                        lblBereavementLeaveEntitlement.Text = reader["Bereavement"]?.ToString() +" hrs";                        
                        lblEmployeejurydutyLeaveBalance.Text = reader["EmpJury"]?.ToString() +" hrs";
                        lbljurydutyLeaveEntitlement.Text = reader["Jury Duty"]?.ToString() +" hrs";                        
                        lblEmployeesickoffLeaveBalance.Text = reader["EmpSick"]?.ToString() + " hrs";
                        lblsickoffLeaveEntitlement.Text = reader["Sick Time Off"]?.ToString() +" hrs";
                       
                    }
                }
            }
        }

        protected void btnSend_Click(object sender, EventArgs e)
        {
           
            try
            {
                // The balances are read from the database; the form's hidden fields only show them.
                decimal available = new TimeOffClass().GetEmployeeLeaveBalance(Convert.ToInt64(ddlEmployee.SelectedValue), Convert.ToInt64(ddlCategory.SelectedValue));
                // Example: a stored balance of 40 and 16 requested hours store 24 as the new
                // balance. Requested hours still come from the page's hidden field.
                hdnAvailableBalance.Value = available.ToString();
                hdnNewBalance.Value = (available - decimal.Parse(hdnTotalHours.Value)).ToString();
                decimal balanceCheck = decimal.Parse(hdnNewBalance.Value);

                string categoryText = ddlCategory.SelectedItem.Text.ToLower();

                // A negative result is allowed only when the selected category's text contains
                // "unpaid". For example, 8 available minus 16 requested gives -8 and is refused
                // for vacation.
                if (balanceCheck < 0 && !categoryText.Contains("unpaid"))
                {                    
                    string errorMessage = "Balance is not available";
                    string scriptError = $@"
        toastr.error('{errorMessage}');
        setTimeout(function () {{
            window.location.href = '/Timesheet/TimeOutRequest.aspx';  
        }}, 1000);";

                    ScriptManager.RegisterStartupScript(this, GetType(), "showDuplicateError", scriptError, true);                   
                    return;
                }

                long UserId = Convert.ToInt64(ddlEmployee.SelectedValue);
                string usermail = GetUserEmail(Convert.ToInt32(ddlEmployee.SelectedValue));
                bool chk_IsFullDay = this.chk_IsFullDay.Checked;
                string FromDate;
                string ToDate;
                // Full-day requests keep the date text alone. Partial days append the time text
                // after a space.
                if (chk_IsFullDay)
                {
                    FromDate = txtStartDate.Text;
                    ToDate = txtEnd.Text;
                }
                else
                {
                    FromDate = txtStartDate.Text + " " + txtStartTime.Text;
                    ToDate = txtEnd.Text + " " + txtEndTime.Text;
                }
                DateTime AppliedOn = DateTime.Now;
                bool IsCoveringArrangement = false;
                string ApprovalStatus = "Pending";
                int CategoryID = int.Parse(ddlCategory.SelectedValue);
                string CategoryName = ddlCategory.SelectedItem.Text;
                int ShowTimeID = int.Parse(ddlShowTime.SelectedValue);
                string ShowTimeName = ddlShowTime.SelectedItem.Text;
                string subject = txtSubject.Text;
                string description = txtdescription.Text;
                decimal totalHours = decimal.Parse(hdnTotalHours.Value);
                decimal ActualLeaveBalance = decimal.Parse(hdnAvailableBalance.Value);
                decimal ApprovalLeaveBalance = decimal.Parse(hdnNewBalance.Value);
                // Drops the first five characters of the category text and then the " (Paid Time
                // Off)" suffix. A text shorter than five characters throws and lands in the catch
                // block.
                string category = ddlCategory.SelectedItem.Text.Substring(5);
                category = category.Replace(" (Paid Time Off)", "");
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    int userId = Convert.ToInt32(ddlEmployee.SelectedValue);
                    DateTime fromDate, toDate;
                    // The overlap check runs only when both date texts parse. If either fails, the
                    // request is still inserted without the check.
                    if (DateTime.TryParse(txtStartDate.Text.Trim(), out fromDate) && DateTime.TryParse(txtEnd.Text.Trim(), out toDate))
                    {
                        List<DateTime> alreadyAppliedDates = GetConflictingLeaveDates(userId, fromDate, toDate);

                        if (alreadyAppliedDates.Count > 0)
                        {
                            // Only the first conflicting date is reported, because the handler
                            // returns inside the loop.
                            foreach (DateTime conflictDate in alreadyAppliedDates)
                            {
                                Console.WriteLine("Leave already applied on: " + conflictDate.ToShortDateString());
                                string errorMessage = "Leave already applied on: " + conflictDate.ToShortDateString();
                                string scriptError = $@"
                                        toastr.error('{errorMessage}');
                                        setTimeout(function () {{
                                            window.location.href = '/Timesheet/TimeOutRequest.aspx';  
                                        }}, 1000);";

                                ScriptManager.RegisterStartupScript(this, GetType(), "showDuplicateError", scriptError, true);                                
                                return;
                            }
                        }
                        else
                        {
                            Console.WriteLine("No conflicts. You can apply for leave.");
                        }
                    }
                    else
                    {
                        Console.WriteLine("Invalid date format. Please enter a valid date.");
                    }
                }
                
                // Stored as Pending with no covering arrangement. The balances passed are the
                // values computed above.
                employeeAvailability.InsertEmployeeAvailabilityForApproval(UserId, FromDate,ToDate, AppliedOn, chk_IsFullDay, IsCoveringArrangement, ApprovalStatus, CategoryID, CategoryName, ShowTimeID,
                    ShowTimeName, subject, description, ActualLeaveBalance, totalHours, ApprovalLeaveBalance, category, usermail);
                List<string> emailList = _userClass.GetAdminEmails();
                string Subject = "From: " + FromDate + " To: " + ToDate;
                string baseUrl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/";
                baseUrl = baseUrl.TrimEnd('/');
                // Built from the current request's scheme and host so the approval link in the
                // mail points back at this site.
                string AprroveLink = baseUrl + "/Timesheet/ManageTimeOutRequest.aspx";
                _SendMail.leaveRequestMail(ddlEmployee.SelectedItem.ToString(), ddlCategory.SelectedItem.Text.Substring(5), FromDate, ToDate, "New Leave Request Submitted by " + ddlEmployee.SelectedItem.ToString(),  emailList, Server.MapPath("~/Template/"), AprroveLink);
                BindRepeater();                
                string successMessage = "Request sent successfully";
                // The page reloads after one second, which clears the form and reruns the
                // first-load path.
                string scriptSuccess = $@"
            toastr.success('{successMessage}');
          
            setTimeout(function () {{
                 hidePageLoader(); 
                window.location.href = '/Timesheet/TimeOutRequest.aspx';  
            }}, 1000);";

                ScriptManager.RegisterStartupScript(this, GetType(), "showMessageAndRedirect", scriptSuccess, true);      
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $@"
            toastr.error('{errorMessage}');
            setTimeout(function () {{
                window.location.href = '/Timesheet/TimeOutRequest.aspx';  
            }}, 1000);";

                ScriptManager.RegisterStartupScript(this, GetType(), "showDuplicateError", script, true);                
            }
        }

        /// <summary>
        /// Rewrites the from and to cells with a 12-hour clock. Header and footer rows are skipped
        /// because they carry no data item.
        /// </summary>
        protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                System.Data.DataRowView dr = (System.Data.DataRowView)e.Item.DataItem;
                System.Web.UI.WebControls.TableCell tdFromDate = (System.Web.UI.WebControls.TableCell)e.Item.FindControl("tdFromDate");
                DateTime fromDate = Convert.ToDateTime(dr["FromDate"]);
                tdFromDate.Text = fromDate.ToString("MM/dd/yyyy hh:mm tt");

                System.Web.UI.WebControls.TableCell tdToDate = (System.Web.UI.WebControls.TableCell)e.Item.FindControl("tdToDate");
                DateTime toDate = Convert.ToDateTime(dr["ToDate"]);
                tdToDate.Text = toDate.ToString("MM/dd/yyyy hh:mm tt");
            }
        }
        /// <summary>
        /// The hidden field holds "from|to|status". Anything that does not split into exactly three
        /// parts is ignored.
        /// </summary>
        protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Withdraw")
            {
                HiddenField hf = (HiddenField)e.Item.FindControl("hfLeaveData");
                if (hf != null && !string.IsNullOrEmpty(hf.Value))
                {
                    string[] parts = hf.Value.Split('|');
                    if (parts.Length == 3)
                    {
                        string fromDate = parts[0];
                        string toDate = parts[1];
                        string approvalStatus = parts[2];
                        string Subject = "From: " + fromDate + " To: " + toDate;
                        int rowId = Convert.ToInt32(e.CommandArgument);
                        // The request id comes from the command argument. Timesheet deletion and
                        // the notification mail happen only for requests that were approved.
                        WithdrawLeaveApplication(rowId, Convert.ToInt32(ddlEmployee.SelectedValue));
                        if (approvalStatus == "Approved")
                        {
                            employeeAvailability.DeleteTimesheetRecords(Convert.ToInt32(rowId));
                            List<string> emailList = _userClass.GetAdminEmails();
                            string employeeName = ddlEmployee.SelectedItem != null ? ddlEmployee.SelectedItem.Text : ddlEmployee.Text;
                            _SendMail.WithDrawRequestMail(employeeName, Subject, "Leave Withdrawal Notification –  " + employeeName, emailList, Server.MapPath("~/Template/"));
                        }
                        // The labels and list are reloaded so the restored hours and the withdrawn
                        // status show without a redirect.
                        LeaveEntitlementBalance();
                        BindRepeater();
                    }
                }
            }
        }
     
        /// <summary>
        /// Compares against item text, so a value-only match does not select anything.
        /// </summary>
        private void SetSelectedItems(ListBox listBox, List<string> itemsToSelect)
        {
            foreach (ListItem item in listBox.Items)
            {
                if (itemsToSelect.Contains(item.Text))
                {
                    item.Selected = true;
                }
            }
        }
        /// <summary>
        /// Only string inputs are parsed. A DateTime object or an unparsable string returns an
        /// empty string.
        /// </summary>
        protected string FormatDate(object dateValue)
        {
            string dateString = dateValue as string;
            DateTime dateTime;

            if (dateString != null && DateTime.TryParse(dateString, out dateTime))
            {
                return dateTime.ToString("MM/dd/yyyy");
            }
            return string.Empty;
        }
        /// <summary>
        /// Clears the end date when it falls before the start date. Nothing happens if either field
        /// is empty or does not parse.
        /// </summary>
        protected void txtEnd_TextChanged(object sender, EventArgs e)
        {
            DateTime startDate, endDate;

            if (!string.IsNullOrEmpty(txtEnd.Text) && !string.IsNullOrEmpty(txtStartDate.Text) &&
                DateTime.TryParse(txtStartDate.Text, out startDate) && DateTime.TryParse(txtEnd.Text, out endDate))
            {

                if (endDate < startDate)
                {
                    string errorMessage = "End Date cannot be earlier than Start Date.";
                    string script = $"toastr.error('{errorMessage}');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
                    txtEnd.Text = "";
                    return;
                }
            }
        }
        /// <summary>
        /// Runs one query per calendar day from fromDate through toDate inclusive, reusing one
        /// command with a changing date parameter. A three-day range makes three queries. A toDate
        /// earlier than fromDate makes none and returns an empty list.
        /// </summary>
        public List<DateTime> GetConflictingLeaveDates(int userId, DateTime fromDate, DateTime toDate)
        {
            List<DateTime> conflicts = new List<DateTime>();
            string connStr = DbConfig.GetConnectionString();

            string query = @"
        SELECT 1
        FROM ZALREVIA_EmployeeLeaves
        WHERE UserId = @UserId
          AND @CheckDate BETWEEN CAST(FromTime AS DATE) AND ToTime
          AND ApprovalStatus NOT IN ('Withdrawn', 'Rejected')
    ";

            using (SqlConnection conn = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand(query, conn))
            {
                cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = userId;
                SqlParameter checkDateParam = cmd.Parameters.Add("@CheckDate", SqlDbType.Date);

                conn.Open();

                for (DateTime date = fromDate.Date; date <= toDate.Date; date = date.AddDays(1))
                {
                    checkDateParam.Value = date;

                    // ExecuteScalar returns null when no row matches, so any non-null result means
                    // the day overlaps.
                    object result = cmd.ExecuteScalar();
                    if (result != null)
                    {
                        conflicts.Add(date);
                    }
                }
            }

            return conflicts;
        }
        /// <summary>
        /// Prefers the user stored as OtherUser when it is set and not "0", otherwise the signed-in
        /// user. When the preferred user is not in the dropdown, it falls back to the signed-in
        /// user and resets OtherUser to that id. A successful first match returns early and leaves
        /// OtherUser unchanged.
        /// </summary>
        private void SetSelectedUser()
        {
            string otherUserId = SessionState._User.OtherUser.ToString();
            string selectedUserId = (!string.IsNullOrEmpty(otherUserId) && otherUserId != "0") ? otherUserId : SessionState._User.UserId.ToString();

            if (ddlEmployee.Items.FindByValue(selectedUserId) != null)
            {
                ddlEmployee.SelectedValue = selectedUserId;
                return;
            }
            else
            {
                string currentUserId = SessionState._User.UserId.ToString();
                if (ddlEmployee.Items.FindByValue(currentUserId) != null)
                {
                    ddlEmployee.SelectedValue = currentUserId;
                }
            }
            SessionState._User.OtherUser = Convert.ToInt32(SessionState._User.UserId);
        }
        /// <summary>
        /// Saves the choice in the session so the next page load selects the same employee. It then
        /// reloads everything in the same order as the first load, balances before categories.
        /// </summary>
        protected void ddlEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            SessionState._User.OtherUser = Convert.ToInt32(ddlEmployee.SelectedValue);
            SessionState._User.OtherUserName = ddlEmployee.SelectedItem.Text;
            string emailid = GetUserEmail(Convert.ToInt32(ddlEmployee.SelectedValue));
            LeaveEntitlementBalance();
            FirstPos();
            BindRepeater();
            LoadHolidayDates();
        }

    }
}
