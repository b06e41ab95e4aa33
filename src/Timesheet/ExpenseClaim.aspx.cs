/*
 * Drives a web form that creates or edits an expense claim backed by PDF receipts. Page_Load picks
 * create or update mode from the Id query string. On first load it binds the employee list,
 * restores the chosen employee from session, fills projects, applies location restrictions and
 * then loads an existing claim into the controls. The save and update handlers write the claim
 * through ExpenseClaimClass, store each posted PDF under the Expense Upload Files folder and
 * record it against the returned claim id. They redirect to the detail page only when nothing
 * failed, and the session's OtherUser fields carry the chosen employee between requests.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;


namespace ElreDor.Timesheet
{
    public partial class ExpenseClaim : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        Common _CommonClass = new Common();
        ErrorLog _ErrorLog = new ErrorLog();
        ExpenseClaimClass _ExpenseClaimClass = new ExpenseClaimClass();
        private readonly UserClass _userClass = new UserClass();
        SendMail _SendMailClass = new SendMail();
        DataSet users;
        /// <summary>
        /// Backed by ViewState so the list lasts across postbacks. When ViewState holds no list,
        /// the getter returns a new empty list without storing it, so changes to that returned list
        /// are not kept; only the setter writes to ViewState.
        /// </summary>
        private List<UploadedFile> UploadedFiles
        {
            get
            {
                return ViewState["UploadedFiles"] as List<UploadedFile> ?? new List<UploadedFile>();
            }
            set
            {
                ViewState["UploadedFiles"] = value;
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            // A session user with no role is sent to login like a missing session; Redirect with
            // true ends the request here.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            string location = SessionState._User.Location.ToString();
            try
            {
                var expenseClaimId = Request.QueryString["Id"];
                // At this point the grid holds only rows restored from view state; on first load
                // GetExpenseClaimDetails overwrites this count after rebinding.
                HiddenFieldFileCount.Value = GridViewExpenseFiles.Rows.Count.ToString();
                // No Id means create mode and shows only Save; any Id value, even an empty-looking
                // one after trimming, switches to update mode.
                if (String.IsNullOrEmpty(expenseClaimId))
                {
                    btnUpdate.Visible = false;
                    btnSave.Visible = true;
                }
                else
                {
                    btnSave.Visible = false;
                    btnUpdate.Visible = true;

                }
                // Runs on every request, including postbacks, so the employee dropdown's enabled
                // state is reapplied each time.
                GenericHelper.SetEmployeeDropdownEnabled(ddlEmployee);
                // Order matters here. The employees must be bound before SetSelectedUser looks up
                // values, and FirstPos must fill and trim the project and expense type lists
                // before GetExpenseClaimDetails selects items in them by text.
                if (!Page.IsPostBack)
                {
                    GenericHelper.BindUserDropdown(ddlEmployee);
                    SetSelectedUser();
                    FirstPos();
                    BindUploadedFiles();
                    GetExpenseClaimDetails();

                }
            }
            catch (Exception ex)
            {
                // Any failure during load is logged and shown as a generic toastr message instead
                // of an error page.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = " toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// FillClients runs first because ApplyIslamabadRules searches the project list it builds.
        /// </summary>
        private void FirstPos()
        {
            FillClients();
            ApplyIslamabadRules();
        }

        /// <summary>
        /// Applies only when the session location equals Islamabad, ignoring case; all other users
        /// keep the full lists and enabled controls.
        /// </summary>
        private void ApplyIslamabadRules()
        {
            if (SessionState._User == null || !string.Equals(SessionState._User.Location, "Islamabad", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // Limit expense types for Islamabad users (per business rule)
            const string allowedExpenseTypeValue = "32";
            // Walks backward so RemoveAt does not shift indexes still to be visited. Only the "0"
            // placeholder and the allowed value survive; for example items "0","12","32","40"
            // become "0","32".
            for (int i = ddlExpenseType.Items.Count - 1; i >= 0; i--)
            {
                var item = ddlExpenseType.Items[i];
                if (item.Value != "0" && item.Value != allowedExpenseTypeValue)
                {
                    ddlExpenseType.Items.RemoveAt(i);
                }
            }

            // Selecting only when the item exists avoids the exception SelectedValue raises for a
            // value not in the list.
            if (ddlExpenseType.Items.FindByValue(allowedExpenseTypeValue) != null)
            {
                ddlExpenseType.SelectedValue = allowedExpenseTypeValue;
            }

            // Project must stay the office's own entity and be disabled
            const string requiredProjectName = "BelsaFen Technologies Private Limited";
            // Matched by display text; if the entity is absent, the list is still disabled with
            // its current selection.
            var projectItem = ddlProject.Items.FindByText(requiredProjectName);
            if (projectItem != null)
            {
                ddlProject.ClearSelection();
                projectItem.Selected = true;
            }
            ddlProject.Enabled = false;

            // Currency must stay PKR and be disabled
            var currencyItem = ddlCurrency.Items.FindByValue("PKR");
            if (currencyItem != null)
            {
                ddlCurrency.ClearSelection();
                currencyItem.Selected = true;
            }
            ddlCurrency.Enabled = false;
            // The amount stays editable even though project and currency are locked.
            txtTotalExpenseAmount.Enabled = true;

            // Hide distance-based fields per rules
            if (mileDiv != null)
            {
                // Hidden only through CSS, so txtMile is still read and posted on save.
                mileDiv.Style["display"] = "none";
            }
        }
        /// <summary>
        /// Loads every client from the first table of the result. For Islamabad users it keeps only
        /// rows whose name equals the fixed entity name, so the dropdown then offers just that
        /// entry plus the placeholder.
        /// </summary>
        private void FillClients()
        {
            DataTable clientsDt = _CommonClass.sp_GetAllClientsWithEntities().Tables[0];

            if (SessionState._User != null && string.Equals(SessionState._User.Location, "Islamabad", StringComparison.OrdinalIgnoreCase))
            {
                // Clone copies the schema without rows, so ImportRow can add the matches to an
                // empty table of the same shape.
                var filtered = clientsDt.Clone();
                const string company = "BelsaFen Technologies Private Limited";

                // Prefer common naming variants if present
                var possibleNameColumns = new List<string> { "Name", "ClientName", "Client", "Project", "ProjectName" };
                // Only candidate columns that exist in the table are compared. If none exist,
                // every cell of each row is compared instead; comparisons trim the value and
                // ignore case.
                var matchingColumns = possibleNameColumns.Where(col => clientsDt.Columns.Contains(col)).ToList();

                foreach (DataRow row in clientsDt.Rows)
                {
                    bool isMatch = false;

                    if (matchingColumns.Count > 0)
                    {
                        foreach (var col in matchingColumns)
                        {
                            if (row[col] != DBNull.Value && string.Equals(row[col].ToString().Trim(), company, StringComparison.OrdinalIgnoreCase))
                            {
                                isMatch = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // fallback: check all cells
                        foreach (var cell in row.ItemArray)
                        {
                            if (cell != DBNull.Value && string.Equals(cell.ToString().Trim(), company, StringComparison.OrdinalIgnoreCase))
                            {
                                isMatch = true;
                                break;
                            }
                        }
                    }

                    if (isMatch)
                    {
                        filtered.ImportRow(row);
                    }
                }

                clientsDt = filtered;
            }

            // Binds from the Name and Id columns with a Select placeholder whose value is "0",
            // whichever column produced the match above.
            _FillControls.FillDropDownList(ddlProject, clientsDt, "Name", "Id", "Select", "0", "0");
        }
        private void BindUploadedFiles()
        {
            lvUploadedFiles.DataSource = UploadedFiles;
            lvUploadedFiles.DataBind();
        }
        /// <summary>
        /// Convert.ToInt32 turns a missing Id into 0, so create mode looks up claim 0. A
        /// non-numeric Id throws, and that exception is caught by the caller's handler.
        /// </summary>
        private void GetExpenseClaimDetails()
        {
            int expenseClaimId = Convert.ToInt32(Request.QueryString["Id"]);
            DataSet dsClaimDetails = _ExpenseClaimClass.GetExpenseClaimById(expenseClaimId);

            if (dsClaimDetails != null && dsClaimDetails.Tables.Count > 0)
            {
                // Only the first row of the first table fills the form fields.
                if (dsClaimDetails.Tables[0].Rows.Count > 0)
                {
                    DataRow claimDetailsRow = dsClaimDetails.Tables[0].Rows[0];
                    TxtRemarks.Text = claimDetailsRow["Remarks"].ToString();
                    txtTotalExpenseAmount.Text = claimDetailsRow["totalExpenseAmount"].ToString();
                    txtMile.Text = claimDetailsRow["Mile"].ToString();
                    string projectName = claimDetailsRow["project"].ToString();

                    // Project and expense type are matched by the display text stored on the
                    // claim, so they are selected only if that text is still in the lists after
                    // location filtering.
                    ListItem projectItem = ddlProject.Items.FindByText(projectName);
                    if (projectItem != null)
                    {
                        ddlProject.SelectedIndex = ddlProject.Items.IndexOf(projectItem);
                    }
                    // Rewritten as yyyy-MM-dd regardless of how the database returns the date; a
                    // DBNull date would throw here.
                    TxtDate.Text = Convert.ToDateTime(claimDetailsRow["date"]).ToString("yyyy-MM-dd");
                    ListItem expenseType = ddlExpenseType.Items.FindByText(claimDetailsRow["description"].ToString());
                    if (expenseType != null)
                    {
                        ddlExpenseType.ClearSelection();
                        ddlExpenseType.SelectedIndex = ddlExpenseType.Items.IndexOf(expenseType);
                    }
                    string expenseLink = claimDetailsRow["receiptlink"].ToString();
                    ListItem currencyItem = ddlCurrency.Items.FindByText(claimDetailsRow["Currency"].ToString());
                    if (currencyItem != null) { ddlCurrency.ClearSelection(); currencyItem.Selected = true; }

                    // A null flag leaves the checkbox in its current state.
                    if (claimDetailsRow["IsExpenseByOffice"] != DBNull.Value)
                    {
                        chkIsExpenseByOffice.Checked = Convert.ToBoolean(claimDetailsRow["IsExpenseByOffice"]);
                    }
                    // Once an existing claim is loaded, its project and expense type are locked.
                    ddlProject.Enabled = false;
                    ddlExpenseType.Enabled = false;
                }
                // The second table holds the claim's files. Binding null when it has none clears
                // the grid, so the row for a just-deleted last file disappears.
                if (dsClaimDetails.Tables.Count > 1 && dsClaimDetails.Tables[1].Rows.Count > 0)
                {
                    GridViewExpenseFiles.DataSource = dsClaimDetails.Tables[1];
                    GridViewExpenseFiles.DataBind();
                }
                else
                {
                    GridViewExpenseFiles.DataSource = null;
                    GridViewExpenseFiles.DataBind();
                }

                int gridFileCount = GridViewExpenseFiles.Rows.Count;
                HiddenFieldFileCount.Value = gridFileCount.ToString();

                bool isUpdateFlow = !String.IsNullOrEmpty(Request.QueryString["Id"]);
                if (cvFileUpload != null)
                {
                    // In update mode the upload validator is on only when no stored files remain;
                    // in create mode it is always on. Editing a claim with 2 files gives a count
                    // of 2 and turns the validator off.
                    cvFileUpload.Enabled = isUpdateFlow ? gridFileCount <= 0 : true;
                }
            }
        }

        protected void btnUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                // An update needs either new files or at least one stored file already shown in
                // the grid.
                if (!fileUpload.HasFiles)
                {
                    if (GridViewExpenseFiles == null || GridViewExpenseFiles.Rows.Count == 0)
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "expenseFileRequired", "toastr.error('Please upload at least one file.'); if(window.hidePageLoader){hidePageLoader();}", true);
                        return;
                    }
                }
                string empName = SessionState._User.OtherUserName;
                // The claim is filed for the employee chosen in ddlEmployee, carried in session as
                // OtherUser, not necessarily the logged-in user.
                int empId = Convert.ToInt32(SessionState._User.OtherUser);
                string projectId = ddlProject.SelectedValue;
                string expenseName = ddlExpenseType.SelectedItem?.Text;
                string projectName = ddlProject.SelectedItem?.Text;
                // Convert.ToDateTime and Convert.ToDecimal parse with the current culture; bad
                // text throws into the outer catch and shows the generic message.
                DateTime? expensedate = string.IsNullOrEmpty(TxtDate.Text) ? (DateTime?)null : Convert.ToDateTime(TxtDate.Text);
                string remarks = TxtRemarks.Text;
                string totalexpenseamount = txtTotalExpenseAmount.Text;
                string currency = ddlCurrency.SelectedItem?.Text;
                decimal? mile = string.IsNullOrEmpty(txtMile.Text) ? (decimal?)null : Convert.ToDecimal(txtMile.Text);
                bool? isexpensebyoffice = chkIsExpenseByOffice.Checked;
                long expenseClaimId = string.IsNullOrEmpty(Request.QueryString["Id"]) ? 0 : Convert.ToInt64(Request.QueryString["Id"]);
                bool isAdmin = SessionState._User != null
                    && !string.IsNullOrWhiteSpace(SessionState._User.role)
                    && string.Equals(SessionState._User.role.Trim(), "Admin", StringComparison.OrdinalIgnoreCase);
                // A role of Admin, trimmed and ignoring case, gives status "Pending"; every other
                // role gives "In Progress".
                string status = isAdmin ? "Pending" : "In Progress";
                // The claim is written before any file is checked, so a later file failure leaves
                // the updated claim stored.
                long claimId = _ExpenseClaimClass.InsertOrUpdateExpenseClaim(expenseClaimId, empName, expenseName, projectName, expensedate, remarks, totalexpenseamount, empId, projectId, status, currency, mile, isexpensebyoffice);
                bool hasErrors = false;
                if (fileUpload.HasFiles)
                {
                    string folderPath = Server.MapPath("~/Expense Upload Files/");
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    // The loop stops at the first non-PDF file. Files saved before it stay stored
                    // and recorded: for a.pdf, b.docx, c.pdf, a is saved, b is reported and c is
                    // never processed.
                    foreach (HttpPostedFile file in fileUpload.PostedFiles)
                    {
                        try
                        {
                            string extension = Path.GetExtension(file.FileName).ToLower();
                            if (extension != ".pdf")
                            {
                                string pdfErrorMessage = "Error uploading file: " + file.FileName + ". Only PDF files are allowed.";
                                ScriptManager.RegisterStartupScript(this, GetType(), "showFileErrorMessage", "toastr.error('" + HttpUtility.JavaScriptStringEncode(pdfErrorMessage) + "');", true);
                                hasErrors = true;
                                break;
                            }

                            // Path.GetFileName drops any client path. The name returned by
                            // GetUniqueFileName, not the uploaded name, is what gets saved,
                            // recorded and later linked.
                            string storedReceiptName = GenericHelper.GetUniqueFileName(folderPath, Path.GetFileName(file.FileName));
                            string expenseReceiptPath = "~/Expense Upload Files/" + storedReceiptName;
                            file.SaveAs(Server.MapPath(expenseReceiptPath));
                            long fileInsertResult = _ExpenseClaimClass.InsertOrUpdateExpenseFile(0, claimId, storedReceiptName);
                            if (fileInsertResult <= 0)
                            {
                                // Thrown into the per-file catch, so it is logged and flagged and
                                // the loop moves on to the next file.
                                throw new Exception("Failed to retrieve new expense file ID.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _ErrorLog.InsertErrorlog(ex);
                            hasErrors = true;
                            string errorMessage = "Error uploading file: " + file.FileName + ". " + ex.Message;
                            // All file errors share one script key, and ScriptManager keeps only
                            // the first registration for a key, so only the first file error is
                            // shown.
                            ScriptManager.RegisterStartupScript(this, GetType(), "showFileErrorMessage", "toastr.error('" + HttpUtility.JavaScriptStringEncode(errorMessage) + "');", true);
                        }
                    }
                }

                // Without a redirect the page stays up showing the registered error, although the
                // claim itself is already saved.
                if (claimId > 0 && !hasErrors)
                {
                    Response.Redirect("ExpenseClaimDetail.aspx");
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "An error occurred while processing your request.";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('" + errorMessage + "');", true);
            }
        }
        /// <summary>
        /// CommandArgument carries the grid row index, and DataKeys maps that index to the stored
        /// file id. After deleting, the details are reloaded so the grid, hidden count and upload
        /// validator reflect the remaining files.
        /// </summary>
        protected void GridViewExpenseFiles_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            if (e.CommandName == "DeleteFile")
            {
                int rowIndex = Convert.ToInt32(e.CommandArgument);
                GridViewRow row = GridViewExpenseFiles.Rows[rowIndex];
                int expenseFilesId = Convert.ToInt32(GridViewExpenseFiles.DataKeys[rowIndex].Value);
                try
                {
                    _ExpenseClaimClass.DeleteExpenseFile(expenseFilesId);
                    GetExpenseClaimDetails();
                }
                catch (Exception ex)
                {
                    _ErrorLog.InsertErrorlog(ex);
                    string errorMessage = "An error occurred while deleting the file.";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('" + errorMessage + "');", true);
                }
            }
        }

        /// <summary>
        /// Builds a link from the ExpenseFiles column, with trailing spaces trimmed, into the
        /// upload folder, opening in a new tab. It is added to the first cell alongside whatever
        /// that cell already holds.
        /// </summary>
        protected void GridViewExpenseFiles_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            if (e.Row.RowType == DataControlRowType.DataRow)
            {
                var fileName = DataBinder.Eval(e.Row.DataItem, "ExpenseFiles").ToString().TrimEnd();
                string basePath = "/Expense Upload Files/";
                string fileUrl = basePath + fileName;
                HyperLink hyperLink = new HyperLink
                {
                    Text = HttpUtility.HtmlEncode(fileName.TrimEnd()),
                    NavigateUrl = fileUrl,
                    Target = "_blank"
                };
                e.Row.Cells[0].Controls.Add(hyperLink);
            }
        }

        /// <summary>
        /// Size is kept in kilobytes rounded to two places; 1536 bytes gives 1.5.
        /// </summary>
        protected void fileUpload_UploadComplete(object sender, EventArgs e)
        {
            var fileUpload3 = (AjaxControlToolkit.AsyncFileUpload)sender;
            if (fileUpload3.HasFile)
            {
                UploadedFiles.Add(new UploadedFile
                {
                    FileName = fileUpload3.FileName,
                    FileSize = Math.Round(fileUpload3.PostedFile.ContentLength / 1024.0, 2)
                });
                BindUploadedFiles();
            }
        }
        protected void RemoveFile_Click(object sender, EventArgs e)
        {
            var link = (LinkButton)sender;
            // The index is the file's position in UploadedFiles; an out-of-range index throws,
            // since nothing catches here.
            int index = Convert.ToInt32(link.CommandArgument);
            UploadedFiles.RemoveAt(index);
            BindUploadedFiles();
        }
        /// <summary>
        /// Unlike update, save with no files returns silently without a message.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (!fileUpload.HasFiles)
                {
                    return;
                }

                int empId = Convert.ToInt32(SessionState._User.OtherUser);
                string projectId = ddlProject.SelectedValue;
                string empName = SessionState._User.OtherUserName;
                string expenseName = ddlExpenseType.SelectedItem?.Text;
                string projectName = ddlProject.SelectedItem?.Text;
                DateTime? expensedate = string.IsNullOrEmpty(TxtDate.Text) ? (DateTime?)null : Convert.ToDateTime(TxtDate.Text);
                string remarks = TxtRemarks.Text;
                string totalexpenseamount = txtTotalExpenseAmount.Text;
                string currency = ddlCurrency.SelectedItem?.Text;
                decimal? mile = string.IsNullOrEmpty(txtMile.Text) ? (decimal?)null : Convert.ToDecimal(txtMile.Text);
                bool? isexpensebyoffice = chkIsExpenseByOffice.Checked;
                // Here status is "Pending" when the session user's Exception flag is set, not
                // based on role text as in the update handler.
                bool isAdmin = SessionState._User != null && SessionState._User.Exception;
                string status = isAdmin ? "Pending" : "In Progress";
                // Every file is checked before the claim is inserted, so one non-PDF file stops
                // the save with no claim created.
                HttpPostedFile notPdf = fileUpload.PostedFiles.FirstOrDefault(f => Path.GetExtension(f.FileName).ToLower() != ".pdf");
                if (notPdf != null)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "showFileErrorMessage", "toastr.error('Error uploading file: " + HttpUtility.JavaScriptStringEncode(notPdf.FileName) + ". Only PDF files are allowed.');", true);
                    return;
                }
                // A null id makes InsertOrUpdateExpenseClaim create a new claim and return its id,
                // which links the files below.
                long claimId = _ExpenseClaimClass.InsertOrUpdateExpenseClaim(null, empName, expenseName, projectName, expensedate, remarks, totalexpenseamount, empId, projectId, status, currency, mile, isexpensebyoffice);
                if (fileUpload.HasFiles)
                {
                    string folderPath = Server.MapPath("~/Expense Upload Files/");
                    bool hasErrors = false;
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    foreach (HttpPostedFile file in fileUpload.PostedFiles)
                    {
                        try
                        {
                            string extension = Path.GetExtension(file.FileName).ToLower();
                            if (extension != ".pdf")
                            {
                                string pdfErrorMessage = "Error uploading file: " + file.FileName + ". Only PDF files are allowed.";
                                ScriptManager.RegisterStartupScript(this, GetType(), "showFileErrorMessage", "toastr.error('" + HttpUtility.JavaScriptStringEncode(pdfErrorMessage) + "');", true);
                                hasErrors = true;
                                break;
                            }

                            string storedFileName = GenericHelper.GetUniqueFileName(folderPath, Path.GetFileName(file.FileName));
                            string filePath = "~/Expense Upload Files/" + storedFileName;
                            file.SaveAs(Server.MapPath(filePath));
                            // Null as the file id requests a new file record; a result of zero or
                            // less counts as a failure.
                            long result = _ExpenseClaimClass.InsertOrUpdateExpenseFile(null, claimId, storedFileName);
                            if (result <= 0)
                            {
                                throw new Exception("Failed to retrieve new expense file ID.");
                            }
                        }
                        catch (Exception ex)
                        {
                            _ErrorLog.InsertErrorlog(ex);
                            hasErrors = true;
                            string errorMessage = "Error uploading file: " + file.FileName + ". " + ex.Message;
                            ScriptManager.RegisterStartupScript(this, GetType(), "showFileErrorMessage", "toastr.error('" + HttpUtility.JavaScriptStringEncode(errorMessage) + "');", true);
                        }
                    }

                    // On any file error the new claim and earlier saved files remain while the
                    // page stays open with the error.
                    if (!hasErrors)
                    {
                        Response.Redirect("ExpenseClaimDetail.aspx");
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "An error occurred while processing your request.";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('" + errorMessage + "');", true);
            }
        }
        /// <summary>
        /// Stores the chosen employee in session, so the save and update handlers and the next
        /// SetSelectedUser use it.
        /// </summary>
        protected void ddlEmployee_SelectedIndexChanged(object sender, EventArgs e)
        {
            SessionState._User.OtherUser = Convert.ToInt32(ddlEmployee.SelectedValue);
            SessionState._User.OtherUserName = ddlEmployee.SelectedItem.Text;
        }
        /// <summary>
        /// Uses OtherUser when it is non-zero, otherwise the user's own id. With OtherUser 0 and
        /// UserId 15, it selects "15".
        /// </summary>
        private void SetSelectedUser()
        {
            var otherUserId = SessionState._User.OtherUser;
            string otherUserValue = otherUserId.ToString();
            string userId = (string.IsNullOrEmpty(otherUserValue) || otherUserValue == "0")
                ? SessionState._User.UserId.ToString()
                : otherUserValue;

            if (ddlEmployee.Items.FindByValue(userId) != null)
            {
                ddlEmployee.SelectedValue = userId;
                SessionState._User.OtherUser = Convert.ToInt32(userId);
                return;
            }

            // When the chosen id is not in the list, it falls back to the user's own id. OtherUser
            // is reset to UserId even if that id is also missing from the list.
            string fallbackValue = SessionState._User.UserId.ToString();
            if (ddlEmployee.Items.FindByValue(fallbackValue) != null)
            {
                ddlEmployee.SelectedValue = fallbackValue;
            }

            SessionState._User.OtherUser = Convert.ToInt32(SessionState._User.UserId);
        }
    }
    /// <summary>
    /// Item type for lvUploadedFiles: FileName as uploaded and FileSize in kilobytes, as computed
    /// in fileUpload_UploadComplete.
    /// </summary>
    public class UploadedFile
    {
        public string FileName { get; set; }
        public double FileSize { get; set; }
    }
}
