/*
 * Lets Admin or HR users view and edit employee leave balances in a GridView. Page_Load checks the
 * session role on every request, and fills the grid from the first table returned by Common only
 * on first load. Starting or cancelling an edit sets EditIndex and rebinds. Saving reads seven
 * decimal text boxes from the edited row by column header, rejects the whole update with a toastr
 * message if any is missing or not a number, then saves and takes the grid out of edit mode.
 * RowDataBound restyles the Edit, Update and Cancel link buttons as icon buttons.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class LeaveBalance : UserControl
    {
        private readonly Common _CommonClass = new Common();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs before binding and on postbacks too, so edit and update requests are checked as
            // well as the first view.
            AuthorizeUser();
            if (!IsPostBack)
            {
                BindLeaveBalances();
            }
        }

        private void AuthorizeUser()
        {
            string userRole = ElreDor.Classes.SessionState._User.role;
            // "Admin" must match case exactly, while "HR" ignores case, so a role of "hr" passes
            // but "admin" is redirected.
            if (userRole != "Admin" && !string.Equals(userRole, "HR", StringComparison.OrdinalIgnoreCase))
            {
                Response.Redirect("~/Unauthorized.aspx");
            }
        }

        private void BindLeaveBalances()
        {
            // Only the first table of the returned DataSet is shown; any other tables are ignored.
            DataTable leaveData = _CommonClass.GetEmployeeLeaveBalances().Tables[0];
            gvLeaveBalance.DataSource = leaveData;
            gvLeaveBalance.DataBind();
        }

        protected void gvLeaveBalance_RowEditing(object sender, GridViewEditEventArgs e)
        {
            // The grid is rebound so the chosen row renders with its edit controls.
            gvLeaveBalance.EditIndex = e.NewEditIndex;
            BindLeaveBalances();
        }

        protected void gvLeaveBalance_RowCancelingEdit(object sender, GridViewCancelEditEventArgs e)
        {
            // An EditIndex of -1 puts no row in edit mode.
            gvLeaveBalance.EditIndex = -1;
            BindLeaveBalances();
        }

        protected void gvLeaveBalance_RowUpdating(object sender, GridViewUpdateEventArgs e)
        {
            // The row's data key value is passed on as the employee id for the update.
            string idEmployee = gvLeaveBalance.DataKeys[e.RowIndex].Value.ToString();
            GridViewRow row = gvLeaveBalance.Rows[e.RowIndex];

            // Each name must equal a column's HeaderText exactly, because TryGetRequiredDecimal
            // finds columns by header.
            string[] requiredLeaveTypes =
            {
                "Vacation",
                "Bereavement",
                "Jury Duty",
                "Sick Time Off",
                "Unpaid Time Off",
                "Paid Timeoff by Management",
                "NY Unpaid Sick Leave"
            };

            // All fields are checked before anything is saved, so one bad field cancels the whole
            // update and nothing is written.
            foreach (string leaveType in requiredLeaveTypes)
            {
                decimal parsedValue;
                if (!TryGetRequiredDecimal(leaveType, out parsedValue))
                {
                    e.Cancel = true;
                    ScriptManager.RegisterStartupScript(
                        this,
                        GetType(),
                        "LeaveBalanceValidation",
                        "toastr.error('Please enter a valid number for all leave balance fields.');",
                        true);
                    return;
                }
            }

            decimal vacation;
            decimal bereavement;
            decimal juryDuty;
            decimal sickTimeOff;
            decimal unpaidTimeOff;
            decimal paidTimeoffByManagement;
            decimal nyUnpaidSickLeave;

            // Every field is parsed again here. The loop above returns on any failure, so each
            // call succeeds and the 0 fallback is not reached.
            _CommonClass.UpdateEmployeeLeaveBalance(
                idEmployee,
                TryGetRequiredDecimal("Vacation", out vacation) ? vacation : 0,
                TryGetRequiredDecimal("Bereavement", out bereavement) ? bereavement : 0,
                TryGetRequiredDecimal("Jury Duty", out juryDuty) ? juryDuty : 0,
                TryGetRequiredDecimal("Sick Time Off", out sickTimeOff) ? sickTimeOff : 0,
                TryGetRequiredDecimal("Unpaid Time Off", out unpaidTimeOff) ? unpaidTimeOff : 0,
                TryGetRequiredDecimal("Paid Timeoff by Management", out paidTimeoffByManagement) ? paidTimeoffByManagement : 0,
                TryGetRequiredDecimal("NY Unpaid Sick Leave", out nyUnpaidSickLeave) ? nyUnpaidSickLeave : 0);

            // Clearing EditIndex before rebinding shows the saved values in read mode.
            gvLeaveBalance.EditIndex = -1;
            BindLeaveBalances();

            // Captures the edited row and maps the header to a column index, then to the cell at
            // that index. A missing column, an out-of-range index, a cell with no TextBox, or
            // blank text all return false. For example, " 12.5 " trims to "12.5" and parses to
            // 12.5, while "abc" fails.
            bool TryGetRequiredDecimal(string headerText, out decimal value)
            {
                value = 0;
                DataControlField targetField = gvLeaveBalance.Columns
                    .Cast<DataControlField>()
                    .FirstOrDefault(c => c.HeaderText == headerText);

                if (targetField == null)
                {
                    return false;
                }

                int columnIndex = gvLeaveBalance.Columns.IndexOf(targetField);
                if (columnIndex < 0 || columnIndex >= row.Cells.Count)
                {
                    return false;
                }

                TextBox textBox = row.Cells[columnIndex].Controls.OfType<TextBox>().FirstOrDefault();
                if (textBox == null)
                {
                    return false;
                }

                string inputValue = (textBox.Text ?? string.Empty).Trim();
                if (string.IsNullOrEmpty(inputValue))
                {
                    return false;
                }

                return decimal.TryParse(inputValue, out value);
            }
        }

        protected void gvLeaveBalance_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header and footer rows are skipped. The row being edited is still a data row, so its
            // Update and Cancel buttons are styled here too.
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                // Iterate through each cell in the row
                foreach (TableCell cell in e.Row.Cells)
                {
                    // Check if the cell contains a LinkButton (Edit, Update, Cancel)
                    foreach (Control control in cell.Controls)
                    {
                        if (control is LinkButton lb)
                        {
                            // Link buttons with any other command name are left unchanged.
                            switch (lb.CommandName)
                            {
                                case "Edit":
                                    lb.CssClass = "btn btn-social-icon btn-circle btn-info btn-sm mr-2";
                                    lb.Text = "<i class='fa fa-edit'></i> "; // Icon for Edit
                                    break;

                                case "Update":
                                    lb.CssClass = "btn btn-social-icon btn-circle btn-primary btn-sm mr-2";
                                    lb.Text = "<i class='fa fa-save'></i> "; // Icon for Update
                                    break;

                                case "Cancel":
                                    lb.CssClass = "btn btn-social-icon btn-circle btn-danger btn-sm mr-2";
                                    lb.Text = "<i class='fa fa-times'></i> "; // Icon for Cancel
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
