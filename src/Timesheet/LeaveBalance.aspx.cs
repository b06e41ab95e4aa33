/*
 * Shows a time-off balance grid for one year picked from a three-year dropdown. Page_Load fills
 * the years and draws the grid once. The refresh button and the filter change both redraw it from
 * the selected year. LoadGrid fetches a pivot table from the service, and BuildHtml turns each
 * employee cell's JSON into a small allotted/used/balance block with a progress bar. The result is
 * written into a Literal as raw HTML.
 */
using ElreDor.Classes;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web.UI;

namespace ElreDor.Timesheet
{
    public partial class LeaveBalance : System.Web.UI.Page
    {
        /// <summary>
        /// The availability service that supplies the pivot table. It is created once per page
        /// instance.
        /// </summary>
        private readonly EmployeeAvailabilityClass _service = new EmployeeAvailabilityClass();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                LoadYears();
                LoadGrid();
            }
        }

        private void LoadYears()
        {
            ddlYear1.Items.Clear();

            int currentYear = DateTime.Now.Year;

            // If the current year is Y, the list holds Y-1, Y and Y+1, and Y is selected.
            for (int i = currentYear - 1; i <= currentYear + 1; i++)
            {
                ddlYear1.Items.Add(i.ToString());
            }

            ddlYear1.SelectedValue = currentYear.ToString();
        }

        private void LoadGrid()
        {
            int year = Convert.ToInt32(ddlYear1.SelectedValue);

            // The second argument is passed as null. The result is dereferenced directly, so the
            // service must return a table, even an empty one.
            DataTable dt = _service.sp_GetLeaveBalancePivot(year, null);

            if (dt.Rows.Count == 0)
            {
                litTableHtml1.Text = "<div class='text-muted'>No Time Off balance found.</div>";
                return;
            }

            litTableHtml1.Text = BuildHtml(dt);
        }

        private string BuildHtml(DataTable dt)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("<table id='leaveBalanceTable' class='table table-bordered table-sm display nowrap' style='width:100%'>");

            // Header
            sb.Append("<thead><tr>");
            // Header cells use the column names exactly as the pivot returns them.
            foreach (DataColumn col in dt.Columns)
            {
                sb.Append("<th>" + col.ColumnName + "</th>");
            }
            sb.Append("</tr></thead>");

            sb.Append("<tbody>");

            foreach (DataRow row in dt.Rows)
            {
                sb.Append("<tr>");

                foreach (DataColumn col in dt.Columns)
                {
                    string colName = col.ColumnName;

                    // Only the Employee Name column is plain text. Every other column is treated
                    // as one JSON cell per employee.
                    if (colName == "Employee Name")
                    {
                        sb.Append(string.Format("<td>{0}</td>", Server.HtmlEncode(Convert.ToString(row[col]))));
                        continue;
                    }

                    string json = row[col]?.ToString();

                    // Empty or whitespace cells show 0h.
                    if (string.IsNullOrWhiteSpace(json))
                    {
                        sb.Append("<td>0h</td>");
                        continue;
                    }

                    decimal allotted = 0, used = 0, balance = 0;

                    try
                    {
                        // The expected shape is an object with keys A, U and B, for example
                        // {"A":40,"U":12,"B":28}. A missing key counts as 0. Text that fails to
                        // parse is written into the cell unchanged.
                        JObject obj = JObject.Parse(json);

                        allotted = obj["A"]?.Value<decimal>() ?? 0;
                        used = obj["U"]?.Value<decimal>() ?? 0;
                        balance = obj["B"]?.Value<decimal>() ?? 0;
                    }
                    catch
                    {
                        // fallback safe display
                        sb.Append("<td>" + json + "</td>");
                        continue;
                    }

                    sb.Append("<td>");
                    sb.Append(RenderProgress(allotted, used, balance));
                    sb.Append("</td>");
                }

                sb.Append("</tr>");
            }

            sb.Append("</tbody></table>");

            return sb.ToString();
        }

        private string RenderProgress(decimal allotted, decimal used, decimal balance)
        {
            // An allotment of zero or less shows 0h, which also avoids dividing by zero.
            if (allotted <= 0) return "0h";

            // The percent is balance over allotted, rounded to a whole number with banker's
            // rounding, so 12.5 becomes 12. For A=40 and B=28 it gives 70, and the bar is 70%
            // wide. The value is not clamped, so a balance above the allotment gives a width over
            // 100%.
            decimal percent = Math.Round((balance / allotted) * 100, 0);

            return $@"
        <div style='font-size:12px'>
            <b>Allotted:</b> {allotted:0}h<br/>
            <b>Used:</b> {used:0}h<br/>
            <b>Balance:</b> {balance:0}h<br/>
            {percent}% — {balance:0.00}h
            <div class='progress mt-1'>
                <div class='progress-bar bg-success' 
                     role='progressbar' 
                     style='width:{percent}%'>
                </div>
            </div>
        </div>";
        }

        private decimal SafeDecimal(object value)
        {
            if (value == DBNull.Value || value == null)
                return 0;

            return Convert.ToDecimal(value);
        }

        protected void btnRefresh_Click(object sender, EventArgs e)
        {
            LoadGrid();
        }

        /// <summary>
        /// Both this handler and the refresh button redraw the grid from the currently selected
        /// year without reloading the year list.
        /// </summary>
        protected void Filter_Changed(object sender, EventArgs e)
        {
            LoadGrid();
        }
    }
}
