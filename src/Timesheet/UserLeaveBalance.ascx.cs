/*
 * Shows each employee's time-off balances for a chosen year as an HTML table written into a
 * Literal. On first load it fills the year dropdown and builds the grid, while the refresh button
 * and filter change rebuild it from the dropdown's current value. LoadGrid chooses whose rows to
 * fetch based on the session user's role. BuildHtml turns every DataTable column into a table
 * column, and RenderProgress draws each category cell as hour totals with a progress bar. Errors
 * during first load are logged and shown to the user as a toastr message.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using ElreDor.Classes;
using Newtonsoft.Json.Linq;

namespace ElreDor.Timesheet
{
    public partial class UserLeaveBalance : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Only the first request fills the dropdown and loads the grid. On postbacks, the
                // button and filter handlers do the reloading.
                if (!IsPostBack)
                {
                    LoadYears();
                    LoadGrid();
                }
            }
            catch (Exception ex)
            {
                
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                // The script runs at page start-up, so the error appears as a client-side toast
                // instead of an error page.
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        private readonly EmployeeAvailabilityClass _service = new EmployeeAvailabilityClass();
        ErrorLog _ErrorLog = new ErrorLog();
        /// <summary>
        /// Offers Y-1, Y and Y+1 for the current year Y and preselects Y. It must run before
        /// LoadGrid, which parses the selected value as an int.
        /// </summary>
        private void LoadYears()
        {
            ddlYear1.Items.Clear();

            int currentYear = DateTime.Now.Year;

            for (int y = currentYear - 1; y <= currentYear + 1; y++)
            {
                ddlYear1.Items.Add(y.ToString());
            }

            ddlYear1.SelectedValue = currentYear.ToString();
        }
        private void LoadGrid()
        {
            int year = Convert.ToInt32(ddlYear1.SelectedValue);

            int? userId = null;
            DataTable dt = null;

            // Admin and Hr users pass a null user id to sp_GetLeaveBalancePivot, and everyone else
            // passes their own UserId. Role names are compared case-sensitively.
            if (SessionState._User != null &&
               (SessionState._User.role == "Admin" || SessionState._User.role == "Hr"))
            {
                dt = _service.sp_GetLeaveBalancePivot(year, userId);
            }
            else
            {
                // Without a session user there is no id to pass, so the empty-state message is
                // shown without querying.
                if (SessionState._User == null)
                {
                    litTableHtml1.Text = "<div class='text-muted'>No Time Off balance found.</div>";
                    return;
                }

                dt = _service.sp_GetLeaveBalancePivot(
                        year,
                        Convert.ToInt32(SessionState._User.UserId)
                     );
            }

            // An empty result shows the same message as a missing user, rather than an empty
            // table.
            if (dt.Rows.Count == 0)
            {
                litTableHtml1.Text = "<div class='text-muted'>No Time Off balance found.</div>";
                return;
            }

            litTableHtml1.Text = BuildHtml(dt);
        }
        /// <summary>
        /// Headings and column order come straight from the DataTable, so the pivot's columns
        /// define the table. Every text value is HTML-encoded before it is written.
        /// </summary>
        private string BuildHtml(DataTable dt)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<table id='myUniqueTable' class='table theme-tbl  row-border order-column table-hover border  ' style='width:100%'>");


            sb.Append("<thead><tr>");
            foreach (DataColumn col in dt.Columns)
                sb.Append($"<th>{HttpUtility.HtmlEncode(col.ColumnName)}</th>");
            sb.Append("</tr></thead>");

            sb.Append("<tbody>");

            foreach (DataRow row in dt.Rows)
            {
                sb.Append("<tr>");

                foreach (DataColumn col in dt.Columns)
                {
                    string columnName = col.ColumnName;

                    if (columnName == "Employee Name")
                    {
                        string fullName = row[col]?.ToString() ?? "";

                        string initials = "";

                        if (!string.IsNullOrWhiteSpace(fullName))
                        {
                            // Parenthesised parts are removed before splitting, so 'First Middle
                            // Last (Team)' becomes 'First Middle Last' and yields 'LF': last
                            // word's letter first, then the first word's. A single word such as
                            // 'Name' yields 'N'.
                            string cleaned = System.Text.RegularExpressions.Regex
                                .Replace(fullName, @"\s*\(.*?\)", "")
                                .Trim();

                            string[] parts = cleaned.Split(
                                new[] { ' ' },
                                StringSplitOptions.RemoveEmptyEntries
                            );

                            if (parts.Length == 1)
                            {
                                // single name → first letter
                                initials = parts[0].Substring(0, 1).ToUpper();
                            }
                            else
                            {
                                // last + first letters
                                initials =
                                    (parts[parts.Length - 1].Substring(0, 1)
                                   + parts[0].Substring(0, 1)).ToUpper();
                            }
                        }

                        sb.Append($@"
        <td>
            <div class='d-flex align-items-center gap-2'>
                <div class='bg-dark rounded-circle Useravatar mr-15'>
                    <div class='avatar2 bg-dark'>{HttpUtility.HtmlEncode(initials)}</div>
                </div>
                <span>{HttpUtility.HtmlEncode(fullName)}</span>
            </div>
        </td>
    ");
                    }
                    else
                    {
                        // Every other column holds a JSON object whose A, U and B keys are read as
                        // allotted, used and balance hours. A missing key counts as 0, and a blank
                        // cell prints '0h'.
                        string json = row[col]?.ToString();

                        if (string.IsNullOrWhiteSpace(json))
                        {
                            sb.Append("<td>0h</td>");
                        }
                        else
                        {
                            decimal allottedHours = 0, usedHours = 0, balanceHours = 0;

                            try
                            {
                                var data = JObject.Parse(json);

                                allottedHours = data["A"]?.Value<decimal>() ?? 0;
                                usedHours = data["U"]?.Value<decimal>() ?? 0;
                                balanceHours = data["B"]?.Value<decimal>() ?? 0;
                            }
                            catch
                            {
                                // Invalid JSON, or a value that cannot be read as a decimal, is
                                // shown encoded as it is, and the progress markup is skipped for
                                // that cell.
                                sb.Append($"<td>{HttpUtility.HtmlEncode(json)}</td>");
                                continue;
                            }

                            sb.Append("<td>");
                            sb.Append(RenderProgress(allottedHours, usedHours, balanceHours));
                            sb.Append("</td>");
                        }
                    }
                }


                sb.Append("</tr>");
            }


            sb.Append("</tbody></table>");

            return sb.ToString();
        }

        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            LoadGrid();
        }
        protected void Filter_Changed(object sender, EventArgs e)
        {
            LoadGrid();
        }
        /// <summary>
        /// The bar width is the share of the allotment still remaining. For example, allotted 80,
        /// used 20 and balance 60 give 75%, drawn as a green fill on a grey track. Math.Round uses
        /// banker's rounding by default, so 62.5 becomes 62.
        /// </summary>
        private string RenderProgress(decimal allotted, decimal used, decimal balance)
        {
            // With nothing allotted, no bar is drawn, which also avoids dividing by zero.
            if (allotted <= 0) return "0h";

            decimal percent = Math.Round((balance / allotted) * 100, 0);

            string trackColor;
            string fillColor;
            string textColor;

            // The zero balance check comes first, so a fully used allotment gets a full grey bar
            // with black text even when used is also 0.
            if (balance == 0)
            {
                percent = 100;               
                trackColor = "#cccccc";      
                fillColor = "#cccccc";
                textColor = "#000000";            
            }
            else if (used == 0)
            {
                // Nothing used yet gives a full green bar, whatever percent was computed.
                percent = 100;
                trackColor = "#28a745";      
                fillColor = "#28a745";       
                textColor = "#ffffff";
            }
            else
            {
                trackColor = "#cccccc";      
                fillColor = "#28a745";       
                textColor = "#ffffff";
            }

            // The labels round hours to whole numbers, while the tooltip keeps two decimals.
            return $@"
<div style='font-size:12px'>
    <b>Allotted:</b> {allotted:0}h<br/>
    <b>Used:</b> {used:0}h<br/>
    <b>Balance:</b> {balance:0}h<br/>

    <div class='progress mt-1' style='height:18px; background:{trackColor};'>
        <div class='progress-bar'
             role='progressbar'
             style='width:{percent}%; background:{fillColor}; font-size:11px; color:{textColor};'
             data-toggle='tooltip'
             data-placement='top'
             title='{percent}% remaining ({balance:0.00}h of {allotted:0.00}h)'>
            &nbsp;{percent}%
        </div>
    </div>
</div>";
        }

        /// <summary>
        /// Maps null and DBNull to 0 and converts anything else with Convert.ToDecimal.
        /// </summary>
        private decimal SafeDecimal(object value)
        {
            if (value == DBNull.Value || value == null) return 0;
            return Convert.ToDecimal(value);
        }


    }
}
