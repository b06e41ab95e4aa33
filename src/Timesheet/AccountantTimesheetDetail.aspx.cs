/*
 * Shows one employee's timesheet entries for a date range to an approver, with per-row editing of
 * invoice hours, description and status, plus approve, reject and CSV export actions. Page_Load
 * copies summary values from the query string into labels on the first request, then BindRepeater
 * groups the fetched rows by date into an outer repeater whose item handler binds a nested detail
 * repeater for each day. Row commands either switch a row into edit mode or save it and rebind.
 * Approve and the hidden reject postback both go through UpdateTimeSheetStatus and then send a
 * mail. Every handler re-reads its filters from the query string, so those keys must stay on the
 * page URL across postbacks.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using System.IO;

namespace ElreDor.Timesheet
{
    public partial class AccountantTimesheetDetail : System.Web.UI.Page
    {
        #region Global variable Declaration 

        /// <summary>
        /// Holds the HTML-encoded UserName query value rather than the EmployeeID value, and
        /// GetOutOfScopeData reads it back as text.
        /// </summary>
        protected Label lblEmployeeID;
        protected Label lblDateRange;
        protected Label lblStatus;
        protected GridView gvExport;
        /// <summary>
        /// Its click handler streams a CSV export of out-of-scope tasks; it does not change any
        /// status.
        /// </summary>
        protected Button btn_ApproveAll;
        /// <summary>
        /// Set from the first fetched row's Email_id; left unchanged when the fetch returns no
        /// rows.
        /// </summary>
        protected HiddenField hfEmailID;
        protected LinkButton btnApproveTimesheet;
        protected LinkButton btnRejectTimesheet;

        // Controls
        protected Label lblTotalWorkingHours, lblTotalNonWorkingHours, lblTotalExpenseClaim;
        protected Repeater rptTasks;
        protected HiddenField IdExpense;
        /// <summary>
        /// Supplies the rejection reason that btnHiddenPostback_Click passes to the status update
        /// and the rejection mail.
        /// </summary>
        protected HiddenField Reasonreject;
        protected Button btnHiddenPostback;
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        /// <summary>
        /// One shared instance serves the fetch, the per-row invoice update and the status update.
        /// </summary>
        TimeSheetClass timeSheetClass = new TimeSheetClass();
        #endregion

        #region Methods
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs only on the first request; on postbacks the labels and repeaters come back from
            // view state, and handlers that change data call BindRepeater themselves.
            if (!IsPostBack)
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string timings = Request.QueryString["Timings"];
                string totalWorkingHours = Request.QueryString["TotalWorkingHours"];
                string totalNonWorkingHours = Request.QueryString["TotalNonWorkingHours"];
                string totalExpenseClaim = Request.QueryString["TotalExpenseClaim"];
                string status = Request.QueryString["Status"];
                string dateRange = Request.QueryString["DateRange"];
                string userName = Request.QueryString["UserName"];

                //Set label Name
                lblEmployeeID.Text = Server.HtmlEncode(userName);
                lblTotalWorkingHours.Text = Server.HtmlEncode(totalWorkingHours);
                lblTotalNonWorkingHours.Text = Server.HtmlEncode(totalNonWorkingHours);
                lblTotalExpenseClaim.Text = Server.HtmlEncode(totalExpenseClaim);
                lblStatus.Text = Server.HtmlEncode(status);
                // Writes the same encoded text again and picks the colour class for the status.
                SetStatusLabel(lblStatus, status);
                lblDateRange.Text = Server.HtmlEncode(dateRange);

                // Only statuses other than these two keep the approve and reject buttons, so a
                // Pending sheet can be acted on while a sheet that was already approved or
                // rejected cannot.
                if (status == "Completed" || status == "In Progress")
                {
                    btnApproveTimesheet.Visible = false;
                    btnRejectTimesheet.Visible = false;
                }
                BindRepeater();
            }
        }

        private void BindRepeater()
        {
            try
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string userName = Request.QueryString["UserName"];
                string status = Request.QueryString["Status"];
                string dateRange = Request.QueryString["DateRange"];

                // Fetch time sheet data based on employee ID & other filters
                DataTable timeSheetData = timeSheetClass.GetTimeSheetoutofscopeData(employeeID, status, dateRange);

                //Set Email id
                if (timeSheetData.Rows.Count > 0)
                {
                    // Takes the address from the first row only, on the rule that every returned
                    // row belongs to the same employee.
                    hfEmailID.Value = timeSheetData.Rows[0]["Email_id"].ToString();
                }

                // Group sessions by date for display
                var groupedData = timeSheetData.AsEnumerable()
                    .GroupBy(row => row.Field<DateTime>("TimeSheetDate"))
                    .Select(g => new
                    {
                        TimeSheetDate = g.Key,
                        TotalHoursOnDay = g.Sum(row => row.Field<decimal>("No_Of_Hours")),
                        Details = g.CopyToDataTable() // Clone grouped rows for the specific date
                    })
                    .ToList();

                // The anonymous items are read back through dynamic in rptTasks_ItemDataBound, so
                // the property names TimeSheetDate, TotalHoursOnDay and Details must stay in step
                // with that handler.
                rptTasks.DataSource = groupedData;
                rptTasks.DataBind();
                // Reached only when binding succeeds; on an exception control jumps to the catch
                // and skips this call.
                ElreDor.Classes.PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                // A null TimeSheetDate or No_Of_Hours makes Field throw during grouping and lands
                // here, so the repeater keeps whatever it showed before.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again later.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Runs once per detail row and calls GetInvoiceStatusDDL each time, filling that row's
        /// status dropdown with Name as text and Id as value.
        /// </summary>
        protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    var ddlStatus = (DropDownList)e.Item.FindControl("ddlStatus");
                    if (ddlStatus != null)
                    {
                        var status = _CommonClass.GetInvoiceStatusDDL();
                        DataTable Status = status.Tables[0];
                        ddlStatus.DataSource = Status;
                        ddlStatus.DataTextField = "Name";
                        ddlStatus.DataValueField = "Id";
                        ddlStatus.DataBind();
                        // The placeholder's empty value is what the Update command maps to a null
                        // status.
                        ddlStatus.Items.Insert(0, new ListItem("-- Select Status --", ""));
                        // Optional: match current Invoice_Status
                        var status1 = System.Web.UI.DataBinder.Eval(e.Item.DataItem, "Invoice_Status");
                        // Matches by display text because Invoice_Status holds the name, not the
                        // Id; with no match the placeholder stays selected.
                        if (status1 != null && ddlStatus.Items.FindByText(status1.ToString()) != null)
                        {
                            ddlStatus.ClearSelection();
                            ddlStatus.Items.FindByText(status1.ToString()).Selected = true;
                        }
                    }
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
        protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // Runs before the command name is checked, so every command from this repeater must
            // carry a numeric CommandArgument or this conversion throws.
            int expenseID = Convert.ToInt32(e.CommandArgument);

            if (e.CommandName == "Edit")
            {
                TextBox txthours = (TextBox)e.Item.FindControl("txtInvoicehours");
                TextBox txtdesc = (TextBox)e.Item.FindControl("txtInvoicedescription");
                DropDownList ddlstatus = (DropDownList)e.Item.FindControl("ddlStatus");
                LinkButton btnupdate = (LinkButton)e.Item.FindControl("btnUpdate");
                LinkButton btncancel = (LinkButton)e.Item.FindControl("btnCancel");
                // Edit does not rebind, so only this row changes; removing the labelview class
                // drops the read-only styling from the three controls.
                ddlstatus.Enabled = true;
                txthours.Enabled = true;
                txtdesc.Enabled = true;
                btnupdate.Visible = true;
                btncancel.Visible = true;
                ddlstatus.CssClass = ddlstatus.CssClass.Replace("labelview", "").Trim();
                txthours.CssClass = txthours.CssClass.Replace("labelview", "").Trim();
                txtdesc.CssClass = txtdesc.CssClass.Replace("labelview", "").Trim();
            }
            else if (e.CommandName == "Update")
            {
                TextBox txthours = (TextBox)e.Item.FindControl("txtInvoicehours");
                TextBox txtdesc = (TextBox)e.Item.FindControl("txtInvoicedescription");
                DropDownList ddlstatus = (DropDownList)e.Item.FindControl("ddlStatus");
                decimal hours = 0;
                // Blank or unparseable input leaves hours at 0, for example "abc" makes TryParse
                // fail and 0 is saved.
                if (!string.IsNullOrWhiteSpace(txthours.Text))
                {
                    decimal.TryParse(txthours.Text, out hours);
                }
                string desc = txtdesc.Text;
                // An empty selection sends null as the status; otherwise the item's text, not its
                // Id, is stored, which is what the data-bound handler later matches on.
                var res = timeSheetClass.UpdateInvoiceData(expenseID, hours, desc, string.IsNullOrEmpty(ddlstatus.SelectedValue) ? null : ddlstatus.SelectedItem.Text);
                // Rebinding reloads every day and row from the database, so the saved values
                // replace whatever was typed.
                BindRepeater();
            }
            if (e.CommandName == "Cancel")
            {
                TextBox txthours = (TextBox)e.Item.FindControl("txtInvoicehours");
                TextBox txtdesc = (TextBox)e.Item.FindControl("txtInvoicedescription");
                LinkButton btnupdate = (LinkButton)e.Item.FindControl("btnUpdate");
                LinkButton btncancel = (LinkButton)e.Item.FindControl("btnCancel");
                txthours.Enabled = false;
                txtdesc.Enabled = false;
                btnupdate.Visible = false;
                btncancel.Visible = false;
                string readOnlyClass = "labelview";
                // The Contains check keeps repeated Cancel clicks from appending labelview more
                // than once.
                if (!txthours.CssClass.Contains(readOnlyClass))
                    txthours.CssClass += " " + readOnlyClass;

                if (!txtdesc.CssClass.Contains(readOnlyClass))
                    txtdesc.CssClass += " " + readOnlyClass;
            }
        }
        protected void rptTasks_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Bind nested repeater
                Repeater rptDetails = (Repeater)e.Item.FindControl("rptDetails");
                // Typed as dynamic because the data item is the anonymous type built in
                // BindRepeater.
                dynamic item = e.Item.DataItem;
                // Each day's rows, copied with CopyToDataTable, become the data source of the
                // nested rptDetails.
                rptDetails.DataSource = (DataTable)item.Details;
                rptDetails.DataBind();
                Literal lblDateHeader = (Literal)e.Item.FindControl("lblDateHeader");
                lblDateHeader.Text = FormatDate(item.TimeSheetDate);
                Literal lblTotalHours = (Literal)e.Item.FindControl("lblTotalHours");
                // Decimal sums keep their scale, so rows of 2.00 and 1.50 hours give "Total: 3.50
                // hrs".
                lblTotalHours.Text = string.Format("Total: {0} hrs", item.TotalHoursOnDay);

            }
        }


        protected void btnApproveTimesheet_Click(object sender, EventArgs e)
        {
            try
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string email = Request.QueryString["UserEmail"];
                string dateRange = Request.QueryString["DateRange"];
                // The approver id comes from the session user and is null when no user is stored.
                UpdateTimeSheetStatus(employeeID, dateRange, "Completed", "", SessionState._User?.UserId);
                SendMail sendMail = new SendMail();
                // The mail is sent even when the status update affected no rows, because
                // UpdateTimeSheetStatus reports failure only through a toast; a missing UserName
                // key throws here and is caught below.
                sendMail.TimeSheetApprovedMail(Request.QueryString["UserName"].ToString(), dateRange, "Timesheet Approved", email, Server.MapPath("~/Template/"), "Timesheet");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again later.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnRejectTimesheet_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Returns nothing; the outcome reaches the browser only through the startup script
        /// registered below.
        /// </summary>
        public void UpdateTimeSheetStatus(string employeeID, string dateRange, string status, string RejectionReason = "", long? approverId = null)
        {
            bool statusUpdated = timeSheetClass.UpdateTimesheetStatus(employeeID, dateRange, status, RejectionReason, approverId);
            // Success or error feedback
            if (statusUpdated)
            {
                // The one-second delay lets the success toast show before the browser moves to the
                // approvals list.
                string successScript = @"
                  toastr.success('Timesheet status updated successfully.');
                  setTimeout(function() {
                      window.location.href = '/Timesheet/TimeSheetApprovals.aspx';
                  }, 1000);";
                ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", successScript, true);
            }
            else
            {
                string errorMessage = "No records were updated.";
                string errorScript = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", errorScript, true);
            }
        }
        protected void btnHiddenPostback_Click(object sender, EventArgs e)
        {
            try
            {
                string employeeID = Request.QueryString["EmployeeID"];
                string dateRange = Request.QueryString["DateRange"];
                string userEmail = Request.QueryString["UserEmail"];
                string txtReasoReject = Reasonreject.Value;
                // Rejection sets the status to "In Progress", which also hides the approve and
                // reject buttons the next time the page loads.
                UpdateTimeSheetStatus(employeeID, dateRange, "In Progress", txtReasoReject, SessionState._User?.UserId);
                SendMail sendMail = new SendMail();

                sendMail.TimeSheetRejectiondMail(Request.QueryString["UserName"].ToString(), dateRange, "Timesheet Rejected", userEmail, txtReasoReject, Server.MapPath("~/Template/"), "Timesheet");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        #endregion

        #region Iteam Bind 
        /// <summary>
        /// All three icons share one glyph and differ only in colour class; any other status yields
        /// an empty string.
        /// </summary>
        public string GetStatusIcon(object status)
        {
            if (status.ToString() == "Pending")
            {
                return "<i class='fa fa-check-circle-o text-warning' style='font-size: 20px;'></i>";
            }
            else if (status.ToString() == "Completed")
            {
                return "<i class='fa fa-check-circle-o text-success' style='font-size: 20px;'></i>";
            }
            else if (status.ToString() == "In Progress")
            {
                return "<i class='fa fa-check-circle-o text-info' style='font-size: 20px;'></i>";
            }
            return string.Empty;
        }

        public string FormatDate(object date)
        {
            if (date == null || date == DBNull.Value) return "N/A";
            // Produces a three-letter day, a three-letter month and a two-digit day, using the
            // current culture's names.
            return Convert.ToDateTime(date).ToString("ddd, MMM dd");
        }

        private void SetStatusLabel(Label lbl, string status)
        {
            lbl.Text = Server.HtmlEncode(status);
            switch (status)
            {
                case "Pending": lbl.CssClass = "status stat-warning"; break; // Orange
                case "Completed": lbl.CssClass = "status stat-success"; break; // Green
                case "In Progress": lbl.CssClass = "status stat-info"; break;    // Blue
                // Also covers a null status from a missing query key.
                default: lbl.CssClass = "status stat-default"; break;            // Grey for missing entry
            }
        }

        private Tuple<DateTime, DateTime> GetDateRange()
        {
            // Expects the label text to hold two dates separated by a hyphen with no hyphen inside
            // either date; pieces after the second are ignored.
            string[] dates = lblDateRange.Text.Split('-');
            if (dates.Length < 2)
                throw new Exception("Invalid date range format: " + lblDateRange.Text);

            // DateTime.Parse uses the current culture, so the range text must be in a date format
            // that culture accepts.
            DateTime fromDate = DateTime.Parse(dates[0].Trim());
            DateTime toDate = DateTime.Parse(dates[1].Trim());
            return new Tuple<DateTime, DateTime>(fromDate, toDate);
        }

        /// <summary>
        /// Runs the ExportOutOfScopeTasks_ByUser stored procedure for the query-string EmployeeID
        /// and the dates parsed from the label, returning its first result set.
        /// </summary>
        private DataTable GetOutOfScopeData()
        {
            DataTable dt = new DataTable();
            Tuple<DateTime, DateTime> dateRange = GetDateRange();
            string Employee_ID = lblEmployeeID.Text;
            string user_Id = Request.QueryString["EmployeeID"];
            // The using blocks dispose the adapter, command and connection even when Fill throws;
            // Fill opens and closes the connection itself.
            using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
            {
                using (SqlCommand cmd = new SqlCommand("ExportOutOfScopeTasks_ByUser", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_Id", user_Id);
                    cmd.Parameters.AddWithValue("@StartDate", dateRange.Item1);
                    cmd.Parameters.AddWithValue("@EndDate", dateRange.Item2);

                    using (SqlDataAdapter sda = new SqlDataAdapter(cmd))
                    {
                        sda.Fill(dt);
                    }
                }
            }
            return dt;
        }

        /// <summary>
        /// Sends the export as a file download and ends the response, so the page is not rendered
        /// on this postback.
        /// </summary>
        protected void btn_ApproveAll_Click(object sender, EventArgs e)
        {
            DataTable dt = GetOutOfScopeData();
            Response.ClearContent();
            Response.Buffer = true;
            Response.AddHeader("content-disposition", "attachment;filename=OutOfScopeExport.csv");
            Response.ContentType = "text/csv";
            Response.Charset = "";

            // Build CSV content manually from the DataTable
            StringWriter sw = new StringWriter();

            // Write headers
            for (int i = 0; i < dt.Columns.Count; i++)
            {
                // A DataColumn's ToString returns its ColumnName, so the header row lists the
                // column names in order.
                sw.Write(dt.Columns[i]);
                if (i < dt.Columns.Count - 1) sw.Write(",");
            }
            sw.Write(sw.NewLine);

            // Write rows
            foreach (DataRow row in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    // Commas are swapped for spaces so each value stays in one column, for example
                    // "a,b" is written as "a b"; DBNull values become empty fields.
                    sw.Write(row[i].ToString().Replace(",", " ")); // Removing commas to avoid issues
                    if (i < dt.Columns.Count - 1) sw.Write(",");
                }
                sw.Write(sw.NewLine);
            }

            Response.Output.Write(sw.ToString());
            Response.Flush();
            // Response.End stops the rest of the page lifecycle so no page markup is appended
            // after the CSV.
            Response.End();
        }

        #endregion
    }
}
