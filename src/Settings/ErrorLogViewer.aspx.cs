/*
 * Shows error log entries in a repeater, filtered by an optional date range, a multi-select list
 * of user names and a search string. On first load, the user list is filled and all entries are
 * bound. The apply and clear buttons rebind using the current state of the filter controls.
 * Failures while binding logs are recorded through ErrorLog and shown as a toastr error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class ErrorLogViewer : System.Web.UI.Page
    {
        private readonly ErrorLogViewerClass _errorLogViewerClass = new ErrorLogViewerClass();
        private readonly ErrorLog _errorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // BindUserList sits outside any try block, so an exception there leaves Page_Load
                // before BindErrorLogs is reached.
                BindUserList();
                BindErrorLogs();
            }
        }

        protected void btnApplyFilters_Click(object sender, EventArgs e)
        {
            BindErrorLogs();
        }

        protected void btnClearFilters_Click(object sender, EventArgs e)
        {
            txtStartDate.Text = string.Empty;
            txtEndDate.Text = string.Empty;
            txtSearch.Text = string.Empty;

            foreach (ListItem item in lstUsers.Items)
            {
                item.Selected = false;
            }

            BindErrorLogs();
        }

        private void BindUserList()
        {
            DataTable users = _errorLogViewerClass.GetErrorLogUsers();

            lstUsers.Items.Clear();
            foreach (DataRow row in users.Rows)
            {
                string userName = Convert.ToString(row["UserName"]);
                if (!string.IsNullOrWhiteSpace(userName))
                {
                    lstUsers.Items.Add(new ListItem(userName, userName));
                }
            }
        }

        private void BindErrorLogs()
        {
            try
            {
                // A blank or unparsable date box becomes null rather than an error.
                DateTime? startDate = ParseDate(txtStartDate.Text);
                DateTime? endDate = ParseDate(txtEndDate.Text);
                List<string> selectedUsers = lstUsers.Items.Cast<ListItem>()
                    .Where(item => item.Selected)
                    .Select(item => item.Value)
                    .ToList();

                DataTable result = _errorLogViewerClass.GetErrorLogs(startDate, endDate, selectedUsers, txtSearch.Text);
                rptErrorLogs.DataSource = result;
                rptErrorLogs.DataBind();
            }
            catch (Exception ex)
            {
                _errorLog.InsertErrorlog(ex);
                ShowToast("error", "Something went wrong. Please try again.");
            }
        }

        private static DateTime? ParseDate(string value)
        {
            // Only the exact yyyy-MM-dd pattern under the invariant culture is accepted, and any
            // other layout, blank text or null returns null.
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsed))
            {
                return parsed;
            }

            return null;
        }

        private void ShowToast(string type, string message)
        {
            // Single quotes are escaped for the JavaScript string literal, and a fresh Guid key
            // stops several toasts in one response from being dropped as duplicates.
            string safeMessage = (message ?? string.Empty).Replace("'", "\\'");
            ScriptManager.RegisterStartupScript(this, GetType(), Guid.NewGuid().ToString(), $"toastr.{type}('{safeMessage}');", true);
        }
    }
}
