/*
 * Imports clients from an uploaded Excel workbook and shows the saved clients in a repeater, with
 * a soft delete for one selected client. On upload, the workbook is checked and saved to disk.
 * ReadClients then orders the first worksheet's rows so that in-sheet parents come before their
 * children, dropping rows whose tax number was already seen. ProcessUploadedFile saves each
 * remaining row as a top-level individual or entity, or as a child under an existing parent, and
 * can add a project and its services. It fills the page fields ErrorMessages and duplicateMessage
 * as it goes. btnUpload_Click reads those fields only after processing returns, to choose between
 * the error toast, the duplicate label and the success toast.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using ElreDor.Classes;
using System.Data;
using System.IO;
using OfficeOpenXml;
using OfficeOpenXml.DataValidation;
using System.Web;
using static System.Net.Mime.MediaTypeNames;

namespace ElreDor
{
    public partial class Clients : System.Web.UI.Page
    {
        /// <summary>
        /// Collects one plain-text message for each row that ProcessUploadedFile skips, either
        /// because its tax number is already saved or because its Parent Name matches no saved
        /// client. btnUpload_Click HTML-encodes each message into a list item, so an empty list
        /// means no row was skipped for these reasons.
        /// </summary>
        public List<string> ErrorMessages { get; private set; } = new List<string>();
        private const string ContactsSessionKey = "Contacts";
        FillControls _FillControls = new FillControls();
        ClientClass _ClientClass = new ClientClass();
        EntityClass _EntityClass = new EntityClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        /// <summary>
        /// Set by the worksheet overload of ReadClients only when the sheet repeats a tax number. A
        /// non-empty value is shown in lblDuplicate and stops the success toast, even if every
        /// other row was saved.
        /// </summary>
        String duplicateMessage = "";

        ProjectClass _ProjectClass = new ProjectClass();
        /// <summary>
        /// Fixed project name that CreateProjectFromClient receives for every project made during
        /// an import.
        /// </summary>
        String projectName = "2025 Tax";

        /// <summary>
        /// Shows the loader on every request, but binds the repeater only on the first load.
        /// Postbacks rebind explicitly after an upload or a delete, and BindRepeater hides the
        /// loader again.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            PageLoaderHelper.ShowPageLoader(this);

            if (!IsPostBack)
            {
                BindRepeater();
            }
        }

        /// <summary>
        /// Loads every client through GetClients and binds the first table of the result. The
        /// loader is hidden only on success; on failure the exception is logged and a generic
        /// toastr error is queued instead.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                DataSet dsClients = _ClientClass.GetClients();
                _FillControls.FillRepeater(Repeater1, dsClients.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string error = "Something went wrong. Please try again.";
                string errormsg = "toastr.error('" + error + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", errormsg, true);
            }
        }

        /// <summary>
        /// Handles the whole import: validate, save to disk, process, rebind, then report. Each
        /// sheet row is written to the database on its own, so rows saved before a skip or an
        /// exception stay saved.
        /// </summary>
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            if (fileUpload.HasFile)
            {
                // Checks the posted file's name and byte length with GenericHelper before anything
                // is written to disk; a rejected file ends the request with an error toast.
                if (!GenericHelper.IsAllowedFile(fileUpload.PostedFile.FileName, fileUpload.PostedFile.ContentLength))
                {
                    GenericHelper.ShowToastrMessage(this, GenericHelper.FileValidationError, "error");
                    return;
                }
                try
                {
                    // Save the file for processing
                    string fileName = Path.GetFileName(fileUpload.PostedFile.FileName);
                    // Path.GetFileName keeps only the last segment of the name the browser sent,
                    // so the file always lands directly in the ExcelUploads folder under its own
                    // name.
                    string filePath = Server.MapPath("~/ExcelUploads/") + fileName;
                    fileUpload.SaveAs(filePath);

                    // Process the uploaded file (e.g., read rows, validate, and save to database)
                    ProcessUploadedFile(filePath);

                    // Check if errors were collected during processing
                    if (ErrorMessages.Any())
                    {
                        // Create a custom toastr error message
                        string errorMsg = "<strong>Duplicate Records Found:</strong><ul>" +
                                          string.Join("", ErrorMessages.Select(msg => "<li>" + HttpUtility.HtmlEncode(msg) + "</li>")) +
                                          "</ul>";


                        // Show the error in the toastr
                        var safeMsg = HttpUtility.JavaScriptStringEncode(errorMsg);
                        GenericHelper.ShowToastrMessage(this, errorMsg, "error");
                    }

                    // Rebinds before choosing a message so the repeater also shows rows that were
                    // saved before others were skipped.
                    BindRepeater();
                    // Repeated tax numbers inside the sheet take precedence: the label is shown
                    // and no success toast follows. Skipped-row errors and the duplicate label can
                    // appear together, but the success toast needs both to be empty.
                    if (!string.IsNullOrEmpty(duplicateMessage))
                    {
                        lblDuplicate.Text = duplicateMessage;
                        dvDuplicate.Visible = true;
                    }
                    else if (!ErrorMessages.Any())
                    {
                        // Display success message
                        string successMessage = "The client has been added successfully.";
                        // The message is placed inside a single-quoted JavaScript string as it
                        // stands, so it must not contain a quote.
                        string script = @"
                            toastr.success('" + successMessage + @"');";

                        // Register the script to show the message
                        ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", script, true);
                    }


                }
                catch (Exception ex)
                {
                    // Reached by any failure in saving, reading or importing. This includes a
                    // missing header column from GetColumnIndex, an empty workbook, or a
                    // non-numeric ID parse. The user sees only the generic message; the detail
                    // goes to the error log.
                    _ErrorLog.InsertErrorlog(ex);
                    string error = "Something went wrong. Please try again.";
                    string errormsg = "toastr.error('" + error + "');";
                    ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", errormsg, true);
                }
            }
            else
            {
                // Reached when the postback carries no file or an empty one.
                string error = "No file selected.";
                string errormsg = "toastr.error('" + error + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", errormsg, true);
            }
        }

        /// <summary>
        /// Soft-deletes the client whose ID the page placed in hfSelectedID, together with its
        /// children, recording the current session user's name. An empty hidden field does nothing,
        /// and a non-numeric one makes Convert.ToInt32 throw.
        /// </summary>
        protected void btnConfirmDelete_Click(object sender, EventArgs e)
        {
            string ClientID = hfSelectedID.Value;
            if (!string.IsNullOrEmpty(ClientID))
            {
                DataTable dt = _ClientClass.SoftDeleteClientAndChildren(Convert.ToInt32(ClientID), SessionState._User.UserName);
                BindRepeater();
            }
        }

        /// <summary>
        /// Saves the sheet's clients one row at a time, in the order the worksheet overload of
        /// ReadClients returns. Because of that order, a parent row in the same sheet is inserted
        /// before its children, so the children's parent lookups can find it. The row's record type
        /// and whether Parent Name is empty pick one of four branches. A skipped row is reported in
        /// ErrorMessages and the loop moves on.
        /// </summary>
        private void ProcessUploadedFile(string filePath)
        {
            // Must be set before the ExcelPackage is constructed.
            ExcelPackage.LicenseContext = LicenseContext.Commercial; // Set the license context for EPPlus

            using (var package = new ExcelPackage(new FileInfo(filePath)))
            {
                // Only the first worksheet is read; a workbook with none makes First() throw,
                // which btnUpload_Click catches.
                ExcelWorksheet clientSheet = package.Workbook.Worksheets.First();
                // 1. Read all client rows from the sheet
                List<ReadClient> clients = ReadClients(clientSheet);

                // Each row does its own lookups and inserts, so a skip via continue affects only
                // that row, while an exception ends the loop with earlier rows already saved.
                foreach (var client in clients)
                {
                    string countryCode = "";
                    // Looks up the row's Country of Citizenship and passes the Name column of the
                    // first returned row as the countryCode argument; with no match, an empty
                    // string is passed.
                    DataTable dt = _CommonClass.GetCountryCodeByName(client.CountryOfCitizenship).Tables[0];
                    if (dt.Rows.Count > 0)
                    {
                        countryCode = dt.Rows[0]["Name"].ToString();
                    }

                    // Insert Top-Level Individual Clients
                    if (client.RecordType.ToLower() == "individual" && string.IsNullOrEmpty(client.ParentName))
                    {
                        bool taxNumberExists;

                        // The duplicate test runs against saved data. If the lookup returns no
                        // table or no row, the client is treated as new and inserted.
                        DataSet duplicateCheckTax = _ClientClass.CheckTaxNumberExists(client.Number);

                        if (duplicateCheckTax.Tables.Count > 0 && duplicateCheckTax.Tables[0].Rows.Count > 0)
                        {
                            DataRow drTax = duplicateCheckTax.Tables[0].Rows[0];
                            // The Exists value goes through ToString before Convert.ToBoolean,
                            // which accepts only "True" or "False" text in any case. Any other
                            // text throws FormatException.
                            taxNumberExists = Convert.ToBoolean(drTax["Exists"].ToString());

                            if (taxNumberExists)
                            {
                                // The row is skipped entirely: no client, project or services are
                                // created for it.
                                ErrorMessages.Add($"{client.FirstName} {client.LastName} ({client.RecordType.ToLower()}) with Tax Number ({client.Number}) already exists in the system.");
                                continue;
                            }
                        }

                        // Every address and contact value comes from the row. The empty strings
                        // and nulls fill arguments for which the sheet has no column.
                        DataTable dt1 = _ClientClass.InsertOrUpdateClient(null, client.FirstName, client.LastName, client.CountryOfCitizenship, client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.TypeOfTaxNumber, client.Number, countryCode, client.Phone, client.DateOfBirth, client.Email, client.Notes, "", "", client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState, client.MailingProvince, client.MailingZipCode, client.MailingPostalCode, client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState, client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, null, client.Tags);

                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            // The new client's ID is read from the first returned row; int.Parse
                            // throws if the ClientID is missing or empty.
                            string clientId = dt1.Rows[0]["ClientID"]?.ToString();
                            int ClientId = int.Parse(clientId);

                            // A project is made only when the row names a Location. Services are
                            // added only when the project insert returns a row with a Project_id.
                            if (!string.IsNullOrEmpty(client.Location))
                            {
                                // Insert Project Record
                                DataTable dt2 = CreateProjectFromClient(client, ClientId, projectName);
                                if (dt2 != null && dt2.Rows.Count > 0)
                                {
                                    int projectId = Convert.ToInt32(dt2.Rows[0]["Project_id"]?.ToString());
                                    InsertServicesFromClient(client, projectId);
                                }
                            }
                        }
                    }
                    // Handle Entity with no parent
                    else if (client.RecordType.ToLower() == "entity" && string.IsNullOrEmpty(client.ParentName))
                    {
                        bool taxNumberExists;

                        // 1. Check if Tax Number Exists
                        DataSet duplicateCheckTax = _ClientClass.CheckTaxNumberExists(client.Number);

                        // Same duplicate rule as for top-level individuals, with the business name
                        // in the message.
                        if (duplicateCheckTax.Tables.Count > 0 && duplicateCheckTax.Tables[0].Rows.Count > 0)
                        {
                            DataRow drTax = duplicateCheckTax.Tables[0].Rows[0];
                            taxNumberExists = Convert.ToBoolean(drTax["Exists"].ToString());

                            if (taxNumberExists)
                            {
                                ErrorMessages.Add($"{client.BusinessName} ({client.RecordType.ToLower()}) with Tax Number ({client.Number}) already exists in the system.");
                                continue;
                            }
                        }

                        // Insert Entity if No Parent Exists
                        DataTable dt3 = _ClientClass.InsertOrUpdateClientEntity(null, client.BusinessName, client.CompanyNickName, client.CountryOfCitizenship, client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.Number, client.TypeOfEntity, countryCode, client.BusinessPhoneNumber, client.TaxYearEnd, client.Industry, client.Notes, "", "", null, null, client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState, client.MailingProvince, client.MailingZipCode, client.MailingPostalCode, client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState, client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, " ", " ", null, client.Tags);

                        // A top-level entity is saved with InsertOrUpdateClientEntity. From here
                        // on, the project and services follow the same rules as for a top-level
                        // individual.
                        if (dt3 != null && dt3.Rows.Count > 0)
                        {
                            string clientId = dt3.Rows[0]["ClientID"]?.ToString();
                            int ClientId = int.Parse(clientId);


                            if (!string.IsNullOrEmpty(client.Location))
                            {
                                // 3. Insert Project Record
                                DataTable dt4 = CreateProjectFromClient(client, ClientId, projectName);
                                if (dt4 != null && dt4.Rows.Count > 0)
                                {
                                    int projectId = Convert.ToInt32(dt4.Rows[0]["Project_id"]?.ToString());
                                    InsertServicesFromClient(client, projectId);
                                }
                            }
                        }

                    }
                    // Insert Child Clients (Dependent on Parent)
                    else
                    {
                        // Handle Individual with parent
                        if (client.RecordType.ToLower() == "individual" && !string.IsNullOrEmpty(client.ParentName))
                        {
                            // Both lookups run before anything is checked. CheckParentClientExists
                            // supplies the parent ID and display name used for the project, while
                            // GetParentClientInfo below supplies the IDs used for the child record
                            // itself.
                            DataSet dsCheck = _ClientClass.CheckParentClientExists(client.ParentName);
                            DataSet duplicateCheckTax = _ClientClass.CheckTaxNumberExists(client.Number);

                            int parentId = 0;
                            bool taxNumberExists = false;
                            string parentName = "";

                            // The block is entered when either lookup returns a row, and it then
                            // reads row 0 of both result sets, so both must return a row whenever
                            // either does. parentId and parentName stay 0 and "" when neither
                            // returns one.
                            if ((duplicateCheckTax.Tables.Count > 0 && duplicateCheckTax.Tables[0].Rows.Count > 0) ||
                                (dsCheck.Tables.Count > 0 && dsCheck.Tables[0].Rows.Count > 0))
                            {
                                DataRow drTax = duplicateCheckTax.Tables[0].Rows[0];
                                DataRow dr = dsCheck.Tables[0].Rows[0];

                                taxNumberExists = Convert.ToBoolean(drTax["Exists"].ToString());
                                bool parentExists = Convert.ToBoolean(dr["Exists"].ToString());

                                parentId = Convert.ToInt32(dr["ClientID"].ToString());
                                parentName = dr["ParentDisplayName"].ToString();

                                if (taxNumberExists)
                                {
                                    ErrorMessages.Add($"{client.FirstName} {client.LastName} ({client.RecordType.ToLower()}) with Tax Number ({client.Number}) already exists in the system.");
                                    continue;
                                }
                            }

                            // clientClientID stays 0 when GetParentClientInfo returns no row,
                            // which leads to the "does not exist" skip below.
                            int clientClientID = 0;
                            int? entityID = 0;
                            DataSet dsSearch = _ClientClass.GetParentClientInfo(client.ParentName);
                            if (dsSearch.Tables.Count > 0 && dsSearch.Tables[0].Rows.Count > 0)
                            {
                                DataRow drS = dsSearch.Tables[0].Rows[0];
                                clientClientID = Convert.ToInt32(drS["ClientID"].ToString());

                                // A missing or zero ParentEntityID is passed on as null rather than as an
                                // ID.
                                if (drS["ParentEntityID"] == DBNull.Value || Convert.ToInt64(drS["ParentEntityID"]) == 0)
                                {
                                    entityID = null;
                                }
                                else
                                {
                                    entityID = Convert.ToInt32(drS["ParentEntityID"]);
                                }
                            }
                            // A ClientID of zero, or no row, from the lookup means the Parent Name
                            // matched no saved client. The row is skipped with a message.
                            if (clientClientID == 0)
                            {
                                ErrorMessages.Add($"Parent Name '{client.ParentName}' does not exist in the system.");
                                continue;
                            }

                            // Links the new individual to the parent through entityID and
                            // clientClientID. The argument order differs from
                            // InsertOrUpdateClient: countryCode comes before client.Number here.
                            DataTable dtEntityInd = _EntityClass.InsertOrUpdateEntityIndividual(null, entityID, clientClientID, client.FirstName, client.LastName, client.CountryOfCitizenship,
                            client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.TypeOfTaxNumber, countryCode,
                            client.Number, client.Phone, client.DateOfBirth, client.Email, client.Notes, "", "",
                            client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState,
                            client.MailingProvince, client.MailingZipCode, client.MailingPostalCode,
                            client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState,
                            client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, null, client.Tags);

                            if (dtEntityInd != null && dtEntityInd.Rows.Count > 0)
                            {
                                // This branch only handles individuals, so the name is always
                                // "First Last" trimmed. For First "Ana" and an empty Last it is
                                // "Ana".
                                string BusinessName = client.RecordType.Equals("Individual", StringComparison.OrdinalIgnoreCase) ? $"{client.FirstName} {client.LastName}".Trim() : client.BusinessName?.Trim();
                                // The returned EntityID identifies the new child record and
                                // becomes the entityId argument of the project, not its clientId.
                                string entityId = dtEntityInd.Rows[0]["EntityID"]?.ToString();
                                int ClientId = int.Parse(entityId);




                                // The child's project is filed under parentId, with the child's
                                // own name as its entity. IsChildRecord makes
                                // CreateProjectFromClient use the parent's display name as the
                                // project's BusinessName.
                                if (!string.IsNullOrEmpty(client.Location))
                                {
                                    // 3. Insert Project Record

                                    DataTable dt2 = CreateProjectFromClient(client, parentId, projectName, BusinessName, ClientId, IsChildRecord: true, ClientParaentname: parentName);
                                    if (dt2 != null && dt2.Rows.Count > 0)
                                    {
                                        int projectId = Convert.ToInt32(dt2.Rows[0]["Project_id"]?.ToString());
                                        InsertServicesFromClient(client, projectId);
                                    }
                                }
                            }
                        }
                        // Handle Entity with parent
                        else if (client.RecordType.ToLower() == "entity" && !string.IsNullOrEmpty(client.ParentName))
                        {
                            // Same lookups as for a child individual, with the same split between
                            // project IDs and record IDs.
                            DataSet dsCheck = _ClientClass.CheckParentClientExists(client.ParentName);
                            DataSet duplicateCheckTax = _ClientClass.CheckTaxNumberExists(client.Number);

                            int parentId = 0;
                            bool taxNumberExists;
                            string parentName = "";
                            // Here the block is entered only when the tax lookup returns a row.
                            // The parent row is read from dsCheck only then, so when the tax
                            // lookup is empty the project later receives parentId 0 and an empty
                            // parent name.
                            if (duplicateCheckTax.Tables.Count > 0 && duplicateCheckTax.Tables[0].Rows.Count > 0)
                            {
                                DataRow drTax = duplicateCheckTax.Tables[0].Rows[0];
                                DataRow dr = dsCheck.Tables[0].Rows[0];

                                taxNumberExists = Convert.ToBoolean(drTax["Exists"].ToString());

                                parentId = Convert.ToInt32(dr["ClientID"].ToString());
                                parentName = dr["ParentDisplayName"].ToString();
                                if (taxNumberExists)
                                {
                                    ErrorMessages.Add($"{client.BusinessName} ({client.RecordType.ToLower()}) with Tax Number ({client.Number}) already exists in the system.");
                                    continue;
                                }
                            }

                            int clientClientID = 0;
                            int? entityID = 0;
                            DataSet dsSearch = _ClientClass.GetParentClientInfo(client.ParentName);
                            if (dsSearch.Tables.Count > 0 && dsSearch.Tables[0].Rows.Count > 0)
                            {
                                DataRow drS = dsSearch.Tables[0].Rows[0];
                                clientClientID = Convert.ToInt32(drS["ClientID"].ToString());
                                if (drS["ParentEntityID"] == DBNull.Value || Convert.ToInt64(drS["ParentEntityID"]) == 0)
                                {
                                    entityID = null;
                                }
                                else
                                {
                                    entityID = Convert.ToInt32(drS["ParentEntityID"]);
                                }
                            }


                            // The else branch gives the same effect as the continue in the
                            // individual branch: an unknown parent saves nothing for the row.
                            if (clientClientID == 0)
                            {
                                ErrorMessages.Add($"Parent Name '{client.ParentName}' does not exist in the system.");
                            }
                            else
                            {
                                DataTable dtEntitySub = _EntityClass.InsertOrUpdateSubtEntity(null, entityID, clientClientID, client.BusinessName, client.CompanyNickName, client.CountryOfCitizenship,
                                client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.Number, client.TypeOfEntity, countryCode,
                                client.BusinessPhoneNumber, client.TaxYearEnd, client.Industry, client.Notes, "", client.Notes, null, null,
                                client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState,
                                client.MailingProvince, client.MailingZipCode, client.MailingPostalCode,
                                client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState,
                                client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, null, client.Tags);

                                if (dtEntitySub != null && dtEntitySub.Rows.Count > 0)
                                {

                                    // Only entities reach this branch, so the name is the trimmed
                                    // Business Name.
                                    string BusinessName = client.RecordType.Equals("Individual", StringComparison.OrdinalIgnoreCase) ? $"{client.FirstName} {client.LastName}".Trim() : client.BusinessName?.Trim();
                                    string entityId = dtEntitySub.Rows[0]["EntityID"]?.ToString();
                                    int ClientId = int.Parse(entityId);


                                    // Same project and service rules as for a child individual.
                                    if (!string.IsNullOrEmpty(client.Location))
                                    {
                                        // 3. Insert Project Record

                                        DataTable dt2 = CreateProjectFromClient(client, parentId, projectName, BusinessName, ClientId, IsChildRecord: true, ClientParaentname: parentName);
                                        if (dt2 != null && dt2.Rows.Count > 0)
                                        {
                                            int projectId = Convert.ToInt32(dt2.Rows[0]["Project_id"]?.ToString());
                                            InsertServicesFromClient(client, projectId);
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the worksheet in two passes. Row 1 holds headers and data runs from row 2 to the
        /// sheet's last used row. The first pass builds a name index and a parent-to-children
        /// graph, then a depth-first walk puts parents before their descendants. The second pass
        /// builds a ReadClient per row in that order, dropping rows whose record type is neither
        /// Entity nor Individual and rows whose tax number repeats an earlier one. A sheet with no
        /// cells has no Dimension, so this throws.
        /// </summary>
        private List<ReadClient> ReadClients(ExcelWorksheet clientSheet)
        {
            List<ReadClient> clients = new List<ReadClient>();
            // Holds lowercased tax numbers across both record types, so an entity and an
            // individual with the same Number also count as duplicates of each other.
            HashSet<string> uniqueRecords = new HashSet<string>();
            List<string> duplicateRecords = new List<string>();
            // Define the range where the data is seeded
            int rowCount = clientSheet.Dimension.Rows;

            // Maps each row's display-name key to its row number and raw Parent Name text; lookups
            // ignore case.
            var nameToRowMap = new Dictionary<string, (int rowIndex, string parentName)>(StringComparer.OrdinalIgnoreCase);
            // Maps a Parent Name, exactly as typed in the sheet but compared without case, to the
            // keys of the rows that name it. "acme llc" and "Acme LLC" therefore share one entry.
            var dependencyGraph = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            // Despite its name, this set holds the keys of rows that have a non-empty Parent Name,
            // that is the children.
            var allParents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 1. Read all rows first
            for (int row1 = 2; row1 <= rowCount; row1++)
            {
                // Each GetColumnIndex call rescans the header row, so this pass costs rows times
                // columns per field read.
                string parentName = clientSheet.Cells[row1, GetColumnIndex(clientSheet, "Parent Name")].Text.Trim();
                string recordType = clientSheet.Cells[row1, GetColumnIndex(clientSheet, "Record Type")].Text.Trim();

                string key = GetClientKey(clientSheet, row1, recordType);

                // The key is the display name that the Parent Name column refers to: "First Last"
                // for individuals and Business Name for every other type, matched
                // case-insensitively. When two rows share a name, the later row is kept under its
                // row number as well, so both are read and Parent Name refers to the first.
                if (nameToRowMap.ContainsKey(key))
                    key += "#" + row1;
                // For example, if rows 3 and 7 are both "Acme", they are stored as "Acme" and
                // "Acme#7". No Parent Name can match the suffixed key, so the later row is never
                // treated as anyone's parent.
                nameToRowMap[key] = (row1, parentName);

                // Rows without a Parent Name add nothing to the graph, and they are found as
                // top-level keys below.
                if (!string.IsNullOrEmpty(parentName))
                {
                    if (!dependencyGraph.ContainsKey(parentName))
                        dependencyGraph[parentName] = new List<string>();

                    dependencyGraph[parentName].Add(key);
                    allParents.Add(key);
                }
            }

            // 3. Top-level clients: have no parent
            HashSet<string> allClientNames = new HashSet<string>(nameToRowMap.Keys, StringComparer.OrdinalIgnoreCase);
            // Top-level rows are the keys that never appear as a child under any Parent Name, and
            // children whose Parent Name is not in the sheet (their parent is looked up among the
            // saved clients). They stay in sheet row order, so unrelated clients are saved in the
            // order the sheet lists them.
            List<string> topLevelClients = allClientNames.Where(n => !allParents.Contains(n) || !nameToRowMap.ContainsKey(nameToRowMap[n].parentName)).OrderBy(n => nameToRowMap[n].rowIndex).ToList();

            // 4. Topological sort (DFS)
            List<string> sortedKeys = new List<string>();
            // Marks keys already emitted so each row is output once. It also stops the walk if
            // Parent Names form a loop; rows whose loop never reaches a top-level key are not
            // visited and so are not returned at all.
            HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Post-order walk that appends a key after all of its children. For A parent of B and
            // B parent of C, the list becomes C, B, A, and the reversal below gives A, B, C. The
            // reversal also flips sibling and top-level order, so rows X at row 2 and Y at row 3
            // with no children come out as Y, X.
            void Visit(string key)
            {
                if (visited.Contains(key)) return;
                visited.Add(key);

                if (dependencyGraph.TryGetValue(key, out var children))
                {
                    foreach (var child in children)
                        Visit(child);
                }

                if (nameToRowMap.ContainsKey(key)) // Optional safeguard
                    sortedKeys.Add(key);
            }

            foreach (var name in topLevelClients)
                Visit(name);

            sortedKeys.Reverse(); // Final topological order

            // Turns the ordered keys back into row numbers and Parent Names for the second pass.
            var sorted = sortedKeys
                .Select(k => nameToRowMap[k])
                .ToList();

            // 5. Start reading rows in sorted parent-child order
            foreach (var (row, parentName) in sorted)
            {

                // The second pass rereads the cells it needs for the duplicate check from the
                // sorted row number.
                string recordType = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Record Type")].Text.Trim();
                string businessName = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Business Name")].Text.Trim();
                string fname = clientSheet.Cells[row, GetColumnIndex(clientSheet, "First Name")].Text.Trim();
                string lname = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Last Name")].Text.Trim();
                string taxNumber = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Number")].Text.Trim();

                string key;
                string duplicateInfo;

                // Both record types are keyed on the lowercased tax number. Any other record type
                // is dropped here with no message. An empty Number is a key like any other: a
                // second row with a blank Number is reported as a duplicate.
                if (recordType.Equals("Entity", StringComparison.OrdinalIgnoreCase))
                {
                    key = taxNumber.ToLower();
                    // Names and numbers are HTML-encoded because lblDuplicate renders its text as
                    // markup, and each entry starts with its own line break.
                    duplicateInfo = $"<br/>Business Name: {HttpUtility.HtmlEncode(businessName)} ({HttpUtility.HtmlEncode(taxNumber)})";
                }
                else if (recordType.Equals("Individual", StringComparison.OrdinalIgnoreCase))
                {
                    key = taxNumber.ToLower();
                    duplicateInfo = $"<br/>Name: {HttpUtility.HtmlEncode(fname)} {HttpUtility.HtmlEncode(lname)} ({HttpUtility.HtmlEncode(taxNumber)})";
                }
                else
                {
                    continue;
                }

                // "Earlier" means earlier in the parent-first order, not in the sheet. Only the
                // first row with a given number is kept; later ones go into the duplicate message.
                if (uniqueRecords.Contains(key))
                {
                    duplicateRecords.Add(duplicateInfo);
                    continue; // skip duplicate
                }

                uniqueRecords.Add(key);
                // Every header named here must exist, or GetColumnIndex throws. Because
                // ReadClients finishes before ProcessUploadedFile inserts anything, a missing
                // column fails the whole upload with no rows saved.
                ReadClient client = new ReadClient
                {
                    RecordType = recordType,
                    ParentName = parentName,
                    FirstName = fname,
                    LastName = lname,
                    BusinessName = businessName,
                    CompanyNickName = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Company NickName")].Text.Trim(),
                    Industry = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Industry")].Text.Trim(),
                    CountryOfCitizenship = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Country of Citizenship")].Text.Trim(),
                    StateofHeadquarter = clientSheet.Cells[row, GetColumnIndex(clientSheet, "State of Headquarter")].Text.Trim(),
                    LifecycleStage = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Lifecycle Stage")].Text.Trim(),
                    SignedDate = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Signed Date")].Text.Trim(),
                    TypeOfTaxNumber = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Type of TaxNumber")].Text.Trim(),
                    Number = taxNumber,
                    TypeOfEntity = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Type Of Entity")].Text.Trim(),
                    TaxYearEnd = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Tax Year End")].Text.Trim(),
                    BusinessPhoneNumber = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Business Phone Number")].Text.Trim(),
                    Phone = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Phone")].Text.Trim(),
                    DateOfBirth = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Date of Birth")].Text.Trim(),
                    Email = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Email")].Text.Trim(),
                    Notes = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Notes")].Text.Trim(),
                    MailingCountry = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing Country")].Text.Trim(),
                    MailingAddress1 = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing Address 1")].Text.Trim(),
                    MailingAddress2 = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing Address 2")].Text.Trim(),
                    MailingCity = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing City")].Text.Trim(),
                    MailingState = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing State")].Text.Trim(),
                    MailingProvince = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing Province")].Text.Trim(),
                    MailingZipCode = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing Zip Code")].Text.Trim(),
                    MailingPostalCode = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Mailing Postal Code")].Text.Trim(),
                    PermanentAddressSame = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent address is the same")].Text.Trim(),
                    Location = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Location")].Text.Trim(),
                    Lead = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Lead")].Text.Trim(),
                    LeadDeadline = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Deadline")].Text.Trim(),
                    CoLead = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Co-Lead")].Text.Trim(),
                    CoLeadDeadline = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Co-Lead Deadline")].Text.Trim(),
                    Tier1 = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Tier1")].Text.Trim(),
                    Tier2 = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Tier2")].Text.Trim(),
                    Tier3 = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Tier3")].Text.Trim(),
                    FederalTax = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Federal Tax")].Text.Trim(),
                    TaxCompliance = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Tax Compliance")].Text.Trim(),
                    AdvisoryServices = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Advisory Services")].Text.Trim(),
                    Bookkeeping = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Bookkeeping")].Text.Trim(),
                    AdministrativeTasksNonChg = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Administrative Tasks (NonChg)")].Text.Trim(),
                    Tags = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Client TAG")].Text.Trim(),
                };

                // A value of "yes", in any case, copies all eight mailing fields. Otherwise the
                // Permanent columns are read, and their headers need two spaces after "Permanent",
                // since GetColumnIndex trims only the ends. Those columns are required only when
                // some row is not "yes".
                if (client.PermanentAddressSame.ToLower() == "yes")
                {
                    client.PermanentCountry = client.MailingCountry;
                    client.PermanentAddress1 = client.MailingAddress1;
                    client.PermanentAddress2 = client.MailingAddress2;
                    client.PermanentCity = client.MailingCity;
                    client.PermanentState = client.MailingState;
                    client.PermanentProvince = client.MailingProvince;
                    client.PermanentZipCode = client.MailingZipCode;
                    client.PermanentPostalCode = client.MailingPostalCode;
                }
                else
                {
                    client.PermanentCountry = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  Country")].Text.Trim();
                    client.PermanentAddress1 = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  Address 1")].Text.Trim();
                    client.PermanentAddress2 = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  Address 2")].Text.Trim();
                    client.PermanentCity = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  City")].Text.Trim();
                    client.PermanentState = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  State")].Text.Trim();
                    client.PermanentProvince = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  Province")].Text.Trim();
                    client.PermanentZipCode = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  Zip Code")].Text.Trim();
                    client.PermanentPostalCode = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Permanent  Postal Code")].Text.Trim();
                }

                clients.Add(client); // Add the client to the list
            }
            // Joins the collected fragments after a fixed heading for display in lblDuplicate;
            // when nothing repeated, the field keeps its earlier value.
            if (duplicateRecords.Any())
            {
                duplicateMessage = "Duplicates SSN/EIN :\n" + string.Join(" ", duplicateRecords);
            }


            return clients;
        }

        /// <summary>
        /// Builds the name that Parent Name cells refer to. For an individual, First "Ana" and Last
        /// "Ruiz" give "Ana Ruiz", and a blank Last gives just "Ana". Every other record type uses
        /// Business Name, so several blank business names share the key "" until the row suffix
        /// separates them.
        /// </summary>
        private string GetClientKey(ExcelWorksheet sheet, int row, string recordType)
        {
            if (recordType.Equals("Individual", StringComparison.OrdinalIgnoreCase))
            {
                string fname = sheet.Cells[row, GetColumnIndex(sheet, "First Name")].Text.Trim();
                string lname = sheet.Cells[row, GetColumnIndex(sheet, "Last Name")].Text.Trim();
                return $"{fname} {lname}".Trim();
            }
            else
            {
                string businessName = sheet.Cells[row, GetColumnIndex(sheet, "Business Name")].Text.Trim();
                return businessName;
            }
        }

        /// <summary>
        /// DataTable overload with the same parent-first ordering, reading named columns instead of
        /// headers, and with several differences. A repeated name key replaces the earlier row.
        /// Only rows with an empty ParentName start the walk, so a child whose parent is not in the
        /// table is never returned. Every record type is kept, repeated tax numbers are dropped
        /// with no message, and Tags is not read.
        /// </summary>
        private List<ReadClient> ReadClients(DataTable clientTable)
        {

            List<ReadClient> clients = new List<ReadClient>();
            HashSet<string> uniqueRecords = new HashSet<string>();
            List<string> duplicateRecords = new List<string>();

            var nameToRowMap = new Dictionary<string, (DataRow row, string parentName)>(StringComparer.OrdinalIgnoreCase);
            var dependencyGraph = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            var allParents = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // 1. Read all rows first
            foreach (DataRow row in clientTable.Rows)
            {
                string parentName = row["ParentName"].ToString().Trim();
                string recordType = row["RecordType"].ToString().Trim();

                string key = GetClientKey(row, recordType);

                nameToRowMap[key] = (row, parentName);

                if (!string.IsNullOrEmpty(parentName))
                {
                    if (!dependencyGraph.ContainsKey(parentName))
                        dependencyGraph[parentName] = new List<string>();

                    dependencyGraph[parentName].Add(key);
                    allParents.Add(key);
                }
            }


            // 3. Top-level clients: have no parent
            HashSet<string> allClientNames = new HashSet<string>(nameToRowMap.Keys, StringComparer.OrdinalIgnoreCase);
            // Ordering by a constant keeps the set's enumeration order, because OrderBy is a
            // stable sort.
            List<string> topLevelClients = allClientNames.Except(allParents).OrderBy(n => 1).ToList();

            // 4. Topological sort (DFS)
            List<string> sortedKeys = new List<string>();
            HashSet<string> visited = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            void Visit(string key)
            {
                if (visited.Contains(key)) return;
                visited.Add(key);

                if (dependencyGraph.TryGetValue(key, out var children))
                {
                    foreach (var child in children)
                        Visit(child);
                }

                // All keys reaching here come from nameToRowMap, so the later lookup by key always
                // succeeds.
                sortedKeys.Add(key);
            }

            foreach (var name in topLevelClients)
                Visit(name);

            sortedKeys.Reverse(); // Final topological order

            // 5. Start reading rows in sorted parent-child order
            foreach (var (row, parentName) in sortedKeys.Select(k => nameToRowMap[k]))
            {
                string recordType = row["RecordType"].ToString().Trim();
                string taxNumber = row["TaxNumber"].ToString().Trim();
                // The duplicate key is the lowercased tax number for every record type, including
                // blank numbers.
                string key = taxNumber.ToLower();

                if (!uniqueRecords.Contains(key))
                {
                    uniqueRecords.Add(key);
                    ReadClient client = new ReadClient
                    {
                        RecordType = recordType,
                        ParentName = parentName,
                        FirstName = row["FirstName"].ToString().Trim(),
                        LastName = row["LastName"].ToString().Trim(),
                        BusinessName = row["BusinessName"].ToString().Trim(),
                        CompanyNickName = row["CompanyNickName"].ToString().Trim(),
                        Industry = row["Industry"].ToString().Trim(),
                        CountryOfCitizenship = row["CountryOfCitizenship"].ToString().Trim(),
                        StateofHeadquarter = row["StateOfHeadquarter"].ToString().Trim(),
                        LifecycleStage = row["LifecycleStage"].ToString().Trim(),
                        SignedDate = row["SignedDate"].ToString().Trim(),
                        TypeOfTaxNumber = row["TypeOfTaxNumber"].ToString().Trim(),
                        Number = taxNumber,
                        TypeOfEntity = row["TypeOfEntity"].ToString().Trim(),
                        TaxYearEnd = row["TaxYearEnd"].ToString().Trim(),
                        BusinessPhoneNumber = row["BusinessPhoneNumber"].ToString().Trim(),
                        Phone = row["Phone"].ToString().Trim(),
                        DateOfBirth = row["DateOfBirth"].ToString().Trim(),
                        Email = row["Email"].ToString().Trim(),
                        Notes = row["Notes"].ToString().Trim(),
                        MailingCountry = row["MailingCountry"].ToString().Trim(),
                        MailingAddress1 = row["MailingAddress1"].ToString().Trim(),
                        MailingAddress2 = row["MailingAddress2"].ToString().Trim(),
                        MailingCity = row["MailingCity"].ToString().Trim(),
                        MailingState = row["MailingState"].ToString().Trim(),
                        MailingProvince = row["MailingProvince"].ToString().Trim(),
                        MailingZipCode = row["MailingZipCode"].ToString().Trim(),
                        MailingPostalCode = row["MailingPostalCode"].ToString().Trim(),
                        PermanentAddressSame = row["PermanentAddressIsTheSame"].ToString().Trim(),
                        PermanentCountry = row["PermanentCountry"].ToString().Trim(),
                        PermanentAddress1 = row["PermanentAddress1"].ToString().Trim(),
                        PermanentAddress2 = row["PermanentAddress2"].ToString().Trim(),
                        PermanentCity = row["PermanentCity"].ToString().Trim(),
                        PermanentState = row["PermanentState"].ToString().Trim(),
                        PermanentProvince = row["PermanentProvince"].ToString().Trim(),
                        PermanentZipCode = row["PermanentZipCode"].ToString().Trim(),
                        PermanentPostalCode = row["PermanentPostalCode"].ToString().Trim(),
                        Location = row["Location"].ToString().Trim(),
                        Lead = row["Lead"].ToString().Trim(),
                        LeadDeadline = row["Deadline"].ToString().Trim(),
                        CoLead = row["CoLead"].ToString().Trim(),
                        CoLeadDeadline = row["CoLeadDeadline"].ToString().Trim(),
                        Tier1 = row["Tier1"].ToString().Trim(),
                        Tier2 = row["Tier2"].ToString().Trim(),
                        Tier3 = row["Tier3"].ToString().Trim(),
                        FederalTax = row["FederalTax"].ToString().Trim(),
                        TaxCompliance = row["TaxCompliance"].ToString().Trim(),
                        AdvisoryServices = row["AdvisoryServices"].ToString().Trim(),
                        Bookkeeping = row["Bookkeeping"].ToString().Trim(),
                        AdministrativeTasksNonChg = row["AdministrativeTasksNonChg"].ToString().Trim()
                    };
                    clients.Add(client);
                }
            }


            return clients;
        }

        /// <summary>
        /// Same naming rule as the worksheet overload. A DBNull first or last name interpolates as
        /// an empty string, so such a row yields just the other name after trimming.
        /// </summary>
        private string GetClientKey(DataRow row, string recordType)
        {
            if (recordType.Equals("Individual", StringComparison.OrdinalIgnoreCase))
            {
                return $"{row["FirstName"]} {row["LastName"]}".Trim();
            }
            else
            {
                return row["BusinessName"].ToString().Trim();
            }
        }


        /// <summary>
        /// Scans header row 1 left to right and returns the 1-based column of the first header
        /// whose trimmed text matches, ignoring case. No match throws, which aborts the whole
        /// upload through btnUpload_Click's catch.
        /// </summary>
        private int GetColumnIndex(ExcelWorksheet sheet, string columnName)
        {
            for (int col = 1; col <= sheet.Dimension.Columns; col++)
            {
                if (sheet.Cells[1, col].Text.Trim().Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return col;
                }
            }
            throw new Exception($"Column '{columnName}' not found in the sheet.");
        }

        /// <summary>
        /// Resolves the row's Location, Lead and Co-Lead names to IDs and saves a project through
        /// InsertOrUpdateProject under the given client ID, tagged with the current session user's
        /// ID and name. A name with no matching row gives a null ID, while the name text itself is
        /// still passed. externalDeadline, internalDeadline and extension keep their defaults in
        /// every call in this page.
        /// </summary>
        public DataTable CreateProjectFromClient(ReadClient client,  int clientId, string projectName,
        string entity = "Self",  long? entityId = 0,  DateTime? externalDeadline = null, DateTime? internalDeadline = null,
        bool extension = false, bool IsChildRecord = false, String ClientParaentname = "")
        {
            string projectID = null;
            string BusinessName = "";
            // Chooses the project's display name. For a top-level row it is the row's own name:
            // "Ana Ruiz" for an individual, the trimmed Business Name for an entity. For a child
            // record it is the parent's display name passed in by the caller.
            if (IsChildRecord == false)
            {
                if (string.IsNullOrEmpty(client.ParentName))
                {
                    BusinessName = client.RecordType.Equals("Individual", StringComparison.OrdinalIgnoreCase) ? $"{client.FirstName} {client.LastName}".Trim() : client.BusinessName?.Trim();
                }
                else
                {
                    BusinessName = client.ParentName;
                }
            }
            else
            {
                BusinessName = ClientParaentname;
            }

            DataTable dt1 = _ClientClass.GetLocationIdByName(client.Location);
            // The LocationID of the first matching location, or null when the Location text
            // matches none.
            long? locationId = dt1.Rows.Count > 0 ? Convert.ToInt64(dt1.Rows[0]["LocationID"]) : (long?)null;
            string location = client.Location;
            string lead = client.Lead;

            DataTable dt2 = _ClientClass.GetUserIdByName(lead);
            // The user_id of the first user matching the Lead name. The lookup also runs for an
            // empty name, and the same rule applies to the Co-Lead below.
            long? LeadID = dt2.Rows.Count > 0 ? Convert.ToInt64(dt2.Rows[0]["user_id"]) : (long?)null;

            string colead = client.CoLead;
            DataTable dt3 = _ClientClass.GetUserIdByName(colead);
            long? CoLeadID = dt3.Rows.Count > 0 ? Convert.ToInt64(dt3.Rows[0]["user_id"]) : (long?)null;
            // Deadline text that DateTime.TryParse cannot read becomes null instead of failing the
            // row.
            DateTime? leadDeadline = TryParseNullableDate(client.LeadDeadline);
            DateTime? coleadDeadline = TryParseNullableDate(client.CoLeadDeadline);
            DateTime? created_on = TryParseNullableDate(client.LeadDeadline);

            string federaltax = client.FederalTax;

            return _ProjectClass.InsertOrUpdateProject(projectID, projectName, clientId, BusinessName, entityId, entity, locationId, location,
                LeadID, lead, leadDeadline, CoLeadID, colead, coleadDeadline, federaltax, extension,
                created_on, externalDeadline, internalDeadline, SessionState._User.UserId, SessionState._User.UserName);
        }
        /// <summary>
        /// Adds one service per flag among the four listed whose cell text parses as boolean true,
        /// each with the Lead Deadline as its deadline. Federal Tax is not in this list; its text
        /// goes to the project instead.
        /// </summary>
        private void InsertServicesFromClient(ReadClient client, int Project_id)
        {
            // Service names to insert
            List<string> serviceNames = new List<string>
    {
        "Tax Compliance",
        "Advisory Services",
        "Bookkeeping",
        "Administrative Tasks (NonChg)"
    };

            foreach (var serviceName in serviceNames)
            {
                // Step 1: Get the corresponding field value as a string from the client object
                string serviceValue = GetServiceValue(client, serviceName);

                // Step 3: If the service value is "TRUE", proceed to insert the service
                if (bool.TryParse(serviceValue, out bool result) && result == true)
                {
                    // Step 4: Parse the deadline string into a DateTime
                    DateTime? deadline = TryParseDate(client.LeadDeadline);

                    // Step 5: Insert the service into the database
                    DataTable dt = _ProjectClass.InsertProjectServices(Project_id, serviceName, deadline);
                }
            }
        }

        /// <summary>
        /// Parses with the current culture's date rules and returns null for empty or unreadable
        /// text, so a service can be saved without a deadline.
        /// </summary>
        private DateTime? TryParseDate(string input)
        {
            if (DateTime.TryParse(input, out DateTime parsedDate))
            {
                return parsedDate;
            }
            return null; // If the date can't be parsed, return null
        }
        /// <summary>
        /// Maps a service name to the matching ReadClient property with case-sensitive matches. Any
        /// other name returns an empty string, which bool.TryParse rejects, so no service is
        /// inserted for it.
        /// </summary>
        private string GetServiceValue(ReadClient client, string serviceName)
        {
            switch (serviceName)
            {
                case "Federal Tax":
                    return client.FederalTax;
                case "Tax Compliance":
                    return client.TaxCompliance;
                case "Advisory Services":
                    return client.AdvisoryServices;
                case "Bookkeeping":
                    return client.Bookkeeping;
                case "Administrative Tasks (NonChg)":
                    return client.AdministrativeTasksNonChg;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Same parsing as TryParseDate: current culture, and null when the text cannot be read as
        /// a date.
        /// </summary>
        private DateTime? TryParseNullableDate(string dateText)
        {
            if (DateTime.TryParse(dateText, out DateTime parsedDate))
            {
                return parsedDate;
            }
            return null;
        }
    }
}
