/*
 * Drives a multi-step form that creates or edits an entity placed under a client or a parent
 * entity, with MultiView1 views switched by NextView, PreviousView and UpdateWizardSteps. On the
 * first request Page_Load fills the lookup dropdowns and resets four session lists: contacts, bank
 * details, portal details and state tax forms. It also takes the parent IDs from the breadcrumb
 * trail into view state and, when the query string carries entityid, loads the stored entity into
 * the controls and lists. Postback handlers edit those session lists, copying typed values back
 * from the repeaters before each rebind, and mirror the bank and portal lists into hidden JSON
 * fields for client script. btnSave_Click checks the tax number for duplicates and saves the main
 * record; only when the store reports success does it write the four child lists against the
 * returned entity ID and then redirect.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.Services; // Required for AJAX methods
using System.Data.SqlClient; // Required for SQL commands
using ElreDor.Classes;
using Newtonsoft.Json;

namespace ElreDor
{
    public partial class AddEntitySubEntity : System.Web.UI.Page
    {
        /// <summary>
        /// The helper objects are created anew with every page instance, which means once per
        /// request. Anything the page must keep across postbacks is held in Session or ViewState,
        /// not in these fields.
        /// </summary>
        ElreDor.Classes.FillControls _FillControls = new ElreDor.Classes.FillControls();
        ElreDor.Classes.EntityClass _EntityClass = new ElreDor.Classes.EntityClass();
        ElreDor.Classes.ClientClass _ClientClass = new ElreDor.Classes.ClientClass();
        /// <summary>
        /// Each catch block in the page passes its exception here and then shows a fixed toast. The
        /// real error text therefore reaches only this log, apart from the alert raised while
        /// saving state tax rows.
        /// </summary>
        ElreDor.Classes.ErrorLog _ErrorLog = new ElreDor.Classes.ErrorLog();
        ElreDor.Classes.Common _CommonClass = new ElreDor.Classes.Common();
        /// <summary>
        /// Session key of the contact list. The bank, portal and state lists use literal keys
        /// written out at each use, so those strings must match exactly wherever they appear.
        /// </summary>
        private const string ContactsSessionKey = "Contacts";

        /// <summary>
        /// All work here runs on the first request only. FirstPos fills the dropdowns before
        /// LoadEntityDataByID selects items in them by text. The session lists are reset to empty
        /// before the load may replace them, so a source table with no rows leaves an empty list
        /// rather than rows from an earlier visit.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // On postbacks the controls keep their values through view state and the lists are
            // read back from Session. Redoing this setup on a postback would wipe what the user
            // has typed.
            if (!Page.IsPostBack)
            {
                if (ElreDor.Classes.SessionState._User != null)
                {
                    var currentuser = ElreDor.Classes.SessionState._User.Password;
                }
                HideErrors();
                // Lookups must be filled before any value is selected in them, both in the
                // breadcrumb handling below and in LoadEntityDataByID.
                FirstPos();
                // View index 1 is the first step shown. UpdateWizardSteps passes the same index to
                // client script, so the step indicator matches the visible view.
                MultiView1.ActiveViewIndex = 1; // Show the second view initially
                UpdateWizardSteps(1);
                // Each session list is replaced, not cleared, and bound at once so every repeater
                // renders with no rows. For bank and portal details the bind also writes an empty
                // JSON array into the matching hidden field.
                Session[ContactsSessionKey] = new List<AssociateContact>();
                BindContactsRepeater();
                Session["BankEntityDetailsSessionKey"] = new List<BankDetail>();
                BindBankDetailsRepeater();
                Session["PortalEntityDetailsSessionKey"] = new List<PortalDetail>();
                BindPortalDetailsRepeater();
                // The state list has no hidden JSON mirror; its rows live only in Session and in
                // the repeater.
                Session["StateFormData"] = new List<StateForm>();
                BindStateRepeater();


                // The trail is expected to start with the client and end with the nearest parent
                // entity. When the session holds no trail, neither parent key is written to view
                // state and nothing is shown in the breadcrumb repeater.
                var breadcrumbs = Session["BreadcrumbTrail"] as List<BreadcrumbItem>;
                if (breadcrumbs != null)
                {
                    // Builds new crumb objects so that only the displayed names change and the IDs
                    // stay as they were. Every occurrence of "Client" in a name becomes
                    // "Individual"; for example "Client: North" is shown as "Individual: North".
                    // Each crumb must carry a non-null name for Contains to run.
                    breadcrumbs = breadcrumbs
                        .Select(item => new BreadcrumbItem
                        {
                            EntityID = item.EntityID,
                            EntityName = item.EntityName.Contains("Client")  ? item.EntityName.Replace("Client", "Individual"): item.EntityName
                        })
                        .ToList();

                    BreadcrumbRepeater.DataSource = breadcrumbs;
                    BreadcrumbRepeater.DataBind();

                    // Example: a trail of client 12, entity 40 and entity 57 gives ParentClientID
                    // 12 and ParentEntityID 57. A trail holding only client 12 gives
                    // ParentEntityID null. Both values stay in view state until btnSave_Click and
                    // Chk_sameParent_CheckedChanged read them.
                    ViewState["ParentClientID"] = breadcrumbs.First().EntityID; // Index 0 → ClientID
                    ViewState["ParentEntityID"] = breadcrumbs.Count > 1 ? breadcrumbs.Last().EntityID : (int?)null;
                }

                // Check if Entity ID is present in the query string
                string entityid = Request.QueryString["entityid"];
                // A present entityid switches the page into edit mode. It must be integer text,
                // because Convert.ToInt32 throws on anything else and Page_Load has no catch
                // around this call.
                if (!string.IsNullOrEmpty(entityid))
                {
                    // If Entity ID is present, load data          

                    LoadEntityDataByID(Convert.ToInt32(entityid));
                }



            }

        }
        /// <summary>
        /// Fills every control and session list from the stored entity. Each section replaces its
        /// session list only when its table has rows; otherwise the empty list set by Page_Load
        /// stays. If an exception occurs, the sections already filled keep their values, the error
        /// is logged and a toast is shown.
        /// </summary>
        private void LoadEntityDataByID(int entityid)
        {
            try
            {
                var result = _EntityClass.GetEntityByID(entityid);

                // Tables are read by position: 0 is the entity row, 1 contacts, 2 bank details, 3
                // portal details and 4 state tax rows. The result must therefore carry all five
                // tables even when some have no rows.
                if (result != null && result.Tables[1].Rows.Count > 0)
                {
                    // The converted list goes to Session while the repeater is bound to the raw
                    // table. This lets rptContacts_ItemDataBound read the CountryCode column,
                    // which ConvertDataTableToList does not copy into the objects.
                    var contacts = ConvertDataTableToList(result.Tables[1]);

                    Session[ContactsSessionKey] = contacts;

                    rptContacts.DataSource = result.Tables[1];
                    rptContacts.DataBind();
                }
                if (result != null && result.Tables[2].Rows.Count > 0)
                {
                    // Bank rows become objects first, so the session list, the repeater and the
                    // hidden JSON all come from one list.
                    var BankDetails = ConvertDataTableToListBank(result.Tables[2]);

                    Session["BankEntityDetailsSessionKey"] = BankDetails;

                    rptBankDetails.DataSource = BankDetails;
                    rptBankDetails.DataBind();

                    SerializeBankDetailsToHidden(BankDetails);
                }

                if (result != null && result.Tables[0].Rows.Count > 0)
                {
                    DataRow row = result.Tables[0].Rows[0];
                    // The chained assignment puts the name in both the text box and Session in one
                    // step.
                    Session["BusinessName"] = txtBusinessName.Text = row["BusinessName"].ToString();


                    txtCompanyName.Text = row["CompanyNickName"].ToString();
                    txtTag.Text = row["Tag"].ToString();
                    txtClientNameTimesheet.Text = row["ClientNameTimesheet"].ToString();
                    // Dates are shown as month/day/year text; a null column gives an empty box.
                    // The two deadlines below are cast straight to DateTime, so those columns must
                    // hold date values, while SignedDate goes through Convert.
                    txtSignedDate.Text = row["SignedDate"] != DBNull.Value ? Convert.ToDateTime(row["SignedDate"]).ToString("MM/dd/yyyy") : string.Empty;
                    // The loaded tax number is kept in Session as UniqueNo, so btnSave_Click can
                    // skip the duplicate check when the number is left unchanged.
                    Session["UniqueNo"] = txtEINNumber.Text = row["Number"].ToString();

                    // The calling-code dropdown is selected by value, unlike the dropdowns below,
                    // which are matched by their visible text.
                    ddlCode.SelectedValue = row["CountryCode"].ToString();
                    txtBusinessPhone.Text = row["BusinessPhoneNumber"].ToString(); ;

                    txtNotes.Text = row["Notes"].ToString();
                    txtAccountNumber.Text = row["AccountNumber"].ToString();
                    txtLocator.Text = row["Locator"].ToString();


                    // The year-end text also feeds ConvertDataTableToListState, which takes its
                    // tax month from here. This section must therefore run before the state rows
                    // are converted, as it does.
                    txtYearEnd.Text = row["TaxYearEnd"].ToString();
                    txtK1Deadline.Text = row["K1Deadline"] != DBNull.Value ? ((DateTime)row["K1Deadline"]).ToString("MM/dd/yyyy") : string.Empty;
                    txtESK1Deadline.Text = row["EstimatedK1Deadline"] != DBNull.Value ? ((DateTime)row["EstimatedK1Deadline"]).ToString("MM/dd/yyyy") : string.Empty;
                    // The estimated K1 box is ticked only when an estimated deadline was loaded.
                    cbEstimatedK1.Checked = !string.IsNullOrEmpty(txtESK1Deadline.Text);

                    // The stored value is the item text that btnSave_Click saves, so it is looked
                    // up by text. When no item matches, the dropdown keeps whatever selection
                    // FillControls gave it. ClearSelection comes first because a DropDownList
                    // cannot render with two items selected.
                    var Industry = row["Industry"].ToString();
                    if (!string.IsNullOrEmpty(Industry))
                    {
                        var item = ddlIndustry.Items.FindByText(Industry);
                        if (item != null)
                        {
                            ddlIndustry.ClearSelection();
                            item.Selected = true;
                        }
                    }

                    // The headquarters country is matched against the same country table that
                    // fills both address country lists.
                    var Country = row["CCountry"].ToString();
                    if (!string.IsNullOrEmpty(Country))
                    {
                        var item = ddlCountry.Items.FindByText(Country);
                        if (item != null)
                        {
                            ddlCountry.ClearSelection();
                            item.Selected = true;
                        }
                    }
                    // The headquarters state uses ddlStateHQ, which FillAddressState fills from
                    // the same state table as the address state lists.
                    var State = row["State"].ToString();
                    if (!string.IsNullOrEmpty(State))
                    {
                        var item = ddlStateHQ.Items.FindByText(State);
                        if (item != null)
                        {
                            ddlStateHQ.ClearSelection();
                            item.Selected = true;
                        }
                    }

                    // Lifecycle stage, entity type and difficulty follow the same match-by-text
                    // pattern.
                    var LifecycleStage = row["LifecycleStage"].ToString();
                    if (!string.IsNullOrEmpty(LifecycleStage))
                    {
                        var item = ddlLifecycleStage.Items.FindByText(LifecycleStage);
                        if (item != null)
                        {
                            ddlLifecycleStage.ClearSelection();
                            item.Selected = true;
                        }
                    }

                    var TypeOfEntity = row["TypeOfEntity"].ToString();
                    if (!string.IsNullOrEmpty(TypeOfEntity))
                    {
                        var item = ddlEntityType.Items.FindByText(TypeOfEntity);
                        if (item != null)
                        {
                            ddlEntityType.ClearSelection();
                            item.Selected = true;
                        }
                    }
                    // ddLevel is not among the lists FirstPos fills, so only items it already
                    // holds can be matched.
                    var DifficultyType = row["DifficultyType"].ToString();
                    if (!string.IsNullOrEmpty(DifficultyType))
                    {
                        var item = ddLevel.Items.FindByText(DifficultyType);
                        if (item != null)
                        {
                            ddLevel.ClearSelection();
                            item.Selected = true;
                        }
                    }


                    // Mailing text fields are copied as plain strings; null columns become empty
                    // text through ToString.
                    txtMailingAddress1.Text = row["MailingAddress1"].ToString();
                    txtMailingAddress2.Text = row["MailingAddress2"].ToString();
                    txtMailingCity.Text = row["MailingCity"].ToString();
                    txtMailingZip.Text = row["MailingZip"].ToString();
                    txtMailingPostalCode.Text = row["MailingPostalCode"].ToString();
                    txtMailingProvince.Text = row["MailingProvince"].ToString();

                    // The mailing country and state dropdowns are selected by text, like the
                    // headquarters fields.
                    var MailingCountry = row["MailingCountry"].ToString();
                    if (!string.IsNullOrEmpty(MailingCountry))
                    {
                        var item = ddlMailingCountry.Items.FindByText(MailingCountry);
                        if (item != null)
                        {
                            ddlMailingCountry.ClearSelection();
                            item.Selected = true;
                        }
                    }
                    var MailingState = row["MailingState"].ToString();
                    if (!string.IsNullOrEmpty(MailingState))
                    {
                        var item = ddlMailingState.Items.FindByText(MailingState);
                        if (item != null)
                        {
                            ddlMailingState.ClearSelection();
                            item.Selected = true;
                        }
                    }

                    //Permanent Address

                    txtPermanentAddress1.Text = row["PermanentAddress1"].ToString();
                    // The permanent address is loaded as stored. The "same as mailing" copy is
                    // applied only at save time, not here.
                    txtPermanentAddress2.Text = row["PermanentAddress2"].ToString();
                    txtPermanentCity.Text = row["PermanentCity"].ToString();
                    txtPermanentZip.Text = row["PermanentZip"].ToString();
                    txtPermanentPostalCode.Text = row["PermanentPostalCode"].ToString();
                    txtPermanentProvince.Text = row["PermanentProvince"].ToString();

                    var PermanentCountry = row["PermanentCountry"].ToString();
                    if (!string.IsNullOrEmpty(PermanentCountry))
                    {
                        var item = ddlPermanentCountry.Items.FindByText(PermanentCountry);
                        if (item != null)
                        {
                            ddlPermanentCountry.ClearSelection();
                            item.Selected = true;
                        }
                    }
                    var PermanentState = row["PermanentState"].ToString();
                    if (!string.IsNullOrEmpty(PermanentState))
                    {
                        var item = ddlPermanentState.Items.FindByText(PermanentState);
                        if (item != null)
                        {
                            ddlPermanentState.ClearSelection();
                            item.Selected = true;
                        }
                    }
                }

                // Portal rows follow the bank pattern: session list, repeater and hidden JSON from
                // one converted list.
                if (result != null && result.Tables[3].Rows.Count > 0)
                {
                    var PortalDetails = ConvertDataTableToListPortal(result.Tables[3]);

                    Session["PortalEntityDetailsSessionKey"] = PortalDetails;

                    rptPortalDetails.DataSource = PortalDetails;
                    rptPortalDetails.DataBind();

                    SerializePortalDetailsToHidden(PortalDetails);
                }

                // State rows are regrouped per state and rebuilt from the current tax-form lookup,
                // so the repeater shows one row per state with its forms nested.
                if (result != null && result.Tables[4].Rows.Count > 0)
                {
                    var stateDetails = ConvertDataTableToListState(result.Tables[4]);

                    Session["StateFormData"] = stateDetails;

                    rptState.DataSource = stateDetails;
                    rptState.DataBind();
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing table position or a column absent from a row,
                // ends the load here. Controls filled before the failure keep their values.
                _ErrorLog.InsertErrorlog(ex);

                // Handle error
                string message = "Something went wrong. Please try again.";
                // The message is a fixed literal without quotes, so it can sit inside the quoted
                // toastr call without encoding.
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }


        /// <summary>
        /// A missing session list binds as null, which renders the repeater with no rows.
        /// </summary>
        private void BindContactsRepeater()
        {
            var contacts = Session[ContactsSessionKey] as List<AssociateContact>;
            rptContacts.DataSource = contacts;
            rptContacts.DataBind();
        }
        /// <summary>
        /// Rebinding also rewrites the hidden JSON, so client script always sees the same bank rows
        /// as the repeater.
        /// </summary>
        private void BindBankDetailsRepeater()
        {
            var BankDetails = Session["BankEntityDetailsSessionKey"] as List<BankDetail>;
            rptBankDetails.DataSource = BankDetails;
            rptBankDetails.DataBind();
            if (BankDetails != null)
            {
                SerializeBankDetailsToHidden(BankDetails);
            }
        }
        /// <summary>
        /// Same as the bank binding, for the portal list and its hidden field.
        /// </summary>
        private void BindPortalDetailsRepeater()
        {
            var BankDetails = Session["PortalEntityDetailsSessionKey"] as List<PortalDetail>;
            rptPortalDetails.DataSource = BankDetails;
            rptPortalDetails.DataBind();
            if (BankDetails != null)
            {
                SerializePortalDetailsToHidden(BankDetails);
            }
        }

        /// <summary>
        /// Fills every lookup dropdown the first step needs; each fill runs one lookup query.
        /// </summary>
        private void FirstPos()
        {
            FillCountryCode();
            FillLifeCycleStage();
            FillAddressCountry();
            FillAddressState();
            FillEntityType();
            FillIndustry();

        }

        /// <summary>
        /// Industry, lifecycle stage and entity type each fill one dropdown, with Name as the shown
        /// text and Id as the value.
        /// </summary>
        private void FillIndustry()
        {
            var ds = _CommonClass.GetIndustry();
            DataTable dt = ds.Tables[0];

            _FillControls.FillDropDownList(ddlIndustry, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillLifeCycleStage()
        {
            var ds = _CommonClass.GetLifeCycleStage();
            DataTable dt = ds.Tables[0];

            _FillControls.FillDropDownList(ddlLifecycleStage, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillEntityType()
        {
            DataSet ds = _CommonClass.GetEntityType();
            DataTable dt = ds.Tables[0];

            _FillControls.FillDropDownList(ddlEntityType, dt, "Name", "Id", "Select", "0", "0");
        }

        /// <summary>
        /// One country table fills three dropdowns: the mailing, permanent and headquarters
        /// countries.
        /// </summary>
        private void FillAddressCountry()
        {
            DataSet ds = _CommonClass.GetCountry();
            DataTable dt = ds.Tables[0];

            _FillControls.FillDropDownList(ddlMailingCountry, dt, "Name", "Id", "Select", "0", "0");
            _FillControls.FillDropDownList(ddlPermanentCountry, dt, "Name", "Id", "Select", "0", "0");

            _FillControls.FillDropDownList(ddlCountry, dt, "Name", "Id", "Select", "0", "0");
        }

        /// <summary>
        /// One state table fills the mailing, permanent and headquarters state dropdowns.
        /// </summary>
        private void FillAddressState()
        {
            DataSet ds = _CommonClass.GetState();
            DataTable dt = ds.Tables[0];

            _FillControls.FillDropDownList(ddlMailingState, dt, "Name", "Id", "Select", "0", "0");
            _FillControls.FillDropDownList(ddlPermanentState, dt, "Name", "Id", "Select", "0", "0");

            _FillControls.FillDropDownList(ddlStateHQ, dt, "Name", "Id", "Select", "0", "0");
        }

        private void FillCountryCode()
        {
            // Country List 
            DataSet ds = _CommonClass.GetCountryCode();
            DataTable dt = ds.Tables[0];

            // The calling-code list is filled with empty strings where the other lookups pass
            // "Select" and "0".
            _FillControls.FillDropDownList(ddlCode, dt, "Name", "Id", "", "", "");
        }

        /// <summary>
        /// A page method that client script calls without a postback. It converts callingCode to an
        /// int, which throws on non-numeric text, and returns the Id of the first matching row as
        /// text.
        /// </summary>
        [WebMethod]
        public static string GetCountryCode(string callingCode)
        {
            Common common = new Common();
            DataTable dt = common.GetCountryCode(Convert.ToInt32(callingCode)).Tables[0];
            if (dt.Rows.Count > 0)
            {
                string countryId = dt.Rows[0]["Id"].ToString();
                return countryId;
            }
            else
            {
                // When nothing matches, the method returns a sentence in the same string slot as
                // an Id, so the caller must tell the two apart by content.
                return "No data found for the selected country.";
            }
        }

        /// <summary>
        /// EnableSession makes HttpContext.Current.Session available inside this static method;
        /// without it the user lookup would fail.
        /// </summary>
        [WebMethod(EnableSession = true)]
        public static bool VerifyUserPassword(string password)
        {
            try
            {
                // A missing or differently typed session user ends the check with false before any
                // database call.
                var user = HttpContext.Current.Session["_User"] as User;
                if (user == null)
                    return false;

                // The stored procedure receives the user ID, role and typed password as parameters
                // and returns a row with an IsValid column.
                using (SqlConnection conn = new SqlConnection(DbConfig.GetConnectionString()))
                {
                    using (SqlCommand cmd = new SqlCommand("VerifyUserPassword", conn))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserId", user.UserId);
                        cmd.Parameters.AddWithValue("@Role", user.role);
                        cmd.Parameters.AddWithValue("@Password", password);

                        conn.Open();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            // Only the first row's IsValid decides. No row, no user or any
                            // exception all give false, so the caller cannot tell a wrong password
                            // from a failure.
                            if (reader.Read())
                            {
                                return Convert.ToBoolean(reader["IsValid"]);
                            }
                        }
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Runs once per contact row during binding. It fills that row's calling-code dropdown and
        /// selects the row's CountryCode value. Header and footer items are skipped because they
        /// carry no data item.
        /// </summary>
        protected void rptContacts_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    // Populate DropDownList with calling code
                    DropDownList ddlCode = (DropDownList)e.Item.FindControl("ddlCode");
                    if (ddlCode != null)
                    {
                        // The country-code table is queried again for every row, so a list of five
                        // contacts runs five lookups.
                        DataSet dt = _CommonClass.GetCountryCode();
                        ddlCode.DataSource = dt.Tables[0];
                        ddlCode.DataTextField = "Name";
                        ddlCode.DataValueField = "Id";
                        ddlCode.DataBind();

                        // Set the selected calling code if it exists
                        var countryCodeItem = DataBinder.Eval(e.Item.DataItem, "CountryCode");
                        if (countryCodeItem != null)
                        {
                            ddlCode.SelectedValue = countryCodeItem.ToString();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // Handle error
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Adds one blank contact row. Typed values are copied into the list first, because the
        /// rebind redraws the repeater from Session and would otherwise drop unsaved input.
        /// </summary>
        protected void AddContact_Click(object sender, EventArgs e)
        {
            var contacts = Session[ContactsSessionKey] as List<AssociateContact>;

            if (contacts == null)
            {
                contacts = new List<AssociateContact>();
            }

            // Loop to extract current values before adding the new one
            KeepTypedContacts(contacts);

            // Add a new empty contact entry
            contacts.Add(new AssociateContact());
            // The list is stored back even though it is the same object, which also covers the
            // case where a new list was created above.
            Session[ContactsSessionKey] = contacts;

            // Rebinding recreates the row controls, so the client phone validation must be
            // attached again through the startup script.
            BindContactsRepeater();
            // Apply phone validation script if needed
            ScriptManager.RegisterStartupScript(this, this.GetType(), "phoneValidation", "applyPhoneNumberValidation();", true);

            // Automatically mark the first one as primary
            if (rptContacts.Items.Count > 0)
            {
                // Only the first row's checkbox is ticked on screen. The list's IsPrimary is
                // updated from it at the next copy or save.
                RepeaterItem firstItem = rptContacts.Items[0];
                CheckBox chkPrimary = firstItem.FindControl("chkPrimary") as CheckBox;
                if (chkPrimary != null)
                    chkPrimary.Checked = true;
            }
        }


        /// <summary>Copies what is typed in the contact rows into the list, row by row.</summary>
        private void KeepTypedContacts(List<AssociateContact> contacts)
        {
            // Rows are matched to list items by ItemIndex, so the repeater order must match the
            // list order, which holds as long as the repeater is only ever bound from this list.
            // Each row must contain all six controls, because they are used without null checks.
            foreach (RepeaterItem item in rptContacts.Items)
            {
                if (item.ItemType == ListItemType.Item || item.ItemType == ListItemType.AlternatingItem)
                {
                    TextBox txtContactName = item.FindControl("txtContactName") as TextBox;
                    TextBox txtPhone = item.FindControl("txtContactPhone") as TextBox;
                    TextBox txtEmail = item.FindControl("txtContactEmail") as TextBox;
                    TextBox txtNotes = item.FindControl("txtContactNotes") as TextBox;
                    CheckBox chkPrimary = item.FindControl("chkPrimary") as CheckBox;
                    DropDownList ddlCode = item.FindControl("ddlCode") as DropDownList;

                    // Rows whose index is past the end of the list are skipped and their typed
                    // values are not kept.
                    int index = item.ItemIndex;
                    if (index < contacts.Count)
                    {
                        contacts[index].Name = txtContactName.Text;
                        contacts[index].PhoneNumber = txtPhone.Text;
                        contacts[index].Email = txtEmail.Text;
                        contacts[index].Notes = txtNotes.Text;
                        contacts[index].IsPrimary = chkPrimary.Checked;
                        contacts[index].CountryCode = ddlCode.SelectedValue;
                    }
                }
            }
        }
        /// <summary>
        /// The button's CommandArgument carries the row index. Typed values are copied first so the
        /// remaining rows keep their input after the rebind.
        /// </summary>
        protected void RemoveContact_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            int index = int.Parse(btn.CommandArgument);

            var contacts = Session[ContactsSessionKey] as List<AssociateContact>;
            if (contacts != null) KeepTypedContacts(contacts);
            // An index outside the list leaves it unchanged, and the repeater is still rebound.
            if (index >= 0 && index < contacts.Count)
            {
                contacts.RemoveAt(index);
            }
            Session[ContactsSessionKey] = contacts;
            BindContactsRepeater();
        }
        
        /// <summary>
        /// Rewrites all contacts of the entity. In edit mode it first deletes the contacts of the
        /// entity named in the query string, then inserts one record per repeater row for EntityID.
        /// Values come from the controls, not from the session list, so unsaved typing is included.
        /// </summary>
        private void SaveContactsFromRepeater(int EntityID)
        {
            // Initialize a list to hold contact data
            var contacts = new List<AssociateContact>();
            string entityid = Request.QueryString["entityid"];

            if (!string.IsNullOrEmpty(entityid))
            {
                // The delete runs before the inserts, so an entity saved with no contact rows ends
                // up with no contacts.
                var result = _EntityClass.DeleteEntityContact(Convert.ToInt32(entityid));
            }
            // Loop through each item in the repeater
            foreach (RepeaterItem item in rptContacts.Items)
            {
                // Fetch data from each field in the repeater item
                var contact = new AssociateContact
                {
                    Name = ((TextBox)item.FindControl("txtContactName")).Text,
                    PhoneNumber = ((TextBox)item.FindControl("txtContactPhone")).Text,
                    Email = ((TextBox)item.FindControl("txtContactEmail")).Text,
                    Notes = ((TextBox)item.FindControl("txtContactNotes")).Text,
                    IsPrimary = ((CheckBox)item.FindControl("chkPrimary")).Checked,
                    CountryCode = ((DropDownList)item.FindControl("ddlCode")).SelectedValue
                };
                contacts.Add(contact);
                // Each contact is inserted on its own call; a failure stops the loop, and the
                // exception reaches btnSave_Click's catch.
                var result = _EntityClass.InsertEntityContact(EntityID, contact.Name, contact.CountryCode, contact.PhoneNumber, contact.Email, contact.Notes, contact.IsPrimary);

            }

            // Session is replaced with the rows just saved, matching the repeater.
            Session[ContactsSessionKey] = contacts;

        }
        /// <summary>
        /// Keeps at most one primary box ticked on screen by clearing every other row when one is
        /// checked. Unchecking a box does not choose another primary.
        /// </summary>
        protected void chkPrimary_CheckedChanged(object sender, EventArgs e)
        {
            CheckBox myCheckBox = (CheckBox)sender;
            if (myCheckBox.Checked)
            {
                foreach (RepeaterItem item in rptContacts.Items)
                {
                    CheckBox chkPrimary = (CheckBox)item.FindControl("chkPrimary");
                    if (chkPrimary != null && chkPrimary != myCheckBox)
                    {
                        chkPrimary.Checked = false;
                    }
                }
            }
        }


        // Portal Details Methods
        protected void rptPortalDetails_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
        }

        /// <summary>
        /// Flips IsActive for one portal row in the session list only. The database sees the change
        /// when the portal is saved from its modal or when btnSave_Click saves all portals.
        /// </summary>
        protected void rptPortalDetails_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "ToggleActive")
            {
                int index = int.Parse(e.CommandArgument.ToString());
                var portalDetails = Session["PortalEntityDetailsSessionKey"] as List<PortalDetail>;
                if (portalDetails != null && index >= 0 && index < portalDetails.Count)
                {
                    // Example: a row with IsActive true becomes false and is shown as inactive
                    // after the rebind.
                    portalDetails[index].IsActive = !portalDetails[index].IsActive;
                    Session["PortalEntityDetailsSessionKey"] = portalDetails;
                    SerializePortalDetailsToHidden(portalDetails);
                    BindPortalDetailsRepeater();
                }
            }
        }

        /// <summary>
        /// Saves the portal entered in the modal, whose values arrive through hidden fields. In
        /// edit mode the row is written to the database at once and also updated in the session
        /// list. For a new entity it waits in Session until btnSave_Click saves it.
        /// </summary>
        protected void btnSavePortalDetail_Click(object sender, EventArgs e)
        {
            try
            {
                // The ID field must hold integer text; empty or other text throws and ends in the
                // catch with an error toast.
                int id = int.Parse(hdnMdlPortalID.Value);

                // IsActive is true for any value other than "0", including an empty field.
                var pd = new PortalDetail
                {
                    ID = id,
                    PortalName = hdnMdlPortalName.Value,
                    UserName = hdnMdlPortalUserName.Value,
                    Password = hdnMdlPortalPassword.Value,
                    PortalLink = hdnMdlPortalLink.Value,
                    IsActive = hdnMdlPortalIsActive.Value != "0"
                };

                string entityid = Request.QueryString["entityid"];
                if (!string.IsNullOrEmpty(entityid))
                {
                    // The upsert runs before the session update, so a failure here leaves the
                    // session list untouched.
                    _EntityClass.UpsertEntityPortalDetails(pd, Convert.ToInt32(entityid));
                }

                var portalDetails = Session["PortalEntityDetailsSessionKey"] as List<PortalDetail> ?? new List<PortalDetail>();
                // Example: with three portals, index 2 replaces the third one, while -1 or any
                // value of 3 or more appends a new row.
                int editIdx = int.Parse(hdnEditPortalIndex.Value);
                if (editIdx >= 0 && editIdx < portalDetails.Count)
                {
                    portalDetails[editIdx] = pd;
                }
                else
                {
                    portalDetails.Add(pd);
                }
                Session["PortalEntityDetailsSessionKey"] = portalDetails;
                SerializePortalDetailsToHidden(portalDetails);
                BindPortalDetailsRepeater();

                // The modal is closed only on success; on failure it stays open with the error
                // toast.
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
        /// Writes the list as a JSON array of objects with these six properties into the hidden
        /// field that client script reads.
        /// </summary>
        private void SerializePortalDetailsToHidden(List<PortalDetail> portalDetails)
        {
            var toSerialize = portalDetails.Select(p => new
            {
                ID = p.ID,
                PortalName = p.PortalName,
                UserName = p.UserName,
                Password = p.Password,
                PortalLink = p.PortalLink,
                IsActive = p.IsActive
            });
            hdnPortalDetailsJson.Value = Newtonsoft.Json.JsonConvert.SerializeObject(toSerialize);
        }

        /// <summary>
        /// Upserts every portal in the session list against EntityID; a null list saves nothing.
        /// </summary>
        private void SavePortalDetailsFromRepeater(int EntityID)
        {
            var portalDetails = Session["PortalEntityDetailsSessionKey"] as List<PortalDetail>;
            if (portalDetails == null) return;

            foreach (var pd in portalDetails)
            {
                _EntityClass.UpsertEntityPortalDetails(pd, EntityID);
            }
        }
        /// <summary>
        /// Returns up to 200 portal sites ordered by name, each with ID, Name, SiteURL and State as
        /// strings. Any exception yields an empty list, so the client sees the same result for a
        /// failure as for no rows.
        /// </summary>
        [WebMethod]
        public static object GetPortalNames()
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(ElreDor.Classes.DbConfig.GetConnectionString()))
                {
                    using (SqlCommand cmd = new SqlCommand(
                        "SELECT TOP 200 ID, Name, SiteURL, State FROM Zalrevia_IRSSite ORDER BY Name", conn))
                    {
                        conn.Open();
                        var result = new System.Collections.Generic.List<object>();
                        using (SqlDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // ToString turns null columns into empty strings, so every
                                // property is always a string.
                                result.Add(new {
                                    ID      = reader["ID"].ToString(),
                                    Name    = reader["Name"].ToString(),
                                    SiteURL = reader["SiteURL"].ToString(),
                                    State   = reader["State"].ToString()
                                });
                            }
                        }
                        return result;
                    }
                }
            }
            catch
            {
                return new System.Collections.Generic.List<object>();
            }
        }

        //Card Methods
        protected void rptCardDetails_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
        }
        // Bank Detail Methods
        protected void rptBankDetails_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            // Same toggle as the portal repeater, for bank rows; it changes the session list only.
            if (e.CommandName == "ToggleActive")
            {
                int index = int.Parse(e.CommandArgument.ToString());
                var bankDetails = Session["BankEntityDetailsSessionKey"] as List<BankDetail>;
                if (bankDetails != null && index >= 0 && index < bankDetails.Count)
                {
                    bankDetails[index].IsActive = !bankDetails[index].IsActive;
                    Session["BankEntityDetailsSessionKey"] = bankDetails;
                    SerializeBankDetailsToHidden(bankDetails);
                    BindBankDetailsRepeater();
                }
            }
        }



        /// <summary>
        /// Saves the bank account entered in the modal, read from hidden fields, using the same
        /// pattern as btnSavePortalDetail_Click.
        /// </summary>
        protected void btnSaveBankDetail_Click(object sender, EventArgs e)
        {
            try
            {
                // The ID must be integer text or the catch reports an error and the modal stays
                // open.
                int id = int.Parse(hdnMdlBankID.Value);

                var bd = new BankDetail
                {
                    ID                  = id,
                    Country             = hdnMdlCountry.Value,
                    AccountType         = hdnMdlAccountType.Value,
                    BankName            = hdnMdlBankName.Value,
                    AccountHolderName   = hdnMdlAccountHolderName.Value,
                    AccountNumber       = hdnMdlAccountNumber.Value,
                    CreditDebitCardNumber = hdnMdlCardNumber.Value,
                    ACHRoutingNumber    = hdnMdlACHRoutingNumber.Value,
                    WireRoutingNumber   = hdnMdlWireRoutingNumber.Value,
                    SWIFTCode           = hdnMdlSWIFTCode.Value,
                    OtherTransferCode   = hdnMdlOtherTransferCode.Value,
                    CVV                 = hdnMdlCVV.Value,
                    Other               = hdnMdlOther.Value,
                    ExpirationDate      = hdnMdlExpirationDate.Value,
                    BankUserName        = hdnMdlBankUserName.Value,
                    BankPassword        = hdnMdlBankPassword.Value,
                    IsActive            = hdnMdlBankIsActive.Value != "0"
                };

                string entityid = Request.QueryString["entityid"];
                if (!string.IsNullOrEmpty(entityid))
                {
                    // In edit mode the bank row is written to the database immediately;
                    // btnSave_Click upserts the whole list again later.
                    _EntityClass.UpsertEntityBankDetails(bd, Convert.ToInt32(entityid));
                }

                var bankDetails = Session["BankEntityDetailsSessionKey"] as List<BankDetail> ?? new List<BankDetail>();
                // An index inside the list replaces that row; -1 or an index past the end appends
                // a new row.
                int editIdx = int.Parse(hdnEditBankIndex.Value);
                if (editIdx >= 0 && editIdx < bankDetails.Count)
                {
                    bankDetails[editIdx] = bd;
                }
                else
                {
                    bankDetails.Add(bd);
                }
                Session["BankEntityDetailsSessionKey"] = bankDetails;
                SerializeBankDetailsToHidden(bankDetails);
                BindBankDetailsRepeater();

                ScriptManager.RegisterStartupScript(this, this.GetType(), "closeBankModal",
                    "$('#bankDetailModal').modal('hide'); toastr.success('Bank account saved.');", true);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "bankSaveError",
                    "toastr.error('Something went wrong saving bank details.');", true);
            }
        }



        // Hidden field management for bank details
        private void SerializeBankDetailsToHidden(List<BankDetail> bankDetails)
        {
            // The projection lists each bank field by name, so a field not listed here never
            // reaches the hidden JSON.
            var toSerialize = bankDetails.Select(b => new
            {
                ID = b.ID,
                BankName = b.BankName,
                AccountHolderName = b.AccountHolderName,
                AccountNumber = b.AccountNumber,
                CreditDebitCardNumber = b.CreditDebitCardNumber,
                SWIFTCode = b.SWIFTCode,
                OtherTransferCode = b.OtherTransferCode,
                WireRoutingNumber = b.WireRoutingNumber,
                ACHRoutingNumber = b.ACHRoutingNumber,
                CVV = b.CVV,
                Other = b.Other,
                ExpirationDate = b.ExpirationDate,
                Country = b.Country,
                AccountType = b.AccountType,
                BankUserName = b.BankUserName,
                BankPassword = b.BankPassword,
                IsActive = b.IsActive
            });
            hdnBankDetailsJson.Value = Newtonsoft.Json.JsonConvert.SerializeObject(toSerialize);
        }

        /// <summary>
        /// Upserts every bank row in the session list against EntityId; a null list saves nothing.
        /// </summary>
        private void SaveBankDetailsFromRepeater(int EntityId)
        {
            var bankDetails = Session["BankEntityDetailsSessionKey"] as List<BankDetail>;
            if (bankDetails == null) return;

            foreach (var b in bankDetails)
            {
                _EntityClass.UpsertEntityBankDetails(b, EntityId);
            }
        }


        /// <summary>
        /// Both Id and Name are taken from the Name column, so the client receives the country name
        /// as the value as well as the text.
        /// </summary>
        [WebMethod]
        public static object GetCountries()
        {
            ElreDor.Classes.Common common = new ElreDor.Classes.Common();
            DataTable dt = common.GetCountry().Tables[0];
            var countries = new List<object>();

            foreach (DataRow row in dt.Rows)
            {
                countries.Add(new
                {
                    Id = row["Name"].ToString(),
                    Name = row["Name"].ToString()
                });
            }
            return countries;
        }
        // State Methods

        protected void ddlStateForm_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The tax month is the part of the year-end text before the first slash: "12/31" gives
            // "12", and an empty box gives "0".
            string yearEnd = txtYearEnd.Text;
            string taxMonth = !string.IsNullOrEmpty(yearEnd) ? yearEnd.Split('/')[0] : "0";

            DropDownList ddl = (DropDownList)sender;
            // The state is passed by its visible name, which is also what is stored in the list.
            string selectedState = ddl.SelectedItem.Text;
            // The dropdown's naming container is the state row, whose ItemIndex is the position in
            // the session list.
            RepeaterItem parentItem = (RepeaterItem)ddl.NamingContainer;

            Repeater rptStateDetails = (Repeater)parentItem.FindControl("rptStateDetails");

            // The lookup runs even when the session list is missing; its result is then discarded.
            DataSet ds = _ClientClass.GetStateWiseTaxForm(selectedState, taxMonth);

            // Get current state data from Session
            var stateList = Session["StateFormData"] as List<StateForm>;
            if (stateList != null)
            {
                int index = parentItem.ItemIndex;

                // With forms found, the row's details are replaced wholesale, so forms removed
                // earlier in this row come back.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    var updatedFormDetails = new List<FormDetail>();

                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        string originalDue = row["NewDueDates"].ToString();
                        string originalExt = row["ExtensionDueDate"].ToString();

                        string adjustedDue = originalDue;
                        string adjustedExt = originalExt;

                        // Dates that parse are moved to the next working day by the database
                        // helper; text that does not parse is kept unchanged.
                        if (DateTime.TryParse(originalDue, out DateTime dueDateParsed))
                        {
                            adjustedDue = _ClientClass.GetNextWorkingDayFromDb(dueDateParsed);
                        }

                        if (DateTime.TryParse(originalExt, out DateTime extDateParsed))
                        {
                            adjustedExt = _ClientClass.GetNextWorkingDayFromDb(extDateParsed);
                        }

                        updatedFormDetails.Add(new FormDetail
                        {
                            FormType = row["FormType"].ToString(),
                            FormName = row["FormName"].ToString(),
                            NewDueDates = adjustedDue,
                            DueDates = row["DueDates"].ToString(),
                            ExtendedDueDates = row["ExtendedDueDates"].ToString(),
                            ExtendedMonth = row["ExtendedMonth"].ToString(),
                            ExtensionDueDate = adjustedExt
                        });
                    }

                    // The chosen state name is stored together with the forms so the row keeps
                    // both after a rebind.
                    stateList[index].FormDetails = updatedFormDetails;
                    stateList[index].State = selectedState;
                    Session["StateFormData"] = stateList;

                    rptStateDetails.DataSource = updatedFormDetails;
                    rptStateDetails.DataBind();
                }
                else
                {
                    // No forms for the state clears the row's details and shows an empty nested
                    // repeater.
                    stateList[index].FormDetails = new List<FormDetail>();
                    Session["StateFormData"] = stateList;

                    rptStateDetails.DataSource = null;
                    rptStateDetails.DataBind();
                }
            }
        }


        /// <summary>
        /// For each state row, fills the state dropdown, selects the stored state by text and binds
        /// the nested form rows. Header and footer items are skipped because they have no
        /// StateForm.
        /// </summary>
        protected void rptState_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {

                var ddlState = (DropDownList)e.Item.FindControl("ddlStateForm");
                if (ddlState != null)
                {
                    var stateForm = (ElreDor.Classes.StateForm)e.Item.DataItem;
                    // The full state list is queried once per row.
                    DataSet ds = _CommonClass.GetStateFull();
                    ddlState.DataSource = ds.Tables[0];
                    ddlState.DataTextField = "Name";
                    ddlState.DataValueField = "Id";
                    ddlState.DataBind();

                    // The inserted first item has an empty value, which KeepChosenStates reads as
                    // "no state chosen".
                    ddlState.Items.Insert(0, new ListItem("Please select", ""));

                    // A state name with no matching item leaves the "Please select" entry
                    // selected.
                    if (!string.IsNullOrEmpty(stateForm.State))
                    {
                        var item = ddlState.Items.FindByText(stateForm.State);
                        if (item != null)
                        {
                            ddlState.ClearSelection();
                            item.Selected = true;
                        }


                    }
                }

                // The nested repeater is bound from the row's FormDetails, which may be an empty
                // list but must not be replaced by another type.
                var rptStateDetails = (Repeater)e.Item.FindControl("rptStateDetails");
                var stateDetail = ((StateForm)e.Item.DataItem).FormDetails;
                rptStateDetails.DataSource = stateDetail;
                rptStateDetails.DataBind();
            }
        }
        /// <summary>
        /// Adds a blank state row. The states already chosen are copied into the list first, so the
        /// rebind keeps them.
        /// </summary>
        protected void btnAddState_Click(object sender, EventArgs e)
        {
            var stateList = Session["StateFormData"] as List<StateForm> ?? new List<StateForm>();

            // Save input from existing repeater items
            KeepChosenStates(stateList);

            // Add new blank state detail
            stateList.Add(new StateForm { FormDetails = new List<FormDetail>() });
            Session["StateFormData"] = stateList;

            // Re-bind repeater
            BindStateRepeater();
            // ✅ Get index of newly added item
            int newIndex = rptState.Items.Count - 1;
            // The new row is the last one. Example: two existing rows give index 2 and the id
            // "item_2" for the scroll script.
            string newItemId = "item_" + newIndex.ToString();

            // ✅ Register script to scroll to the new row
            string script = "scrollToNewBankDetail('" + newItemId + "');";
            // scrollToNewBankDetail is the client function name used as it stands; it receives the
            // row id.
            ScriptManager.RegisterStartupScript(this, this.GetType(), "ScrollToNewItem", script, true);
        }


        /// <summary>Copies the state chosen in each state row into the list, row by row.</summary>
        private void KeepChosenStates(List<StateForm> stateList)
        {
            // Copies only the chosen state name from each row. Form details already sit in the
            // list, updated by the dropdown and detail handlers.
            foreach (RepeaterItem item in rptState.Items)
            {
                DropDownList ddlState = (DropDownList)item.FindControl("ddlStateForm");
                if (ddlState != null && ddlState.SelectedItem != null && item.ItemIndex < stateList.Count)
                {
                    // The placeholder's empty value is stored as an empty string; any other choice
                    // is stored by its text.
                    stateList[item.ItemIndex].State = ddlState.SelectedValue == "" ? "" : ddlState.SelectedItem.Text;
                }
            }
        }

        /// <summary>
        /// Removes the state row named by the button's CommandArgument after copying the chosen
        /// states, so the rows that remain keep their choices.
        /// </summary>
        protected void btnRemoveState_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            int index = int.Parse(btn.CommandArgument);

            var stateList = Session["StateFormData"] as List<StateForm>;
            // The session list must exist here, since it is used without a null check.
            KeepChosenStates(stateList);
            if (index >= 0 && index < stateList.Count)
            {
                stateList.RemoveAt(index);
            }
            Session["StateFormData"] = stateList;
            BindStateRepeater();
        }

        /// <summary>
        /// Handles the remove and undo buttons inside a state's nested form list. One undo slot is
        /// kept per session: removing form A and then form B in any row leaves only B restorable.
        /// </summary>
        protected void rptStateDetails_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            var stateList = Session["StateFormData"] as List<StateForm>;
            if (stateList == null) return;

            // The command item's naming container is the nested repeater, and that repeater's
            // naming container is the outer state row, whose index selects the list entry.
            var stateItem = (RepeaterItem)((Repeater)e.Item.NamingContainer).NamingContainer;
            int stateIndex = stateItem.ItemIndex;
            var details = stateList[stateIndex].FormDetails;

            if (e.CommandName == "RemoveDetail")
            {
                string formName = e.CommandArgument.ToString();
                // Forms are identified by FormName; when names repeat, only the first match is
                // removed.
                var toRemove = details.FirstOrDefault(d => d.FormName == formName);
                if (toRemove != null)
                {
                    // The removed form is kept in Session so UndoDetail can restore it; a later
                    // removal overwrites it.
                    Session["DeletedDetail"] = toRemove;
                    details.Remove(toRemove);
                    Session["StateFormData"] = stateList;

                    Repeater rptDetails = (Repeater)stateItem.FindControl("rptStateDetails");
                    rptDetails.DataSource = details;
                    rptDetails.DataBind();

                    string itemId = "item_" + stateIndex.ToString();
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "ShowUndoButton", "showUndoButton('" + itemId + "');", true);
                }
            }
            else if (e.CommandName == "UndoDetail")
            {
                var lastDeleted = Session["DeletedDetail"] as FormDetail;
                if (lastDeleted != null)
                {
                    // The restored form is appended at the end of the row where Undo was clicked,
                    // not returned to its old position or its original row.
                    details.Add(lastDeleted);
                    Session["DeletedDetail"] = null;
                    Session["StateFormData"] = stateList;

                    Repeater rptDetails = (Repeater)stateItem.FindControl("rptStateDetails");
                    rptDetails.DataSource = details;
                    rptDetails.DataBind();

                    string itemId = "item_" + stateIndex.ToString();
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "HideUndoButton", "hideUndoButton('" + itemId + "');", true);
                }
            }
        }

   


        /// <summary>
        /// Binds the state repeater straight from Session, which fires rptState_ItemDataBound for
        /// each row.
        /// </summary>
        private void BindStateRepeater()
        {
            rptState.DataSource = Session["StateFormData"];
            rptState.DataBind();
        }

        /// <summary>
        /// Rewrites all state tax rows for EntityID. It deletes the existing rows when the ID is
        /// positive, then inserts one row per form in each state.
        /// </summary>
        private void SaveStateFromRepeater(int EntityID)
        {
            // Get the StateForm data from session
            var stateForms = Session["StateFormData"] as List<StateForm>;
            if (EntityID > 0)

            {
                var result = _EntityClass.DeleteEntityStateTaxDetail(EntityID);
            }
            if (stateForms != null && stateForms.Count > 0)
            {
                // Loop through each StateForm
                foreach (var stateForm in stateForms)
                {
                    // Insert each form detail of the state
                    foreach (var formDetail in stateForm.FormDetails)
                    {
                        try
                        {
                            // Each form is inserted with the state name, form type, form name, due
                            // dates, extended month and new due dates.
                            DataTable result = _EntityClass.InsertStateTaxDetail(EntityID, stateForm.State, formDetail.FormType, formDetail.FormName, formDetail.DueDates, formDetail.ExtendedMonth, formDetail.NewDueDates);
                        }
                        catch (Exception ex)
                        {
                            _ErrorLog.InsertErrorlog(ex);
                            // Handle any error from the procedure
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "errorAlert", $"alert('Error occurred: {HttpUtility.JavaScriptStringEncode(ex.Message)}');", true);
                            // Rethrowing stops the remaining inserts and lets btnSave_Click's
                            // catch log the error again and show its toast. The redirect script is
                            // then never registered.
                            throw;
                        }

                    }
                }
            }


        }
        /// <summary>
        /// The button's CommandArgument holds the target view index; the same index updates the
        /// client step indicator.
        /// </summary>
        protected void NextView(object sender, EventArgs e)
        {
            int activeIndex = int.Parse(((Button)sender).CommandArgument);

            MultiView1.ActiveViewIndex = activeIndex;
            UpdateWizardSteps(activeIndex);
        }

        /// <summary>
        /// Works exactly like NextView; only the button's CommandArgument decides the direction.
        /// </summary>
        protected void PreviousView(object sender, EventArgs e)
        {
            int activeIndex = int.Parse(((Button)sender).CommandArgument);

            MultiView1.ActiveViewIndex = activeIndex;
            UpdateWizardSteps(activeIndex);
        }

        /// <summary>
        /// Saves the main record and then the child lists. Validation and the duplicate tax-number
        /// check can stop the save before anything is written. Every exception, including one
        /// raised while saving the child lists, ends in the catch with a log entry and a generic
        /// toast.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // On failed validation the page jumps to view 3 and hides the client loader that
                // was shown when the save started.
                if (!Page.IsValid)
                {
                    MultiView1.ActiveViewIndex = 3;

                    UpdateWizardSteps(3);
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "hideInvalidSaveLoader", "if (typeof hidePageLoader === 'function') { hidePageLoader(); }", true);
                    return;
                }

                string BusinessName = txtBusinessName.Text;
                string CompanyNickName = txtCompanyName.Text;
                string Tag = txtTag.Text;
                string ClientNameTimesheet = txtClientNameTimesheet.Text;
                // Lookup values are saved by their visible text, so each of these dropdowns must
                // have a selected item or SelectedItem is null and the catch runs.
                string Industry = ddlIndustry.SelectedItem.Text;
                string CCountry = ddlCountry.SelectedItem.Text;
                string ccState = ddlStateHQ.SelectedItem.Text;
                string lifecycleStage = ddlLifecycleStage.SelectedItem.Text;
                string EIN = txtEINNumber.Text;
                string TypeOfEntity = ddlEntityType.SelectedItem.Text;
                string K1Deadline = txtK1Deadline.Text;
                string EstimatedK1Deadline = txtESK1Deadline.Text;
                string SignedDate = txtSignedDate.Text;


                // An empty year end is saved as "12/31".
                string TaxYearEnd = string.IsNullOrEmpty(txtYearEnd.Text) ? "12/31" : txtYearEnd.Text;


                // The calling code is the only dropdown value saved as its Id rather than its
                // text.
                string CountryCode = ddlCode.SelectedItem.Value;
                string BusinessPhoneNumber = txtBusinessPhone.Text;
                string Notes = txtNotes.Text;
                string AccountNumber = txtAccountNumber.Text;
                string Locator = txtLocator.Text;

                // Mailing Address
                string MailingCountry = ddlMailingCountry.SelectedItem.Text;
                string MailingAddress1 = txtMailingAddress1.Text;
                string MailingAddress2 = txtMailingAddress2.Text;
                string MailingCity = txtMailingCity.Text;
                string MailingState = ddlMailingState.SelectedItem.Text;
                string MailingZip = txtMailingZip.Text;
                string MailingProvince = txtMailingProvince.Text;
                string MailingPostalCode = txtMailingPostalCode.Text;

                string editid = Request.QueryString["entityid"];

                // ddLevel must hold a selected item, since its text is read without a null check.
                string DificultyType = ddLevel.SelectedItem.Text;
                // In edit mode the duplicate check runs only when the tax number differs from the
                // one loaded into UniqueNo. Example: a number that is loaded and left unchanged
                // skips the lookup.
                if (!string.IsNullOrEmpty(editid))
                {
                    if (Session["UniqueNo"]?.ToString() != EIN)
                    {
                        DataSet ds = _ClientClass.CheckTaxNumberExists(EIN);
                        if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                        {
                            DataRow row = ds.Tables[0].Rows[0];

                            // The Exists column is converted from its text form, so it must read
                            // as "True" or "False"; a value like "1" throws and ends in the catch.
                            bool isAlreadyExists = Convert.ToBoolean(row["Exists"].ToString());
                            if (isAlreadyExists == true)
                            {
                                string message = EIN + " already exists in the system.";
                                string script = $"toastr.error('{HttpUtility.JavaScriptStringEncode(message)}');";
                                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                                return;
                            }
                        }

                    }

                }
                else
                {
                    // A new entity is always checked, and any existing match stops the save.
                    DataSet ds = _ClientClass.CheckTaxNumberExists(EIN);
                    if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                    {
                        DataRow row = ds.Tables[0].Rows[0];

                        bool isAlreadyExists = Convert.ToBoolean(row["Exists"].ToString());
                        if (isAlreadyExists == true)
                        {
                            string message = EIN + " already exists in the system.";
                            string script = $"toastr.error('{HttpUtility.JavaScriptStringEncode(message)}');";
                            ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                            return;
                        }
                    }
                }


                // The mailing address is copied into the permanent controls before those controls
                // are read below, so this block must stay ahead of the permanent reads.
                if (cbSameAsMailing.Checked)
                {
                    // Country
                    var excountry = ddlMailingCountry.SelectedItem.Text;
                    ddlPermanentCountry.ClearSelection();
                    if (ddlPermanentCountry.Items.FindByText(excountry) != null)
                        ddlPermanentCountry.Items.FindByText(excountry).Selected = true;

                    // State
                    var exstate = ddlMailingState.SelectedItem.Text;
                    ddlPermanentState.ClearSelection();
                    if (ddlPermanentState.Items.FindByText(exstate) != null)
                        ddlPermanentState.Items.FindByText(exstate).Selected = true;

                    // Text fields
                    txtPermanentAddress1.Text = txtMailingAddress1.Text;
                    txtPermanentAddress2.Text = txtMailingAddress2.Text;
                    txtPermanentCity.Text = txtMailingCity.Text;
                    txtPermanentZip.Text = txtMailingZip.Text;
                    txtPermanentPostalCode.Text = txtMailingPostalCode.Text;
                    txtPermanentProvince.Text = txtMailingProvince.Text;
                }
                // Permanent Address
                string PermanentCountry = ddlPermanentCountry.SelectedItem.Text;

                // The permanent values are read after the optional copy, so they reflect the
                // mailing address when the box is ticked.
                string PermanentAddress1 = txtPermanentAddress1.Text;
                string PermanentAddress2 = txtPermanentAddress2.Text;
                string PermanentCity = txtPermanentCity.Text;
                string PermanentState = ddlPermanentState.SelectedItem.Text;
                string PermanentZip = txtPermanentZip.Text;
                string PermanentProvince = txtPermanentProvince.Text;
                string PermanentPostalCode = txtPermanentPostalCode.Text;


                // An empty ID becomes null, which asks the store to insert rather than update.
                if (string.IsNullOrEmpty(editid)) {
                    editid = null;
                }
                
                // The parent entity may be null; the parent client converts with Convert.ToInt32,
                // which gives 0 when the view state key was never set.
                DataTable result = _EntityClass.InsertOrUpdateSubtEntity(editid, ViewState["ParentEntityID"] as int?, Convert.ToInt32(ViewState["ParentClientID"]), BusinessName, CompanyNickName, CCountry, ccState, lifecycleStage, SignedDate, EIN,
                TypeOfEntity, CountryCode, BusinessPhoneNumber, TaxYearEnd, Industry, Notes, AccountNumber,
                Locator, K1Deadline, EstimatedK1Deadline, MailingCountry, MailingAddress1, MailingAddress2, MailingCity, MailingState, MailingProvince, MailingZip, MailingPostalCode, PermanentCountry,
                PermanentAddress1, PermanentAddress2, PermanentCity, PermanentState, PermanentProvince, PermanentZip, PermanentPostalCode, DificultyType, Tag, ClientNameTimesheet);

                // An empty result shows an error toast, but the method carries on to the success
                // check.
                if(result == null || result.Rows.Count == 0)
                {
                    string message = "Something went wrong. Please try again.";
                    string script = $"toastr.error('{message}');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                }


                // RetParam true means the record was saved. Its EntityID is the key for all four
                // child lists, both for a new entity and for an edited one.
                if (result.Rows.Count > 0 && Convert.ToBoolean(result.Rows[0]["RetParam"]))
                {
                    int NewEntityID = Convert.ToInt32(result.Rows[0]["EntityID"]);
                    // Contacts are saved from the repeater controls, while bank, portal and state
                    // rows come from their session lists.
                    SaveContactsFromRepeater(NewEntityID);
                    SaveBankDetailsFromRepeater(NewEntityID);
                    SavePortalDetailsFromRepeater(NewEntityID);
                    SaveStateFromRepeater(NewEntityID);

                    // The parent client ID selects the entity list the user is sent back to.
                    string ClientID = ViewState["ParentClientID"].ToString();
                    string entityid = Request.QueryString["entityid"];

                    string successMessage = string.IsNullOrEmpty(entityid)
                        ? "Entity added successfully."
                        : "Entity information updated successfully.";

                    // The success toast shows first, and the browser moves to the entity list 3000
                    // milliseconds later.
                    string script = $@"
    toastr.success('{successMessage}');
    setTimeout(function () {{
         window.location.href = 'Entity.aspx?clientid={ClientID}';  
    }}, 3000); // wait 3 seconds before redirect
";



                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showMessageAndRedirect", script, true);

                }



            }
            catch (Exception ex)
            {
                // Log the error
                _ErrorLog.InsertErrorlog(ex);

                // Handle error
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// When ticked, copies the mailing address of the nearest parent into the mailing fields:
        /// the parent entity if one is known, otherwise the parent client. Unticking leaves the
        /// fields as they are.
        /// </summary>
        protected void Chk_sameParent_CheckedChanged(object sender, EventArgs e)
        {
            if (Chk_sameParent.Checked)
            {
                // ParentEntityID is null when the breadcrumb trail held only the client, which
                // selects the client address lookup.
                var ds = ViewState["ParentEntityID"] != null
       ? _EntityClass.GetAddressEntityByID(Convert.ToInt32(ViewState["ParentEntityID"]))
       : _EntityClass.GetAddressClientByID(Convert.ToInt32(ViewState["ParentClientID"]));

                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    DataRow row = ds.Tables[0].Rows[0];

                    // Populate textboxes
                    txtMailingAddress1.Text = row["MailingAddress1"].ToString();
                    txtMailingAddress2.Text = row["MailingAddress2"].ToString();
                    txtMailingCity.Text = row["MailingCity"].ToString();
                    txtMailingZip.Text = row["MailingZip"].ToString();
                    // The column is named MailingPostalcode here; DataTable column lookups fall
                    // back to a case-insensitive match, so this still reads a column spelled
                    // MailingPostalCode.
                    txtMailingPostalCode.Text = row["MailingPostalcode"].ToString();
                    txtMailingProvince.Text = row["MailingProvince"].ToString();


                    var MailingCountry = row["MailingCountry"].ToString();
                    if (!string.IsNullOrEmpty(MailingCountry))
                    {
                        var item = ddlMailingCountry.Items.FindByText(MailingCountry);
                        if (item != null)
                        {
                            ddlMailingCountry.ClearSelection();
                            item.Selected = true;
                        }
                    }

                    var MailingState = row["MailingState"].ToString();
                    if (!string.IsNullOrEmpty(MailingState))
                    {
                        var item = ddlMailingState.Items.FindByText(MailingState);
                        if (item != null)
                        {
                            ddlMailingState.ClearSelection();
                            item.Selected = true;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Empties and hides the error panel so nothing from a previous render shows.
        /// </summary>
        public void HideErrors()
        {
            DivError.InnerHtml = string.Empty;
            DivError.Visible = false;
        }
        /// <summary>
        /// Maps stored contact rows to objects. CountryCode is not copied, and IsPrimary must be
        /// convertible to bool, so a null value throws.
        /// </summary>
        private List<ElreDor.Classes.AssociateContact> ConvertDataTableToList(DataTable table)
        {
            List<ElreDor.Classes.AssociateContact> contacts = new List<ElreDor.Classes.AssociateContact>();

            foreach (DataRow row in table.Rows)
            {
                ElreDor.Classes.AssociateContact contact = new ElreDor.Classes.AssociateContact
                {
                    Name = row["Name"].ToString(),
                    PhoneNumber = row["PhoneNumber"].ToString(),
                    Email = row["Email"].ToString(),
                    Notes = row["Notes"].ToString(),
                    IsPrimary = Convert.ToBoolean(row["IsPrimary"])
                };

                contacts.Add(contact);
            }

            return contacts;
        }

        /// <summary>
        /// Maps stored bank rows to objects. A null ID becomes 0, and IsActive defaults to true
        /// when the column is absent or null.
        /// </summary>
        private List<ElreDor.Classes.BankDetail> ConvertDataTableToListBank(DataTable table)
        {
            List<ElreDor.Classes.BankDetail> bankinfo = new List<ElreDor.Classes.BankDetail>();

            foreach (DataRow row in table.Rows)
            {
                // The expiration date is kept as the text the column gives, with no date parsing.
                string expirationDate = row["ExpirationDate"].ToString();
                ElreDor.Classes.BankDetail bankDetail = new ElreDor.Classes.BankDetail
                {
                    ID = row["ID"] != DBNull.Value ? Convert.ToInt32(row["ID"]) : 0,
                    BankName = row["BankName"].ToString(),
                    AccountHolderName = row["AccountHolderName"].ToString(),
                    AccountNumber = row["AccountNumber"].ToString(),
                    CreditDebitCardNumber = row["CreditDebitCardNumber"].ToString(),
                    SWIFTCode = row["SWIFTCode"].ToString(),
                    OtherTransferCode = row["OtherTransferCode"].ToString(),
                    WireRoutingNumber = row["WireRoutingNumber"].ToString(),
                    CVV = row["CVV"].ToString(),
                    Other = row["Other"].ToString(),
                    ExpirationDate = expirationDate,
                    Country = row["Country"].ToString(),
                    ACHRoutingNumber = row["ACHRoutingNumber"].ToString(),
                    AccountType = row["AccountType"].ToString(),
                    BankUserName = row["BankUserName"].ToString(),
                    BankPassword = row["BankPassword"].ToString(),
                    IsActive = row.Table.Columns.Contains("IsActive") && row["IsActive"] != DBNull.Value ? Convert.ToBoolean(row["IsActive"]) : true
                };


                bankinfo.Add(bankDetail);
            }

            return bankinfo;
        }

        /// <summary>
        /// Maps stored portal rows the same way: a null ID becomes 0, and IsActive is true when
        /// missing or null.
        /// </summary>
        private List<ElreDor.Classes.PortalDetail> ConvertDataTableToListPortal(DataTable table)
        {
            List<ElreDor.Classes.PortalDetail> portaldetails = new List<ElreDor.Classes.PortalDetail>();

            foreach (DataRow row in table.Rows)
            {
                ElreDor.Classes.PortalDetail portalDetail = new ElreDor.Classes.PortalDetail
                {
                    ID = row["ID"] != DBNull.Value ? Convert.ToInt32(row["ID"]) : 0,
                    PortalName = row["PortalName"].ToString(),
                    UserName = row["UserName"].ToString(),
                    Password = row["Password"].ToString(),
                    PortalLink = row["PortalLink"].ToString(),
                    IsActive = row.Table.Columns.Contains("IsActive") && row["IsActive"] != DBNull.Value ? Convert.ToBoolean(row["IsActive"]) : true
                };

                portaldetails.Add(portalDetail);
            }

            return portaldetails;
        }

        /// <summary>
        /// Rebuilds one StateForm per stored state. The forms and dates come from the current
        /// tax-form lookup, limited to form names stored for the entity. Unlike
        /// ddlStateForm_SelectedIndexChanged, no working-day adjustment is applied here.
        /// </summary>
        private List<ElreDor.Classes.StateForm> ConvertDataTableToListState(DataTable table)
        {
            string yearEnd = txtYearEnd.Text;
            // The tax month comes from the year-end box, which LoadEntityDataByID fills before
            // calling this; "06/30" gives "06", and an empty box gives "0".
            string taxMonth = !string.IsNullOrEmpty(yearEnd) ? yearEnd.Split('/')[0] : "0";
            List<ElreDor.Classes.StateForm> result = new List<ElreDor.Classes.StateForm>();

            // Rows are grouped by state name, so each state appears once however many of its forms
            // are stored.
            var grouped = table.AsEnumerable().GroupBy(row => row["State"].ToString());

            foreach (var group in grouped)
            {
                ElreDor.Classes.StateForm stateForm = new ElreDor.Classes.StateForm
                {
                    State = group.Key,
                    FormDetails = new List<ElreDor.Classes.FormDetail>()
                };

                // One lookup runs per state. A state whose lookup returns no rows is still added,
                // with no forms.
                DataSet ds = _ClientClass.GetStateWiseTaxForm(group.Key, taxMonth);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        // Only the forms stored for the entity; one removed before the save stays removed.
                        if (!group.Any(stored => stored["FormName"].ToString() == row["FormName"].ToString())) continue;

                        // Null lookup columns become null strings rather than empty ones. Example:
                        // stored forms A and C with lookup rows A, B and C keep A and C, in the
                        // lookup's order.
                        ElreDor.Classes.FormDetail formDetail = new ElreDor.Classes.FormDetail
                        {
                            FormType = row["FormType"] != DBNull.Value ? row["FormType"].ToString() : null,
                            FormName = row["FormName"] != DBNull.Value ? row["FormName"].ToString() : null,
                            DueDates = row["DueDates"] != DBNull.Value ? row["DueDates"].ToString() : null,
                            NewDueDates = row["NewDueDates"] != DBNull.Value ? row["NewDueDates"].ToString() : null,
                            ExtendedMonth = row["ExtendedMonth"] != DBNull.Value ? row["ExtendedMonth"].ToString() : null,
                            ExtensionDueDate = row["ExtensionDueDate"] != DBNull.Value ? row["ExtensionDueDate"].ToString() : null,
                        };

                        stateForm.FormDetails.Add(formDetail);
                    }
                }
                // States are added in the order their first row appears in the stored table.
                result.Add(stateForm);
            }

            return result;
        }

        /// <summary>
        /// Registers a startup call that sets the client step indicator to the given view index.
        /// The key is fixed, so only the first registration in a request is emitted.
        /// </summary>
        private void UpdateWizardSteps(int activeIndex)
        {
            string script = string.Format("updateWizardSteps({0});", activeIndex);
            ClientScript.RegisterStartupScript(this.GetType(), "UpdateWizardSteps", script, true);
        }

    }
}
