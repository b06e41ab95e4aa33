/*
 * Shows out-of-scope timesheet summaries for one date period. Every request that passes the
 * session check runs SetData. SetData asks for the Pending and Completed summaries of the
 * dropdown's selected value, merges them into one table, tags each row with a CssClass taken from
 * its Status, and binds the result to RepeaterMerged. The dropdown is filled and preset to the
 * period containing today only on the first request, so postbacks keep the user's choice. The
 * filter button checks the choice and binds again, the approve-all button sends a stored
 * procedure's rows as an Excel download, and status updates go through TimeSheetClass.
 */
using ElreDor.Classes;
using OfficeOpenXml;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using static ElreDor.Timesheet.OutofScopeTime;
namespace ElreDor.Timesheet
{
    public partial class OutofScopeTime : System.Web.UI.Page
    {
        #region Other Declaration
        /// <summary>
        /// These helpers are created with each page instance, and every request builds a new page,
        /// so nothing here carries over between requests.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        private TimeSheetClass timeSheetClass = new TimeSheetClass();
        protected DropDownList ddlDateRange;
        protected RequiredFieldValidator rfvDateRange;
        protected Button btnFilter;
        protected GridView gvExport; 
        protected Button btn_ApproveAll; 
        protected HiddenField hfActiveTab;
        protected Repeater RepeaterMerged;

        #endregion
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role sends the request to the login page, and passing
            // true ends the response, so nothing below runs for that request.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            // The default tab and the dropdown are set up only on the first request; filling the
            // list again on a postback would reset the user's selection before the handlers read
            // it.
            if (!IsPostBack)
            {
                hfActiveTab.Value = "#Pending";
                FillDateRange();
            }

