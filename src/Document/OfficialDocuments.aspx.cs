/*
 * Runs an admin page that stores official documents as files under a configured Documents folder
 * and keeps one database row per file through AdminDocumentClass. On the first GET, Page_Load
 * checks the session user and builds the five fixed root folders. It then fills three folder
 * dropdowns by walking the directory tree and binds the repeater, which is filtered in memory by
 * path prefix. The upload, delete, bulk move, bulk copy, bulk remove, create-folder and rename
 * handlers each change the disk first and then update the matching rows, and most of them rebind
 * using the folder picked in the dropdowns. Database paths use the form
 * "OfficialDocument/<relative path>" with forward slashes. Physical paths are mostly built through
 * GetDocumentsPhysicalPath, which rejects any result that leaves the base folder.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using System.Web.Services;

namespace ElreDor.Document
{
    public partial class OfficialDocuments : Page
    {
        /// <summary>
        /// Page-level helpers shared by the handlers; btnUpload creates its own AdminDocumentClass
        /// for each saved file instead of using this field.
        /// </summary>
        FillControls _FillControls = new FillControls();
        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        ErrorLog _ErrorLog = new ErrorLog();

        /// <summary>
        /// Resolves the "Documents" app setting to an absolute path; a relative setting is resolved
        /// against the process's current directory. A missing or blank setting throws, so callers
        /// end up in their catch blocks and show the generic error toast.
        /// </summary>
        private static string GetDocumentsBasePath()
        {
            string documentsPath = System.Configuration.ConfigurationManager.AppSettings["Documents"];
            if (string.IsNullOrWhiteSpace(documentsPath))
            {
                throw new InvalidOperationException("Documents path is not configured.");
            }

            return Path.GetFullPath(documentsPath);
        }

        /// <summary>
        /// Joins the non-blank parts onto the base folder, resolves the result, then requires that
        /// it still lies under the base. Example: base C:\Docs with parts "Compliance" and
        /// "..\..\x" resolves to C:\x, which fails the prefix check and throws. Blank parts are
        /// skipped, so an empty selection returns the base folder itself.
        /// </summary>
        private static string GetDocumentsPhysicalPath(params string[] parts)
        {
            string basePath = GetDocumentsBasePath();
            string fullPath = basePath;
            foreach (string part in parts)
            {
                if (!string.IsNullOrWhiteSpace(part))
                {
                    fullPath = Path.Combine(fullPath, part);
                }
            }

            // GetFullPath collapses "." and ".." segments, so the check below compares the real
            // target and not the raw text.
            fullPath = Path.GetFullPath(fullPath);

            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Appending a separator to both sides stops a sibling such as C:\Docs2 from passing as
            // being under C:\Docs, while the base itself still passes; the comparison ignores
            // case.
            string baseWithSeparator = basePath.TrimEnd(separators) + Path.DirectorySeparatorChar;
            if (!(fullPath.TrimEnd(separators) + Path.DirectorySeparatorChar).StartsWith(baseWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("Path is outside the documents folder.");
            }

            return fullPath;
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Users with no session user or no role go to the login page; Redirect with true ends
            // the response, so nothing below runs for them.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            // The loader is shown on every request; only a successful BindRepeater hides it again.
            PageLoaderHelper.ShowPageLoader(this);
            if (!IsPostBack)
            {
                // Folder lists are built only on the first GET; postbacks keep the dropdown
                // contents from view state.
                LoadRootFolders();
            }
        }

        /// <summary>
        /// Loads every admin document and narrows the list in memory to one folder. A null or blank
        /// filter shows all rows. On failure the error is logged, a toast is shown and the repeater
        /// keeps its old data.
        /// </summary>
        private void BindRepeater(string folderFilter = null)
        {
            try
            {
                DataTable dt = _AdminDocumentClass.GetAdminDocuments();
                DataTable filteredDt = FilterDocumentsByFolder(dt, folderFilter);
                _FillControls.FillRepeater(Repeater1, filteredDt);
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        protected void btnUpload_Click(object sender, EventArgs e)
        {
            try
            {
                // HasFiles is false when nothing was chosen, which leads to the "select at least
                // one file" message at the bottom.
                if (fileUploader.HasFiles)
                {
                    string selectedFolder = ddlFolders.SelectedValue;
                    // "0" and empty are treated as no root folder chosen.
                    if (selectedFolder == "0" || string.IsNullOrEmpty(selectedFolder))
                    {
                        GenericHelper.ShowToastrMessage(this, "Please select a document type.", "error");
                        return;
                    }

                    // These five flags go to InsertAdminDocument. Exactly one is true when the
                    // root is one of the fixed names built in LoadRootFolders; all are false
                    // otherwise.
                    bool isCompliance = selectedFolder == "Compliance";
                    bool isEmployment = selectedFolder == "Employment";
                    bool isMailingLabel = selectedFolder == "Mailing_Labels";
                    bool isNoticeTemplates = selectedFolder == "Notice_Templates";
                    bool isOfficeTraining = selectedFolder == "Office_Training";

                    // Reads the setting directly and creates the base folder if it does not exist
                    // yet.
                    string basePath = System.Configuration.ConfigurationManager.AppSettings["Documents"];
                    if (!Directory.Exists(basePath))
                    {
                        Directory.CreateDirectory(basePath);
                    }

                    string selectedSub = ddlSubFolders.SelectedValue;
                    // CREATE_NEW and CREATE_NEW_SUB are dropdown actions, not folders, so they
                    // cannot be used as upload targets.
                    if (string.IsNullOrEmpty(selectedSub) || selectedSub == "CREATE_NEW" || selectedSub == "CREATE_NEW_SUB")
                    {
                        GenericHelper.ShowToastrMessage(this, "Please select a valid upload folder.", "error");
                        return;
                    }

                    // Dropdown values use forward slashes. Example: "Compliance/Forms" becomes
                    // "Compliance\Forms", the file goes to <base>\Compliance\Forms, and the stored
                    // folder is "OfficialDocument/Compliance/Forms". Trimming the slashes keeps
                    // Path.Combine from treating the value as rooted.
                    string requestedFolderPath = selectedSub.Replace("/", "\\").Trim('\\');
                    string uploadFolderPath = Path.GetFullPath(Path.Combine(basePath, requestedFolderPath));
                    string dbFilePath = "OfficialDocument/" + selectedSub.Replace("\\", "/").Trim('/');

                    if (!Directory.Exists(uploadFolderPath))
                    {
                        Directory.CreateDirectory(uploadFolderPath);
                    }

                    // Counts saved files only. An invalid file returns at once, so files saved
                    // earlier in the loop keep their rows, but no success message or redirect is
                    // shown.
                    int uploadedCount = 0;
                    foreach (System.Web.HttpPostedFile postedFile in fileUploader.PostedFiles)
                    {
                        // Validation is left to GenericHelper; the first rejected file stops the
                        // whole batch.
                        if (!GenericHelper.IsAllowedFile(postedFile.FileName, postedFile.ContentLength))
                        {
                            GenericHelper.ShowToastrMessage(this, "Invalid file type or file size exceeds 50 MB: " + System.IO.Path.GetFileName(postedFile.FileName), "error");
                            return;
                        }

                        // The extension is lowercased, so "Report.PDF" is saved with ".pdf".
                        string extension = Path.GetExtension(postedFile.FileName).ToLower();

                        // Use file name without extension for cleaning
                        string originalFileName = Path.GetFileNameWithoutExtension(postedFile.FileName);

                        // Fallback in case it's empty
                        if (string.IsNullOrEmpty(originalFileName))
                        {
                            originalFileName = Path.GetFileNameWithoutExtension(postedFile.FileName);
                        }

                        // Clean up file name (remove bad chars)
                        originalFileName = System.Text.RegularExpressions.Regex.Replace(originalFileName, @"[^\w\-\. ]", "");

                        // Build final file name with correct extension
                        string uniqueFileName = GenericHelper.GetUniqueFileName(uploadFolderPath, originalFileName + extension);

                        // GenericHelper picks a name not yet used in the folder. The physical path
                        // and the stored path are both built from that same name, so the row and
                        // the file stay in step.
                        string uploadedFilePath = Path.GetFullPath(Path.Combine(uploadFolderPath, uniqueFileName));
                        string dbUploadedFilePath = dbFilePath.TrimEnd('/') + "/" + uniqueFileName;
                        // The \\?\ form lets SaveAs write paths longer than the classic Windows
                        // limit.
                        string extendedPath = GetExtendedPath(uploadedFilePath);
                        postedFile.SaveAs(extendedPath);

                        // Calculate dimensions if it's an image
                        string dimensions = "-";
                        if (IsImageFile(extension))
                        {
                            try
                            {
                                // Skip System.Drawing for .webp as it is not supported
                                if (extension != ".webp")
                                {
                                    using (System.Drawing.Image img = System.Drawing.Image.FromFile(uploadedFilePath))
                                    {
                                        dimensions = string.Format("{0}x{1}", img.Width, img.Height);
                                    }
                                }
                            }
                            catch { dimensions = "-"; }
                        }

                        // Use Classes.AdminDocumentClass
                        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
                        // One row per saved file, recording the stored path, the uploading user
                        // and the root-folder flags.
                        _AdminDocumentClass.InsertAdminDocument(
                            uniqueFileName,
                            dbUploadedFilePath,
                            SessionState._User.UserName,
                            isCompliance,
                            isEmployment,
                            isMailingLabel,
                            isNoticeTemplates,
                            isOfficeTraining
                        );
                        uploadedCount++;
                    }

                    if (uploadedCount > 0)
                    {
                        string successMessage = $"{uploadedCount} file(s) uploaded successfully.";
                        // The doctype and subfolder are passed in the query string so that
                        // LoadRootFolders can restore both selections on the fresh GET after the
                        // client-side redirect.
                        string redirectUrl = Request.Path + "?doctype=" + System.Web.HttpUtility.UrlEncode(ddlFolders.SelectedValue) + "&subfolder=" + System.Web.HttpUtility.UrlEncode(ddlSubFolders.SelectedValue);
                        string script = $@"
                        toastr.success('{successMessage}', 'Success');
                        setTimeout(function() {{ window.location = '{redirectUrl}'; }}, 200);";
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "showSuccessMessage", script, true);
                    }
                }
                else
                {
                    GenericHelper.ShowToastrMessage(this, "Please select at least one file.", "error");
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        /// <summary>
        /// Turns an absolute Windows path into the extended-length form. Example: C:\Docs\a.pdf
        /// becomes \\?\C:\Docs\a.pdf, and \\srv\share\a.pdf becomes \\?\UNC\srv\share\a.pdf. Paths
        /// that already have the prefix, and all paths on platforms whose separator is '/', are
        /// returned unchanged. Callers pass full paths, which the prefix form needs.
        /// </summary>
        private string GetExtendedPath(string path)
        {
            if (path.StartsWith(@"\\?\") || Path.DirectorySeparatorChar == '/')
                return path;

            if (path.StartsWith(@"\\"))
                return @"\\?\UNC\" + path.Substring(2);

            return @"\\?\" + path;
        }


        /// <summary>
        /// Returns true for five raster extensions, in any letter case.
        /// </summary>
        private bool IsImageFile(string extension)
        {
            string ext = extension.ToLower();
            return ext == ".jpg" || ext == ".jpeg" || ext == ".png" || ext == ".bmp" || ext == ".gif";
        }

        /// <summary>
        /// Deletes the single document whose ID the client put in hfSelectedID; a non-numeric value
        /// throws in Convert.ToInt32 and is caught below.
        /// </summary>
        protected void btnConfirmDelete_Click(object sender, EventArgs e)
        {
            try
            {
                string selectedId = hfSelectedID.Value;

                if (!string.IsNullOrEmpty(selectedId))
                {
                    int documentId = Convert.ToInt32(selectedId);
                    // The file is removed before the row. If no record is found, the row delete
                    // still runs for that ID.
                    AdminDocumentRecord record = _AdminDocumentClass.GetAdminDocumentsByIds(new List<int> { documentId }).FirstOrDefault();
                    if (record != null)
                    {
                        // A failure here jumps to the catch block, so the row is kept; this
                        // differs from the bulk remove, which carries on past file errors.
                        DirectoryHelper.DeleteFileSafe(record.FilePath);
                    }

                    _AdminDocumentClass.DeleteAdminDocument(documentId);
                    // Rebinding with the current filter keeps the user in the same folder view.
                    BindRepeater(GetCurrentFolderFilter());
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        protected void btnBulkRemove_Click(object sender, EventArgs e)
        {
            try
            {
                // Empty or unparsable selections give an empty list and stop here with an error
                // toast.
                List<int> selectedIds = ParseSelectedDocumentIds();
                if (!selectedIds.Any())
                {
                    GenericHelper.ShowToastrMessage(this, "Please select at least one document.", "error");
                    return;
                }

                List<AdminDocumentRecord> records = _AdminDocumentClass.GetAdminDocumentsByIds(selectedIds);
                int deletedCount = 0;
                // Only IDs that still have a row are processed, so deletedCount can be lower than
                // the number of IDs selected.
                foreach (AdminDocumentRecord record in records)
                {
                    try
                    {
                        // File errors are swallowed per record, so the row is still deleted and
                        // the loop moves on to the next one.
                        DirectoryHelper.DeleteFileSafe(record.FilePath);
                    }
                    catch
                    {
                        // Continue record deletion even if file delete fails for stale paths.
                    }

                    _AdminDocumentClass.DeleteAdminDocument(record.DocumentID);
                    deletedCount++;
                }

                // Clears the hidden selection so that a later postback does not act on the same
                // IDs again.
                ResetBulkSelection();
                BindRepeater(GetCurrentFolderFilter());
                GenericHelper.ShowToastrMessage(this, $"{deletedCount} document(s) removed successfully.", "success");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        protected void btnBulkApply_Click(object sender, EventArgs e)
        {
            try
            {
                List<int> selectedIds = ParseSelectedDocumentIds();
                if (!selectedIds.Any())
                {
                    GenericHelper.ShowToastrMessage(this, "Please select at least one document.", "error");
                    return;
                }

                // hfBulkAction is set on the client; it is compared trimmed and lowercased, and
                // only "move" and "copy" are accepted.
                string action = (hfBulkAction.Value ?? string.Empty).Trim().ToLowerInvariant();
                // The target is reduced to a relative path such as "Compliance/Forms", with any
                // "OfficialDocument/" prefix removed.
                string selectedTargetFolder = NormalizeRelativeFolderPath(ddlBulkTargetFolder.SelectedValue);
                if (!(action == "move" || action == "copy"))
                {
                    GenericHelper.ShowToastrMessage(this, "Please choose a bulk action.", "error");
                    return;
                }

                if (string.IsNullOrEmpty(selectedTargetFolder))
                {
                    GenericHelper.ShowToastrMessage(this, "Please select a target folder.", "error");
                    return;
                }

                List<AdminDocumentRecord> records = _AdminDocumentClass.GetAdminDocumentsByIds(selectedIds);
                int processedCount = 0;
                int skippedCount = 0;

                foreach (AdminDocumentRecord record in records)
                {
                    // Example: a stored path of "OfficialDocument/Compliance/a.pdf" gives
                    // "Compliance/a.pdf", whose parent folder is "Compliance".
                    string sourceRelativePath = NormalizeRelativeFolderPath(record.FilePath);
                    string sourceParentFolder = GetParentFolder(sourceRelativePath);

                    // Moving a file into the folder it is already in is skipped. Copying into the
                    // same folder is allowed and gets a unique name below.
                    if (action == "move" && string.Equals(sourceParentFolder, selectedTargetFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        skippedCount++;
                        continue;
                    }

                    // The stored path is checked against the base folder; a path outside it
                    // throws, which sends the whole batch to the outer catch.
                    string sourcePhysicalPath = GetDocumentsPhysicalPath(sourceRelativePath);
                    // Records whose file is gone from disk are counted as skipped, and their rows
                    // are left unchanged.
                    if (!File.Exists(sourcePhysicalPath))
                    {
                        skippedCount++;
                        continue;
                    }

                    string destinationFolderPath = GetDocumentsPhysicalPath(selectedTargetFolder);
                    if (!Directory.Exists(destinationFolderPath))
                    {
                        Directory.CreateDirectory(destinationFolderPath);
                    }

                    string desiredFileName = record.FileName;
                    // Keeps the record's file name unless that name is taken in the target, in
                    // which case GenericHelper chooses another.
                    string uniqueFileName = GenericHelper.GetUniqueFileName(destinationFolderPath, desiredFileName);
                    string destinationPhysicalPath = Path.Combine(destinationFolderPath, uniqueFileName);
                    // Forward slashes match the form of stored paths once the "OfficialDocument/"
                    // prefix is added.
                    string destinationRelativePath = (selectedTargetFolder + "/" + uniqueFileName).Replace("\\", "/");

                    // A move updates the existing row's name and path. A copy inserts a new row
                    // based on the original record's ID and points it at the new file.
                    if (action == "move")
                    {
                        File.Move(sourcePhysicalPath, destinationPhysicalPath);
                        _AdminDocumentClass.UpdateAdminDocumentLocation(record.DocumentID, uniqueFileName, "OfficialDocument/" + destinationRelativePath);
                    }
                    else
                    {
                        File.Copy(sourcePhysicalPath, destinationPhysicalPath);
                        _AdminDocumentClass.InsertAdminDocumentCopyFromExisting(record.DocumentID, uniqueFileName, "OfficialDocument/" + destinationRelativePath);
                    }

                    processedCount++;
                }

                ResetBulkSelection();
                BindRepeater(GetCurrentFolderFilter());
                // Example: three files selected for a move, one already in the target, gives "2
                // document(s) moved successfully. Skipped 1." The toast uses warning style when
                // nothing was processed.
                string message = $"{processedCount} document(s) {(action == "move" ? "moved" : "copied")} successfully.";
                if (skippedCount > 0)
                {
                    message += $" Skipped {skippedCount}.";
                }
                GenericHelper.ShowToastrMessage(this, message, processedCount > 0 ? "success" : "warning");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('Something went wrong. Please try again.');", true);
            }
        }

        protected void LoadRootFolders()
        {  
            try
            {
                ddlFolders.Items.Clear();

                // Throws if the setting is missing; the catch shows the generic error and the
                // dropdowns stay empty.
                string workingDirectory = GetDocumentsBasePath();

                // Ensure the parent "Documents" folder exists
                if (!Directory.Exists(workingDirectory))
                {
                    Directory.CreateDirectory(workingDirectory);
                }

                // The five fixed root folders are created if missing, and each one's value equals
                // its name; btnUpload compares against these same names for its flags.
                string[] defaultFolders = { "Compliance", "Employment", "Mailing_Labels", "Notice_Templates", "Office_Training" };
                
                foreach (string folderName in defaultFolders)
                {
                    string folderPath = Path.Combine(workingDirectory, folderName);
                    if (!Directory.Exists(folderPath))
                    {
                        Directory.CreateDirectory(folderPath);
                    }
                    ddlFolders.Items.Add(new ListItem(folderName, folderName));
                }

                // Auto-select first folder and load contents
                if (ddlFolders.Items.Count > 0)
                {
                    // These query values come from the redirect after an upload. The doctype is
                    // used only if it matches an item, otherwise the first folder is chosen.
                    string requestedDocType = Request.QueryString["doctype"];
                    string requestedSubFolder = Request.QueryString["subfolder"];
                    string targetDocType = ddlFolders.Items[0].Value;

                    if (!string.IsNullOrEmpty(requestedDocType) && ddlFolders.Items.FindByValue(requestedDocType) != null)
                    {
                        targetDocType = requestedDocType;
                    }

                    ddlFolders.SelectedValue = targetDocType;
                    // Subfolders must be loaded before the requested subfolder can be found and
                    // selected.
                    LoadSubFoldersAndFiles(targetDocType);

                    // The subfolder selection is restored, but the repeater below is filtered by
                    // the root folder only.
                    if (!string.IsNullOrEmpty(requestedSubFolder) && ddlSubFolders.Items.FindByValue(requestedSubFolder) != null)
                    {
                        ddlSubFolders.SelectedValue = requestedSubFolder;
                    }

                    // Bind documents with folder filter
                    BindRepeater(targetDocType);
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        /// <summary>
        /// Changing the root reloads all folder lists and shows that root's documents.
        /// </summary>
        protected void ddlFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedFolder = ddlFolders.SelectedValue;
            LoadSubFoldersAndFiles(selectedFolder);
            
            // Filter documents by selected folder
            BindRepeater(selectedFolder);
        }

        protected void LoadSubFoldersAndFiles(string selectedFolder)
        {
            try
            {
                // All three lists are cleared first, so a missing folder leaves them empty.
                ddlSubFolders.Items.Clear();
                ddlSubFolders_Sub.Items.Clear();
                ddlBulkTargetFolder.Items.Clear();
                
                // Throws if the selection points outside the base folder; an empty selection
                // resolves to the base folder itself.
                string currentFolder = GetDocumentsPhysicalPath(selectedFolder);
                
                if (Directory.Exists(currentFolder))
                {
                    // ddlSubFolders and ddlBulkTargetFolder start with a blank prompt, while
                    // ddlSubFolders_Sub has none, so its default is the root folder.
                    ddlSubFolders.Items.Add(new ListItem("-- Select Option --", ""));
                    ddlBulkTargetFolder.Items.Add(new ListItem("-- Select Target Folder --", ""));
                    ddlSubFolders.Items.Add(new ListItem(selectedFolder, selectedFolder));
                    ddlSubFolders_Sub.Items.Add(new ListItem(selectedFolder, selectedFolder));
                    ddlBulkTargetFolder.Items.Add(new ListItem(selectedFolder, selectedFolder));

                    // Recursively add folders with indentation
                    AddFoldersRecursive(currentFolder, "---");

                    // Add create new folder options
                    ddlSubFolders.Items.Add(new ListItem("+ Create New Folder...", "CREATE_NEW"));
                    // These action values are handled in ddlSubFolders_SelectedIndexChanged and
                    // are ignored by the upload handler and GetCurrentFolderFilter.
                    ddlSubFolders.Items.Add(new ListItem("+ Create New Sub Folder...", "CREATE_NEW_SUB"));
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        /// <summary>
        /// Walks the tree depth-first and adds every folder to all three lists, adding "---" per
        /// level. Example: &lt;base&gt;\Compliance\Forms is listed as "---Forms" with the value
        /// "Compliance/Forms". An error is logged and stops only the branch being read.
        /// </summary>
        private void AddFoldersRecursive(string currentPath, string indent)
        {
            try
            {
                string[] folders = Directory.GetDirectories(currentPath);
                foreach (string folder in folders)
                {
                    string folderName = Path.GetFileName(folder);
                    
                    // Calculate relative path from root
                    string relativePath = folder.Replace(GetDocumentsBasePath(), "").Replace("\\", "/").TrimStart('/');
                    
                    ddlSubFolders.Items.Add(new ListItem(indent + folderName, relativePath));
                    ddlSubFolders_Sub.Items.Add(new ListItem(indent + folderName, relativePath));
                    ddlBulkTargetFolder.Items.Add(new ListItem(indent + folderName, relativePath));

                    // Recursively process subfolders
                    AddFoldersRecursive(folder, indent + "---");
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        protected void ddlSubFolders_SelectedIndexChanged(object sender, EventArgs e)
        {
            string selectedItem = ddlSubFolders.SelectedValue;
            
            if (selectedItem == "CREATE_NEW")
            {
                // Opens the new-folder modal on the client and resets the list to the prompt, so
                // the action value does not stay selected.
                ScriptManager.RegisterStartupScript(this, this.GetType(), "ShowModal", "$('#newFolderModal').modal('show');", true);
                ddlSubFolders.SelectedIndex = 0; // Reset
                BindRepeater(ddlFolders.SelectedValue);
            }
            else if (selectedItem == "CREATE_NEW_SUB")
            {
                // Unlike CREATE_NEW, this action value stays selected; the upload handler and
                // GetCurrentFolderFilter both ignore it.
                BindRepeater(ddlFolders.SelectedValue);
                return;
            }
            else
            {
                // The blank prompt falls back to the root folder's filter.
                string docFilter = string.IsNullOrWhiteSpace(ddlSubFolders.SelectedValue) ? ddlFolders.SelectedValue : ddlSubFolders.SelectedValue;
                BindRepeater(docFilter);
            }
        }

        protected void btnCreateFolder_Click(object sender, EventArgs e)
        {
            try
            {
                // New folders always go directly under the selected root folder.
                string parentFolder = ddlFolders.SelectedValue;
                // The name is sanitized and a leading copy of the parent's name is removed.
                // Example: parent "Compliance" with input "Compliance - Forms" gives "Forms".
                string newFolderName = NormalizeFolderNameForParent(txtNewFolderName.Text.Trim(), parentFolder);

                if (!string.IsNullOrEmpty(parentFolder) && !string.IsNullOrEmpty(newFolderName))
                {
                    // Checked against the base folder; creating a folder that already exists is
                    // skipped, so repeating the request does no harm.
                    string newFolderPath = GetDocumentsPhysicalPath(parentFolder, newFolderName);
                    if (!Directory.Exists(newFolderPath))
                    {
                        Directory.CreateDirectory(newFolderPath);
                    }
                    
                    txtNewFolderName.Text = "";
                    LoadSubFoldersAndFiles(parentFolder);
                    
                    // Select the new folder
                    string newFolderValue = parentFolder + "/" + newFolderName;
                    // The value "Root/Name" matches what AddFoldersRecursive produced, so the new
                    // folder is selected after the reload.
                    ListItem item = ddlSubFolders.Items.FindByValue(newFolderValue);
                    if (item != null) ddlSubFolders.SelectedValue = newFolderValue;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        protected void btnCreateSubFolder_Click(object sender, EventArgs e)
        {
            try
            {
                string parentFolder = ddlFolders.SelectedValue;
                // The parent is the relative path chosen in ddlSubFolders_Sub, for example
                // "Compliance/Forms", and not the root folder.
                string subFolderName = ddlSubFolders_Sub.SelectedValue;
                // Prefix stripping compares against the whole parent path. Example: for
                // "Compliance/Forms" the token is "complianceforms".
                string newSubFolderName = NormalizeFolderNameForParent(txtNewSubFolderName.Text.Trim(), subFolderName);

                if (!string.IsNullOrEmpty(parentFolder) && !string.IsNullOrEmpty(newSubFolderName))
                {
                    string newSubFolderPath = GetDocumentsPhysicalPath(subFolderName, newSubFolderName);
                    if (!Directory.Exists(newSubFolderPath))
                    {
                        Directory.CreateDirectory(newSubFolderPath);
                    }
                    
                    txtNewSubFolderName.Text = "";
                    // The lists are reloaded for the root folder, which includes every nested
                    // level, so the new subfolder appears in them.
                    LoadSubFoldersAndFiles(parentFolder);
                    
                    // Select the new folder
                    string newSubFolderValue = string.IsNullOrEmpty(subFolderName) ? newSubFolderName : subFolderName.TrimEnd('/') + "/" + newSubFolderName;
                    ListItem item = ddlSubFolders.Items.FindByValue(newSubFolderValue);
                    if (item != null) ddlSubFolders.SelectedValue = newSubFolderValue;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        protected void btnRenameFolder_Click(object sender, EventArgs e)
        {
            string selectedFolder = ddlFolders.SelectedValue;
            // The folder to rename comes from a hidden field set on the client and is reduced to a
            // relative path.
            string folderToRename = NormalizeRelativeFolderPath(hfFolderToRename.Value);
            string newFolderName = txtRenameFolderName.Text.Trim();

            if (string.IsNullOrEmpty(folderToRename))
            {
                GenericHelper.ShowToastrMessage(this, "Please select a folder to rename.", "error");
                return;
            }

            // Example: "Compliance/Forms" has the parent "Compliance"; a top-level "Compliance"
            // has an empty parent.
            string parentRelativePath = Path.GetDirectoryName(folderToRename.Replace("/", "\\"));
            parentRelativePath = NormalizeRelativeFolderPath(parentRelativePath);
            string normalizedFolderName = NormalizeFolderNameForParent(newFolderName, parentRelativePath);

            if (string.IsNullOrEmpty(normalizedFolderName))
            {
                GenericHelper.ShowToastrMessage(this, "Please enter a valid folder name.", "error");
                return;
            }

            string currentFolderName = Path.GetFileName(folderToRename.Replace("/", "\\"));

            // The names are compared ignoring case, so a rename that only changes letter case is
            // rejected.
            if (string.Equals(currentFolderName, normalizedFolderName, StringComparison.OrdinalIgnoreCase))
            {
                GenericHelper.ShowToastrMessage(this, "The new folder name matches the current folder name.", "error");
                return;
            }

            string newRelativePath = string.IsNullOrEmpty(parentRelativePath)
                ? normalizedFolderName
                : parentRelativePath + "/" + normalizedFolderName;

            string oldPhysicalPath = GetDocumentsPhysicalPath(folderToRename);
            string newPhysicalPath = GetDocumentsPhysicalPath(newRelativePath);

            if (!Directory.Exists(oldPhysicalPath))
            {
                GenericHelper.ShowToastrMessage(this, "The selected folder could not be found.", "error");
                return;
            }

            if (Directory.Exists(newPhysicalPath))
            {
                GenericHelper.ShowToastrMessage(this, "A folder with that name already exists.", "error");
                return;
            }

            // This flag tells the catch block whether the folder has already moved on disk and may
            // need moving back.
            bool renamePhysicalPathDone = false;

            try
            {
                Directory.Move(oldPhysicalPath, newPhysicalPath);
                renamePhysicalPathDone = true;

                // Rewrites stored paths from the old folder prefix to the new one and returns how
                // many rows changed; that count is shown in the toast.
                int updatedCount = _AdminDocumentClass.RenameOfficialDocumentFolderPaths("OfficialDocument/" + folderToRename, "OfficialDocument/" + newRelativePath);

                txtRenameFolderName.Text = string.Empty;
                hfFolderToRename.Value = string.Empty;

                // The lists are rebuilt so that they list the new folder name before it is
                // selected.
                LoadSubFoldersAndFiles(selectedFolder);

                ListItem item = ddlSubFolders.Items.FindByValue(newRelativePath);
                if (item != null)
                {
                    ddlSubFolders.SelectedValue = newRelativePath;
                }
                BindRepeater(GetCurrentFolderFilter());

                GenericHelper.ShowToastrMessage(this, $"Folder renamed successfully. Updated {updatedCount} document link(s).", "success");
            }
            catch (Exception ex)
            {
                // Moves the folder back only if the move had happened and the old name is still
                // free; errors during this rollback are ignored so the original error is the one
                // logged.
                if (renamePhysicalPathDone && Directory.Exists(newPhysicalPath) && !Directory.Exists(oldPhysicalPath))
                {
                    try
                    {
                        Directory.Move(newPhysicalPath, oldPhysicalPath);
                    }
                    catch
                    {
                    }
                }

                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "toastr.error('Something went wrong. Please try again.');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", errorMessage, true);
            }
        }

        /// <summary>
        /// A page method called from the client. Because it is static it cannot use the page's
        /// controls, so it builds a throwaway page instance just to reach BuildFolderNode. It
        /// returns a JSON array holding one root node, or "[]" when the folder does not exist.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string GetFolderTree(string selectedFolder)
        {
            string rootPath = GetDocumentsPhysicalPath(selectedFolder);
            if (!Directory.Exists(rootPath))
                return "[]";

            var node = new OfficialDocuments().BuildFolderNode(new DirectoryInfo(rootPath), selectedFolder);
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(new[] { node });
        }

        // Build JS node object
        protected string GetFolderTreeJson(string rootFolder)
        {
            // Same result as GetFolderTree, but for server-side use on the current page.
            string rootPath = GetDocumentsPhysicalPath(rootFolder);
            if (!Directory.Exists(rootPath)) return "[]";

            var node = BuildFolderNode(new DirectoryInfo(rootPath), rootFolder);
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(new[] { node });
        }

        /// <summary>
        /// Builds an anonymous node that JavaScriptSerializer turns into a tree item; the id is the
        /// relative path with forward slashes. The children sequence is lazy and is walked when the
        /// node is serialized. Example: root "Compliance" with a subfolder "Forms" gives a child
        /// with the id "Compliance/Forms".
        /// </summary>
        private object BuildFolderNode(DirectoryInfo dirInfo, string relativePath)
        {
            return new
            {
                id = relativePath,
                text = dirInfo.Name,
                icon = "jstree-folder",
                children = dirInfo.GetDirectories().Select(d =>
                {
                    // Path.Combine inserts a backslash on Windows; Replace turns it back into the
                    // forward-slash form the ids use.
                    string childPath = Path.Combine(relativePath, d.Name).Replace("\\", "/");
                    return BuildFolderNode(d, childPath);
                })
            };
        }

        /// <summary>
        /// A null table gives an empty table, and a blank filter returns every row. Otherwise only
        /// rows whose FilePath is the folder itself or lies under it are kept.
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

            // Example: the filter "Compliance/Forms" matches stored paths beginning with
            // "OfficialDocument/Compliance/Forms/".
            string folderRootPath = "OfficialDocument/" + normalizedFolderFilter;
            var matchingRows = documents.AsEnumerable().Where(row => IsDocumentInFolder(row["FilePath"], folderRootPath));

            // CopyToDataTable throws on an empty sequence, so an empty copy of the table's
            // structure is returned instead.
            if (!matchingRows.Any())
            {
                return documents.Clone();
            }

            return matchingRows.CopyToDataTable();
        }

        /// <summary>
        /// Uses the subfolder when a real folder is selected there, otherwise the root folder. The
        /// null checks return empty when a dropdown is absent.
        /// </summary>
        private string GetCurrentFolderFilter()
        {
            string selectedSubFolder = ddlSubFolders == null ? string.Empty : ddlSubFolders.SelectedValue;
            if (!string.IsNullOrWhiteSpace(selectedSubFolder) && selectedSubFolder != "CREATE_NEW" && selectedSubFolder != "CREATE_NEW_SUB")
            {
                return selectedSubFolder;
            }

            return ddlFolders == null ? string.Empty : ddlFolders.SelectedValue;
        }

        /// <summary>
        /// Matches on whole path segments: "OfficialDocument/Comp" does not match
        /// "OfficialDocument/Compliance/a.pdf", because a "/" must follow the prefix. Null and
        /// DBNull values never match.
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

            return filePath.Equals(folderRootPath, StringComparison.OrdinalIgnoreCase)
                || filePath.StartsWith(folderRootPath + "/", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Flips separators, trims spaces and slashes, and removes one leading "OfficialDocument/".
        /// Example: "\OfficialDocument\Compliance\a.pdf" gives "Compliance/a.pdf". ".." segments
        /// are kept as they are; containment is checked only when the path is turned into a
        /// physical path.
        /// </summary>
        private static string NormalizeRelativeFolderPath(string folderPath)
        {
            if (string.IsNullOrWhiteSpace(folderPath))
            {
                return string.Empty;
            }

            string normalized = folderPath.Replace("\\", "/").Trim().Trim('/');
            if (normalized.StartsWith("OfficialDocument/", StringComparison.OrdinalIgnoreCase))
            {
                normalized = normalized.Substring("OfficialDocument/".Length).Trim('/');
            }

            return normalized;
        }

        /// <summary>
        /// Removes characters that are invalid in file names (on Windows these include both
        /// slashes, so the result is a single segment), collapses runs of whitespace and strips
        /// trailing dots. Example: "  My  Folder.. " gives "My Folder".
        /// </summary>
        private static string SanitizeFolderName(string folderName)
        {
            if (string.IsNullOrWhiteSpace(folderName))
            {
                return string.Empty;
            }

            string normalized = folderName.Trim();
            char[] invalidChars = Path.GetInvalidFileNameChars();
            foreach (char invalidChar in invalidChars)
            {
                normalized = normalized.Replace(invalidChar.ToString(), string.Empty);
            }

            normalized = System.Text.RegularExpressions.Regex.Replace(normalized, @"\s{2,}", " ");
            return normalized.Trim().TrimEnd('.');
        }

        /// <summary>
        /// Removes a leading repeat of the parent's letters and digits from the new name. Example:
        /// parent "Notice_Templates" with input "Notice Templates Draft" gives the tokens
        /// "noticetemplates" and "noticetemplatesdraft", and 15 characters are stripped, leaving
        /// "Draft". If stripping leaves nothing, as when the name equals the parent, the sanitized
        /// name is kept whole.
        /// </summary>
        private static string NormalizeFolderNameForParent(string folderName, string parentRelativePath)
        {
            string sanitized = SanitizeFolderName(folderName);
            if (string.IsNullOrEmpty(sanitized))
            {
                return string.Empty;
            }

            string parentToken = BuildComparableToken(parentRelativePath);
            string folderToken = BuildComparableToken(sanitized);

            if (!string.IsNullOrEmpty(parentToken) && folderToken.StartsWith(parentToken, StringComparison.OrdinalIgnoreCase))
            {
                string strippedName = StripParentPrefixFromFolderName(sanitized, parentToken.Length);
                string strippedSanitized = SanitizeFolderName(strippedName);
                if (!string.IsNullOrEmpty(strippedSanitized))
                {
                    return strippedSanitized;
                }
            }

            return sanitized;
        }

        /// <summary>
        /// Counts only letters and digits while moving through the name, so spaces and punctuation
        /// do not throw the cut point off. It then trims leading spaces, dashes and underscores.
        /// Example: "Notice Templates - Draft" with 15 gives "Draft".
        /// </summary>
        private static string StripParentPrefixFromFolderName(string folderName, int comparablePrefixLength)
        {
            int consumedComparableChars = 0;
            int index = 0;

            while (index < folderName.Length && consumedComparableChars < comparablePrefixLength)
            {
                if (char.IsLetterOrDigit(folderName[index]))
                {
                    consumedComparableChars++;
                }

                index++;
            }

            return folderName.Substring(index).TrimStart(' ', '-', '_');
        }

        /// <summary>
        /// Keeps only letters and digits, lowercased, so names that differ only in spacing or
        /// punctuation compare as equal.
        /// </summary>
        private static string BuildComparableToken(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }

            return new string(value
                .Where(char.IsLetterOrDigit)
                .Select(char.ToLowerInvariant)
                .ToArray());
        }

        /// <summary>
        /// Reads the comma-separated IDs from the hidden field. Non-numbers and values of zero or
        /// less are dropped, and duplicates are removed. Example: "5,abc,5,-2,7" gives [5, 7].
        /// </summary>
        private List<int> ParseSelectedDocumentIds()
        {
            string rawIds = hfBulkSelectedIds.Value ?? string.Empty;
            return rawIds
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(v =>
                {
                    int id;
                    return int.TryParse(v, out id) ? id : 0;
                })
                .Where(id => id > 0)
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Clears the client-set selection and action and resets the target list to its prompt, so
        /// the next postback starts fresh.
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
        /// Returns everything before the last slash. Example: "Compliance/Forms/a.pdf" gives
        /// "Compliance/Forms", and "a.pdf" gives an empty string.
        /// </summary>
        private static string GetParentFolder(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return string.Empty;
            }

            string normalized = relativePath.Trim('/');
            int idx = normalized.LastIndexOf('/');
            return idx > 0 ? normalized.Substring(0, idx) : string.Empty;
        }
    }
}
