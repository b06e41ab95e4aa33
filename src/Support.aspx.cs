/*
 * Lets the signed-in employee raise a support ticket and see their own tickets. On first load the
 * portal dropdown is filled with support categories and the user's requests are bound. Choosing a
 * portal posts back and refills the support-type list with that portal's subcategories. Saving
 * validates the "Support" group, stores any screenshot under ~/Uploads, inserts the ticket with a
 * stored procedure, sends a notification email, clears the form and rebinds the list. Every
 * database call reads SessionState._User, so a user must be in session.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;


namespace ElreDor
{
    public partial class Support : System.Web.UI.Page
    {
        protected global::System.Web.UI.WebControls.RadioButton rbAvailable;
        protected global::System.Web.UI.WebControls.RadioButton rbNotAvailable;
        protected global::System.Web.UI.WebControls.RadioButton rbAvailableLater;
        protected global::System.Web.UI.WebControls.DropDownList ddlPortal;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvPortal;
        protected global::System.Web.UI.WebControls.DropDownList ddlSupportType;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator rfvSupportType;
        protected global::System.Web.UI.WebControls.TextBox txtHelp;
        protected global::System.Web.UI.WebControls.FileUpload fuScreenshot;
        protected global::System.Web.UI.WebControls.Button btnSubmit;
        protected global::System.Web.UI.WebControls.Repeater rptSupportRequests;
        protected global::System.Web.UI.WebControls.Button btn_Suspend;
        #region Classes
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();

        #endregion Classes
        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!Page.IsPostBack)
            {
                // Both run only on the first request; dropdown items and repeater rows come back
                // from view state on postbacks.
                FirstPos();
                LoadSupportRequests();
            }
        }
        #endregion Page_Load

        #region FirstPos
        private void FirstPos()
        {
            FillSupportCategory();
        }
        #endregion FirstPos

        #region FillSupportCategory
        private void FillSupportCategory()
        {
            DataTable dt = _CommonClass.GetSupportCategoryByName().Tables[0];
            // Binds Name as display text and Id as value, with a "Select" entry whose value is
            // "0".
            _FillControls.FillDropDownList(ddlPortal, dt, "Name", "Id", "Select", "0", "0");
        }
        #endregion FillSupportCategory

        #region SelectedIndexChanged

        protected void ddlPortal_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Int32.Parse throws on a non-numeric value; choosing the "Select" entry asks for the
            // subcategories of id 0.
            DataTable dt = _CommonClass.GetSupportSubCategory(Int32.Parse(ddlPortal.SelectedValue)).Tables[0];
            _FillControls.FillDropDownList(ddlSupportType, dt, "Name", "Id", "Select", "0", "0");
        }
        #endregion SelectedIndexChanged

        #region Button Save With Mail Saving

        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Only validators in the "Support" group are checked, so controls in other groups
            // never block the save.
            Page.Validate("Support");

            if (!Page.IsValid)
            {
                return;
            }

            try
            {
                // UploadFile returns null both when no file was chosen and when the file fails
                // validation; in the second case a toastr error is queued, but the ticket is still
                // saved with no file.
                string filePath = UploadFile();
                string connectionString = DbConfig.GetConnectionString();

                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    using (SqlCommand cmd = new SqlCommand("sp_InsertSupportRequest", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@EmployeeID", SessionState._User.UserId);
                        // Category and subcategory are stored by their display text, not by their
                        // ids.
                        cmd.Parameters.AddWithValue("@SupportCategory", ddlPortal.SelectedItem.Text);
                        cmd.Parameters.AddWithValue("@SupportSubCategory", ddlSupportType.SelectedItem.Text);
                        cmd.Parameters.AddWithValue("@Description", txtHelp.Text);
                        // New tickets always start as "Requested", the status that SupportDetails
                        // lists under its first tab.
                        cmd.Parameters.AddWithValue("@Status", "Requested");
                        // When no file was saved the value is null, which ADO.NET treats as a
                        // parameter that was not supplied, so the procedure's default for
                        // @FilePath applies.
                        cmd.Parameters.AddWithValue("@FilePath", filePath);
                        cmd.Parameters.AddWithValue("@ActionBy", SessionState._User.UserId);
                        // Stamped with the server's local time.
                        cmd.Parameters.AddWithValue("@ActionTime", DateTime.Now);
                        conn.Open();
                        cmd.ExecuteNonQuery();
                    }
                }

                // Mail is sent only after the insert has run, so a mail failure never undoes the
                // ticket; it only adds a warning.
                bool emailSent = SendSupportRequestEmail(
                    SessionState._User.UserName,
                    ddlPortal.SelectedItem.Text,
                    ddlSupportType.SelectedItem.Text,
                    txtHelp.Text,
                    filePath
                );

                ClearForm();

                // The success and warning toasts are joined into one script under a single key, so
                // they appear together.
                string successScript = "toastr.success('" + ("Your support ticket has been submitted successfully.") + "');";
                if (!emailSent)
                {
                    successScript += " toastr.warning('" + ("Support notification email could not be sent.") + "');";
                }

                ScriptManager.RegisterStartupScript(
                    this,
                    this.GetType(),
                    "showSuccessMessage",
                    successScript,
                    true
                );
                // The list is rebound so the new ticket shows at once.
                LoadSupportRequests();
            }
            catch (Exception ex)
            {
                // If the insert throws, no email is sent, the form keeps its values and the list
                // is not reloaded.
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = " toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        #endregion Button Save With Mail Saving

        /// <summary>
        /// Any exception raised while building or sending the mail is swallowed and returned as
        /// false, so the caller shows a warning instead of an error. The template folder is passed
        /// as a physical path resolved by Server.MapPath.
        /// </summary>
        private bool SendSupportRequestEmail(string requesterName, string supportCategory, string supportSubCategory, string description, string filePath)
        {
            try
            {
                SendMail sendMail = new SendMail();
                return sendMail.SendSupportRequestNotification(
                    requesterName,
                    supportCategory,
                    supportSubCategory,
                    description,
                    filePath,
                    Server.MapPath("~/Template/")
                );
            }
            catch
            {
                return false;
            }
        }

        #region UploadFile
        private string UploadFile()
        {
            if (fuScreenshot.HasFile)
            {
                // Validate file before saving
                if (!GenericHelper.IsAllowedFile(fuScreenshot.FileName, fuScreenshot.PostedFile.ContentLength))
                {
                    GenericHelper.ShowToastrMessage(this, GenericHelper.FileValidationError, "error");
                    return null;
                }

                // Path.GetFileName strips any client-side folder, so "C:\shots\err.png" becomes
                // "err.png" before a unique name is picked in the physical folder. The stored
                // value is the app-relative "~/Uploads/..." form.
                string fileName = GenericHelper.GetUniqueFileName(Server.MapPath("~/Uploads/"), Path.GetFileName(fuScreenshot.PostedFile.FileName));
                string path = Server.MapPath("~/Uploads/") + fileName;
                fuScreenshot.SaveAs(path);
                return "~/Uploads/" + fileName;
            }
            return null;
        }
        #endregion UploadFile

        #region LoadSupportRequests
        private void LoadSupportRequests()
        {
            // Uses the connectionString field, which is set during construction, before Page_Load
            // runs.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("sp_GetSupportRequestsIndividual", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Only tickets belonging to the current user are listed.
                    cmd.Parameters.AddWithValue("@EmployeeID", SessionState._User.UserId);

                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);

                    rptSupportRequests.DataSource = dt;
                    rptSupportRequests.DataBind();
                }
            }
        }
        #endregion LoadSupportRequests

        #region Connection String
        /// <summary>
        /// Read once per page instance; btnSave_Click reads its own local copy.
        /// </summary>
        string connectionString = DbConfig.GetConnectionString();
        #endregion Connection String

        #region Clear
        private void ClearForm()
        {
            ddlPortal.ClearSelection();
            // After clearing, the support-type list still holds the subcategories of the
            // previously chosen portal.
            ddlSupportType.ClearSelection();
            txtHelp.Text = string.Empty;
            fuScreenshot.Attributes.Clear();
            // Both lists are forced back to their first item.
            ddlPortal.SelectedIndex = 0;
            ddlSupportType.SelectedIndex = 0;
        }
        #endregion Clear
    }
}