            // Binding runs on every request, postbacks included, so a filter click binds once here
            // with the posted selection and again in btnFilter_Click after validation.
            SetData();
        }
        private void FillDateRange()
        {
            try
            {
               
                // Item text comes from the Name column and values from Id, with a "Select" entry
                // added ahead of the rows; btnFilter_Click treats a selected value of "0" as no
                // choice.
                DataTable dt = _CommonClass.GetDateRangeTimeSheet().Tables[0];
                _FillControls.FillDropDownList(ddlDateRange, dt, "Name", "Id", "Select", "0", "0");

               
                DateTime today = DateTime.Today;

                // Walks the rows to preselect the period whose Name text spans today; if no row
                // parses or matches, the dropdown keeps its default selection.
                foreach (DataRow row in dt.Rows)
                {
                    string[] dates;
                    string rangeText = row["Name"].ToString();

                   
                    // Splitting on " - " first and falling back to a bare hyphen means both
                    // "11/01/2025 - 11/15/2025" and "11/01/2025-11/15/2025" give two parts; text
                    // whose dates contain hyphens gives more parts and the row is skipped.
                    dates = rangeText.Split(new[] { " - " }, StringSplitOptions.None);
                    if (dates.Length != 2)            
                        dates = rangeText.Split('-');  

                    // Both halves must parse under the current culture's date rules; a row that
                    // fails is ignored instead of raising.
                    if (dates.Length == 2 &&
                        DateTime.TryParse(dates[0].Trim(), out DateTime startDate) &&
                        DateTime.TryParse(dates[1].Trim(), out DateTime endDate))
                    {
                       
                        // Both ends are inclusive and compared by date only, and the break keeps
                        // the first matching row when periods overlap.
                        if (today >= startDate.Date && today <= endDate.Date)
                        {
                            ddlDateRange.SelectedValue = row["Id"].ToString();
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A failure is logged and reported as a generic toast; items added before the
                // failure stay in the dropdown.
                _ErrorLog.InsertErrorlog(ex);

                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Returns the data layer's result directly with no on-page message, unlike
        /// UpdateTimeSheetStatus below.
        /// </summary>
        public bool UpdateTimeSheetApprovalStatus(string employeeID, string dateRange, string status, string RejectionReason = "")
        {
            bool UpdateStatus = timeSheetClass.UpdateTimesheetStatus(employeeID, dateRange, status, RejectionReason);
            return UpdateStatus;
        }
        protected void RepeaterArchive_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Only data rows carry a DataRowView; header, footer and separator items have no data
            // and are skipped.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataRowView drv = (DataRowView)e.Item.DataItem;
                // The bound row must have User_Id, EmployeeID and email_id columns, or the indexer
                // raises.
                string userId = drv["User_Id"].ToString();
                string employeeId = drv["EmployeeID"].ToString();
                string emailId = drv["email_id"].ToString();

                LinkButton lnkReject = (LinkButton)e.Item.FindControl("lnkReject");

                if (lnkReject != null)
                {
                    // The values are JavaScript-string-encoded so quotes or backslashes in them
                    // stay inside the quoted arguments, and the trailing return false keeps the
                    // link from posting back, leaving the rejection to the client-side modal.
                    lnkReject.OnClientClick = $"openRejectModal('{HttpUtility.JavaScriptStringEncode(userId)}','{HttpUtility.JavaScriptStringEncode(emailId)}','{HttpUtility.JavaScriptStringEncode(employeeId)}'); return false;";
                }

              
            }
        }


        /// <summary>
        /// Checks the dropdown before rebinding; an empty value or "0" ends the request with a
        /// highlighted field and a toast.
        /// </summary>
        protected void btnFilter_Click(object sender, EventArgs e)
        {
            try
            {
                // Validation
                if (string.IsNullOrEmpty(ddlDateRange.SelectedValue) || ddlDateRange.SelectedValue == "0")
                {
                    // The second registration below appends the toast to this same highlight
                    // script under a different key, so both scripts are emitted.
                    string script = "$('#" + ddlDateRange.ClientID + "').addClass('border-danger');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "highlightError", script, true);

                    string errorMsg = "Please select a valid date range.";
                    script += $"toastr.error('{errorMsg}');";
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "showValidationError",
                        script,
                        true
                    );
                    return;
                }
                else
                {
                    // A valid choice clears any highlight left from an earlier failed attempt.
                    string clearScript = "$('#" + ddlDateRange.ClientID + "').removeClass('border-danger');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "clearError", clearScript, true);
                }

                SetData();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                string errorMessage = "Something went wrong. Please try again later.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        private void SetData()
        {
            try
            {
                // The selected value is sent as is, so on a first request where no period spans
                // today it is the placeholder's value.
                string dateRange = ddlDateRange.SelectedValue;
                var pendingTable = timeSheetClass.GetTimeSheetSummaryByMonthParts(dateRange, "Pending");
                var completedTable = timeSheetClass.GetTimeSheetSummaryByMonthParts(dateRange, "Completed");

               
                // Pending rows come first and completed rows follow. If pending is empty the
                // completed copy supplies the schema, and if both are empty the table has only the
                // CssClass column added below, so the Status loop runs zero times.
                DataTable BindDataTable = new DataTable();

               
                if (pendingTable != null && pendingTable.Rows.Count > 0)
                {
                    BindDataTable = pendingTable.Copy();
                }

                if (completedTable != null && completedTable.Rows.Count > 0)
                {
                    if (BindDataTable.Rows.Count == 0)
                    {
                        BindDataTable = completedTable.Copy();
                    }
                    else
                    {
                        // ImportRow copies each completed row into the pending table's columns by
                        // name, so columns that exist only in the completed table are dropped.
                        foreach (DataRow row in completedTable.Rows)
                            BindDataTable.ImportRow(row);
                    }
                }

                // The column is added only when absent, so a source table that already has
                // CssClass is reused instead of raising a duplicate-column error.
                if (BindDataTable != null && !BindDataTable.Columns.Contains("CssClass"))
                {
                    BindDataTable.Columns.Add("CssClass", typeof(string));
                }

                foreach (DataRow row in BindDataTable.Rows)
                {
                    // Example: a row with Status "In Progress" gets "status stat-info"; a null
                    // Status becomes an empty string and gets the default class.
                    row["CssClass"] = StatusHelper.GetCssClass(row["Status"].ToString());
                }

                RepeaterMerged.DataSource = BindDataTable;
                RepeaterMerged.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Maps a status string to the CSS classes used by the markup; matching is exact and
        /// case-sensitive, so "pending" or any other text gets the default class.
        /// </summary>
        public static class StatusHelper
        {
            public static string GetCssClass(string status)
            {
                switch (status)
                {
                    case "Pending": return "status stat-warning";
                    case "Completed": return "status stat-success";
                    case "In Progress": return "status stat-info";
                    default: return "status stat-default";
                }
            }
        }

        /// <summary>
        /// On success the startup script shows a toast and, after one second, sends the browser to
        /// the approvals page; a false result shows an error toast and the page stays.
        /// </summary>
        public void UpdateTimeSheetStatus(string employeeID, string dateRange, string status, string RejectionReason)
        {
            bool UpdateStatus = timeSheetClass.UpdateTimesheetStatus(employeeID, dateRange, status, RejectionReason);

            if (UpdateStatus)
            {
                string script = @"
                  toastr.success('Timesheet status updated successfully.');
                  setTimeout(function() {
                      window.location.href = '/Timesheet/TimeSheetApprovals.aspx';
                  }, 1000);";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
            }
            else
            {
                string errorMessage = "No records were updated.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }

        }

        /// <summary>
        /// Runs the ExportOutOfScopeTasks procedure and sends its rows to the browser as a
        /// spreadsheet download.
        /// </summary>
        protected void btn_ApproveAll_Click(object sender, EventArgs e)
        {
            try
            {
                using (var conn = new SqlConnection(DbConfig.GetConnectionString()))
                using (var cmd = new SqlCommand("ExportOutOfScopeTasks", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    // Always pass constant values (no employee, no status, but apply DateRange if chosen)
                    cmd.Parameters.AddWithValue("@EmployeeID", DBNull.Value);
                    cmd.Parameters.AddWithValue("@Status", DBNull.Value);

                    // An empty value becomes DBNull; any non-empty value, the placeholder's
                    // included, is passed through unchanged.
                    string DateRange = ddlDateRange.SelectedValue;
                    if (string.IsNullOrEmpty(DateRange))
                    {
                        cmd.Parameters.AddWithValue("@DateRange", DBNull.Value);
                    }
                    else
                    {
                        cmd.Parameters.AddWithValue("@DateRange", DateRange);
                    }

                    var adapter = new SqlDataAdapter(cmd);
                    var dt = new DataTable();
                    adapter.Fill(dt);

                    // With no rows nothing is written and the page renders normally, with no
                    // message.
                    if (dt.Rows.Count > 0)
                    {
                        // Clearing the buffered content and adding the attachment header makes the
                        // browser save the response as OutOfScopeTasks.xls; the body is the HTML
                        // table rendered below, served with the Excel content type.
                        Response.ClearContent();
                        Response.Buffer = true;
                        Response.AddHeader("content-disposition", "attachment;filename=OutOfScopeTasks.xls");
                        Response.Charset = "";
                        Response.ContentType = "application/vnd.ms-excel";

                        using (var sw = new StringWriter())
                        using (var hw = new HtmlTextWriter(sw))
                        {
                            // Convert DataTable to GridView for rendering
                            var gvExport = new GridView();
                            gvExport.DataSource = dt;
                            gvExport.DataBind();
                            gvExport.RenderControl(hw);

                            Response.Output.Write(sw.ToString());
                            Response.Flush();
                            // Response.End stops the request after flushing, so the rest of the
                            // page lifecycle does not render into the downloaded file.
                            Response.End();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


    }


}
