/*
 * Lists clients in a repeater, soft-deletes a chosen client, streams the client list as an Excel
 * download, and imports clients from an uploaded workbook. An import runs btnUpload_Click →
 * ProcessUploadedFile. That method reshapes the first worksheet with PrepareSuperParents,
 * RemoveEmptyRows and NormalizeWorksheet, then flattens it to a DataTable of fixed columns and
 * bulk-inserts it. It reads the stored rows back through ReadClients(DataTable) and creates each
 * client or child entity with contacts, an optional project and its services. Rows whose parent
 * cannot be resolved go into ErrorMessages, which btnUpload_Click reads afterwards to choose
 * between the error list and the success toast.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using ElreDor.Classes;
using System.Web;
using OfficeOpenXml;
using System.Web.UI.WebControls;
using System.Web.UI;
using System.Drawing;
using System.Reflection;
using System.Runtime.Remoting.Contexts;
using System.Security.Policy;
using System.Threading;

namespace ElreDor
{
    public partial class Client : System.Web.UI.Page
    {
        /// <summary>
        /// Helper instances are created with the page object, so each request works with its own
        /// set. All database access in this page goes through these fields and _ProjectClass.
        /// </summary>
        FillControls _FillControls = new FillControls();
        ClientClass _ClientClass = new ClientClass();
        EntityClass _EntityClass = new EntityClass();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        /// <summary>
        /// Set by either ReadClients overload when its duplicate list has entries. When non-empty,
        /// btnUpload_Click shows it in lblDuplicate instead of the success toast.
        /// </summary>
        private string duplicateMessage = "";
        private const string ContactsSessionKey = "Contacts";

        /// <summary>
        /// Filled by ProcessUploadedFile when a child row's Parent Name resolves to no client ID. A
        /// non-empty list makes btnUpload_Click truncate the staging data and show the entries as
        /// an HTML list.
        /// </summary>
        public List<string> ErrorMessages { get; private set; } = new List<string>();
        ProjectClass _ProjectClass = new ProjectClass();
        /// <summary>
        /// Passed as the project name to CreateProjectFromClient for every project the import
        /// creates, whatever the row.
        /// </summary>
        string projectName = "2025 Tax";

        /// <summary>
        /// Runs before any click handler on a postback, so the login check below guards delete,
        /// export and upload as well as the first view.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user object and an empty role both count as signed out. Response.Redirect
            // with endResponse true ends the request at this point.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                // Session expired or not logged in
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // ✅ THIS MUST RUN ALWAYS (POSTBACK + NORMAL)
            PageLoaderHelper.ShowPageLoader(this);

            // Binds only on the first GET. Postback handlers call BindRepeater themselves after
            // they change data, so the list shows the new state.
            if (!IsPostBack)
            {               
              BindRepeater();
            }
        }
        /// <summary>
        /// Loads the first table of GetClients into Repeater1. On success it hides the loader that
        /// Page_Load showed; on failure the loader is left as is and an error toast is queued
        /// instead.
        /// </summary>
        private void BindRepeater()
        {
            try
            {
                // Tables[0] assumes GetClients returns at least one table; an empty DataSet throws
                // here and lands in the catch below.
                DataSet ds = _ClientClass.GetClients();
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);

                // The loader is hidden only on the success path.
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again. - " + ex.Message;
                // JavaScriptStringEncode escapes quotes and line breaks, so an exception text such
                // as O'Brien becomes O\'Brien and cannot end the single-quoted toastr literal
                // early.
                string jsSafeMessage = HttpUtility.JavaScriptStringEncode(message);
                string script = "toastr.error('" + jsSafeMessage + "');";

                // ScriptManager ignores a second registration with the same type and key. The
                // first "showErrorMessage" queued in a request is therefore the only one sent,
                // even when several handlers register one.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                return;
            }
        }
        /// <summary>
        /// Import entry point. It validates and saves the upload, runs ProcessUploadedFile, then
        /// reports by priority: the collected error list, the duplicate label, or the success
        /// toast. Any exception raised during the import ends in one logged error toast.
        /// </summary>
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            // HasFile is false both when nothing was chosen and when the chosen file is empty, so
            // both cases reach the "No file selected." branch.
            if (fileUpload.HasFile)
            {
                try
                {
                    // File type and the size limit named in the message are checked by
                    // GenericHelper on the file name and byte length. Nothing is written to disk
                    // when the check fails.
                    if (!GenericHelper.IsAllowedFile(fileUpload.FileName, fileUpload.PostedFile.ContentLength))
                    {
                        GenericHelper.ShowToastrMessage(this, "Invalid file type or file size exceeds 50 MB: " + Path.GetFileName(fileUpload.FileName), "error"); ;
                        return;
                    }
                    // 📁 Save uploaded file
                    string fileName = Path.GetFileName(fileUpload.PostedFile.FileName);
                    // Path.GetFileName on the line above removes any folder part the browser sent,
                    // so the upload lands directly in ~/ExcelUploads under its own name.
                    string filePath = Server.MapPath("~/ExcelUploads/") + fileName;
                    // The file must be on disk before ProcessUploadedFile runs, because that
                    // method opens it by path through EPPlus.
                    fileUpload.SaveAs(filePath);

                    // 📊 Process master sheet
                    ProcessUploadedFile(filePath);

                    // ✅ If errors were found, clear the staging rows and report them; the saved rows are still listed
                    if (ErrorMessages.Any())
                    {
                        _ClientClass.Truncate_ClientInformation();
                        // Each message is HTML-encoded before it is wrapped in <li>, so angle
                        // brackets in a parent name from the sheet show as text inside the toast.
                        string finalMessage = "<strong>Duplicate Records Found:</strong><ul>" +
                                      string.Join("", ErrorMessages.Select(msg => "<li>" + HttpUtility.HtmlEncode(msg) + "</li>")) + "</ul>";

                        // JS-safe encode
                        string jsSafe = HttpUtility.JavaScriptStringEncode(finalMessage);

                        // Show toastr
                        GenericHelper.ShowToastrMessage(this, finalMessage, "error");
                    }
                    // Runs after ProcessUploadedFile whether or not errors were collected, and
                    // after the staging truncate in the error case.
                    DataTable dt = _ClientClass.Import_Project_Tiers();
                    BindRepeater();
                    // The duplicate label takes precedence. The success toast appears only when
                    // there is neither a duplicate message nor any collected error.
                    if (!string.IsNullOrEmpty(duplicateMessage))
                    {
                        lblDuplicate.Text = duplicateMessage;
                        dvDuplicate.Visible = true;
                    }
                    else if (!ErrorMessages.Any())
                    {
                        // The message is a fixed literal without quotes, so it is placed into the
                        // script without JavaScript encoding.
                        string message = "The client has been added successfully.";
                        string script = $@"
                            toastr.success('{message}');";

                        ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in saving, processing or the follow-up calls ends here. Work
                    // that was completed before the exception is not undone in this method.
                    _ErrorLog.InsertErrorlog(ex);
                    string message = "Something went wrong. Please try again. - " + ex.Message;
                    string jsSafeMessage = HttpUtility.JavaScriptStringEncode(message);
                    string script = "toastr.error('" + jsSafeMessage + "');";

                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                    return;
                }
            }
            else
            {
                // Reached when HasFile is false; the message is constant, so it needs no encoding.
                string message = "No file selected.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                return;
            }
        }

        /// <summary>
        /// hfSelectedID holds the client ID picked on the page before the confirmation. An empty
        /// value does nothing. Convert.ToInt32 throws on non-numeric text, and this handler has no
        /// catch.
        /// </summary>
        protected void btnConfirmDelete_Click(object sender, EventArgs e)
        {
            string ID = hfSelectedID.Value;
            if (!String.IsNullOrEmpty(ID))
            {
                // Soft-deletes the client and its child records, stamping the current user's name,
                // then rebinds so the row leaves the list.
                DataTable dt = _ClientClass.SoftDeleteClientAndChildren(Convert.ToInt32(ID), SessionState._User.UserName);
                BindRepeater();
            }
        }

        // ----------------------------------------------------------------
        // Export Clients → Excel
        // ----------------------------------------------------------------
        protected void lnkExportExcel_Click(object sender, EventArgs e)
        {
            try
            {
                // EPPlus refuses to build a package until LicenseContext is set, so this must
                // precede the ExcelPackage constructor.
                ExcelPackage.LicenseContext = LicenseContext.Commercial;

                DataSet ds = _ClientClass.ExportClient();
                // Only the first table is exported. A null DataSet or one with no tables is
                // treated the same as an empty result.
                DataTable dt = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;

                // With no rows the user gets a toast and the normal page renders; no file is sent.
                if (dt == null || dt.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(),
                        "noExportData", "toastr.error('No data available to export.');", true);
                    return;
                }

                // Strip characters invalid in XML/Excel (control chars etc.)
                SanitizeDataTableForExcel(dt);

                // The package lives only in memory; nothing is written to the server's disk.
                using (ExcelPackage package = new ExcelPackage())
                {
                    ExcelWorksheet ws = package.Workbook.Worksheets.Add("Clients");

                    // Write header + data starting at A1
                    ws.Cells["A1"].LoadFromDataTable(dt, true);

                    // Auto-fit columns & bold header row
                    if (ws.Dimension != null)
                    {
                        // Dimension is null only when the sheet has no cells. Auto-fit then runs
                        // over exactly the used range that LoadFromDataTable wrote.
                        ws.Cells[ws.Dimension.Address].AutoFitColumns();
                        // Row 1 holds the headers because LoadFromDataTable was called with
                        // PrintHeaders true. The range spans columns 1 to the column count.
                        using (ExcelRange headerRange = ws.Cells[1, 1, 1, dt.Columns.Count])
                        {
                            headerRange.Style.Font.Bold = true;
                            headerRange.Style.Fill.PatternType = OfficeOpenXml.Style.ExcelFillStyle.Solid;
                            headerRange.Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.LightGray);
                        }
                    }

                    // The name is built from the server's local time, formatted year-month-day,
                    // underscore, hour-minute-second. Two exports in the same second get the same
                    // name.
                    string fileName = $"Client_Export_{DateTime.Now:yyyyMMdd_HHmmss}.xlsx";

                    // Clears anything already buffered for the page, including headers, so the
                    // response body contains only the workbook bytes.
                    Response.Clear();
                    Response.ClearContent();
                    Response.ClearHeaders();
                    Response.BufferOutput = true;
                    Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
                    Response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName}\"");
                    // No-cache plus no-store keeps browsers and proxies from serving an older
                    // export for a later click.
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    Response.Cache.SetNoStore();

                    // Save to a MemoryStream and write to OutputStream once.
                    using (MemoryStream ms = new MemoryStream())
                    {
                        package.SaveAs(ms);
                        // SaveAs leaves the stream positioned at its end. Without rewinding to 0,
                        // CopyTo would copy nothing and the download would be empty.
                        ms.Position = 0;
                        ms.CopyTo(Response.OutputStream);
                    }

                    Response.Flush();
                    // Response.End stops the page lifecycle by throwing ThreadAbortException. The
                    // next catch takes it, so a successful export is not logged as an error.
                    Response.End();
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                // Swallow intentional ThreadAbort from Response.End() — normal behaviour
            }
            catch (Exception ex)
            {
                // Only reached for real failures before Response.End, so the toast can still
                // render on the normal page.
                _ErrorLog.InsertErrorlog(ex);
                string msg     = "Something went wrong. Please try again. - " + ex.Message;
                string jsSafe  = HttpUtility.JavaScriptStringEncode(msg);
                ScriptManager.RegisterStartupScript(this, GetType(),
                    "exportErr", $"toastr.error('{jsSafe}');", true);
            }
        }

        // ── Excel export helpers ─────────────────────────────────────────

        /// <summary>
        /// Strips control characters that are illegal in Excel/XML output.
        /// </summary>
        private static void SanitizeDataTableForExcel(DataTable dt)
        {
            // Rewrites string cells of the table in place, so the caller's DataTable is changed.
            // Numbers, dates and DBNull values pass through untouched.
            if (dt == null) return;

            foreach (DataRow row in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (row[i] != null && row[i] != DBNull.Value)
                    {
                        string cellValue = row[i] as string;
                        // The as cast yields null for non-string cells, which skips them.
                        if (cellValue != null)
                            row[i] = RemoveInvalidXmlChars(cellValue);
                    }
                }
            }
        }

        /// <summary>
        /// Removes characters that are not valid in XML 1.0.
        /// </summary>
        private static string RemoveInvalidXmlChars(string input)
        {
            // Null and "" are returned as they are, with no allocation.
            if (string.IsNullOrEmpty(input)) return input;

            // Output can never be longer than input, so a buffer of input length is enough. idx
            // counts the characters kept.
            char[] buffer = new char[input.Length];
            int idx = 0;
            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                // Tab, line feed and carriage return are the only characters below space that
                // survive. All other chars at or above space are kept except U+FFFE and U+FFFF.
                if (c == '\t' || c == '\n' || c == '\r')
                    buffer[idx++] = c;
                else if (c >= ' ' && c != '\uFFFE' && c != '\uFFFF')
                    buffer[idx++] = c;
            }
            return new string(buffer, 0, idx);
        }

        /// <summary>
        /// Reshapes the first worksheet, keeps a fixed set of columns, and cleans dates and Yes/No
        /// flags. It bulk-inserts the result, reads the stored rows back and creates each record
        /// through one of four branches chosen by Record Type and Parent Name. Parent-lookup
        /// failures go to ErrorMessages; other exceptions propagate to btnUpload_Click.
        /// </summary>
        private void ProcessUploadedFile(string filePath)
        {
            // Set again here because this method opens its own package.
            ExcelPackage.LicenseContext = LicenseContext.Commercial;
            using (ExcelPackage package = new ExcelPackage(new FileInfo(filePath)))
            {
                // First() throws InvalidOperationException for a workbook with no worksheets. Any
                // further sheets are ignored.
                ExcelWorksheet sheet = package.Workbook.Worksheets.First();

                // Add super parent rows and drop empty rows
                PrepareSuperParents(sheet);
                // Runs after PrepareSuperParents, so blank rows between data rows are removed once
                // the synthetic parent rows are already in place.
                RemoveEmptyRows(sheet);

                // Fixed file name in the temp folder, so each import overwrites the previous copy.
                // It is saved before NormalizeWorksheet, so the copy still has its merged cells.
                string updatedPath = Path.Combine(Path.GetTempPath(), "Updated_ClientSheet.xlsx");
                package.SaveAs(new FileInfo(updatedPath));
                Console.WriteLine("✅ Updated Excel saved to: " + updatedPath);

                // Unmerging has to happen before conversion. Otherwise only the top-left cell of a
                // merged block would carry the value into the DataTable.
                NormalizeWorksheet(sheet);
                // Header text becomes the column names, and each later row becomes a DataRow of
                // trimmed strings.
                DataTable dt = WorksheetToDataTable(sheet);

                // Column order for the filtered table. Names must match the sheet headers after
                // trimming; the "Permanent  " names contain two spaces, so a header with one space
                // is not picked up and its values stay empty.
                string[] requiredColumns = new string[]
                {
                    "SrNo", "Record Type", "Client", "Client TAG", "Parent Name", "Business Name", "Individual Name",
                    "Primary Contact Name", "Primary Contact (Phone)", "Primary Contact (Email)",
                    "Secondary Contact Name", "Secondary Contact (Phone)", "Secondary Contact (Email)",
                    "Company NickName", "Industry", "Country of Citizenship", "State of Headquarter", "Lifecycle Stage",
                    "Signed Date", "Type of TaxNumber", "Number", "Type Of Entity", "Tax Year End",
                    "Business Phone Number", "Phone", "Date of Birth", "Email", "Notes",
                    "Mailing Country", "Mailing Address 1", "Mailing Address 2", "Mailing City", "Mailing State",
                    "Mailing Province", "Mailing Zip Code", "Mailing Postal Code", "Permanent address is the same",
                    "Permanent  Country", "Permanent  Address 1", "Permanent  Address 2", "Permanent  City",
                    "Permanent  State", "Permanent  Province", "Permanent  Zip Code", "Permanent  Postal Code",
                    "Location", "Lead", "Deadline", "Co-Lead", "ColeadDeadline", "Tier1", "Tier2", "Tier3",
                    "Federal Tax", "Tax Compliance", "Advisory Services", "Bookkeeping",
                    "Administrative Tasks (NonChg)", "Client Name Timesheet"
                };

                // Keep only the known columns, in the expected order; a column the sheet lacks stays empty
                DataTable filtered = new DataTable();
                // Every kept column is typed string, including the date and Yes/No columns
                // converted below.
                foreach (string col in requiredColumns)
                {
                    filtered.Columns.Add(col, typeof(string));
                }

                foreach (DataRow sourceRow in dt.Rows)
                {
                    DataRow newRow = filtered.NewRow();
                    foreach (string col in requiredColumns)
                    {
                        // A required column the sheet lacks becomes DBNull in every row instead of
                        // raising an error.
                        newRow[col] = dt.Columns.Contains(col) ? sourceRow[col] : DBNull.Value;
                    }
                    filtered.Rows.Add(newRow);
                }
                // From here on dt holds only the required columns, in the order of the array.
                dt = filtered;

                if (dt.Columns.Contains("Client Name Timesheet"))
                {
                    // Only this column is renamed. The rest keep their sheet header names when
                    // passed to InsertClientsBulk.
                    dt.Columns["Client Name Timesheet"].ColumnName = "ClientNameTimesheet";
                }

                foreach (DataRow dr in dt.Rows)
                {
                    // Blank or unparseable dates become DBNull, so the bulk insert never receives
                    // free text in these four columns.
                    dr["Signed Date"] = CleanDate(dr["Signed Date"]);
                    dr["Date of Birth"] = CleanDate(dr["Date of Birth"]);
                    dr["Deadline"] = CleanDate(dr["Deadline"]);
                    dr["ColeadDeadline"] = CleanDate(dr["ColeadDeadline"]);
                }

                // ToList takes a snapshot, so removing a column does not change the collection
                // being enumerated.
                foreach (DataColumn column in dt.Columns.Cast<DataColumn>().ToList())
                {
                    if (column.ColumnName.StartsWith("Unnamed", StringComparison.OrdinalIgnoreCase))
                        dt.Columns.Remove(column);
                }

                // Convert Yes/No columns to 1/0
                string[] yesNoColumns = new string[] { "Permanent address is the same", "Federal Tax", "Tax Compliance", "Advisory Services", "Bookkeeping", "Administrative Tasks (NonChg)" };
                foreach (string col in yesNoColumns)
                {
                    if (dt.Columns.Contains(col))
                    {
                        foreach (DataRow row in dt.Rows)
                        {
                            // Rules: "yes" gives 1, "no" gives 0, blank gives DBNull, and any
                            // other text gives 0. Matching is case-insensitive after trimming, so
                            // " YES " gives 1 and "Y" gives 0.
                            string value = row[col]?.ToString().Trim().ToLower();
                            if (value == "yes")
                                row[col] = 1;
                            else if (value == "no")
                                row[col] = 0;
                            else if (string.IsNullOrWhiteSpace(value))
                                row[col] = DBNull.Value;
                            else
                                row[col] = 0;
                        }
                    }
                }

                // Point children named after themselves at the client
                foreach (DataRow row in dt.Rows)
                {
                    // DBNull.ToString() is "", so empty cells become empty strings here rather
                    // than null.
                    string recordType = row["Record Type"]?.ToString()?.Trim() ?? "";
                    string clientName = row["Client"]?.ToString()?.Trim() ?? "";
                    string parentName = row["Parent Name"]?.ToString()?.Trim() ?? "";
                    string businessName = row["Business Name"]?.ToString()?.Trim() ?? "";
                    string individualName = row["Individual Name"]?.ToString()?.Trim() ?? "";

                    // A row that names itself as parent is re-pointed at its Client. Example:
                    // Record Type Entity, Client "X", Business Name "Y", Parent Name "Y" ends with
                    // Parent Name "X".
                    if (recordType.Equals("Entity", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(parentName) && parentName.Equals(businessName, StringComparison.OrdinalIgnoreCase))
                    {
                        row["Parent Name"] = clientName;
                    }
                    if (recordType.Equals("Individual", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(parentName) && parentName.Equals(individualName, StringComparison.OrdinalIgnoreCase))
                    {
                        row["Parent Name"] = clientName;
                    }
                }

                // The remaining steps work from GetClientBackupData and not from dt, so values are
                // read as the database returns them and under its column names.
                _ClientClass.InsertClientsBulk(dt);
                DataTable clientTable = _ClientClass.GetClientBackupData();
                List<ReadClient> clients = ReadClients(clientTable);

                // A Record Type other than individual or entity matches none of the four branches,
                // and the row is skipped without an error.
                foreach (ReadClient client in clients)
                {
                    string country = "";
                    // The country is looked up by the citizenship text, and its Name column is
                    // kept. When no row matches, country stays empty and InsertContactRecords
                    // falls back to its default code.
                    DataTable dt_country = _CommonClass.GetCountryCodeByName(client.CountryOfCitizenship).Tables[0];
                    if (dt_country.Rows.Count > 0)
                    {
                        country = dt_country.Rows[0]["Name"].ToString();
                    }
                    // Top-level individual: creates a client record, then contacts, an optional
                    // project and services against the new ClientID.
                    if (client.RecordType.ToLower() == "individual" && string.IsNullOrEmpty(client.ParentName))
                    {
                        DataSet ds_exists = _ClientClass.CheckTaxNumberExists(client.Number);
                        // FirstName carries the whole Individual Name and LastName is passed
                        // empty, because ReadClients never splits names.
                        DataTable dtClient = _ClientClass.InsertOrUpdateClient(null, client.FirstName, client.LastName, client.CountryOfCitizenship, client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.TypeOfTaxNumber, client.Number, country, client.Phone, client.DateOfBirth, client.Email, client.Notes, "", "", client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState, client.MailingProvince, client.MailingZipCode, client.MailingPostalCode, client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState, client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, null, client.Tags, client.ClientNameTimesheet);
                        if (dtClient != null && dtClient.Rows.Count > 0)
                        {
                            string clientId = dtClient.Rows[0]["ClientID"]?.ToString();
                            // int.Parse throws when ClientID is missing or not numeric. That
                            // exception leaves the loop and ends the import in btnUpload_Click's
                            // catch.
                            int clientIdValue = int.Parse(clientId);
                            // isChild false makes the contacts attach to the client ID; the entity
                            // ID argument is unused for that path.
                            InsertContactRecords(client, country, false, clientIdValue, 0);

                            // A row without Location gets no project and therefore no services.
                            if (!string.IsNullOrEmpty(client.Location))
                            {
                                // Top-level rows use entity "Self", entityId 0 and IsChildRecord
                                // false, so CreateProjectFromClient derives the parent name from
                                // the row itself.
                                DataTable dt3 = CreateProjectFromClient(client, clientIdValue, projectName, "Self", 0, null, null, false, false, "");
                                if (dt3 != null && dt3.Rows.Count > 0)
                                {
                                    // A null or empty Project_id throws in Convert.ToInt32, which
                                    // ends the import like any other exception here.
                                    int Project_id = Convert.ToInt32(dt3.Rows[0]["Project_id"]?.ToString());
                                    InsertServicesFromClient(client, Project_id);
                                }

                            }
                        }

                    }
                    else if (client.RecordType.ToLower() == "entity" && string.IsNullOrEmpty(client.ParentName))
                    {
                        DataSet ds_exists = _ClientClass.CheckTaxNumberExists(client.Number);
                        if (ds_exists.Tables.Count > 0)
                        {
                            if (ds_exists.Tables[0].Rows.Count > 0)
                            {
                                DataRow dr = ds_exists.Tables[0].Rows[0];
                                bool exists = Convert.ToBoolean(dr["Exists"].ToString());
                            }
                        }
                        // Top-level entity: created through InsertOrUpdateClientEntity with the
                        // business name. The flow after it matches the individual branch.
                        DataTable dt1 = _ClientClass.InsertOrUpdateClientEntity(null, client.BusinessName, client.CompanyNickName, client.CountryOfCitizenship, client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.Number, client.TypeOfEntity, country, client.BusinessPhoneNumber, client.TaxYearEnd, client.Industry, client.Notes, "", "", null, null, client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState, client.MailingProvince, client.MailingZipCode, client.MailingPostalCode, client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState, client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, " ", " ", null, client.Tags, client.ClientNameTimesheet);
                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            string clientId = dt1.Rows[0]["ClientID"]?.ToString();
                            int clientIdValue = int.Parse(clientId);
                            // Contacts again attach to the new ClientID, as for a top-level
                            // individual.
                            InsertContactRecords(client, country, false, clientIdValue, 0);
                            if (!string.IsNullOrEmpty(client.Location))
                            {
                                DataTable dt3 = CreateProjectFromClient(client, clientIdValue, projectName, "Self", 0, null, null, false, false, "");
                                if (dt3 != null && dt3.Rows.Count > 0)
                                {
                                    int Project_id = Convert.ToInt32(dt3.Rows[0]["Project_id"]?.ToString());
                                    InsertServicesFromClient(client, Project_id);
                                }

                            }

                        }
                    }

                    else if (client.RecordType.ToLower() == "individual" && !string.IsNullOrEmpty(client.ParentName))
                    {
                        // Child individual: the parent is resolved by name through two lookups,
                        // then created as an entity-level individual under that parent.
                        DataSet ds_exists = _ClientClass.CheckParentClientExists(client.ParentName);
                        DataSet ds1 = _ClientClass.CheckTaxNumberExists(client.Number);
                        int ClientparentID = 0;
                        string ParentDisplayName = "";
                        // ClientparentID and ParentDisplayName are filled only when both the
                        // tax-number check and the parent check return a row. Otherwise they stay
                        // 0 and "", and the project below gets those values.
                        if (ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0 && ds_exists.Tables.Count > 0 && ds_exists.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = ds1.Tables[0].Rows[0];
                            DataRow dr1 = ds_exists.Tables[0].Rows[0];
                            bool exists = Convert.ToBoolean(dr["Exists"].ToString());
                            bool Clientexists = Convert.ToBoolean(dr1["Exists"].ToString());
                            ClientparentID = Convert.ToInt32(dr1["ClientID"].ToString());
                            ParentDisplayName = dr1["ParentDisplayName"].ToString();
                        }

                        int intParentClientId = 0;
                        int? intParentEntityId = 0;


                        // This lookup alone decides whether the row can be created; the earlier
                        // one only supplies the project's client ID and display name.
                        DataSet dsParentInfo = _ClientClass.GetParentClientInfo(client.ParentName);

                        if (dsParentInfo.Tables.Count > 0 && dsParentInfo.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = dsParentInfo.Tables[0].Rows[0];
                            intParentClientId = Convert.ToInt32(dr["ClientID"].ToString());
                            // A DBNull or zero ParentEntityID is passed on as null rather than 0.
                            if (dr["ParentEntityID"] == DBNull.Value || Convert.ToInt64(dr["ParentEntityID"]) == 0)
                            {
                                intParentEntityId = null;
                            }
                            else
                            {
                                intParentEntityId = Convert.ToInt32(dr["ParentEntityID"]);
                            }
                        }
                        // An unknown parent adds one message and skips the row. Any entry in
                        // ErrorMessages later makes btnUpload_Click truncate the staging data.
                        if (intParentClientId == 0)
                        {
                          ErrorMessages.Add($"Parent Name '{client.ParentName}' does not exist in the system.");
                          continue;
                        }

                        DataTable dt2 = _EntityClass.InsertOrUpdateEntityIndividual(null, intParentEntityId, intParentClientId, client.FirstName, client.LastName, client.CountryOfCitizenship, client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.TypeOfTaxNumber, country, client.Number, client.Phone, client.DateOfBirth, client.Email, client.Notes, "", "", client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState, client.MailingProvince, client.MailingZipCode, client.MailingPostalCode, client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState, client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, null, client.Tags, client.ClientNameTimesheet);

                        if (dt2 != null && dt2.Rows.Count > 0)
                        {
                            // In this branch Record Type is always Individual, so entityName is
                            // FirstName trimmed; LastName is always empty.
                            string entityName = client.RecordType.Equals("Individual", StringComparison.OrdinalIgnoreCase)
                           ? (client.FirstName + " " + client.LastName).Trim()
                           : client.BusinessName?.Trim();
                            string entityId = dt2.Rows[0]["EntityID"]?.ToString();
                            int EntityIdValue = int.Parse(entityId);
                            // isChild true attaches the contacts to the new EntityID, with client
                            // ID 0.
                            InsertContactRecords(client, country, true, 0, EntityIdValue);
                            if (!string.IsNullOrEmpty(client.Location))
                            {
                                // Child projects carry the parent's client ID and display name
                                // from CheckParentClientExists and the new entity's ID, with
                                // IsChildRecord true.
                                DataTable dt3 = CreateProjectFromClient(client, ClientparentID, projectName, entityName, EntityIdValue, null, null, false, true, ParentDisplayName);
                                if (dt3 != null && dt3.Rows.Count > 0)
                                {
                                    int Project_id = Convert.ToInt32(dt3.Rows[0]["Project_id"]?.ToString());
                                    InsertServicesFromClient(client, Project_id);
                                }

                            }
                        }

                    }
                    else if (client.RecordType.ToLower() == "entity" && !string.IsNullOrEmpty(client.ParentName))
                    {
                        // Child entity: same parent resolution as the child individual branch,
                        // then created through InsertOrUpdateSubtEntity.
                        DataSet ds_exists = _ClientClass.CheckParentClientExists(client.ParentName);
                        DataSet ds1 = _ClientClass.CheckTaxNumberExists(client.Number);
                        int ClientparentID = 0;
                        string ParentDisplayName = "";
                        // As in the individual child branch, ClientparentID stays 0 unless both
                        // lookups return a row.
                        if (ds1.Tables.Count > 0 && ds1.Tables[0].Rows.Count > 0 && ds_exists.Tables.Count > 0 && ds_exists.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = ds1.Tables[0].Rows[0];
                            DataRow parentCheck = ds_exists.Tables[0].Rows[0];
                            bool exists = Convert.ToBoolean(dr["Exists"].ToString());
                            ClientparentID = Convert.ToInt32(parentCheck["ClientID"].ToString());
                            ParentDisplayName = parentCheck["ParentDisplayName"].ToString();
                        }

                        // 🔥 USE PARENT DETAILS FROM SQL ONLY
                        int intParentClientId = 0;
                        // Starts at 0 and becomes null or the parent's entity ID once
                        // GetParentClientInfo returns a row.
                        int? intParentEntityId = 0;

                        DataSet dsParent = _ClientClass.GetParentClientInfo(client.ParentName);

                        if (dsParent.Tables.Count > 0 && dsParent.Tables[0].Rows.Count > 0)
                        {
                            DataRow dr = dsParent.Tables[0].Rows[0];

                            intParentClientId = Convert.ToInt32(dr["ClientID"].ToString());

                            if (dr["ParentEntityID"] == DBNull.Value ||
                                Convert.ToInt64(dr["ParentEntityID"]) == 0)
                            {
                                intParentEntityId = null;
                            }
                            else
                            {
                                intParentEntityId = Convert.ToInt32(dr["ParentEntityID"]);
                            }
                        }

                        // Same rule as for child individuals: no parent client ID means an error
                        // entry and no record.
                        if (intParentClientId == 0)
                        {
                            ErrorMessages.Add($"Parent Name '{client.ParentName}' does not exist in the system.");
                            continue;
                        }
                        DataTable dt1 = _EntityClass.InsertOrUpdateSubtEntity(null, intParentEntityId, intParentClientId, client.BusinessName, client.CompanyNickName, client.CountryOfCitizenship, client.StateofHeadquarter, client.LifecycleStage, client.SignedDate, client.Number, client.TypeOfEntity, country, client.BusinessPhoneNumber, client.TaxYearEnd, client.Industry, client.Notes, "", client.Notes, null, null, client.MailingCountry, client.MailingAddress1, client.MailingAddress2, client.MailingCity, client.MailingState, client.MailingProvince, client.MailingZipCode, client.MailingPostalCode, client.PermanentCountry, client.PermanentAddress1, client.PermanentAddress2, client.PermanentCity, client.PermanentState, client.PermanentProvince, client.PermanentZipCode, client.PermanentPostalCode, null, client.Tags, client.ClientNameTimesheet);

                        if (dt1 != null && dt1.Rows.Count > 0)
                        {
                            // Record Type is Entity here, so entityName is always the trimmed
                            // business name.
                            string entityName = client.RecordType.Equals("Individual", StringComparison.OrdinalIgnoreCase)
                            ? (client.FirstName + " " + client.LastName).Trim()
                            : client.BusinessName?.Trim();
                            string entityId = dt1.Rows[0]["EntityID"]?.ToString();
                            int EntityIdValue = int.Parse(entityId);
                            // Contacts attach to the new EntityID, as for child individuals.
                            InsertContactRecords(client, country, true, 0, EntityIdValue);
                            if (!string.IsNullOrEmpty(client.Location))
                            {
                                // Identical to the child individual call apart from the entity
                                // name.
                                DataTable dt3 = CreateProjectFromClient(client, ClientparentID, projectName, entityName, EntityIdValue, null, null, false, true, ParentDisplayName);
                                if (dt3 != null && dt3.Rows.Count > 0)
                                {
                                    int Project_id = Convert.ToInt32(dt3.Rows[0]["Project_id"]?.ToString());
                                    InsertServicesFromClient(client, Project_id);
                                }
                            }

                        }
                        

                    }
                }
            }
        }
        /// <summary>
        /// Returns a DateTime or DBNull, never text, so a date column only ever holds a real date
        /// or nothing.
        /// </summary>
        private object CleanDate(object value)
        {
            if (value == null)
                return DBNull.Value;

            string txt = value.ToString().Trim();

            if (string.IsNullOrWhiteSpace(txt))
                return DBNull.Value;

            DateTime dt;
            // TryParse follows the server's current culture, so the same day/month text can parse
            // differently, or fail, on servers with other culture settings.
            if (DateTime.TryParse(txt, out dt))
                return dt;

            return DBNull.Value;
        }

        /// <summary>
        /// Gives every main row a separate parent row. A main row is an Entity whose Client equals
        /// its Business Name, or an Individual whose Client equals its Individual Name. One bare
        /// parent row per client is inserted under the header, and rows with a blank Parent Name
        /// and that Client become its children. Throws through GetColumnIndex when a required
        /// header is missing.
        /// </summary>
        private void PrepareSuperParents(ExcelWorksheet sheet)
        {
            // ---------------------------
            // Get Column Indexes
            // ---------------------------
            int parentCol = GetColumnIndex(sheet, "Parent Name");
            int recordTypeCol = GetColumnIndex(sheet, "Record Type");
            int clientCol = GetColumnIndex(sheet, "Client");
            int businessCol = GetColumnIndex(sheet, "Business Name");
            int individualCol = GetColumnIndex(sheet, "Individual Name");
            int ein_number = GetColumnIndex(sheet, "Number");

            // Read before any insert. Later bounds come from a fresh Dimension after the inserts.
            int totalRows = sheet.Dimension.End.Row;

            // 🔥 Dictionary: ParentName → (RowNumber, RecordType)
            // Case-insensitive to avoid duplicates that differ only in case
            Dictionary<string, (int row, string recordType)> missingParents =
                new Dictionary<string, (int, string)>(StringComparer.OrdinalIgnoreCase);

            // ------------------------------------------------
            // PHASE 1 — Find Missing Parent Rows
            // ------------------------------------------------
            // We scan all rows and detect rows that look like
            // main Super Parent rows (Record Type + Client match).
            // ------------------------------------------------
            for (int row = 2; row <= totalRows; row++)
            {
                // Text is the displayed cell text, trimmed, so comparisons below are on what the
                // sheet shows.
                string rowRecordType = sheet.Cells[row, recordTypeCol].Text.Trim();
                string client = sheet.Cells[row, clientCol].Text.Trim();
                string businessName = sheet.Cells[row, businessCol].Text.Trim();
                string individualName = sheet.Cells[row, individualCol].Text.Trim();

                // Skip empty client rows
                if (string.IsNullOrWhiteSpace(client))
                    continue;

                // Check if row is main Entity parent row
                bool isEntityMainRow =
                    rowRecordType.Equals("Entity", StringComparison.OrdinalIgnoreCase)
                    && client.Equals(businessName, StringComparison.OrdinalIgnoreCase);

                // Check if row is main Individual parent row
                bool isIndividualMainRow =
                    rowRecordType.Equals("Individual", StringComparison.OrdinalIgnoreCase)
                    && client.Equals(individualName, StringComparison.OrdinalIgnoreCase);

                // Comparisons ignore case, so "X" in Client and "x" in Business Name still mark a
                // main row.
                if (isEntityMainRow || isIndividualMainRow)
                {
                    // Store first occurrence only
                    // So we do not process same client multiple times.
                    if (!missingParents.ContainsKey(client))
                    {
                        // Only the first main row per client counts, keyed case-insensitively, so
                        // each client gets at most one inserted parent row.
                        missingParents[client] = (row, rowRecordType);
                    }
                }
            }

            // ------------------------------------------------
            // No parent updates needed
            // ------------------------------------------------
            if (missingParents.Count == 0)
                return;

            // ------------------------------------------------
            // PHASE 2 — Insert Missing Parent Rows
            // ------------------------------------------------
            // For each unique parent row:
            // Create one Super Parent row at top of Excel.
            // ------------------------------------------------
            int insertRow = 2;

            // Ordered by original row number, so the inserted parent rows keep the order in which
            // their clients first appeared.
            foreach (var parent in missingParents.OrderBy(x => x.Value.row))
            {
                string clientName = parent.Key;
                string recType = parent.Value.recordType;

                // Insert one row, copying the style of row 2
                sheet.InsertRow(insertRow, 1, 2);

                // InsertRow on the line above copies row 2's style; only these cells and the name
                // columns are filled, and every other column of the new row stays empty.
                sheet.Cells[insertRow, recordTypeCol].Value = recType;
                sheet.Cells[insertRow, clientCol].Value = clientName;

                // Keep empty because this is NOT a child row
                sheet.Cells[insertRow, parentCol].Value = "";
                // The synthetic parent row carries no tax number and no parent of its own.
                sheet.Cells[insertRow, ein_number].Value = "";

                // Fill Business Name or Individual Name only
                if (recType.Equals("Entity", StringComparison.OrdinalIgnoreCase))
                {
                    sheet.Cells[insertRow, businessCol].Value = clientName;
                    sheet.Cells[insertRow, individualCol].Value = "";
                }
                else
                {
                    sheet.Cells[insertRow, individualCol].Value = clientName;
                    sheet.Cells[insertRow, businessCol].Value = "";
                }

                // After the loop insertRow is the first row not inserted here, so the pass below
                // skips the new parent rows.
                insertRow++;
            }

            // recalc after insert
            int newTotalRows = sheet.Dimension.End.Row;

            // fast lookup
            HashSet<string> parentSet =
                new HashSet<string>(
                    missingParents.Keys,
                    StringComparer.OrdinalIgnoreCase);

            // Example: header plus one row "Entity | X | X" with blank parent. A parent row is
            // inserted at 2, the original moves to 3, and insertRow is 3. Row 3 has a blank parent
            // and Client X, so its Parent Name becomes X.
            for (int row = insertRow; row <= newTotalRows; row++)
            {
                string clientName = sheet.Cells[row, clientCol].Text.Trim();

                if (string.IsNullOrWhiteSpace(clientName))
                    continue;

                var cell = sheet.Cells[row, parentCol];

                // convert to child if parent exists
                if (string.IsNullOrWhiteSpace(cell.Text.Trim()) &&
                    parentSet.Contains(clientName))
                {
                    // Only a blank Parent Name is filled, so a parent set explicitly in the sheet
                    // is kept.
                    cell.Value = clientName;
                }
            }
        }

        /// <summary>
        /// Builds ReadClient objects straight from sheet cells, one per row from row 2 down with a
        /// non-blank Record Type. Each field calls GetColumnIndex, which rescans the header row
        /// every time and throws when a header is absent.
        /// </summary>
        private List<ReadClient> ReadClients(ExcelWorksheet clientSheet)
        {
            List<ReadClient> clients = new List<ReadClient>();
            List<string> duplicateMessages = new List<string>();
            HashSet<string> seenFingerprints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // Dimension.Rows is the count of rows in the used range.
            int totalRows = clientSheet.Dimension.Rows;
            for (int row = 2; row <= totalRows; row++)
            {
                string recordType = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Record Type")].Text.Trim();
                // A row with no Record Type is skipped even when other cells hold data.
                if (string.IsNullOrEmpty(recordType)) continue;

                string businessName = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Business Name")].Text.Trim();
                string individualName = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Individual Name")].Text.Trim();
                string parentName = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Parent Name")].Text.Trim();
                string taxNumber = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Number")].Text.Trim();

                ReadClient client = new ReadClient
                {
                    RecordType = recordType,
                    ParentName = parentName,
                    BusinessName = businessName,
                    FirstName = individualName,
                    LastName = "",
                    IndividualName_PrimaryContact = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Primary Contact Name")].Text.Trim(),
                    PrimaryContactPhone = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Primary Contact (Phone)")].Text.Trim(),
                    PrimaryContactEmail = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Primary Contact (Email)")].Text.Trim(),
                    SecondaryContact = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Secondary Contact Name")].Text.Trim(),
                    SecondaryContactPhone = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Secondary Contact (Phone)")].Text.Trim(),
                    SecondaryContactEmail = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Secondary Contact (Email)")].Text.Trim(),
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
                    FederalTax = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Federal Tax")].Text.Trim(),
                    TaxCompliance = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Tax Compliance")].Text.Trim(),
                    AdvisoryServices = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Advisory Services")].Text.Trim(),
                    Bookkeeping = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Bookkeeping")].Text.Trim(),
                    AdministrativeTasksNonChg = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Administrative Tasks (NonChg)")].Text.Trim(),
                    Tags = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Client TAG")].Text.Trim(),
                    Lead = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Lead")].Text.Trim(),
                    LeadDeadline = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Deadline")].Text.Trim(),
                    CoLead = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Co-Lead")].Text.Trim(),
                    CoLeadDeadline = clientSheet.Cells[row, GetColumnIndex(clientSheet, "Deadline")].Text.Trim()
                };

                // On "yes" the permanent fields copy the mailing values and the Permanent columns
                // are not read. Any other text reads them from their own columns.
                if (client.PermanentAddressSame.Equals("yes", StringComparison.OrdinalIgnoreCase))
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

                // Rows are added in sheet order.
                clients.Add(client);
            }
            if (duplicateMessages.Any())
            {
                // duplicateMessage is a page field, so the text reaches btnUpload_Click after
                // processing returns.
                duplicateMessage = "Duplicate EIN/SSN detected:\n" + string.Join(" ", duplicateMessages);
            }

            Console.WriteLine($"✅ Total clients processed: {clients.Count}");
            return clients;
        }
        /// <summary>
        /// Individuals are keyed by the trimmed Individual Name and every other record type by the
        /// trimmed Business Name.
        /// </summary>
        private string GetClientKey(ExcelWorksheet sheet, int row, string recordType)
        {
            if (recordType.Equals("Individual", StringComparison.OrdinalIgnoreCase))
            {
                string fullName = sheet.Cells[row, GetColumnIndex(sheet, "Individual Name")].Text.Trim();
                          
                return (fullName ?? "").Trim();
            }
            else
            {
                return sheet.Cells[row, GetColumnIndex(sheet, "Business Name")].Text.Trim();
            }
        }

        /// <summary>
        /// Turns the rows returned by GetClientBackupData into ReadClient objects. It uses the
        /// database column names, not the sheet headers, and every named column must exist in the
        /// table or DataRow throws ArgumentException.
        /// </summary>
        private List<ReadClient> ReadClients(DataTable clientTable)
        {
            List<ReadClient> clients = new List<ReadClient>();
            List<string> duplicateMessages = new List<string>();
            HashSet<string> seenFingerprints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            foreach (DataRow row in clientTable.Rows)
            {
                // A DBNull RecordType becomes "", so that row is skipped.
                string recordType = row["RecordType"]?.ToString().Trim();
                if (string.IsNullOrEmpty(recordType)) continue;

                string businessName = row["BusinessName"]?.ToString().Trim();
                string individualName = row["IndividualName"]?.ToString().Trim();
                string parentName = row["ParentName"]?.ToString().Trim();
                string taxNumber = row["TaxNumber"]?.ToString().Trim();

                // Unlike the worksheet overload, this one fills ClientNameTimesheet and reads the
                // permanent address from the table before the check below.
                ReadClient client = new ReadClient
                {
                    ClientNameTimesheet = row["ClientNameTimesheet"]?.ToString().Trim(),
                    RecordType = recordType,
                    ParentName = parentName,
                    BusinessName = businessName,
                    FirstName = individualName,
                    LastName = "",
                    IndividualName_PrimaryContact = row["PrimaryContactName"]?.ToString().Trim(),
                    PrimaryContactPhone = row["PrimaryContactPhone"]?.ToString().Trim(),
                    PrimaryContactEmail = row["PrimaryContactEmail"]?.ToString().Trim(),
                    SecondaryContact = row["SecondaryContactName"]?.ToString().Trim(),
                    SecondaryContactPhone = row["SecondaryContactPhone"]?.ToString().Trim(),
                    SecondaryContactEmail = row["SecondaryContactEmail"]?.ToString().Trim(),
                    CompanyNickName = row["CompanyNickName"]?.ToString().Trim(),
                    Industry = row["Industry"]?.ToString().Trim(),
                    CountryOfCitizenship = row["CountryOfCitizenship"]?.ToString().Trim(),
                    StateofHeadquarter = row["StateOfHeadquarter"]?.ToString().Trim(),
                    LifecycleStage = row["LifecycleStage"]?.ToString().Trim(),
                    SignedDate = row["SignedDate"]?.ToString().Trim(),
                    TypeOfTaxNumber = row["TypeOfTaxNumber"]?.ToString().Trim(),
                    Number = taxNumber,
                    TypeOfEntity = row["TypeOfEntity"]?.ToString().Trim(),
                    TaxYearEnd = row["TaxYearEnd"]?.ToString().Trim(),
                    BusinessPhoneNumber = row["BusinessPhoneNumber"]?.ToString().Trim(),
                    Phone = row["Phone"]?.ToString().Trim(),
                    DateOfBirth = row["DateOfBirth"]?.ToString().Trim(),
                    Email = row["Email"]?.ToString().Trim(),
                    Notes = row["Notes"]?.ToString().Trim(),

                    MailingCountry = row["MailingCountry"]?.ToString().Trim(),
                    MailingAddress1 = row["MailingAddress1"]?.ToString().Trim(),
                    MailingAddress2 = row["MailingAddress2"]?.ToString().Trim(),
                    MailingCity = row["MailingCity"]?.ToString().Trim(),
                    MailingState = row["MailingState"]?.ToString().Trim(),
                    MailingProvince = row["MailingProvince"]?.ToString().Trim(),
                    MailingZipCode = row["MailingZipCode"]?.ToString().Trim(),
                    MailingPostalCode = row["MailingPostalCode"]?.ToString().Trim(),
                    PermanentAddressSame = row["PermanentAddressIsTheSame"]?.ToString().Trim(),
                    Location = row["Location"]?.ToString().Trim(),
                    FederalTax = row["FederalTax"]?.ToString().Trim(),
                    TaxCompliance = row["TaxCompliance"]?.ToString().Trim(),
                    AdvisoryServices = row["AdvisoryServices"]?.ToString().Trim(),
                    Bookkeeping = row["Bookkeeping"]?.ToString().Trim(),
                    AdministrativeTasksNonChg = row["AdministrativeTasksNonChg"]?.ToString().Trim(),
                    Tags = row["ClientTAG"]?.ToString().Trim(),
                    Lead = row["Lead"]?.ToString().Trim(),
                    LeadDeadline = row["Deadline"]?.ToString().Trim(),
                    CoLead = row["CoLead"]?.ToString().Trim(),
                    CoLeadDeadline = row["CoLeadDeadline"]?.ToString().Trim(),

                    PermanentCountry = row["PermanentCountry"]?.ToString().Trim(),
                    PermanentAddress1 = row["PermanentAddress1"]?.ToString().Trim(),
                    PermanentAddress2 = row["PermanentAddress2"]?.ToString().Trim(),
                    PermanentCity = row["PermanentCity"]?.ToString().Trim(),
                    PermanentState = row["PermanentState"]?.ToString().Trim(),
                    PermanentProvince = row["PermanentProvince"]?.ToString().Trim(),
                    PermanentZipCode = row["PermanentZipCode"]?.ToString().Trim(),
                    PermanentPostalCode = row["PermanentPostalCode"]?.ToString().Trim(),

                };

                // ✅ Permanent Address handling
                if (client.PermanentAddressSame.Equals("yes", StringComparison.OrdinalIgnoreCase))
                {
                    // Only a stored value of "yes", ignoring case, replaces the permanent address
                    // read above with the mailing address.
                    client.PermanentCountry = client.MailingCountry;
                    client.PermanentAddress1 = client.MailingAddress1;
                    client.PermanentAddress2 = client.MailingAddress2;
                    client.PermanentCity = client.MailingCity;
                    client.PermanentState = client.MailingState;
                    client.PermanentProvince = client.MailingProvince;
                    client.PermanentZipCode = client.MailingZipCode;
                    client.PermanentPostalCode = client.MailingPostalCode;
                }
                // Rows are added in the order the table returned them.
                clients.Add(client);
            }

            if (duplicateMessages.Any())
            {
                duplicateMessage = "Duplicate EIN/SSN detected:\n" + string.Join(" ", duplicateMessages);
            }

            Console.WriteLine($"✅ Total clients processed: {clients.Count}");
            return clients;
        }
        /// <summary>
        /// Individuals are keyed as "FirstName LastName" trimmed. Example: FirstName "A" with a
        /// DBNull LastName gives "A " and then "A".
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
        /// Scans header row 1 left to right and returns the 1-based index of the first cell whose
        /// trimmed text equals the name, ignoring case. Inner spaces count, so "Permanent  City"
        /// needs both spaces.
        /// </summary>
        private int GetColumnIndex(ExcelWorksheet sheet, string columnName)
        {
            for (int col = 1; col <= sheet.Dimension.Columns; col++)
            {
                if (sheet.Cells[1, col].Text.Trim().Equals(columnName, StringComparison.OrdinalIgnoreCase))
                    return col;
            }
            // A missing header stops the whole import; btnUpload_Click shows this message in its
            // error toast.
            throw new Exception($"Column '{columnName}' not found in the sheet.");
        }

        /// <summary>
        /// Adds up to two contacts, primary (flag true) then secondary (flag false), each only when
        /// its name is non-blank. isChild chooses the entity contact table keyed by entityId or the
        /// client contact table keyed by clientId.
        /// </summary>
        private void InsertContactRecords(ReadClient client, string countryCode, bool isChild, int clientId = 0, int entityId = 0)
        {
            try
            {
                // A blank code falls back to "+1" for both contacts.
                if (string.IsNullOrWhiteSpace(countryCode))
                    countryCode = "+1";

                // Primary Contact
                if (!string.IsNullOrWhiteSpace(client.IndividualName_PrimaryContact))
                {
                    // The row's Notes are stored on each contact as well.
                    if (isChild)
                        _EntityClass.InsertEntityContact(entityId, client.IndividualName_PrimaryContact, countryCode, client.PrimaryContactPhone, client.PrimaryContactEmail, client.Notes, true);
                    else
                        _ClientClass.InsertClientContact(clientId, client.IndividualName_PrimaryContact, countryCode, client.PrimaryContactPhone, client.PrimaryContactEmail, client.Notes, true);
                }

                // Secondary Contact
                if (!string.IsNullOrWhiteSpace(client.SecondaryContact))
                {
                    if (isChild)
                        _EntityClass.InsertEntityContact(entityId, client.SecondaryContact, countryCode, client.SecondaryContactPhone, client.SecondaryContactEmail, client.Notes, false);
                    else
                        _ClientClass.InsertClientContact(clientId, client.SecondaryContact, countryCode, client.SecondaryContactPhone, client.SecondaryContactEmail, client.Notes, false);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a contact failure does not stop the import.
                // If the primary insert throws, the secondary is not attempted.
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Resolves location and user names to IDs, parses the deadline texts and saves one project
        /// through InsertOrUpdateProject with a null project ID. It returns that call's table,
        /// whose Project_id the callers use for services. Names that match nothing become null IDs,
        /// not errors.
        /// </summary>
        public DataTable CreateProjectFromClient(ReadClient client, int clientId, string projectName, string entity = "Self", long? entityId = 0, DateTime? externalDeadline = null, DateTime? internalDeadline = null, bool extension = false, bool IsChildRecord = false , string ClientParaentname = "")
        {
            string projectID = null;
            string ParentName = "";
            // Non-child rows use their own ParentName or, when it is blank, their own name. Child
            // rows use the display name the caller passes.
            if (!IsChildRecord)
            {
                if(string.IsNullOrEmpty(client.ParentName))
                {
                    ParentName = client.RecordType.Equals("Individual", StringComparison.OrdinalIgnoreCase)
                   ? (client.FirstName + " " + client.LastName).Trim()
                   : client.BusinessName?.Trim();
                }
                else
                {
                    ParentName = client.ParentName;
                }
               
            }
            else
            {
                // For child rows ParentName comes only from the caller's argument and never from
                // the row.
                ParentName = ClientParaentname;
             }
            

            DataTable location = _ClientClass.GetLocationIdByName(client.Location);
            // A location name with no match gives a null ID, while the raw text is still passed
            // alongside it.
            long? locationid = location.Rows.Count > 0 ? Convert.ToInt64(location.Rows[0]["LocationID"]) : (long?)null;
            string loaction_text = client.Location;

            string Lead = client.Lead;
            DataTable lead = _ClientClass.GetUserIdByName(Lead);
            // Lead and co-lead are looked up by the name text; an unknown or blank name gives a
            // null user ID, and the text itself is still sent.
            long? leadid = lead.Rows.Count > 0 ? Convert.ToInt64(lead.Rows[0]["user_id"]) : (long?)null;


            string Colead = client.CoLead;
            DataTable Colead_dt = _ClientClass.GetUserIdByName(Colead);
            long? coleadid = Colead_dt.Rows.Count > 0 ? Convert.ToInt64(Colead_dt.Rows[0]["user_id"]) : (long?)null;

            // Unparseable or blank deadline text becomes null instead of failing.
            DateTime? dtLead = TryParseNullableDate(client.LeadDeadline);
            DateTime? dtCoLead = TryParseNullableDate(client.CoLeadDeadline);
            DateTime? dtdline = TryParseNullableDate(client.LeadDeadline);// the lead deadline is reused as the project deadline
            string federaltax = client.FederalTax;
            // The current session user's ID and name are stamped on the project, so
            // SessionState._User must be set, which Page_Load enforces.
            DataTable dtProject = _ProjectClass.InsertOrUpdateProject(projectID, projectName, clientId, ParentName, entityId, entity, locationid, loaction_text, leadid, Lead, dtLead, coleadid, Colead, dtCoLead, federaltax, extension, dtdline, externalDeadline, internalDeadline, SessionState._User.UserId, SessionState._User.UserName);
            return dtProject;
        }
        /// <summary>
        /// Adds one project service per listed service whose flag on the client reads "Yes" or
        /// "True", ignoring case. Federal Tax is not in this list, so it is never added here.
        /// </summary>
        private void InsertServicesFromClient(ReadClient client, int Project_id)
        {
            List<string> serviceNames = new List<string>
		            {
			            "Tax Compliance",
			            "Advisory Services",
			            "Bookkeeping",
			            "Administrative Tasks (NonChg)"
		            };

            foreach (var serviceName in serviceNames)
            {
                string isChecked = GetServiceValue(client, serviceName);


                // Example: TaxCompliance "True" and Bookkeeping "0" add only Tax Compliance; "1"
                // does not count as checked.
                if (String.Equals(isChecked, "Yes", StringComparison.OrdinalIgnoreCase) || String.Equals(isChecked, "True", StringComparison.OrdinalIgnoreCase))
                {
                    // Every added service gets the same deadline, parsed from the lead deadline,
                    // or null when it does not parse.
                    DateTime? dtdline = TryParseDate(client.LeadDeadline);// the lead deadline is reused as the service deadline
                    _ProjectClass.InsertProjectServices(Project_id, serviceName, dtdline);
                }
            }
        }
        /// <summary>
        /// Null, blank and unparseable text all give null; parsing follows the current culture.
        /// </summary>
        private DateTime? TryParseDate(string input)
        {
            if (DateTime.TryParse(input, out DateTime dt))
                return dt;

            return null;
        }

        /// <summary>
        /// Maps a service display name to the matching flag field on ReadClient.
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
                // An unknown name gives "", which never equals "Yes" or "True", so no service is
                // added for it.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Same behaviour as TryParseDate: null for null, blank or unparseable text.
        /// </summary>
        private DateTime? TryParseNullableDate(string dateText)
        {
            if (DateTime.TryParse(dateText, out DateTime parsedDate))
                return parsedDate;

            return null;
        }
        // Converts worksheet to DataTable with unique headers
        public DataTable WorksheetToDataTable(ExcelWorksheet ws)
        {
            // Row 1 supplies the column names and rows 2 to the last used row supply the data;
            // every value is stored as trimmed text.
            DataTable dt = new DataTable();

            // Bounds come from the used range, so a sheet with no cells makes Dimension null and
            // throws here.
            int colCount = ws.Dimension.End.Column;
            int rowCount = ws.Dimension.End.Row;

            // Create columns with unique names
            for (int col = 1; col <= colCount; col++)
            {
                // GetValue<string> reads the cell value, not its displayed text, and a blank
                // header falls back to "Column" plus its number.
                string colName = ws.Cells[1, col].GetValue<string>()?.Trim();
                if (string.IsNullOrEmpty(colName))
                    colName = $"Column{col}";

                // Ensure unique column name
                if (dt.Columns.Contains(colName))
                {
                    // Repeated headers get numeric suffixes. Example: three "Notes" headers become
                    // Notes, Notes_1 and Notes_2, so only the first matches the required column
                    // list.
                    int suffix = 1;
                    while (dt.Columns.Contains(colName + "_" + suffix))
                        suffix++;
                    colName = colName + "_" + suffix;
                }

                dt.Columns.Add(colName);
            }

            // Add rows
            for (int row = 2; row <= rowCount; row++)
            {
                DataRow newRow = dt.NewRow();
                for (int col = 1; col <= colCount; col++)
                {
                    // Sheet columns are 1-based and DataRow indexes are 0-based, hence col - 1.
                    newRow[col - 1] = ws.Cells[row, col].GetValue<string>()?.Trim();
                }
                dt.Rows.Add(newRow);
            }

            return dt;
        }

        // Deletes completely empty rows (all cells empty)
        private void RemoveEmptyRows(ExcelWorksheet sheet)
        {
            // Row 1 is the header and is never deleted by this method.
            int totalRows = sheet.Dimension.End.Row;
            int totalCols = sheet.Dimension.End.Column;

            // Runs bottom-up because DeleteRow shifts later rows up. Top-down, deleting row 3
            // would move row 4 into 3 while the loop went on to 4, so a second empty row would be
            // skipped.
            for (int row = totalRows; row >= 2; row--)
            {
                bool isEmpty = true;

                for (int col = 1; col <= totalCols; col++)
                {
                    string cellValue = sheet.Cells[row, col].Text;
                    if (!string.IsNullOrWhiteSpace(cellValue))
                    {
                        isEmpty = false;
                        break;
                    }
                }

                if (isEmpty)
                    sheet.DeleteRow(row);
            }
        }
        

/// <summary>
/// Unmerges every merged range, copying its top-left text into all of its cells, then deletes rows
/// with no visible text, including row 1.
/// </summary>
public void NormalizeWorksheet(ExcelWorksheet sheet)
{
    // Both bounds are taken before any change and are not refreshed after deletions.
    int totalRows = sheet.Dimension.End.Row;
    int totalCols = sheet.Dimension.End.Column;

    // ✅ STEP 1: Unmerge all merged cells & fill values
    var mergedAddresses = sheet.MergedCells.ToList();
    // ToList on the line above takes a snapshot, because unmerging changes sheet.MergedCells while
    // it is being looped over.
    foreach (var addr in mergedAddresses)
    {
        var range = sheet.Cells[addr];
        // The displayed Text is copied, so a merged number or date becomes its formatted string in
        // every cell of the range.
        string value = range.First().Text;
        range.Merge = false;  // Unmerge

        // Fill unmerged cells with same value
        foreach (var cell in sheet.Cells[addr])
        {
            cell.Value = value;
        }
    }

    // ✅ STEP 2: Delete completely empty rows
    for (int row = totalRows; row >= 1; row--)
    {
        // This pass reaches row 1 as well, so an empty header row is deleted too.
        bool isEmpty = true;
        for (int col = 1; col <= totalCols; col++)
        {
            if (!string.IsNullOrWhiteSpace(sheet.Cells[row, col].Text))
            {
                isEmpty = false;
                break;
            }
        }
        if (isEmpty)
            sheet.DeleteRow(row);
    }
}
}
}
