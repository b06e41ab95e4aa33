/*
 * Records a company-wide leave for one date by running two stored procedures on one open
 * connection, one for paid leave and one for unpaid. Each procedure gets the date, the trimmed
 * description and the current user, who is sent as both approver and submitter. Page_Load only
 * turns away requests that have no session user or role, and all the work happens in
 * btnProceed_Click. That handler validates the inputs, reads each procedure's scalar result as an
 * integer, and reports back through toastr scripts registered by ShowSuccess and ShowError. Errors
 * are logged and then shown as a generic message.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.FirmDirectory
{
    public partial class PanCompanyLeaveEntry : System.Web.UI.Page
    {
        /// <summary>
        /// Receives the exceptions caught in btnProceed_Click before the user sees a generic
        /// message.
        /// </summary>
        private ErrorLog _ErrorLog = new ErrorLog();
        private UserClass _UserClass = new UserClass();
        private Common _CommonClass = new Common();

        protected void Page_Load(object sender, EventArgs e)
        {
            // A session user with an empty role is treated the same as no user. Redirect with
            // endResponse true ends the request by throwing ThreadAbortException, so the return
            // after it is not normally reached.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
        }

        protected void btnProceed_Click(object sender, EventArgs e)
        {
            try
            {
                // The checks run in order and each stops at the first failure, so a click shows at
                // most one validation toast and touches no database.
                if (string.IsNullOrWhiteSpace(txtDisconnectDate.Text))
                {
                    ShowError("Please select disconnect date.");
                    return;
                }

                if (string.IsNullOrWhiteSpace(txtDescription.Text))
                {
                    ShowError("Please enter leave description.");
                    return;
                }

                DateTime leaveDate;
                // TryParse uses the server's current culture, so the same day/month text can parse
                // differently under different culture settings.
                if (!DateTime.TryParse(txtDisconnectDate.Text, out leaveDate))
                {
                    ShowError("Invalid date format.");
                    return;
                }

                // Dropping the time part matches the SqlDbType.Date parameters below, which store
                // no time of day.
                leaveDate = leaveDate.Date;
                // A non-numeric UserId makes Convert.ToInt32 throw, and the general catch handles
                // it.
                int currentUserId = Convert.ToInt32(SessionState._User.UserId);

                // Zero stays in place when a procedure returns no row, and the total below reads
                // zero as nothing inserted.
                int paidLeaveId = 0;
                int unpaidLeaveId = 0;

                // Both procedures run on this one connection with no transaction, so each insert
                // stands on its own. If the unpaid call throws, a paid insert already made
                // remains.
                using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
                {
                    conn.Open();

                    // Insert Paid Leave
                    using (SqlCommand cmdPaid = new SqlCommand("sp_InsertPanCompanyLeave", conn))
                    {
                        cmdPaid.CommandType = CommandType.StoredProcedure;
                        // The same four parameters go to both procedures, so changing one here
                        // means changing the unpaid command too.
                        cmdPaid.Parameters.Add("@FromDate", SqlDbType.Date).Value = leaveDate;
                        cmdPaid.Parameters.Add("@Description", SqlDbType.NVarChar).Value = txtDescription.Text.Trim();
                        cmdPaid.Parameters.Add("@ApprovedBy", SqlDbType.Int).Value = currentUserId;
                        cmdPaid.Parameters.Add("@SubmittedBy", SqlDbType.Int).Value = currentUserId;

                        // ExecuteScalar returns the first column of the first row, or null when
                        // there is no row. A DBNull value would make Convert.ToInt32 throw.
                        object resultPaid = cmdPaid.ExecuteScalar();
                        if (resultPaid != null)
                        {
                            paidLeaveId = Convert.ToInt32(resultPaid);
                        }
                    }

                    // Insert Unpaid Leave
                    using (SqlCommand cmdUnpaid = new SqlCommand("sp_InsertPanCompanyLeave_Unpaid", conn))
                    {
                        cmdUnpaid.CommandType = CommandType.StoredProcedure;
                        cmdUnpaid.Parameters.Add("@FromDate", SqlDbType.Date).Value = leaveDate;
                        cmdUnpaid.Parameters.Add("@Description", SqlDbType.NVarChar).Value = txtDescription.Text.Trim();
                        cmdUnpaid.Parameters.Add("@ApprovedBy", SqlDbType.Int).Value = currentUserId;
                        cmdUnpaid.Parameters.Add("@SubmittedBy", SqlDbType.Int).Value = currentUserId;

                        object resultUnpaid = cmdUnpaid.ExecuteScalar();
                        if (resultUnpaid != null)
                        {
                            unpaidLeaveId = Convert.ToInt32(resultUnpaid);
                        }
                    }
                }

                // The total is zero only when both results are zero or they cancel out. For
                // example, paid 12 and unpaid 0 gives 12, which counts as success and shows "Paid:
                // 12, Unpaid: 0".
                int totalInserted = paidLeaveId + unpaidLeaveId;

                // Show result based on what happened
                if (totalInserted == 0)
                {
                    ShowError("No leave was applied. Leave already exists for this date.");
                    return;
                }

                string successMessage = "Pan company leave applied successfully. ";
                successMessage += $"Paid: {paidLeaveId}, Unpaid: {unpaidLeaveId}";

                ShowSuccess(successMessage);

                // Clear fields
                txtDisconnectDate.Text = string.Empty;
                // The fields are cleared only on success, so every error path keeps the entered
                // values for correction.
                txtToDate.Text = string.Empty;
                txtDescription.Text = string.Empty;
            }
            catch (SqlException sqlEx)
            {
                // SqlException must be caught before Exception, because the reverse order will not
                // compile.
                _ErrorLog.InsertErrorlog(sqlEx);
                ShowError("Database error occurred. Please contact administrator.");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ShowError("Something went wrong. Please try again.");
            }
        }

        private void ShowSuccess(string message)
        {
            string script = "toastr.success('" + message + "');";
            // The fixed key "success" means ASP.NET emits only one success script per page type in
            // a request, and a second registration with the same key is ignored.
            ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "success",
                script,
                true
            );
        }

        private void ShowError(string message)
        {
            string script = "toastr.error('" + message + "');";
            // Registered under the key "error", so if several errors are raised in one postback,
            // only the first message reaches the browser.
            ScriptManager.RegisterStartupScript(
                this,
                this.GetType(),
                "error",
                script,
                true
            );
        }
    }
}
