/*
 * Shows project services in a repeater and moves a selected service to "Waiting for Payment",
 * "Ready to e-file" or "Invoice Delivered", with a dropdown that filters the list by status.
 * Client-side script fills the hidden fields that say which status, service and project an action
 * applies to. Each button handler reads those fields and calls UpdateProjectServiceStatus. If the
 * update reports success, it loads that task's deadline row and emails either the admins or the
 * project lead and co-lead. It then rebinds the repeater and queues a toastr message. Any
 * exception is logged and shown as a generic error toast.
 */
using ElreDor.Classes;
using System;
using System.Web;
using System.Web.UI;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data;

using System.Collections.Generic;


namespace ElreDor
{
    public class ReadyforEfile : System.Web.UI.Page
    {
        private readonly Classes.FillControls _FillControls = new Classes.FillControls();
        private readonly Classes.ProjectClass _ProjectClass = new Classes.ProjectClass();
        private readonly Classes.ErrorLog _ErrorLog = new Classes.ErrorLog();
        private readonly Classes.Common _CommonClass = new Classes.Common();
        private readonly Classes.TaskClass _TaskClass = new Classes.TaskClass();
        private readonly Classes.UserClass _userClass = new UserClass();
        private readonly Classes.SendMail _SendMail = new Classes.SendMail();
        private const string ContactsSessionKey = "Contacts";

        protected Label lblClient;
        protected DropDownList ddlProject;
        protected Repeater Repeater1;
        protected Button btn_approved;
        protected Label lblInvoiceno;
        protected TextBox txtInvoiceno;
        protected RequiredFieldValidator RequiredFieldValidator2;
        protected Label lblLastName;
        protected TextBox txtReceivingDate;
        protected RequiredFieldValidator rfvReceivingDate;
        protected Button btn_InvoiceDelivered;
        protected Label lbl2Invoiceno;
        protected TextBox txtInvoiceno2;
        protected RequiredFieldValidator RequiredFieldValidator4;
        protected Label Label2;
        protected TextBox txtReceivingDate2;
        protected RequiredFieldValidator RequiredFieldValidator3;
        protected Label lblPaymentReceivingDate;
        protected TextBox txtInvoiceDeliverDate;
        protected RequiredFieldValidator RequiredFieldValidator1;
        protected Button btnEfile;
        /// <summary>
        /// The button handlers read the target status, service id and project id from these three
        /// fields; this class never writes them.
        /// </summary>
        protected HiddenField hiddenCommandArgument;
        protected HiddenField hdnId;
        protected HiddenField hdnProjectId;
        protected HiddenField hdninvoiceNumber;
        protected HiddenField hdnReceivingDate;
        protected HiddenField hdnInvoiceDeliverDate;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role sends the request to the login page; passing true
            // ends the response there, so nothing below runs.
            if (SessionState._User == null || String.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            // The loader is shown on every request and hidden again only by BindRepeater or the
            // filter handler after a bind completes.
            Classes.PageLoaderHelper.ShowPageLoader(this);
            // Binding runs only on the first GET; on postbacks the repeater and dropdown keep
            // their items from view state, and the handlers rebind after a status change.
            if (!IsPostBack)
            {
                BindRepeater();
                FillProjectStatus();
            }

            
        }

     
        /// <summary>
        /// Fills the status filter from the first table of GetProjectStatusDDL, with Name as the
        /// visible text and Id as the value.
        /// </summary>
        private void FillProjectStatus()
        {
            DataTable dt = _CommonClass.GetProjectStatusDDL().Tables[0];
            _FillControls.FillDropDownList(ddlProject, dt, "Name", "Id", "", "", "");
        }
     
