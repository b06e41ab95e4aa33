/*
 * Adds a new individual client or, when the query string carries clientid, loads and updates an
 * existing one. The first request fills the dropdowns, resets the contact and portal lists kept in
 * session, and, when editing, copies the stored record into the form. Contacts, portal details and
 * uploaded files live in session lists between postbacks and are rebound into repeaters after
 * every change; portal details are also mirrored as JSON into a hidden field for client script.
 * Save validates the form, checks the tax number for duplicates, writes the client row, and then
 * uses the returned client ID to replace the contacts and upsert the portal details. Static web
 * methods answer browser calls for a country code lookup, a password check and a list of portal
 * names.
 */
using ElreDor.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public partial class AddClientIndividual : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        ClientClass _ClientClass = new ClientClass();
        private ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        /// <summary>
        /// btnSave_Click declares locals with the same names as these fields, so the values it
        /// reads never reach the fields.
        /// </summary>
        private string LastName = "";
        private string UniqueNo = "";
        /// <summary>
        /// Key of the contact list in session; the portal list instead uses the literal key
        /// "PortalDetailsSessionKey" everywhere, so either key must be renamed at every use
        /// together.
        /// </summary>
        private const string ContactsSessionKey = "Contacts";
        private string FirstName;
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Setup runs only on the first request; postbacks rebuild the controls from view
                // state and from the session lists.
                if (!this.Page.IsPostBack)
                {
                    if(Classes.SessionState._User != null)
                    {
                        var password = Classes.SessionState._User.Password;

                    }
                    HideErrors();
                    // Dropdowns must be filled before LoadClientDataByID runs, because that method
                    // selects items inside them.
                    FirstPos();
                    // Starts the wizard on view 1 and tells the client script which step to
                    // highlight.
                    MultiView1.ActiveViewIndex = 1;
                    UpdateWizardSteps(1);
                    // Fresh empty lists on every first visit, so lists left from a client opened
                    // earlier in the same session do not carry over; LoadClientDataByID replaces
                    // them when editing.
                    Session[ContactsSessionKey] = new List<AssociateContact>();
                    BindContactsRepeater();
                    Session["PortalDetailsSessionKey"] = new List<PortalDetail>();
                    BindPortalDetailsRepeater();
                    string clientId = Request.QueryString["clientid"];
                    if (!string.IsNullOrEmpty(clientId))
                    {
                        // A clientid that is not numeric makes Convert.ToInt32 throw; the catch
                        // below logs it and shows the generic message, and the form stays empty.
                        LoadClientDataByID(Convert.ToInt32(clientId));
                    }
                }
                // Set on every request, postbacks included, so the form posts file contents for
                // the upload control.
                Page.Form.Enctype = "multipart/form-data";
            }
            catch (Exception ex)
            {
                // The error is logged and a toastr message is queued as a startup script; the page
                // still renders.
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Reads a DataSet where table 0 holds the client row, table 1 its contacts and table 3 its
        /// portal details, and copies each into the form, the repeaters and the session.
        /// </summary>
        private void LoadClientDataByID(int clientId)
        {
            DataSet clientDetails = _ClientClass.GetClientByID(clientId);
            // Contacts are loaded only when table 1 has rows; otherwise the session keeps the
            // empty list from Page_Load. The repeater is bound to the DataTable while the session
            // holds the converted list, and both keep the same row order, so row i of the repeater
            // later maps to list entry i in KeepTypedContacts.
            if (clientDetails != null && clientDetails.Tables.Count > 1 && clientDetails.Tables[1].Rows.Count > 0)
            {
                var contactsList = ConvertDataTableToList(clientDetails.Tables[1]);
                Session[ContactsSessionKey] = contactsList;
                rptContacts.DataSource = clientDetails.Tables[1];
                rptContacts.DataBind();
            }

            if (clientDetails != null && clientDetails.Tables[0].Rows.Count > 0)
            {
                DataRow client = clientDetails.Tables[0].Rows[0];
                // The chained assignment puts the same text in the textbox and in session;
                // Session["UniqueNo"] is what btnSave_Click compares against to decide whether the
                // tax number changed.
                Session["FirstName"] = txtFirstName.Text = client["FirstName"].ToString();
                Session["LastName"] = txtLastName.Text = client["LastName"].ToString();
                // Dates are shown as MM/dd/yyyy and a DBNull value gives an empty box; SignedDate
                // goes through Convert while DOB is cast directly, so DOB must come back typed as
                // DateTime.
                txtSignedDate.Text = client["SignedDate"] != DBNull.Value ? Convert.ToDateTime(client["SignedDate"]).ToString("MM/dd/yyyy") : string.Empty;
                Session["UniqueNo"] = txtTaxNumber.Text = client["Number"].ToString();
                txtPhone.Text = client["Phone"].ToString();
                txtTag.Text = client["Tag"].ToString();
                txtClientNameTimesheet.Text = client["ClientNameTimesheet"].ToString();
                txtDOB.Text = client["DOB"] != DBNull.Value ? ((DateTime)client["DOB"]).ToString("MM/dd/yyyy") : string.Empty;
                txtEmail.Text = client["Email"].ToString();
                txtNotes.Text = client["Notes"].ToString();
                txtAccountNumber.Text = client["AccountNumber"].ToString();
                txtLocator.Text = client["Locator"].ToString();
                string typeofDentificationNo = client["TypeofTaxNumber"].ToString();
                // Set by value with no lookup first; in WebForms, setting SelectedValue to a value
                // missing from the list throws, and the exception ends up in Page_Load's catch.
                ddlCode.SelectedValue = client["CountryCode"].ToString();

                // Set Country
                var countryValue = client["CCountry"].ToString();
                // The country is stored as display text, so it is matched against item text rather
                // than value. ClearSelection runs first because a DropDownList with two selected
                // items throws when it renders.
                if (!string.IsNullOrEmpty(countryValue))
                {
                    var countryItem = ddlCountry.Items.FindByText(countryValue);
                    if (countryItem != null)
                    {
                        ddlCountry.ClearSelection();
                        countryItem.Selected = true;
                    }
                }

                // Set State HQ
                var stateValue = client["State"].ToString();
                if (!string.IsNullOrEmpty(stateValue))
                {
                    var stateItem = ddlStateHQ.Items.FindByText(stateValue);
                    if (stateItem != null)
                    {
                        ddlStateHQ.ClearSelection();
                        stateItem.Selected = true;
                    }
                }

                // Set Lifecycle Stage
                var stageValue = client["LifecycleStage"].ToString();
                if (!string.IsNullOrEmpty(stageValue))
                {
                    var stageItem = ddlLifecycleStage.Items.FindByText(stageValue);
                    if (stageItem != null)
                    {
                        ddlLifecycleStage.ClearSelection();
                        stageItem.Selected = true;
                    }
                }

                // Set Difficulty Type
                var difficultyValue = client["DifficultyType"].ToString();
                if (!string.IsNullOrEmpty(difficultyValue))
                {
                    var diffItem = ddLevel.Items.FindByText(difficultyValue);
                    if (diffItem != null)
                    {
                        ddLevel.ClearSelection();
                        diffItem.Selected = true;
                    }
                }



                //Addresses
                txtMailingAddress1.Text = client["MailingAddress1"].ToString();
                txtMailingAddress2.Text = client["MailingAddress2"].ToString();
                txtMailingCity.Text = client["MailingCity"].ToString();
                // The mailing state is first tried by value and then, further down, by text. Save
                // stores SelectedItem.Text, so the later text match is the one that normally hits,
                // and it overrides the value match.
                if (ddlMailingState.Items.FindByValue(client["MailingState"].ToString()) != null) ddlMailingState.SelectedValue = client["MailingState"].ToString();
                txtMailingZip.Text = client["MailingZip"].ToString();
                txtMailingPostalCode.Text = client["MailingPostalcode"].ToString();
                txtMailingProvince.Text = client["MailingProvince"].ToString();

                txtPermanentAddress1.Text = client["PermanentAddress1"].ToString();
                txtPermanentAddress2.Text = client["PermanentAddress2"].ToString();
                txtPermanentCity.Text = client["PermanentCity"].ToString();
                // Same two-step matching as the mailing state: by value here, then by text below.
                if (ddlPermanentState.Items.FindByValue(client["PermanentState"].ToString()) != null) ddlPermanentState.SelectedValue = client["PermanentState"].ToString();
                txtPermanentZip.Text = client["PermanentZip"].ToString();
                txtPermanentPostalCode.Text = client["PermanentPostalcode"].ToString();
                txtPermanentProvince.Text = client["PermanentProvince"].ToString();


                // Set Mailing Country
                var mailingCountry = client["MailingCountry"].ToString();
                if (!string.IsNullOrEmpty(mailingCountry))
                {
                    var mailingItem = ddlMailingCountry.Items.FindByText(mailingCountry);
                    if (mailingItem != null)
                    {
                        ddlMailingCountry.ClearSelection();
                        mailingItem.Selected = true;
                    }
                }
                // Set Mailing State
                var mailingStateValue = client["MailingState"].ToString();
                if (!string.IsNullOrEmpty(mailingStateValue))
                {
                    var mailingStateItem = ddlMailingState.Items.FindByText(mailingStateValue);
                    if (mailingStateItem != null)
                    {
                        ddlMailingState.ClearSelection();
                        mailingStateItem.Selected = true;
                    }
                }

                // Set Permanent Country
                var permanentCountry = client["PermanentCountry"].ToString();
                if (!string.IsNullOrEmpty(permanentCountry))
                {
                    var permanentItem = ddlPermanentCountry.Items.FindByText(permanentCountry);
                    if (permanentItem != null)
                    {
                        ddlPermanentCountry.ClearSelection();
                        permanentItem.Selected = true;
                    }
                }

                // Set Permanent State
                var permanentStateValue = client["PermanentState"].ToString();
                if (!string.IsNullOrEmpty(permanentStateValue))
                {
                    var permanentStateItem = ddlPermanentState.Items.FindByText(permanentStateValue);
                    if (permanentStateItem != null)
                    {
                        ddlPermanentState.ClearSelection();
                        permanentStateItem.Selected = true;
                    }
                }

                // Hands the mailing country to the client function SetCounrtyCondition;
                // JavaScriptStringEncode keeps a quote in the name from breaking the script
                // literal.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "SetCounrtyCondition", "SetCounrtyCondition('" + HttpUtility.JavaScriptStringEncode(mailingCountry) + "');", true);

            }
            //Portal Details
            if (clientDetails != null && clientDetails.Tables[3].Rows.Count > 0)
            {
                var portalDetailList = ConvertDataTableToListPortal(clientDetails.Tables[3]);
                Session["PortalDetailsSessionKey"] = portalDetailList;
                SerializePortalDetailsToHidden(portalDetailList);

                rptPortalDetails.DataSource = clientDetails.Tables[3];
                rptPortalDetails.DataBind();
            }
        }
        /// <summary>
        /// Binds whatever list is in session; a missing list binds nothing and the repeater shows
        /// no rows.
        /// </summary>
        private void BindContactsRepeater()
        {
            var contactDetails = Session[ContactsSessionKey] as List<AssociateContact>;
            rptContacts.DataSource = contactDetails;
            rptContacts.DataBind();
        }
        /// <summary>
        /// Rebinds the portal repeater and refreshes the hidden JSON, so client script always sees
        /// the same list the server holds.
        /// </summary>
        private void BindPortalDetailsRepeater()
        {
            var portalList = Session["PortalDetailsSessionKey"] as List<PortalDetail>;
            rptPortalDetails.DataSource = portalList;
            rptPortalDetails.DataBind();
            if (portalList != null)
                SerializePortalDetailsToHidden(portalList);
        }
        /// <summary>
        /// Loads every lookup dropdown from the database; it runs only on the first request, after
        /// which view state keeps the items.
        /// </summary>
        private void FirstPos()
        {
            FillLifeCycleStage();
            FillAddressCountry();
            FillAddressState();
            FillCountryCode();
        }
        private void FillLifeCycleStage()
        {
            DataTable dt = _CommonClass.GetLifeCycleStage().Tables[0];
            _FillControls.FillDropDownList(ddlLifecycleStage, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillAddressCountry()
        {
            // A single country query fills the three country dropdowns.
            DataTable dt = _CommonClass.GetCountry().Tables[0];
            _FillControls.FillDropDownList(ddlMailingCountry, dt, "Name", "Id", "Select", "0", "0");
            _FillControls.FillDropDownList(ddlPermanentCountry, dt, "Name", "Id", "Select", "0", "0");
            _FillControls.FillDropDownList(ddlCountry, dt, "Name", "Id", "Select", "0", "0");
        }
        private void FillCountryCode()
        {
            DataTable dt = _CommonClass.GetCountryCode().Tables[0];
            _FillControls.FillDropDownList(ddlCode, dt, "Name", "Id", "", "", "");
        }
        private void FillAddressState()
        {
            // A single state query fills the mailing, permanent and headquarters state dropdowns.
            DataTable dt = _CommonClass.GetState().Tables[0];
            _FillControls.FillDropDownList(ddlMailingState, dt, "Name", "Id", "Select", "0", "0");
            _FillControls.FillDropDownList(ddlPermanentState, dt, "Name", "Id", "Select", "0", "0");
            _FillControls.FillDropDownList(ddlStateHQ, dt, "Name", "Id", "Select", "0", "0");
        }
        [WebMethod]
        public static string GetCountryCode(string callingCode)
        {
            Common common = new Common();
            var countries = common.GetCountryCode(Convert.ToInt32(callingCode)).Tables[0];
            if (countries.Rows.Count > 0)
            {
                var firstCountry = countries.Rows[0]["Id"].ToString();
                return firstCountry;
            }
            return "No data found for the selected country.";
        }

        /// <summary>
        /// EnableSession is needed to read HttpContext.Current.Session from a static web method;
        /// without it Session would be null, the lookup would throw, and the catch would turn every
        /// call into false.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static bool VerifyUserPassword(string password)
        {
            try
            {
                // Get current logged-in user from session
                var currentUser = HttpContext.Current.Session["_User"] as User;
                // With no logged-in user the check fails at once, without touching the database.
                if (currentUser == null)
                    return false;

                // The stored procedure gets the user's id, role and the typed password, and
                // answers with an IsValid column in its first row; no row means false.
                using (var conn = new System.Data.SqlClient.SqlConnection(DbConfig.GetConnectionString()))
                using (var cmd = new System.Data.SqlClient.SqlCommand("VerifyUserPassword", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", currentUser.UserId);
                    cmd.Parameters.AddWithValue("@Role", currentUser.role);
                    cmd.Parameters.AddWithValue("@Password", password);

                    conn.Open();
                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return Convert.ToBoolean(reader["IsValid"]);
                        }
                    }
                }
                return false;
            }
            catch
            {
                // Any error, including a database failure, returns false, so the caller cannot
                // tell a failure apart from a wrong password.
                return false;
            }
        }
        /// <summary>
        /// Saves each posted file into ClientDocs and adds its name and path to the session file
        /// list; it stops at the first file that fails GenericHelper.IsAllowedFile and shows the
        /// validation toast.
        /// </summary>
        protected void btnFileUpload_Click(object sender, EventArgs e)
        {
            if (FileUpload1.HasFiles)
            {
                List<Dictionary<string, string>> newFileList = new List<Dictionary<string, string>>();

                foreach (var file in FileUpload1.PostedFiles)
                {
                    if (!GenericHelper.IsAllowedFile(file.FileName, file.ContentLength))
                    {
                        GenericHelper.ShowToastrMessage(this, GenericHelper.FileValidationError, "error");
                        return;
                    }
                    // Path.GetFileName drops any directory part the browser sent, so only the bare
                    // name is passed on to build the stored file name.
                    string fileName = GenericHelper.GetUniqueFileName(Server.MapPath("~/ClientDocs/"), Path.GetFileName(file.FileName)); // Get file name
                    string filePath = Path.Combine(Server.MapPath("~/ClientDocs/"), fileName); // Define upload path

                    file.SaveAs(filePath); // Save the file in the ClientDocs folder

                    // FilePath holds the server disk path with "?download=true" appended; FileName
                    // is the key btnDelete_Click matches on.
                    newFileList.Add(new Dictionary<string, string>
                {
                    { "FileName", fileName },
                    { "FilePath", filePath +"?download=true"}
                });
                }
                // Append the new files to the existing list in the session
                if (Session["FileList"] != null)
                {
                    List<Dictionary<string, string>> existingFileList = (List<Dictionary<string, string>>)Session["FileList"];
                    // New files come first and the earlier ones follow, so the repeater shows the
                    // newest at the top: existing [a] plus uploads b and c gives [b, c, a].
                    newFileList.AddRange(existingFileList); // Append existing files with new files
                }

                Session["FileList"] = newFileList;

                BindFileRepeater();
            }
        }
        /// <summary>
        /// The clicked button's CommandArgument carries the stored file name; every list entry with
        /// that name is removed, duplicates included, and then the file itself is deleted from
        /// disk.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            string fileNameToDelete = btn.CommandArgument; // Get file name from CommandArgument

            // Get the file list from the session
            List<Dictionary<string, string>> fileList = Session["FileList"] as List<Dictionary<string, string>>;

            if (fileList != null)
            {
                // Remove file from the list
                fileList.RemoveAll(file => file["FileName"] == fileNameToDelete);

                // Remove the file from the server
                string baseFolder = Path.GetFullPath(Server.MapPath("~/ClientDocs/"));
                if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    baseFolder += Path.DirectorySeparatorChar;
                }
                // Only the bare file name is combined with the folder and then resolved, and the
                // file is deleted only when the result lies inside the folder and exists;
                // otherwise only the list entry goes.
                string filePath = Path.GetFullPath(Path.Combine(baseFolder, Path.GetFileName(fileNameToDelete ?? string.Empty)));
                if (filePath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase) && File.Exists(filePath))
                {
                    File.Delete(filePath); // Delete the file from the folder
                }

                // Update the session with the updated list
                Session["FileList"] = fileList;

                // Rebind the repeater to reflect changes
                BindFileRepeater();
            }
        }
        /// <summary>
        /// Builds an absolute link from the request's scheme, host and port plus the
        /// application-relative ClientDocs path of the given name; a null name yields the folder's
        /// link.
        /// </summary>
        protected string GetFileUrl(object fileName)
        {
            // Get the current application's URL
            string rootUrl = Request.Url.GetLeftPart(UriPartial.Authority); // Get the base URL (protocol + domain + port)

            // Define the relative path of the file
            string relativePath = "~/ClientDocs/" + (fileName != null ? fileName.ToString() : null);

            // Convert the relative path to an absolute file path using Server.MapPath
            string filePath = Server.MapPath(relativePath);

            // Convert the relative file path to a full URL
            string fileUrl = rootUrl + VirtualPathUtility.ToAbsolute(relativePath); // Resolve the full path

            return fileUrl;
        }

        /// <summary>
        /// A missing session list binds nothing, so the repeater keeps what it already showed.
        /// </summary>
        private void BindFileRepeater()
        {
            List<Dictionary<string, string>> fileList = (List<Dictionary<string, string>>)Session["FileList"];

            if (fileList != null)
            {
                // Convert List<Dictionary<string, string>> to DataTable
                DataTable dataSource = ConvertListToDataTable(fileList);

                Rpt_Files.DataSource = dataSource;  // Bind your Repeater with DataTable
                Rpt_Files.DataBind();
            }
        }
        /// <summary>
        /// Registers each row's delete button as an asynchronous postback control, so clicking it
        /// posts back through the ScriptManager as a partial postback.
        /// </summary>
        protected void Rpt_Files_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                Button btn = e.Item.FindControl("btnDelete") as Button;
                if (btn != null)
                {
                    ScriptManager.GetCurrent(this.Page).RegisterAsyncPostBackControl(btn);
                }
            }
        }
        /// <summary>
        /// Gives each contact row its own country code dropdown, with one database query per row.
        /// DataBinder.Eval reads CountryCode from either an AssociateContact or a DataRowView, so
        /// binding from the session list or from LoadClientDataByID's table both work.
        /// </summary>
        protected void rptContacts_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DropDownList ddlCode = (DropDownList)e.Item.FindControl("ddlCode");
                    if (ddlCode != null)
                    {
                        // Load country codes from DB
                        DataSet countryCodes = _CommonClass.GetCountryCode();
                        ddlCode.DataSource = countryCodes.Tables[0]; // Table[0] contains country codes
                        ddlCode.DataTextField = "Name"; // The field to display in dropdown
                        ddlCode.DataValueField = "Id"; // The field to be used as the value
                        ddlCode.DataBind();

                        // Set initial Country Code based on client selection if available
                        object clientCountryCode = DataBinder.Eval(e.Item.DataItem, "CountryCode");
                        if (clientCountryCode != null)
                        {
                            // A code missing from the list makes the SelectedValue setter throw;
                            // the catch logs it and shows the generic message.
                            ddlCode.SelectedValue = clientCountryCode.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        /// <summary>
        /// Adds a blank contact row while keeping what the user already typed in the existing rows.
        /// </summary>
        protected void AddContact_Click(object sender, EventArgs e)
        {

            // First, save any changes in the current repeater to the session
            var currentContactList = Session[ContactsSessionKey] as List<AssociateContact>;
            if (currentContactList == null)
            {
                currentContactList = new List<AssociateContact>();
            }

            // Save the data from the repeater into the list before adding a new contact
            KeepTypedContacts(currentContactList);
            // Now add a new empty contact to the session list
            currentContactList.Add(new AssociateContact());

            // Save the updated list back to the session
            Session[ContactsSessionKey] = currentContactList;

            // Rebind the repeater with the updated list
            BindContactsRepeater();
            // After the rebind the first row is always shown as primary; this sets only the
            // checkbox, and the flag reaches the data when KeepTypedContacts or
            // SaveContactsFromRepeater reads it on a later postback.
            if (rptContacts.Items.Count > 0)
            {
                RepeaterItem firstItem = rptContacts.Items[0];
                CheckBox chkPrimaryFirst = firstItem.FindControl("chkPrimary") as CheckBox;
                if (chkPrimaryFirst != null)
                {
                    chkPrimaryFirst.Checked = true;
                }
            }
        }
        /// <summary>Copies what is typed in the contact rows into the list, row by row.</summary>
        private void KeepTypedContacts(List<AssociateContact> currentContactList)
        {
            foreach (RepeaterItem item in rptContacts.Items)
            {
                if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                {
                    TextBox txtContactName = item.FindControl("txtContactName") as TextBox;
                    TextBox txtContactPhone = item.FindControl("txtContactPhone") as TextBox;
                    TextBox txtContactEmail = item.FindControl("txtContactEmail") as TextBox;
                    TextBox txtContactNotes = item.FindControl("txtContactNotes") as TextBox;
                    CheckBox chkPrimary = item.FindControl("chkPrimary") as CheckBox;
                    DropDownList ddlCode = item.FindControl("ddlCode") as DropDownList;

                    // Rows map to list entries by ItemIndex; a row whose index is past the end of
                    // the list is skipped.
                    int index = item.ItemIndex;
                    if (index < currentContactList.Count)
                    {
                        currentContactList[index].Name = txtContactName.Text;
                        currentContactList[index].PhoneNumber = txtContactPhone.Text;
                        currentContactList[index].Email = txtContactEmail.Text;
                        currentContactList[index].Notes = txtContactNotes.Text;
                        currentContactList[index].IsPrimary = chkPrimary.Checked;
                        currentContactList[index].CountryCode = ddlCode.SelectedValue;
                    }
                }
            }
        }
        /// <summary>
        /// CommandArgument holds the row index. Typed values are kept first so the remaining rows
        /// keep their edits, and an index outside the list leaves it unchanged.
        /// </summary>
        protected void RemoveContact_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            int index = int.Parse(btn.CommandArgument);

            List<AssociateContact> contactList = Session[ContactsSessionKey] as List<AssociateContact>;
            if (contactList != null) KeepTypedContacts(contactList);

            if (index >= 0 && index < contactList.Count)
            {
                contactList.RemoveAt(index); // Remove the contact
            }

            Session[ContactsSessionKey] = contactList;

            BindContactsRepeater();
        }
        /// <summary>
        /// When editing, all stored contacts of the client are deleted first and every row now in
        /// the repeater is inserted again, so the database ends up with exactly the rows on screen.
        /// Values are read from the row controls, not from session, so unsaved typing is included.
        /// </summary>
        private void SaveContactsFromRepeater(int ClientID)
        {
            List<AssociateContact> updatedContactList = new List<AssociateContact>();
            string ClientIDR = Request.QueryString["clientid"];
            if (!string.IsNullOrEmpty(ClientIDR))
            {
                _ClientClass.DeleteClientContact(Convert.ToInt32(ClientIDR));
            }

            foreach (RepeaterItem item in rptContacts.Items)
            {
                AssociateContact contact = new AssociateContact();

                contact.Name = ((TextBox)item.FindControl("txtContactName")).Text;
                contact.PhoneNumber = ((TextBox)item.FindControl("txtContactPhone")).Text;
                contact.Email = ((TextBox)item.FindControl("txtContactEmail")).Text;
                contact.Notes = ((TextBox)item.FindControl("txtContactNotes")).Text;
                contact.IsPrimary = ((CheckBox)item.FindControl("chkPrimary")).Checked;
                contact.CountryCode = ((DropDownList)item.FindControl("ddlCode")).SelectedValue;
                updatedContactList.Add(contact);
                _ClientClass.InsertClientContact(ClientID, contact.Name, contact.CountryCode, contact.PhoneNumber, contact.Email, contact.Notes, contact.IsPrimary);
            }

            // The session list is replaced with what was just written.
            Session[ContactsSessionKey] = updatedContactList;
        }
        /// <summary>
        /// Keeps at most one primary contact: checking a box clears all the others, while
        /// unchecking one leaves no row primary.
        /// </summary>
        protected void chkPrimary_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox chk = (CheckBox)sender;

            if (chk.Checked)
            {
                foreach (RepeaterItem item in rptContacts.Items)
                {
                    CheckBox chkPrimary = (CheckBox)item.FindControl("chkPrimary");
                    if (chkPrimary != null && chkPrimary != chk)
                    {
                        chkPrimary.Checked = false;
                    }
                }
            }
        }
        protected void rptPortalDetails_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
        }
        /// <summary>
        /// ToggleActive flips IsActive on the session entry at the row index; nothing is written to
        /// the database here, so the change is stored on the next portal save or on btnSave_Click.
        /// </summary>
        protected void rptPortalDetails_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "ToggleActive")
            {
                int index = int.Parse(e.CommandArgument.ToString());
                var portalDetails = Session["PortalDetailsSessionKey"] as List<PortalDetail>;
                if (portalDetails != null && index >= 0 && index < portalDetails.Count)
                {
                    portalDetails[index].IsActive = !portalDetails[index].IsActive;
                    Session["PortalDetailsSessionKey"] = portalDetails;
                    SerializePortalDetailsToHidden(portalDetails);
                    BindPortalDetailsRepeater();
                }
            }
        }
        /// <summary>
        /// Reads the modal's values from hidden fields that client script fills in, so a parse
        /// failure on the ID or the index falls into the catch.
        /// </summary>
        protected void btnSavePortalDetail_Click(object sender, EventArgs e)
        {
            try
            {
                int id = int.Parse(hdnMdlPortalID.Value);
                var detail = new PortalDetail
                {
                    ID = id,
                    PortalName = hdnMdlPortalName.Value,
                    UserName = hdnMdlPortalUserName.Value,
                    Password = hdnMdlPortalPassword.Value,
                    PortalLink = hdnMdlPortalLink.Value,
                    IsActive = hdnMdlPortalIsActive.Value != "0"
                };

                string ClientIDR = Request.QueryString["clientid"];
                // An existing client is upserted right away; for a new client the detail stays
                // only in session until btnSave_Click has a client ID.
                if (!string.IsNullOrEmpty(ClientIDR))
                {
                    _ClientClass.UpsertClientPortalDetails(detail, Convert.ToInt32(ClientIDR));
                }

                var portalList = Session["PortalDetailsSessionKey"] as List<PortalDetail> ?? new List<PortalDetail>();
                // An in-range index replaces that entry and anything else appends: with three
                // entries, index 1 replaces the second and -1 adds a fourth.
                int editIdx = int.Parse(hdnEditPortalIndex.Value);
                if (editIdx >= 0 && editIdx < portalList.Count)
                    portalList[editIdx] = detail;
                else
                    portalList.Add(detail);

                Session["PortalDetailsSessionKey"] = portalList;
                SerializePortalDetailsToHidden(portalList);
                BindPortalDetailsRepeater();
                ScriptManager.RegisterStartupScript(this, this.GetType(), "closePortalModal",
                "$('#portalDetailModal').modal('hide'); toastr.success('Portal saved.');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "portalSaveError",
                    "toastr.error('Something went wrong saving portal details.');", true);
            }
        }
        /// <summary>
        /// Projects each detail onto six properties and writes the resulting JSON array into the
        /// hidden field that client script reads.
        /// </summary>
        private void SerializePortalDetailsToHidden(List<PortalDetail> portalDetails)
        {
            var json = portalDetails.Select(p => new {
                p.ID,
                p.PortalName,
                p.UserName,
                p.Password,
                p.PortalLink,
                p.IsActive
            });
            hdnPortalDetailsJson.Value = Newtonsoft.Json.JsonConvert.SerializeObject(json);
        }
        /// <summary>
        /// Despite its name, it reads the session list rather than the repeater and upserts every
        /// entry for the given client; a missing list writes nothing.
        /// </summary>
        private void SavePortalDetailsFromRepeater(int ClientID)
        {
            var portalDetails = Session["PortalDetailsSessionKey"] as List<PortalDetail>;
            if (portalDetails == null)
                return;
            foreach (var portal in portalDetails)
            {
                _ClientClass.UpsertClientPortalDetails(portal, ClientID);
            }

        }
        [WebMethod]
        public static object GetPortalNames()
        {
            try
            {
                using (var conn = new System.Data.SqlClient.SqlConnection(DbConfig.GetConnectionString()))
                using (var cmd = new System.Data.SqlClient.SqlCommand("SELECT TOP 200 ID, Name, SiteURL, State FROM Zalrevia_IRSSite ORDER BY Name", conn))
                {
                    conn.Open();
                    var list = new System.Collections.Generic.List<object>();
                    using (var dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            list.Add(new
                            {
                                Id = dr["ID"].ToString(),
                                Name = dr["Name"].ToString(),
                                SiteURL = dr["SiteURL"].ToString(),
                                State = dr["State"].ToString()
                            });
                        }
                    }
                    return list;
                }
            }
            catch
            {
                return new System.Collections.Generic.List<object>();
            }
        }
        /// <summary>
        /// The button's CommandArgument is the index of the view to show; the client script is told
        /// the same index so the step display matches.
        /// </summary>
        protected void NextView(object sender, EventArgs e)
        {
            int index = int.Parse(((Button)sender).CommandArgument);
            MultiView1.ActiveViewIndex = index;
            UpdateWizardSteps(index);
        }

        protected void PreviousView(object sender, EventArgs e)
        {
            int index = int.Parse(((Button)sender).CommandArgument);
            MultiView1.ActiveViewIndex = index;
            UpdateWizardSteps(index);
        }
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // When validation fails, the form goes back to view 2 and the client loader is
                // hidden, because the save never completes to redirect.
                if (!this.Page.IsValid)
                {
                    MultiView1.ActiveViewIndex = 2;
                    UpdateWizardSteps(2);
                    ScriptManager.RegisterStartupScript(
                        this, this.GetType(), "hideInvalidSaveLoader",
                        "if (typeof hidePageLoader === 'function') { hidePageLoader(); }", true);
                    return;
                }
                string FirstName = txtFirstName.Text;
                string LastName = txtLastName.Text;
                // Countries, states, lifecycle stage and difficulty are saved as the selected
                // display text, which is why LoadClientDataByID matches those dropdowns by text;
                // the country code is saved by value.
                string CCountry = ddlCountry.SelectedItem.Text;
                string State = ddlStateHQ.SelectedItem.Text;
                string LifecycleStage = ddlLifecycleStage.SelectedItem.Text;
                string SignedDate = txtSignedDate.Text;
                // Every save sends this same fixed value, whatever value was loaded.
                string TypeofTaxNumber = "S";
                string Number = txtTaxNumber.Text;
                string CountryCode = ddlCode.SelectedItem.Value;
                string Phone = txtPhone.Text;
                string Tag = txtTag.Text;
                string ClientNameTimesheet = txtClientNameTimesheet.Text;
                string DOB = txtDOB.Text;
                string Email = txtEmail.Text;
                string Notes = txtNotes.Text;
                string AccountNumber = txtAccountNumber.Text;
                string Locator = txtLocator.Text;
                string MailingCountry = ddlMailingCountry.SelectedItem.Text;
                string MailingAddress1 = txtMailingAddress1.Text;
                string MailingAddress2 = txtMailingAddress2.Text;
                string MailingCity = txtMailingCity.Text;
                string MailingState = ddlMailingState.SelectedItem.Text;
                string MailingZip = txtMailingZip.Text;
                string MailingProvince = txtMailingProvince.Text;
                string MailingPostalcode = txtMailingPostalCode.Text;
                string DifficultyType = ddLevel.SelectedItem.Text;
                string ClientIDR = Request.QueryString["clientid"];
                if (!string.IsNullOrEmpty(ClientIDR))
                {
                    // When editing, the duplicate check runs only if the tax number differs from
                    // the one loaded, so a client's own number is not reported as a duplicate; a
                    // new client is always checked.
                    if (Session["UniqueNo"]?.ToString() != Number)
                    {
                        System.Data.DataSet taxExists = _ClientClass.CheckTaxNumberExists(Number);
                        if (taxExists.Tables.Count > 0 && taxExists.Tables[0].Rows.Count > 0)
                        {
                            DataRow roleRow = taxExists.Tables[0].Rows[0];
                            // Exists is read through its string form, so the procedure must return
                            // a value that Convert.ToBoolean accepts as text.
                            bool exist = Convert.ToBoolean(roleRow["Exists"].ToString());
                            if (exist)
                            {
                                string message = Number + " already exists in the system.";
                                // JavaScriptStringEncode keeps a quote inside the number from
                                // breaking the toastr call.
                                string script = "toastr.error('" + HttpUtility.JavaScriptStringEncode(message) + "');";
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    System.Data.DataSet taxExists = _ClientClass.CheckTaxNumberExists(Number);
                    if (taxExists.Tables.Count > 0 && taxExists.Tables[0].Rows.Count > 0)
                    {
                        DataRow roleRow = taxExists.Tables[0].Rows[0];
                        bool exist = Convert.ToBoolean(roleRow["Exists"].ToString());
                        if (exist)
                        {
                            string message = Number + " already exists in the system.";
                            string script = "toastr.error('" + HttpUtility.JavaScriptStringEncode(message) + "');";
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                            return;
                        }
                    }
                }

                // The mailing values are copied into the permanent controls before those controls
                // are read below, so the saved permanent address equals the mailing one, and the
                // form still shows the copy if the save stops later.
                if (cbSameAsMailing.Checked)
                {
                    // Set Permanent Country
                    var countryText = ddlMailingCountry.SelectedItem.Text;
                    ddlPermanentCountry.ClearSelection();
                    if (ddlPermanentCountry.Items.FindByText(countryText) != null)
                        ddlPermanentCountry.Items.FindByText(countryText).Selected = true;

                    // Set Permanent State
                    var stateText = ddlMailingState.SelectedItem.Text;
                    ddlPermanentState.ClearSelection();
                    if (ddlPermanentState.Items.FindByText(stateText) != null)
                        ddlPermanentState.Items.FindByText(stateText).Selected = true;


                    // Copy address fields
                    txtPermanentAddress1.Text = txtMailingAddress1.Text;
                    txtPermanentAddress2.Text = txtMailingAddress2.Text;
                    txtPermanentCity.Text = txtMailingCity.Text;
                    txtPermanentZip.Text = txtMailingZip.Text;
                    txtPermanentPostalCode.Text = txtMailingPostalCode.Text;
                    txtPermanentProvince.Text = txtMailingProvince.Text;
                }

                string PermanentCountry = ddlPermanentCountry.SelectedItem.Text;
                string PermanentAddress1 = txtPermanentAddress1.Text;
                string PermanentAddress2 = txtPermanentAddress2.Text;
                string PermanentCity = txtPermanentCity.Text;
                string PermanentState = ddlPermanentState.SelectedItem.Text;
                string PermanentZip = txtPermanentZip.Text;
                string PermanentProvince = txtPermanentProvince.Text;
                string PermanentPostalcode = txtPermanentPostalCode.Text;
                // A new client is passed as null rather than as an empty string.
                if (string.IsNullOrEmpty(ClientIDR))
                {
                    ClientIDR = null;
                }
                DataTable dt = _ClientClass.InsertOrUpdateClient(ClientIDR, FirstName, LastName, CCountry, State,
                LifecycleStage, SignedDate, TypeofTaxNumber, Number, CountryCode, Phone, DOB, Email, Notes,
                AccountNumber, Locator, MailingCountry, MailingAddress1, MailingAddress2, MailingCity, MailingState,
                MailingProvince, MailingZip, MailingPostalcode, PermanentCountry, PermanentAddress1, PermanentAddress2,
                PermanentCity, PermanentState, PermanentProvince, PermanentZip, PermanentPostalcode, DifficultyType, Tag, ClientNameTimesheet);

                if (dt != null)
                {
                    int rowCount = dt.Rows.Count;
                }
                // Success needs a first row with RetParam true; the returned ClientID is used for
                // the contacts and portal details, which can only be saved once the client row
                // exists. When RetParam is false, nothing is shown.
                if (dt.Rows.Count > 0 && Convert.ToBoolean(dt.Rows[0]["RetParam"]))
                {
                    int newClientID = Convert.ToInt32(dt.Rows[0]["ClientID"]);

                    SaveContactsFromRepeater(newClientID);
                    SavePortalDetailsFromRepeater(newClientID);
                    string isEdit = Request.QueryString["clientid"];
                    string message = string.IsNullOrEmpty(isEdit) ? "Client added successfully." : "Client information updated successfully.";

                    // The toast shows one of the two fixed messages, and after 3000 ms the browser
                    // goes to Client.aspx.
                    string script = $@"
    showPageLoader();
    toastr.success('{message}');
    setTimeout(function () {{
        window.location.href = 'Client.aspx';
    }}, 3000); // wait 3 seconds before redirect
";

                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showMessageAndRedirect", script, true);

                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }
        public void HideErrors()
        {
            DivError.InnerHtml = string.Empty;
            DivError.Visible = false;
        }
        /// <summary>
        /// Turns the contact rows of LoadClientDataByID's table 1 into the session list; IsPrimary
        /// goes through Convert.ToBoolean, so a DBNull value in that column throws.
        /// </summary>
        private List<AssociateContact> ConvertDataTableToList(DataTable table)
        {
            var list = new List<AssociateContact>();

            foreach (DataRow row in table.Rows)
            {
                var contact = new AssociateContact
                {
                    Name = row["Name"].ToString(),
                    PhoneNumber = row["PhoneNumber"].ToString(),
                    CountryCode = row["CountryCode"].ToString(),
                    Email = row["Email"].ToString(),
                    Notes = row["Notes"].ToString(),
                    IsPrimary = Convert.ToBoolean(row["IsPrimary"])
                };

                list.Add(contact);
            }

            return list;
        }
        /// <summary>
        /// Every dictionary must have both the FileName and FilePath keys, or the indexer throws.
        /// </summary>
        private DataTable ConvertListToDataTable(List<Dictionary<string, string>> fileList)
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("FileName", typeof(string));
            dt.Columns.Add("FilePath", typeof(string));

            foreach (var file in fileList)
            {
                dt.Rows.Add(file["FileName"], file["FilePath"]);
            }

            return dt;
        }
        /// <summary>
        /// A null ID becomes 0, and a missing or null IsActive column makes the detail active.
        /// </summary>
        private List<PortalDetail> ConvertDataTableToListPortal(DataTable table)
        {
            var list = new List<PortalDetail>();

            foreach (DataRow row in table.Rows)
            {
                var contact = new PortalDetail
                {
                    ID = row["ID"] != DBNull.Value ? Convert.ToInt32(row["ID"]) : 0,
                    PortalName = row["PortalName"].ToString(),
                    UserName = row["UserName"].ToString(),
                    Password = row["Password"].ToString(),
                    PortalLink = row["PortalLink"].ToString(),
                    IsActive = row.Table.Columns.Contains("IsActive") && row["IsActive"] != DBNull.Value
                        ? Convert.ToBoolean(row["IsActive"])
                        : true
                };

                list.Add(contact);
            }

            return list;
        }
        /// <summary>
        /// Page.ClientScript keeps only the first script registered for a given type and key, so a
        /// second call in the same request has no effect.
        /// </summary>
        private void UpdateWizardSteps(int activeIndex)
        {
            ClientScript.RegisterStartupScript(
                this.GetType(),
                "UpdateWizardSteps",
                $"updateWizardSteps({activeIndex});",
                true);
        }
    }
}
