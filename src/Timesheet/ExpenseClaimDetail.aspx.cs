/*
 * Lists the expense claims of the employee chosen in a dropdown and lets users open receipts,
 * delete claims, and approve or reject them. Page_Load checks the session user, fills the
 * dropdown, picks the employee through SetSelectedUser and binds the repeater.
 * Repeater1_ItemDataBound then builds receipt links and sets which edit and delete controls each
 * row shows. Row commands and the hidden reject button change the claim through ExpenseClaimClass,
 * may send an email, and rebind the list. SessionState._User.OtherUser holds the chosen employee
 * across requests and is reset to the user's own id on every load.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using static ElreDor.Classes.DataModel;
using static System.Activator;

namespace ElreDor.Timesheet
{
    public partial class ExpenseClaimDetail : Page
    {
        /// <summary>
        /// ASP.NET builds a new page object for each request, so these helpers are never shared
        /// between requests.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ExpenseClaimClass _ExpenseClaimClass = new ExpenseClaimClass();
        ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role sends the visitor to the login page, and the return
            // stops the rest of the load from running.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx");
                return;
            }

            // The loader is hidden again by BindRepeater once the rows are bound.
            PageLoaderHelper.ShowPageLoader(this);

            // This runs on postbacks too, before any dropdown change handler, so OtherUser falls
            // back to the user's own id unless ddlEmployee_SelectedIndexChanged sets it again
            // later in the same request.
            SessionState._User.OtherUser = (int)SessionState._User.UserId;
            GenericHelper.SetEmployeeDropdownEnabled(ddlEmployee);
            if (!IsPostBack)
            {
                GenericHelper.BindUserDropdown(ddlEmployee);
                // The dropdown must be filled before this call, because SetSelectedUser only
                // selects values that already exist as items.
                SetSelectedUser();
                BindRepeater();
            }
        }
        private void BindRepeater()
        {
            try
            {
                DataSet ds = new DataSet();
                // An empty or non-numeric selected value throws here, and the catch below logs it
                // and shows an error toast.
                long EmpID = Convert.ToInt64(ddlEmployee.SelectedValue);

                ds = _ExpenseClaimClass.GetExpenseClaim(EmpID);

                if (ds != null && ds.Tables.Count > 0)
                {
                    _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                }
                else
                {
                    // clear Repeater if empty
                    Repeater1.DataSource = null;
                    Repeater1.DataBind();
                }                    
                    
                PageLoaderHelper.HidePageLoader(this);
            }
            catch(Exception ex)
            {
                // Errors are logged and shown as a toastr message instead of reaching the user as
                // an error page.
                _ErrorLog.InsertErrorlog(ex);

                string errormsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errormsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }                               
        }
        protected void Repeater1_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Bind receipts
                var row = (DataRowView)e.Item.DataItem;
                // Status and UserName decide below which row controls are shown.
                string status = row["Status"].ToString();
                string username = row["UserName"].ToString();
                string receipt = row["ReceiptLink"].ToString();
                // Receipt file names are taken as relative to this site folder.
                string basePath = "/Expense Upload Files/";

                Literal litReceipts = (Literal)e.Item.FindControl("litReceiptLinks");

                if (!string.IsNullOrEmpty(receipt))
                {
                    string[] fileNames = receipt.Split(',');
                    // For example, "a.pdf, b.jpg" becomes two links to "/Expense Upload
                    // Files/a.pdf" and "/Expense Upload Files/b.jpg", each followed by a br and
                    // joined by a space; the names are trimmed and HTML-encoded.
                    string links = string.Join(" ", fileNames.Select(fileName =>
                        $"<a href='{HttpUtility.HtmlEncode(basePath + fileName.Trim())}' target='_blank' class='text-success'>{HttpUtility.HtmlEncode(fileName.Trim())}</a><br/>"
                    ));

                    litReceipts.Text = links;
                }

                // Each FindControl result is null-checked, since a template may lack either
                // control.
                LinkButton lnkDelete = (LinkButton)e.Item.FindControl("lnkDelete");
                var phEdit = (PlaceHolder)e.Item.FindControl("phEdit");

                // Initial visibility
                if (SessionState._User.UserName == username && status != "Approved")
                {
                    // Owner of the claim can edit and delete it until it is approved
                    if (lnkDelete != null) lnkDelete.Visible = true;
                    if (phEdit != null) phEdit.Visible = true;
                }
                else if(SessionState._User.role == "Admin")
                {
                    // Admins cannot edit or delete claims of other users
                    if (lnkDelete != null) lnkDelete.Visible = false;
                    if (phEdit != null) phEdit.Visible = false;
                }
                else if (status == "Approved")
                {
                    // Disable delete and edit if already approved
                    if (lnkDelete != null)
                    {
                        // Approved claims of other users keep their controls visible but inert:
                        // the delete button is disabled and the edit anchor's click is cancelled.
                        lnkDelete.Enabled = false;
                        lnkDelete.CssClass += " disabled-link";
                    }
                    if (phEdit != null)
                    {
                        var editLink = (HtmlAnchor)phEdit.FindControl("EditLink");
                        if (editLink != null)
                        {
                            editLink.Attributes["onclick"] = "return false;";
                            editLink.Attributes["class"] += " disabled-link";
                        }
                    }
                }
                else
                {
                    // Any other user looking at a claim that is not approved, and is not theirs,
                    // gets both controls.
                    if (lnkDelete != null) lnkDelete.Visible = true;
                    if (phEdit != null) phEdit.Visible = true;
                }
            }
        }
        protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // The argument is a comma-separated list whose first part is the claim id; Reject also
            // reads a second part, so only the remark text up to its first comma is used.
            string[] args = e.CommandArgument.ToString().Split(',');
            long expenseId = Convert.ToInt64(args[0]);

            try
            {
                switch (e.CommandName)
                {
                    case "Delete":
                        _ExpenseClaimClass.DeleteExpenseClaim(expenseId);
                        break;

                    case "Approve":
                        // The approver's id is passed as null if there is no session user.
                        _ExpenseClaimClass.ApproveExpenseClaim(expenseId, SessionState._User?.UserId);

                        // Retrieve information for email
                        HiddenField hfExpenseId = (HiddenField)e.Item.FindControl("hfExpenseId");
                        HiddenField hfEmailid = (HiddenField)e.Item.FindControl("hfEmailid");
                        Literal litUserName = (Literal)e.Item.FindControl("litUserName");
                        Literal litRemarks = (Literal)e.Item.FindControl("litRemarks");
                        Literal litDate = (Literal)e.Item.FindControl("litDate");

                        // Missing row controls give empty strings, so the email call always gets
                        // non-null values.
                        string username = litUserName?.Text ?? string.Empty;
                        string remarks = litRemarks?.Text ?? string.Empty;
                        string date = litDate?.Text ?? string.Empty;
                        string emailid = hfEmailid?.Value ?? string.Empty;

                        // Send approval email
                        SendMail _SendMail = new SendMail();
                        // Server.MapPath turns the app-relative Template folder into a physical
                        // path for the mailer.
                        _SendMail.ExpenseApprovedMail(username, remarks, date, "Expense claim approved", emailid, Server.MapPath("~/Template/"), "Expense claim");

                        // Show success message
                        string approveScript = "toastr.success('Expense claim approved successfully');";
                        ScriptManager.RegisterStartupScript(this, GetType(), "showApproveMessage", approveScript, true);

                        break;

                    case "Reject":
                        // A Reject command with no remark part changes nothing, though the list is
                        // still rebound.
                        if (args.Length > 1)
                        {
                            string remark = args[1];
                            _ExpenseClaimClass.RejectExpenseClaim(expenseId, remark, SessionState._User?.UserId);

                            string rejectScript = "toastr.warning('Expense claim rejected successfully');";
                            ScriptManager.RegisterStartupScript(this, GetType(), "showRejectMessage", rejectScript, true);                            
                        }
                        break;
                }
                // The list is rebound after every command, including unknown ones, so new statuses
                // and button states show at once.
                BindRepeater();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                string errormsg = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errormsg + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnHiddenPostback_Click(object sender, EventArgs e)
        {
            try
            {
                int expenseId;
                // A missing or non-integer id throws, and the catch below logs it and shows the
                // error toast.
                if (!int.TryParse(IdExpense.Value, out expenseId))
                {
                    throw new FormatException("Invalid or missing Expense ID: " + IdExpense.Value);
                }

                string remark = Reasonreject.Value;

                // Ids of zero or below do nothing at all: no email, no rejection, no message.
                if (expenseId > 0)
                {
                    // Get expense details for email notification
                    DataSet ds = _ExpenseClaimClass.GetExpenseClaimById(expenseId);
                    // The email is sent only when the claim row is found; the rejection below is
                    // still saved without it.
                    if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = ds.Tables[0].Rows[0];
                        string username = row["username"]?.ToString() ?? "";
                        string reason = remark;
                        // The claim date is formatted as yyyy-MM-dd, so a date of 5 March 2024
                        // appears as "2024-03-05".
                        string date = Convert.ToDateTime(row["date"]).ToString("yyyy-MM-dd");
                        string emailid = row["Email_id"]?.ToString() ?? "";

                        SendMail _SendMail = new SendMail();
                        _SendMail.ExpenseNotApprovedMail(username, reason, date, Reasonreject.Value, "Expense claim not approved", emailid, Server.MapPath("~/Template/"), "Expense claim");
                    }

                    // The email goes out before the rejection is saved, so a mail failure jumps to
                    // the catch and the claim is left unrejected.
                    _ExpenseClaimClass.RejectExpenseClaim(expenseId, remark, SessionState._User?.UserId);
                    ScriptManager.RegisterStartupScript(this, GetType(), "showRejectMessage", "toastr.warning('Expense claim rejected successfully');", true);

                    BindRepeater(); // Refresh list
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        protected void ddlEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Storing the choice in the session lets later requests know which employee is being
            // viewed.
            SessionState._User.OtherUser = Convert.ToInt32(ddlEmployee.SelectedValue);
            SessionState._User.OtherUserName = ddlEmployee.SelectedItem.Text;
            BindRepeater();          
        }
        private void SetSelectedUser()
        {
            string otherUser = SessionState._User.OtherUser.ToString();
            // An OtherUser of "0" means no other employee is chosen, so the user's own id is used.
            string userId = string.IsNullOrEmpty(otherUser) || otherUser == "0"
                ? SessionState._User.UserId.ToString()
                : otherUser;

            // Set the selected value
            if (ddlEmployee.Items.FindByValue(userId) != null)
            {
                ddlEmployee.SelectedValue = userId;
            }
            else
            {
                // fallback to logged-in user
                string fallback = SessionState._User.UserId.ToString();
                // If even the user's own id is not in the dropdown, its current selection stays as
                // it is.
                if (ddlEmployee.Items.FindByValue(fallback) != null)
                    ddlEmployee.SelectedValue = fallback;
                // OtherUser is reset to the user's own id whether or not the fallback item was
                // found.
                SessionState._User.OtherUser = Convert.ToInt32(SessionState._User.UserId);
            }
            
        }
    }
}