        /// <summary>
        /// Loads every project status row, unfiltered, into the repeater and then hides the loader;
        /// a failure is only logged, so the loader-hide call is skipped.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                var ds = _ProjectClass.GetProjectStatus();
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                Classes.PageLoaderHelper.HidePageLoader(this);

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Moves the selected service to "Waiting for Payment" and notifies all admins.
        /// </summary>
        protected void btnComplete_Click(object sender, EventArgs e)
        {
            string status = hiddenCommandArgument.Value;
            string id = this.hdnId.Value;
            string projectId = this.hdnProjectId.Value;
            try
            {
                // The hidden status value and the literal new-status label go to the update; mail
                // and rebinding happen only when it returns true.
                bool issuccess = _ProjectClass.UpdateProjectServiceStatus(status, "Waiting for Payment", SessionState._User.UserName, id);

                if (issuccess)
                {                   
                    // The hidden id and project id must parse as integers; when the lookup returns
                    // no rows, the mail is skipped but the list is still rebound.
                    var task = _TaskClass.GetTaskDeadlinedeatils(Convert.ToInt32(id), Convert.ToInt32(projectId));
                    if (task != null && task.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = task.Tables[0].Rows[0];
                        // The deadline column must hold a non-null DateTime for this cast; it is
                        // sent in the mail as MM/dd/yyyy.
                        DateTime deadline = (DateTime)row["deadline"];
                        List<string> emails = _userClass.GetAdminEmails();
                        string mappedPath = Server.MapPath("~/Template/");
                        // Appending "/" and then trimming it leaves scheme plus host and port with
                        // no trailing slash, so the page path below is joined with exactly one
                        // slash.
                        string siteUrl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/";
                        siteUrl = siteUrl.TrimEnd('/');
                        string relativeUrl = siteUrl + "/Project/ReadyforEfile.aspx";
                        // A null or blank Entity is sent as "N/A"; Client and Service are sent as
                        // stored.
                        _SendMail.WaitingForPaymentNotificationForProject(SessionState._User.UserName, row["Client"].ToString(), string.IsNullOrWhiteSpace(row["Entity"]?.ToString()) ? "N/A" : row["Entity"].ToString(), row["Service"].ToString(), deadline.ToString("MM/dd/yyyy"), "Project Waiting For Payment Notification", emails, mappedPath, "Project Waiting for Payment", relativeUrl);
                    }

                    // Rebinding after the update makes the repeater show the new status, since
                    // postbacks skip the Page_Load bind.
                    BindRepeater();                                       
                    string script = "toastr.success('Status marked successfully.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorScript, true);
            }
        }

        /// <summary>
        /// Moves the selected service to "Ready to e-file", saving invoice number, receiving date
        /// and delivery date, and emails the project lead and co-lead.
        /// </summary>
        protected void btnEfile_Click(object sender, EventArgs e)
        {
            string status = hiddenCommandArgument.Value;
            string id = this.hdnId.Value;
            string projectId = this.hdnProjectId.Value;
            string invoiceNumber = txtInvoiceno2.Text;
            // Dates are parsed with the server's current culture; an empty box yields null rather
            // than a date.
            DateTime? receivingDate = !string.IsNullOrEmpty(txtReceivingDate2.Text)
                   ? Convert.ToDateTime(txtReceivingDate2.Text)
                   : (DateTime?)null;
            
            // The delivery date is taken from the hidden field, not from txtInvoiceDeliverDate,
            // although that text box is the one cleared after success.
            DateTime? deliverDate = !string.IsNullOrEmpty(hdnInvoiceDeliverDate.Value)
                   ? Convert.ToDateTime(hdnInvoiceDeliverDate.Value)
                   : (DateTime?)null;


            try
            {
                bool issuccess = _ProjectClass.UpdateProjectServiceStatus(status, "Ready to e-file", SessionState._User.UserName, id, receivingDate, invoiceNumber, deliverDate);

                if (issuccess)
                {
                    var task = _TaskClass.GetTaskDeadlinedeatils(Convert.ToInt32(id), Convert.ToInt32(projectId));
                    if (task != null && task.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = task.Tables[0].Rows[0];
                        DateTime deadline = (DateTime)row["deadline"];
                        string projectLeadID = Convert.ToString(row["ProjectLeadID"]);
                        string projectCoLeadID = Convert.ToString(row["ProjectCoLeadID"]);
                        // With no co-lead only the lead id is used: lead "12" with co-lead ""
                        // gives "12", and with co-lead "34" gives "12,34". A DBNull column becomes
                        // "" through Convert.ToString.
                        string Ids = string.IsNullOrEmpty(projectCoLeadID) ? projectLeadID : projectLeadID + "," + projectCoLeadID;
                        List<string> emails = _userClass.GetUserEmailsById(Ids);
                        string mappedPath = Server.MapPath("~/Template/");
                        string siteUrl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/";
                        siteUrl = siteUrl.TrimEnd('/');
                        string relativeUrl = siteUrl + "/Project/ReadyforEfile.aspx";
                        _SendMail.ProjectNotificationForProjectEFile(SessionState._User.UserName, row["Client"].ToString(), string.IsNullOrWhiteSpace(row["Entity"]?.ToString()) ? "N/A" : row["Entity"].ToString(), row["Service"].ToString(), deadline.ToString("MM/dd/yyyy"), "Project Ready for e-file", emails, mappedPath, "Project Ready for e-file", relativeUrl);
                    }

                    BindRepeater();
                    string script = "toastr.success('Status marked successfully.');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);

                    // The inputs are cleared only after a successful update, so after a failure
                    // the user can resubmit without retyping.
                    txtInvoiceno2.Text = string.Empty;
                    txtReceivingDate2.Text = string.Empty;
                    txtInvoiceDeliverDate.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorScript, true);
            }
        }

        /// <summary>
        /// Marks the selected service as "Invoice Delivered" with an invoice number and date, then
        /// emails all admins.
        /// </summary>
        protected void btn_InvoiceDelivered_Click(object sender, EventArgs e)
        {
            string status = hiddenCommandArgument.Value;
            string id = this.hdnId.Value;
            string projectId = this.hdnProjectId.Value;
            string invoiceNumber = txtInvoiceno.Text;
            DateTime? receivingDate = !string.IsNullOrEmpty(txtReceivingDate.Text)
                   ? Convert.ToDateTime(txtReceivingDate.Text) : (DateTime?)null;
            
            try
            {
                // This call puts null in the slot where btnEfile_Click passes its receiving date,
                // and puts this form's date in the last slot, where btnEfile_Click passes the
                // delivery date.
                bool issuccess = _ProjectClass.UpdateProjectServiceStatus(status, "Invoice Delivered", SessionState._User.UserName, id, null, invoiceNumber, receivingDate);

                if (issuccess)
                {
                      if (issuccess)
                        {
                            var task = _TaskClass.GetTaskDeadlinedeatils(Convert.ToInt32(id), Convert.ToInt32(projectId));
                            if (task != null && task.Tables[0].Rows.Count > 0)
                            {
                                DataRow row = task.Tables[0].Rows[0];
                                DateTime deadline = (DateTime)row["deadline"];
                                List<string> emails = _userClass.GetAdminEmails();
                                string mappedPath = Server.MapPath("~/Template/");
                                string siteUrl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/";
                                siteUrl = siteUrl.TrimEnd('/');
                                string relativeUrl = siteUrl + "/Project/ReadyforEfile.aspx";
                                // This uses the same mail method as btnComplete_Click, but with a
                                // "Project Invoice Delivered Notification" subject.
                                _SendMail.WaitingForPaymentNotificationForProject(SessionState._User.UserName, row["Client"].ToString(), string.IsNullOrWhiteSpace(row["Entity"]?.ToString()) ? "N/A" : row["Entity"].ToString(), row["Service"].ToString(), deadline.ToString("MM/dd/yyyy"), "Project Invoice Delivered Notification", emails, mappedPath, "Project Waiting for Payment", relativeUrl);
                            }
                        }

                        BindRepeater();
                        string script = "toastr.success('Status marked successfully.');";
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);

                        txtInvoiceno.Text = string.Empty;
                        txtReceivingDate.Text = string.Empty;
                    
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string errorScript = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorScript, true);
            }
        }

        /// <summary>
        /// Filters the list by re-querying all project statuses and applying a DataView row filter;
        /// the query runs again on every change.
        /// </summary>
        protected void ddlProject_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string selValue = ddlProject.SelectedValue;
                var ds = _ProjectClass.GetProjectStatus();
                DataTable dt = ds.Tables[0];
                // The value "0" shows every row; any other value keeps only rows whose Status
                // column equals the selected dropdown value, which is its Id field.
                if (selValue != "0")
                {
                    DataView dv = dt.DefaultView;
                    // Single quotes are doubled so the value stays one filter string literal: a'b
                    // becomes 'a''b'.
                    dv.RowFilter = "Status = '" + selValue.Replace("'", "''") + "'";
                    Repeater1.DataSource = dv;
                }
                else
                {
                    Repeater1.DataSource = dt;
                }
                // DataBind runs for both branches, so clearing the filter also restores the full
                // list.
                Repeater1.DataBind();

                Classes.PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }
    }
}
