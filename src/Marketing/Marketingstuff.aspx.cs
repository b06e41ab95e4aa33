/*
 * Keeps a marketing folder tree on disk and lists the matching database records in a repeater. The
 * tree sits under a root path read from the "Marketing" app setting. A logged-in user can upload,
 * delete, bulk move or copy, create folders and rename folders. Page_Load first turns away users
 * with no session role. On the first request LoadRootFolders fills the type dropdown,
 * LoadSubFoldersAndFiles fills the three folder dropdowns, and BindRepeater shows the documents.
 * Disk and database are kept in step: a stored FilePath is "MarketingDocument/" plus the
 * '/'-separated path relative to the root. Each file change is paired with an AdminDocumentClass
 * call.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Marketing
{
    public partial class Marketingstuff : Page
    {
        /// <summary>
        /// Reads the "Marketing" app setting and returns it as an absolute path. Throws
        /// InvalidOperationException when the setting is missing or blank, so each caller falls
        /// into its own catch block instead of working from an empty root.
        /// </summary>
        private static string GetMarketingBasePath()
        {
            string marketingBasePath = ConfigurationManager.AppSettings["Marketing"];

            if (string.IsNullOrWhiteSpace(marketingBasePath))
            {
                throw new InvalidOperationException("Marketing path is not configured.");
            }

            return Path.GetFullPath(marketingBasePath);
        }

        /// <summary>
        /// Joins the root with each non-blank part in order, resolves the result with GetFullPath
        /// and throws if it lands outside the root. Blank parts are skipped, so ("Content", "")
        /// gives root\Content. The check runs on the resolved path, not on the parts. That matters
        /// because GetFullPath collapses ".." and Path.Combine drops earlier segments when a part
        /// is rooted.
        /// </summary>
        private static string GetMarketingPhysicalPath(params string[] parts)
        {
            string rootPath = GetMarketingBasePath();
            string marketingBasePath = rootPath;
            foreach (string part in parts)
            {
                if (!string.IsNullOrWhiteSpace(part))
                {
                    marketingBasePath = Path.Combine(marketingBasePath, part);
                }
            }

            string fullPath = Path.GetFullPath(marketingBasePath);
            // rootPath was already made absolute by GetMarketingBasePath, so both sides of the
            // comparison are in the same fully resolved form.
            if (!IsPathWithinBase(rootPath, fullPath))
            {
                throw new InvalidOperationException("Path is outside the marketing folder.");
            }

            return fullPath;
        }

        /// <summary>
        /// True when fullPath equals basePath or lies beneath it, ignoring case and trailing
        /// separators. Adding the separator before StartsWith stops a sibling with a shared prefix
        /// from matching: with base C:\M, C:\M\Logos passes but C:\Marketing does not. No ".." is
        /// resolved here, so both arguments must already be full paths.
        /// </summary>
        private static bool IsPathWithinBase(string basePath, string fullPath)
        {
            string normalizedBase = basePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string normalizedPath = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return string.Equals(normalizedPath, normalizedBase, StringComparison.OrdinalIgnoreCase) ||
                   normalizedPath.StartsWith(normalizedBase + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Helper objects created with each page instance; ASP.NET builds a new page object for
        /// every request.
        /// </summary>
        private FillControls _FillControls = new FillControls();
        private AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        ErrorLog _ErrorLog = new ErrorLog();


        /// <summary>
        /// Rejects a request whose session has no user or no role before any control is read; the
        /// return guards against execution continuing past the redirect. Folder lists are built
        /// only on the first GET. Running LoadRootFolders on a postback would clear the dropdowns
        /// and reset the user's selection before the event handler reads it.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Session expired
            if (SessionState._User == null || String.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // The loader is hidden again only on BindRepeater's success path.
            PageLoaderHelper.ShowPageLoader(this);


            if (!IsPostBack)
            {
                LoadRootFolders();
            }
        }

        /// <summary>
        /// Reloads all marketing documents from the database and keeps only those under
        /// folderFilter, a root-relative folder such as "Content/Flyers". The result is bound to
        /// Repeater1. A null or empty filter binds every document. On any exception the error is
        /// logged and a toastr error script is queued, and the page loader stays visible.
        /// </summary>
        private void BindRepeater(string folderFilter = null)
        {
            try
            {
                DataTable documents = _AdminDocumentClass.GetMarketingDocuments();
                DataTable filteredDocuments = FilterDocumentsByFolder(documents, folderFilter);
                _FillControls.FillRepeater(Repeater1, filteredDocuments);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                //show error message
                string message = "Something went wrong. Please try again.";

                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }

        }

        /// <summary>
        /// Saves each posted file into the folder chosen in ddlSubFolders and inserts one row per
        /// file, flagged with the type chosen in ddlFolders. Checks run in order: files present,
        /// type chosen, folder not blank or a create option, destination inside the root. A file
        /// that fails GenericHelper.IsAllowedFile ends the loop with an error, but files saved
        /// before it stay on disk and in the database. On success a script reports the count and
        /// reloads the page with doctype and subfolder in the query string.
        /// </summary>
        protected void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                if (fileUploader.HasFiles)
                {
                    string selectedValue = ddlFolders.SelectedValue;
                    // Treats "0" as no document type chosen.
                    if (selectedValue == "0")
                    {
                        GenericHelper.ShowToastrMessage(this, "Please select a document type.", "error");
                        return;
                    }
                    // At most one of these flags can be true, since each compares with a different
                    // name; all of them go to InsertMarketingDocument to mark the row's type.
                    bool isbrandguide = selectedValue == "Brand Guide";
                    bool iscontent = selectedValue == "Content";
                    bool islogopackage = selectedValue == "Logo-Package";
                    bool isphotography = selectedValue == "Photography";
                    bool ispresentations = selectedValue == "Presentations";
                    bool issocialmedia = selectedValue == "Social Media Assets";
                    bool islogos = selectedValue == "Logos";
                    bool isphotos = selectedValue == "Photos";
                    bool isassets = selectedValue == "Assets";

                    // Configurable Paths from web.config
                    string marketingRootPath = ConfigurationManager.AppSettings["Marketing"];

                    // Ensure root exists
                    if (!Directory.Exists(marketingRootPath))
                    {
                        Directory.CreateDirectory(marketingRootPath);
                    }

                    string destinationPath = string.Empty;
                    string dbFilePath = string.Empty;

                    // The subfolder value is root-relative with '/' separators, as built by
                    // AddFoldersRecursive. The blank default and the two create options are not
                    // upload targets.
                    string selectedSubFolder = ddlSubFolders.SelectedValue;
                    if (string.IsNullOrEmpty(selectedSubFolder) ||
                        selectedSubFolder == "CREATE_NEW" ||
                        selectedSubFolder == "CREATE_NEW_SUB")
                    {
                        GenericHelper.ShowToastrMessage(this, "Please select a valid upload folder.", "error");
                        return;
                    }
                    else
                    {
                        // For nested folder selection, the DDL value is relative (e.g. "Brand Guide/SubA/SubB")
                        // Convert to backslashes for physical Path logic
                        string physicalSubPath = selectedSubFolder.Replace("/", "\\").Trim('\\');
                        // With root D:\Marketing and value "Brand Guide/Print", physicalSubPath is
                        // "Brand Guide\Print" and destinationPath is D:\Marketing\Brand
                        // Guide\Print. Trimming outer backslashes keeps Path.Combine from treating
                        // the subpath as rooted and dropping the root.
                        destinationPath = Path.GetFullPath(Path.Combine(marketingRootPath, physicalSubPath));
                        // The stored form of the same folder: "MarketingDocument/Brand
                        // Guide/Print".
                        dbFilePath = "MarketingDocument/" + selectedSubFolder.Replace("\\", "/").Trim('/');
                    }

                    // A posted value that resolves outside the root, for example one containing
                    // "..", is refused before any folder is created or file written.
                    if (!IsPathWithinBase(Path.GetFullPath(marketingRootPath), destinationPath))
                    {
                        GenericHelper.ShowToastrMessage(this, "Please select a valid upload folder.", "error");
                        return;
                    }

                    // Ensure dest exists
                    if (!Directory.Exists(destinationPath))
                    {
                        Directory.CreateDirectory(destinationPath);
                    }

                    // Counts only files that were both saved and recorded.
                    int uploadCount = 0;
                    foreach (var uploadedFile in fileUploader.PostedFiles)
                    {
                        // Validate file type + size
                        if (!GenericHelper.IsAllowedFile(uploadedFile.FileName, uploadedFile.ContentLength))
                        {
                            GenericHelper.ShowToastrMessage(this, GenericHelper.FileValidationError + " File: " + Path.GetFileName(uploadedFile.FileName), "error");
                            return;
                        }

                        // The extension is lowercased both for IsImageFile and for the saved name.
                        string extension = Path.GetExtension(uploadedFile.FileName).ToLower();
                        string newFileName = Path.GetFileNameWithoutExtension(uploadedFile.FileName);

                        if (string.IsNullOrEmpty(newFileName))
                        {
                            newFileName = Path.GetFileNameWithoutExtension(uploadedFile.FileName);
                        }

                        // Removes every character other than word characters, hyphen, dot and
                        // space: "Logo (final)!.PNG" becomes "Logo final" plus ".png".
                        // GetUniqueFileName then picks a name not already present in the
                        // destination folder.
                        newFileName = Regex.Replace(newFileName, @"[^\w\-\. ]", "");
                        string fileName = GenericHelper.GetUniqueFileName(destinationPath, newFileName + extension);

                        // Define the full path where the file will be saved
                        string fullFilePath = Path.GetFullPath(Path.Combine(destinationPath, fileName));
                        // Stored paths always use '/', e.g. "MarketingDocument/Brand
                        // Guide/Print/Logo final.png".
                        string dbFileFullPath = dbFilePath.TrimEnd('/') + "/" + fileName;

                        // Use Extended Path to handle long names
                        string extendedFilePath = GetExtendedPath(fullFilePath);

                        // Writes through the extended-length form from GetExtendedPath so that
                        // long Windows paths can be saved.
                        uploadedFile.SaveAs(extendedFilePath);
                        // Records width by height, e.g. "1920x1080", only for extensions
                        // IsImageFile accepts. If System.Drawing cannot open the file, the value
                        // stays "-" and the upload still succeeds. The using block disposes the
                        // Image, releasing its hold on the file.
                        string imageResolution = "-";
                        if (IsImageFile(extension))
                        {
                            try
                            {
                                if (extension != ".webp")
                                {
                                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(fullFilePath))
                                    {
                                        imageResolution = string.Format("{0}x{1}", img.Width, img.Height);
                                    }
                                }
                            }
                            catch
                            {
                                imageResolution = "-";
                            }
                        }
                        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
                        _AdminDocumentClass.InsertMarketingDocument(fileName, dbFileFullPath, imageResolution, SessionState._User.UserName, islogos, isphotos, isassets, isbrandguide, iscontent, islogopackage, isphotography, ispresentations, issocialmedia);

                        uploadCount++;
                    }

                    // Runs only when at least one file was saved. The short timeout lets the toast
                    // appear before navigation. The new GET makes Page_Load run LoadRootFolders
                    // again.
                    if (uploadCount > 0)
                    {
                        string message = $"{uploadCount} file(s) uploaded successfully.";
                        // Both values are URL-encoded so names with spaces or '&' survive;
                        // LoadRootFolders reads them back to restore the selection.
                        string redirectUrl = Request.Path + "?doctype=" + HttpUtility.UrlEncode(ddlFolders.SelectedValue) + "&subfolder=" + HttpUtility.UrlEncode(ddlSubFolders.SelectedValue);

                        string script = $@"
                        toastr.success('{message}', 'Success');
                        setTimeout(function() {{ window.location = '{redirectUrl}'; }}, 200);";
                        ScriptManager.RegisterStartupScript(this, GetType(), "showSuccessMessage", script, true);
                    }
                }
                else
                {
                    GenericHelper.ShowToastrMessage(this, "Please select at least one file.", "error");
                }
            }
            catch (Exception ex)
            {
                // Handle exceptions and display an error message
                _ErrorLog.InsertErrorlog(ex);                
                // Files saved earlier in this request are not removed when a later step throws.
                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Returns the extended-length form of the provided path.
        /// </summary>
        private string GetExtendedPath(string path)
        {
            // Returns the path unchanged when it is already extended, or when the separator is '/'
            // (a non-Windows host). A UNC path \\server\share\f becomes \\?\UNC\server\share\f,
            // and C:\x becomes \\?\C:\x. The prefix needs a full path, which the caller supplies
            // through GetFullPath.
            if (path.StartsWith(@"\\?\") || Path.DirectorySeparatorChar == '/')
            {
                return path;
            }
            else if (path.StartsWith(@"\\"))
            {
                return @"\\?\UNC\" + path.Substring(2);
            }
            else
            {
                return @"\\?\" + path;
            }
        }

        /// <summary>
        /// Checks whether the provided extension exists in the defined list or not
        /// </summary>
        private bool IsImageFile(string extension)
        {
            // Only these five extensions count as images; matching ignores case.
            string lower = extension.ToLower();
            return lower == ".jpg" || lower == ".jpeg" || lower == ".png" ||
                   lower == ".bmp" || lower == ".gif";
        }


        /// <summary>
        /// Deletes the selected document
        /// </summary>
        protected void btnConfirmDelete_Click(object sender, EventArgs e)
        {
            try
            {
                // The id and the stored file path both come from hidden fields set in the browser.
                string productId = hfSelectedID.Value;
                string filePath = hfFilePath.Value;

                if (!string.IsNullOrEmpty(productId))
                {
                    // The file is deleted before the row. If deletion throws, the row remains and
                    // the catch shows an error. A non-numeric id makes Convert.ToInt32 throw after
                    // the file is already gone.
                    DirectoryHelper.DeleteFileSafeMarketingDoc(filePath);
                    _AdminDocumentClass.DeleteMarketinDocument(Convert.ToInt32(productId));
                    // Rebinds with the same folder filter the user was viewing.
                    BindRepeater(GetCurrentFolderFilter());
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                //show error message
                string message = "Something went wrong. Please try again.";

                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Removes every selected document. The ids are posted, but the records, and so the file
        /// paths, are reloaded from the database. A failure deleting one file is swallowed so its
        /// row is still removed. A failure deleting a row goes to the outer catch and ends the
        /// loop, keeping earlier removals. Afterwards the selection is cleared, the list rebinds
        /// and the folder dropdowns are rebuilt.
        /// </summary>
        protected void btnBulkRemove_Click(object sender, EventArgs e)
        {
            try
            {
                List<int> selectedDocumentIds = ParseSelectedDocumentIds();
                if (!selectedDocumentIds.Any())
                {
                    GenericHelper.ShowToastrMessage(this, "Please select at least one document.", "error");
                    return;
                }

                List<AdminDocumentRecord> selectedRecords = _AdminDocumentClass.GetMarketingDocumentsByIds(selectedDocumentIds);
                int removedCount = 0;

                foreach (AdminDocumentRecord record in selectedRecords)
                {
                    try
                    {
                        DirectoryHelper.DeleteFileSafeMarketingDoc(record.FilePath);
                    }
                    catch
                    {
                        // Keep DB cleanup going even if the file is already missing from disk.
                    }

                    _AdminDocumentClass.DeleteMarketinDocument(record.DocumentID);
                    removedCount++;
                }

                ResetBulkSelection();
                // BindRepeater runs before the rebuild below because LoadSubFoldersAndFiles clears
                // ddlSubFolders. Rebuilding first would drop GetCurrentFolderFilter back to the
                // top-level type.
                BindRepeater(GetCurrentFolderFilter());
                if (!string.IsNullOrEmpty(ddlFolders.SelectedValue))
                {
                    LoadSubFoldersAndFiles(ddlFolders.SelectedValue);
                }

                GenericHelper.ShowToastrMessage(this, $"{removedCount} document(s) removed successfully.", "success");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        /// <summary>
        /// Moves or copies each selected document into the folder chosen in ddlBulkTargetFolder.
        /// hfBulkAction must read "move" or "copy", ignoring case and spaces, and the target must
        /// be non-empty. A record is skipped and counted if a move targets its current folder or
        /// its file is missing. Otherwise the target is created if needed and a free name chosen.
        /// The file is then moved with its row updated, or copied with a new row inserted from the
        /// original.
        /// </summary>
        protected void btnBulkApply_Click(object sender, EventArgs e)
        {
            try
            {
                List<int> selectedDocumentIds = ParseSelectedDocumentIds();
                if (!selectedDocumentIds.Any())
                {
                    GenericHelper.ShowToastrMessage(this, "Please select at least one document.", "error");
                    return;
                }

                string bulkAction = (hfBulkAction.Value ?? string.Empty).Trim().ToLowerInvariant();
                // Brings the target into the same bare relative form as stored paths after
                // NormalizeRelativeFolderPath, so the two can be compared.
                string targetFolder = NormalizeRelativeFolderPath(ddlBulkTargetFolder.SelectedValue);

                if (bulkAction != "move" && bulkAction != "copy")
                {
                    GenericHelper.ShowToastrMessage(this, "Please choose a bulk action.", "error");
                    return;
                }

                if (string.IsNullOrEmpty(targetFolder))
                {
                    GenericHelper.ShowToastrMessage(this, "Please select a target folder.", "error");
                    return;
                }

                List<AdminDocumentRecord> selectedRecords = _AdminDocumentClass.GetMarketingDocumentsByIds(selectedDocumentIds);
                int processedCount = 0;
                int skippedCount = 0;

                foreach (AdminDocumentRecord record in selectedRecords)
                {
                    // "MarketingDocument/Content/Flyers/a.pdf" becomes "Content/Flyers/a.pdf",
                    // whose parent "Content/Flyers" is compared with the target ignoring case.
                    string currentRelativePath = NormalizeRelativeFolderPath(record.FilePath);
                    string currentParentFolder = GetParentFolder(currentRelativePath);

                    if (bulkAction == "move" && string.Equals(currentParentFolder, targetFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        skippedCount++;
                        continue;
                    }

                    // Both the stored path and the target go through GetMarketingPhysicalPath. One
                    // that resolves outside the root throws and ends the batch in the catch, and
                    // records handled before it keep their changes.
                    string sourcePhysicalPath = GetMarketingPhysicalPath(currentRelativePath);
                    if (!File.Exists(sourcePhysicalPath))
                    {
                        skippedCount++;
                        continue;
                    }

                    string destinationFolderPhysicalPath = GetMarketingPhysicalPath(targetFolder);
                    if (!Directory.Exists(destinationFolderPhysicalPath))
                    {
                        Directory.CreateDirectory(destinationFolderPhysicalPath);
                    }

                    // File.Move and File.Copy without the overwrite flag throw when the
                    // destination exists, so a free name is picked first.
                    string destinationFileName = GenericHelper.GetUniqueFileName(destinationFolderPhysicalPath, record.FileName);
                    string destinationPhysicalPath = Path.Combine(destinationFolderPhysicalPath, destinationFileName);
                    // Target "Logo-Package/Print" with name "a.pdf" gives stored path
                    // "MarketingDocument/Logo-Package/Print/a.pdf".
                    string destinationRelativePath = (targetFolder + "/" + destinationFileName).Replace("\\", "/");
                    string destinationDbPath = "MarketingDocument/" + destinationRelativePath;

                    // The disk change comes first; if the database call then throws, the file is
                    // already in its new place and the remaining records are not processed.
                    if (bulkAction == "move")
                    {
                        File.Move(sourcePhysicalPath, destinationPhysicalPath);
                        _AdminDocumentClass.UpdateMarketingDocumentLocation(record.DocumentID, destinationFileName, destinationDbPath);
                    }
                    else
                    {
                        File.Copy(sourcePhysicalPath, destinationPhysicalPath);
                        _AdminDocumentClass.InsertMarketingDocumentCopyFromExisting(record.DocumentID, destinationFileName, destinationDbPath);
                    }

                    processedCount++;
                }

                ResetBulkSelection();
                BindRepeater(GetCurrentFolderFilter());
                if (!string.IsNullOrEmpty(ddlFolders.SelectedValue))
                {
                    LoadSubFoldersAndFiles(ddlFolders.SelectedValue);
                }

                // E.g. three processed and two skipped gives "3 document(s) moved successfully.
                // Skipped 2.", shown as a warning only when nothing was processed.
                string actionLabel = bulkAction == "move" ? "moved" : "copied";
                string summaryMessage = $"{processedCount} document(s) {actionLabel} successfully.";
                if (skippedCount > 0)
                {
                    summaryMessage += $" Skipped {skippedCount}.";
                }

                GenericHelper.ShowToastrMessage(this, summaryMessage, processedCount > 0 ? "success" : "warning");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }



        /// <summary>
        /// Refills ddlFolders with six fixed type names, creating each folder under the root when
        /// missing; other folders on disk are not listed at top level. The selection is the
        /// "doctype" query value if it matches an item, otherwise the first item. Subfolder lists
        /// are then loaded for it, and "subfolder" from the query is applied if the rebuilt list
        /// contains it.
        /// </summary>
        protected void LoadRootFolders()
        {
            try
            {
                ddlFolders.Items.Clear();

                //  Configurable Path from web.config
                string marketingPath = GetMarketingBasePath();

                if (!Directory.Exists(marketingPath))
                {
                    Directory.CreateDirectory(marketingPath);
                }

                // Known top-level document types (match the upload dropdown)
                string[] requiredFolders = new[]
                {
                    "Brand Guide",
                    "Content",
                    "Logo-Package",
                    "Photography",
                    "Presentations",
                    "Social Media Assets"
                };

                // Ensure required folders exist on disk and populate dropdown
                foreach (var folderName in requiredFolders)
                {
                    string fullPath = Path.Combine(marketingPath, folderName);
                    if (!Directory.Exists(fullPath))
                    {
                        Directory.CreateDirectory(fullPath);
                    }

                    // Folder list shows Brand Guide, Content, Logo-Package, Photography, Presentations, Social Media Assets.
                    ddlFolders.Items.Add(new System.Web.UI.WebControls.ListItem(folderName, folderName));
                }

                if (ddlFolders.Items.Count > 0)
                {
                    // Prefer query string selection if present
                    string requestedDocType = Request.QueryString["doctype"];
                    string requestedSubFolder = Request.QueryString["subfolder"];

                    // FindByValue screens the query value first, because setting SelectedValue to
                    // a value absent from a populated list throws.
                    string selectedValue = ddlFolders.Items[0].Value;
                    if (!string.IsNullOrEmpty(requestedDocType))
                    {
                        var match = ddlFolders.Items.FindByValue(requestedDocType);
                        if (match != null)
                            selectedValue = requestedDocType;
                    }

                    ddlFolders.SelectedValue = selectedValue;
                    LoadSubFoldersAndFiles(selectedValue);

                    if (!string.IsNullOrEmpty(requestedSubFolder))
                    {
                        var targetSub = ddlSubFolders.Items.FindByValue(requestedSubFolder);
                        if (targetSub != null)
                        {
                            ddlSubFolders.SelectedValue = requestedSubFolder;
                        }
                    }

                    // The repeater is filtered by the top-level type even when a subfolder was
                    // restored from the query string.
                    BindRepeater(selectedValue);
                }
                else
                {
                    BindRepeater(GetCurrentFolderFilter());
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                //show error message
                string message = "Something went wrong. Please try again.";

                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Changing the type rebuilds its folder lists and shows documents at every depth under it.
        /// </summary>
        protected void ddlFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selected = ddlFolders.SelectedValue;
            LoadSubFoldersAndFiles(selected);
            BindRepeater(selected);
        }

        /// <summary>
        /// Rebuilds three dropdowns for one top-level folder: ddlSubFolders (upload target),
        /// ddlSubFolders_Sub (parent for a new subfolder) and ddlBulkTargetFolder. Each gets the
        /// folder itself, then every nested folder depth-first, with '/'-separated root-relative
        /// values. ddlSubFolders also gets a blank first option and the two create options last;
        /// the bulk list gets its own blank first option. If the folder does not exist on disk, all
        /// three stay empty.
        /// </summary>
        protected void LoadSubFoldersAndFiles(string selectedFolder)
        {
            try
            {
                ddlSubFolders.Items.Clear();
                ddlSubFolders_Sub.Items.Clear();
                if (ddlBulkTargetFolder != null)
                {
                    ddlBulkTargetFolder.Items.Clear();
                }

                // selectedFolder comes from a posted dropdown or the query string. A value
                // resolving outside the root throws, and the catch reports it with the lists left
                // empty.
                string rootPath = GetMarketingPhysicalPath(selectedFolder);

                if (Directory.Exists(rootPath))
                {
                    // Add default options
                    ddlSubFolders.Items.Add(new ListItem("-- Select Option --", ""));
                    if (ddlBulkTargetFolder != null)
                    {
                        ddlBulkTargetFolder.Items.Add(new ListItem("-- Select Target Folder --", ""));
                    }

                    // Add the Root Folder itself as a selectable option
                    ddlSubFolders.Items.Add(new ListItem(selectedFolder, selectedFolder));
                    ddlSubFolders_Sub.Items.Add(new ListItem(selectedFolder, selectedFolder));
                    if (ddlBulkTargetFolder != null)
                    {
                        ddlBulkTargetFolder.Items.Add(new ListItem(selectedFolder, selectedFolder));
                    }

                    // Recursive scan
                    AddFoldersRecursive(rootPath, "---");

                    ddlSubFolders.Items.Add(new ListItem("+ Create New Folder...", "CREATE_NEW"));
                    ddlSubFolders.Items.Add(new ListItem("+ Create New Sub Folder...", "CREATE_NEW_SUB"));
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                //show error message
                string message = "Something went wrong. Please try again.";

                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Adds each directory below currentPath to the three dropdowns, depth-first, with one more
        /// "---" per level. Under root\Content, Flyers shows as "---Flyers" and Flyers\Print as
        /// "------Print". The value removes the base-path text from the full directory path and
        /// turns '\' into '/', giving "Content/Flyers/Print". An error is logged and stops only the
        /// remaining entries at that level; outer levels continue.
        /// </summary>
        private void AddFoldersRecursive(string currentPath, string indent)
        {
            try
            {
                string[] dirs = Directory.GetDirectories(currentPath);
                foreach (string dir in dirs)
                {
                    string dirName = System.IO.Path.GetFileName(dir);
                    // Create relative path by removing the root
                    string relativePath = dir.Replace(GetMarketingBasePath(), "").Replace("\\", "/").TrimStart('/');

                    ddlSubFolders.Items.Add(new ListItem(indent + dirName, relativePath));
                    ddlSubFolders_Sub.Items.Add(new ListItem(indent + dirName, relativePath));
                    if (ddlBulkTargetFolder != null)
                    {
                        ddlBulkTargetFolder.Items.Add(new ListItem(indent + dirName, relativePath));
                    }

                    AddFoldersRecursive(dir, indent + "---");
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        /// <summary>
        /// Only "CREATE_NEW" opens the new-folder modal here, and the dropdown then returns to its
        /// first, blank option; "CREATE_NEW_SUB" triggers nothing in this handler.
        /// </summary>
        protected void ddlSubFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlSubFolders.SelectedValue == "CREATE_NEW")
            {
                ScriptManager.RegisterStartupScript(this, GetType(), "ShowModal", "$('#newFolderModal').modal('show');", true);
                ddlSubFolders.SelectedIndex = 0; // Reset selection
            }
        }

        /// <summary>
        /// Creates a folder directly under the selected type, leaving an existing one untouched. It
        /// then rebuilds the lists and selects the new folder in ddlSubFolders. Under "Brand
        /// Guide", typing "Brand Guide - Print" yields folder "Print" and value "Brand
        /// Guide/Print", the same form AddFoldersRecursive produces. Nothing happens when the type
        /// or the cleaned name is empty.
        /// </summary>
        protected void btnCreateFolder_Click(object sender, EventArgs e)
        {
            try
            {
                string parentFolder = ddlFolders.SelectedValue;
                string newFolderRequest = txtNewFolderName.Text.Trim();
                string folderName = NormalizeFolderNameForParent(newFolderRequest, parentFolder);

                if (!string.IsNullOrEmpty(parentFolder) && !string.IsNullOrEmpty(folderName))
                {
                    string fullPath = GetMarketingPhysicalPath(parentFolder, folderName);

                    if (!Directory.Exists(fullPath))
                    {
                        Directory.CreateDirectory(fullPath);
                    }

                    txtNewFolderName.Text = "";
                    LoadSubFoldersAndFiles(parentFolder);

                    // Try to select the new folder
                    string newFolderValue = parentFolder + "/" + folderName;
                    var item = ddlSubFolders.Items.FindByValue(newFolderValue);
                    if (item != null)
                    {
                        ddlSubFolders.SelectedValue = newFolderValue;
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                //show error message
                string message = "Something went wrong. Please try again.";

                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Like btnCreateFolder_Click, but the parent is the folder chosen in ddlSubFolders_Sub, at
        /// any depth. The repeated-prefix check uses that full path: under "Brand Guide/Print",
        /// "Brand Guide Print Flyers" becomes "Flyers". A type is required but a parent is not; an
        /// empty parent is skipped by GetMarketingPhysicalPath, so the folder is made directly
        /// under the root.
        /// </summary>
        protected void btnCreateSubFolder_Click(object sender, EventArgs e)
        {
            try
            {
                string parentFolder = ddlFolders.SelectedValue;
                string parentSubFolder = ddlSubFolders_Sub.SelectedValue;
                string newFolderRequest = txtNewSubFolderName.Text.Trim();
                string folderName = NormalizeFolderNameForParent(newFolderRequest, parentSubFolder);

                if (!string.IsNullOrEmpty(parentFolder) && !string.IsNullOrEmpty(folderName))
                {
                    string fullPath = GetMarketingPhysicalPath(parentSubFolder, folderName);

                    if (!Directory.Exists(fullPath))
                    {
                        Directory.CreateDirectory(fullPath);
                    }

                    txtNewSubFolderName.Text = "";
                    LoadSubFoldersAndFiles(parentFolder);

                    // Try to select the new folder
                    string newFolderValue = NormalizeRelativeFolderPath(parentSubFolder) + "/" + folderName;
                    var item = ddlSubFolders.Items.FindByValue(newFolderValue);
                    if (item != null)
                    {
                        ddlSubFolders.SelectedValue = newFolderValue;
                    }
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                //show error message
                string message = "Something went wrong. Please try again.";

                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Renames one folder in place, then rewrites the stored paths under it. It rejects: no
        /// folder chosen, an empty name after cleaning, a name equal to the current one ignoring
        /// case, a missing source, an existing destination. If anything throws after
        /// Directory.Move, including the database update, the folder is moved back where possible;
        /// a failed move-back is ignored.
        /// </summary>
        protected void btnRenameFolder_Click(object sender, EventArgs e)
        {
            string parentFolder = ddlFolders.SelectedValue;
            string selectedFolder = NormalizeRelativeFolderPath(hfFolderToRename.Value);
            string newFolderName = txtRenameFolderName.Text.Trim();

            if (string.IsNullOrEmpty(selectedFolder))
            {
                GenericHelper.ShowToastrMessage(this, "Please select a folder to rename.", "error");
                return;
            }

            // "Content/Flyers/Old" gives parent "Content/Flyers". A top-level "Content" gives an
            // empty parent, and the renamed folder then sits directly under the root.
            string parentRelativePath = Path.GetDirectoryName(selectedFolder.Replace("/", "\\"));
            parentRelativePath = NormalizeRelativeFolderPath(parentRelativePath);
            string safeFolderName = NormalizeFolderNameForParent(newFolderName, parentRelativePath);

            if (string.IsNullOrEmpty(safeFolderName))
            {
                GenericHelper.ShowToastrMessage(this, "Please enter a valid folder name.", "error");
                return;
            }

            string currentFolderName = Path.GetFileName(selectedFolder.Replace("/", "\\"));
            // Comparing without case means a rename that only changes letter case is refused.
            if (string.Equals(currentFolderName, safeFolderName, StringComparison.OrdinalIgnoreCase))
            {
                GenericHelper.ShowToastrMessage(this, "The new folder name matches the current folder name.", "error");
                return;
            }

            string renamedRelativePath = string.IsNullOrEmpty(parentRelativePath)
                ? safeFolderName
                : parentRelativePath + "/" + safeFolderName;

            string sourceFolderPath = GetMarketingPhysicalPath(selectedFolder);
            string destinationFolderPath = GetMarketingPhysicalPath(renamedRelativePath);

            if (!Directory.Exists(sourceFolderPath))
            {
                GenericHelper.ShowToastrMessage(this, "The selected folder could not be found.", "error");
                return;
            }

            if (Directory.Exists(destinationFolderPath))
            {
                GenericHelper.ShowToastrMessage(this, "A folder with that name already exists.", "error");
                return;
            }

            bool folderMoved = false;

            try
            {
                Directory.Move(sourceFolderPath, destinationFolderPath);
                folderMoved = true;

                // Old and new prefixes are passed in stored-path form; the count returned is
                // reported in the success message.
                int updatedRecords = _AdminDocumentClass.RenameMarketingDocumentFolderPaths(
                    "MarketingDocument/" + selectedFolder,
                    "MarketingDocument/" + renamedRelativePath
                );

                txtRenameFolderName.Text = string.Empty;
                hfFolderToRename.Value = string.Empty;

                LoadSubFoldersAndFiles(parentFolder);
                var renamedItem = ddlSubFolders.Items.FindByValue(renamedRelativePath);
                if (renamedItem != null)
                {
                    ddlSubFolders.SelectedValue = renamedRelativePath;
                }
                BindRepeater(GetCurrentFolderFilter());

                GenericHelper.ShowToastrMessage(
                    this,
                    $"Folder renamed successfully. Updated {updatedRecords} document link(s).",
                    "success"
                );
            }
            catch (Exception ex)
            {
                // Moves back only if the first move completed and the disk still shows it. A
                // failure before or during Directory.Move therefore never causes a second move.
                if (folderMoved && Directory.Exists(destinationFolderPath) && !Directory.Exists(sourceFolderPath))
                {
                    try
                    {
                        Directory.Move(destinationFolderPath, sourceFolderPath);
                    }
                    catch
                    {
                    }
                }

                _ErrorLog.InsertErrorlog(ex);

                string message = "Something went wrong. Please try again.";
                string script = $"toastr.error('{message}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Returns the cleaned name, minus any leading part that repeats the parent path's letters
        /// and digits, so typing the parent name in front leaves only the child part. Matching uses
        /// only lowercased letters and digits, so spaces, slashes and hyphens are ignored. If
        /// stripping leaves nothing, the full cleaned name is kept: "Content" under "Content" stays
        /// "Content". Empty or wholly invalid input returns an empty string.
        /// </summary>
        private static string NormalizeFolderNameForParent(string folderName, string parentRelativePath)
        {
            string safeFolderName = SanitizeFolderName(folderName);
            if (string.IsNullOrEmpty(safeFolderName))
            {
                return string.Empty;
            }

            string parentToken = BuildComparableToken(parentRelativePath);
            string folderToken = BuildComparableToken(safeFolderName);

            if (!string.IsNullOrEmpty(parentToken) && folderToken.StartsWith(parentToken, StringComparison.OrdinalIgnoreCase))
            {
                string strippedFolderName = StripParentPrefixFromFolderName(safeFolderName, parentToken.Length);
                string normalizedChildName = SanitizeFolderName(strippedFolderName);

                if (!string.IsNullOrEmpty(normalizedChildName))
                {
                    return normalizedChildName;
                }
            }

            return safeFolderName;
        }

        /// <summary>
        /// Turns '\' into '/', trims spaces and outer slashes, then removes one leading
        /// "MarketingDocument/" ignoring case. "\MarketingDocument\Content\a.pdf" becomes
        /// "Content/a.pdf"; null or blank gives "".
        /// </summary>
        private static string NormalizeRelativeFolderPath(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                return string.Empty;
            }

            string normalized = folderPath.Replace("\\", "/").Trim().Trim('/');
            if (normalized.StartsWith("MarketingDocument/", StringComparison.OrdinalIgnoreCase))
            {
                normalized = normalized.Substring("MarketingDocument/".Length).Trim('/');
            }

            return normalized;
        }

        /// <summary>
        /// Removes every character in Path.GetInvalidFileNameChars, which includes '/' everywhere
        /// and '\' on Windows, so a name cannot add a path level. Then collapses whitespace runs to
        /// one space, trims, and drops trailing dots: "  Print   Ads.. " becomes "Print Ads".
        /// </summary>
        private static string SanitizeFolderName(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                return string.Empty;
            }

            string safeName = folderName.Trim();
            char[] invalidChars = Path.GetInvalidFileNameChars();

            foreach (char invalidChar in invalidChars)
            {
                safeName = safeName.Replace(invalidChar.ToString(), string.Empty);
            }

            safeName = Regex.Replace(safeName, @"\s{2,}", " ");
            return safeName.Trim().TrimEnd('.');
        }

        /// <summary>
        /// Walks forward until comparablePrefixLength letters or digits have been passed, counting
        /// nothing else, then drops leading spaces, hyphens and underscores. For "Brand Guide -
        /// Print" with length 10, the walk stops after "Guide", leaving " - Print", which becomes
        /// "Print". If the name runs out first, the result is empty.
        /// </summary>
        private static string StripParentPrefixFromFolderName(string folderName, int comparablePrefixLength)
        {
            int comparableCharactersSeen = 0;
            int index = 0;

            while (index < folderName.Length && comparableCharactersSeen < comparablePrefixLength)
            {
                if (char.IsLetterOrDigit(folderName[index]))
                {
                    comparableCharactersSeen++;
                }

                index++;
            }

            string strippedFolderName = folderName.Substring(index).TrimStart(' ', '-', '_');
            return strippedFolderName;
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased invariantly: "Brand Guide/Print" gives
        /// "brandguideprint"; blank input gives "".
        /// </summary>
        private static string BuildComparableToken(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            return new string(value.Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());
        }

        /// <summary>
        /// A null table gives an empty DataTable with no columns, and an empty filter returns every
        /// row. Otherwise rows are kept whose FilePath is at or below "MarketingDocument/" plus the
        /// filter, at any depth. When nothing matches, Clone returns an empty table with the same
        /// columns, since CopyToDataTable throws on an empty sequence.
        /// </summary>
        private DataTable FilterDocumentsByFolder(DataTable documents, string folderFilter)
        {
            if (documents == null)
            {
                return new DataTable();
            }

            string normalizedFolderFilter = NormalizeRelativeFolderPath(folderFilter);
            if (string.IsNullOrEmpty(normalizedFolderFilter))
            {
                return documents;
            }

            string folderRootPath = "MarketingDocument/" + normalizedFolderFilter;
            var filteredRows = documents.AsEnumerable().Where(row =>
                IsDocumentInFolder(row["FilePath"], folderRootPath));

            if (!filteredRows.Any())
            {
                return documents.Clone();
            }

            return filteredRows.CopyToDataTable();
        }

        /// <summary>
        /// Uses the chosen subfolder unless it is blank or a create option; otherwise falls back to
        /// the top-level type.
        /// </summary>
        private string GetCurrentFolderFilter()
        {
            string subFolder = ddlSubFolders == null ? string.Empty : ddlSubFolders.SelectedValue;

            if (!string.IsNullOrWhiteSpace(subFolder) &&
                subFolder != "CREATE_NEW" &&
                subFolder != "CREATE_NEW_SUB")
            {
                return subFolder;
            }

            return ddlFolders == null ? string.Empty : ddlFolders.SelectedValue;
        }

        /// <summary>
        /// Matches the folder path itself or anything below it, ignoring case, after turning '\'
        /// into '/'. The appended '/' keeps "MarketingDocument/Content" from matching
        /// "MarketingDocument/Content2/x". A null or DBNull path never matches.
        /// </summary>
        private static bool IsDocumentInFolder(object filePathValue, string folderRootPath)
        {
            string filePath = filePathValue == null || filePathValue == DBNull.Value
                ? string.Empty
                : filePathValue.ToString().Replace("\\", "/").Trim();

            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(folderRootPath))
            {
                return false;
            }

            return filePath.Equals(folderRootPath, StringComparison.OrdinalIgnoreCase) ||
                   filePath.StartsWith(folderRootPath + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The hidden field holds comma-separated ids. "5,12,x,5,-3," yields 5 and 12: blanks are
        /// dropped, non-numbers become 0, ids of 0 or less are filtered out and duplicates removed.
        /// </summary>
        private List<int> ParseSelectedDocumentIds()
        {
            return (hfBulkSelectedIds.Value ?? string.Empty)
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(value => int.TryParse(value, out int documentId) ? documentId : 0)
                .Where(id => id > 0)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Clears the posted ids and action and returns the target folder dropdown to its first
        /// item when it has any.
        /// </summary>
        private void ResetBulkSelection()
        {
            hfBulkSelectedIds.Value = string.Empty;
            hfBulkAction.Value = string.Empty;
            if (ddlBulkTargetFolder.Items.Count > 0)
            {
                ddlBulkTargetFolder.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns the text before the last '/' after trimming outer slashes:
        /// "Content/Flyers/a.pdf" gives "Content/Flyers". A single segment such as "a.pdf" gives
        /// "".
        /// </summary>
        private static string GetParentFolder(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return string.Empty;
            }

            string normalizedPath = relativePath.Trim('/');
            int lastSeparatorIndex = normalizedPath.LastIndexOf('/');
            if (lastSeparatorIndex <= 0)
            {
                return string.Empty;
            }

            return normalizedPath.Substring(0, lastSeparatorIndex);
        }
    }
}
