/*
 * Shows the official-document library as folder buttons and document cards. On the first request,
 * LoadFolders binds the subfolder names found on disk to Repeater1, and LoadDocuments binds rows
 * from _AdminDocumentClass to rptDocumentCards. Picking a folder stores its name in
 * ViewState["ActiveFolder"], reloads the cards for that folder and rebinds the folders so
 * GetFolderCssClass can read the new selection. Each card gets an image preview or an
 * extension-based icon class, and GetQuickViewIcon builds preview or play markup. Each failing
 * step is logged and shown to the user as a toastr error.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace ElreDor.Document
{
    public partial class Documents : System.Web.UI.Page
    {
        private FillControls _FillControls = new FillControls();
        private AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        private ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            // Postbacks skip both loads, so folder changes only take effect through
            // Repeater1_ItemCommand.
            if (!IsPostBack)
            {
                LoadFolders();
                LoadDocuments();

            }
        }
        #region Functions
        private void LoadFolders()
        {
            try
            {
                string settingPath = Server.MapPath("~/Document/OfficialDocument/Official Documents");
                var folders = new List<string>();

                // A missing folder is not an error: the repeater is bound to an empty list and
                // renders no folder items.
                if (System.IO.Directory.Exists(settingPath))
                {
                    var dirs = System.IO.Directory.GetDirectories(settingPath);
                    foreach (var d in dirs)
                    {
                        // GetFileName on a directory path returns its last segment, e.g.
                        // ".../Official Documents/Policies" gives "Policies".
                        folders.Add(Path.GetFileName(d));
                    }
                }
                Repeater1.DataSource = folders;
                Repeater1.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                // The type and key are the same in every handler, so ASP.NET emits this script
                // only once per response even if several steps fail.
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);

            }

        }

        /// <summary>
        /// The first load passes null, and the folder name is handed through to
        /// GetOfficialDocuments unchanged.
        /// </summary>
        private void LoadDocuments(string folderName = null)
        {
            try
            {
                DataTable dt = _AdminDocumentClass.GetOfficialDocuments(folderName);
                rptDocumentCards.DataSource = dt;
                rptDocumentCards.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);

            }

        }

        /// <summary>
        /// A null name gets only the base classes. Otherwise the name is compared with
        /// ViewState["ActiveFolder"]: with "HR" stored, "HR" gets "... folder-icon active-folder"
        /// and "Finance" gets the base classes plus a trailing space.
        /// </summary>
        protected string GetFolderCssClass(object folderName)
        {
            // If it's the "All" button
            if (folderName == null)
            {
                return "nav-link client-link folder-icon";
            }

            var selectedFolder = ViewState["ActiveFolder"]?.ToString() ?? "";

            // Return active folder class if it's the same
            return "nav-link client-link folder-icon " +
                   ((folderName.ToString() == selectedFolder) ? "active-folder" : "");
        }


        #endregion

        #region Events
        protected void Repeater1_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            try
            {
                if (e.CommandName == "SelectFolder")
                {
                    var folderName = e.CommandArgument.ToString();
                    // ViewState keeps the choice across later postbacks of this page.
                    ViewState["ActiveFolder"] = folderName;

                    LoadDocuments(folderName);
                    // Rebinding after ViewState is set lets any binding expression such as
                    // GetFolderCssClass see the newly selected folder.
                    LoadFolders();

                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);


            }

        }

        protected void rptDocumentCards_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            try
            {
                // Header, footer and separator items carry no data row, so only data items are
                // handled.
                if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
                {
                    DataRowView row = (DataRowView)e.Item.DataItem;

                    string fileName = row["FileName"].ToString();
                    string filePath = row["FilePath"].ToString();

                    // The extension is lowercased so "Photo.JPG" matches ".jpg". It comes from
                    // FileName, while the preview URL comes from FilePath.
                    string ext = Path.GetExtension(fileName).ToLower();

                    HtmlGenericControl iconControl = (HtmlGenericControl)e.Item.FindControl("iconType");
                    HtmlImage imgPreview = (HtmlImage)e.Item.FindControl("imgPreview");
                    string[] imageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };

                    if (imageExtensions.Contains(ext))
                    {
                        // UrlPathEncode escapes characters such as spaces, so "~/Docs/My File.png"
                        // becomes "~/Docs/My%20File.png", and ResolveUrl then turns the "~" into
                        // the application path.
                        imgPreview.Src = ResolveUrl(HttpUtility.UrlPathEncode(filePath));
                        imgPreview.Visible = true;
                        iconControl.Visible = false;
                    }
                    else
                    {
                        imgPreview.Visible = false;
                        iconControl.Visible = true;
                        switch (ext)
                        {
                            case ".pdf":
                                // Appending keeps whatever classes the markup already gives the
                                // icon element.
                                iconControl.Attributes["class"] += " icon-pdf"; break;
                            case ".doc":
                            case ".docx":
                                iconControl.Attributes["class"] += " icon-wordDoc"; break;
                            case ".pptx":
                                iconControl.Attributes["class"] += " icon-ppt"; break;
                            case ".xlsx":
                                iconControl.Attributes["class"] += " icon-excel"; break;
                            case ".csv":
                                iconControl.Attributes["class"] += " icon-excel"; break;
                            // Audio extensions such as .mp3 and .wav share the video icon.
                            case ".mov":
                            case ".mp4":
                            case ".mp3":
                            case ".wav":
                            case ".avi":
                            case ".wmv":
                            case ".flv":
                            case ".mkv":
                                iconControl.Attributes["class"] += " icon-video"; break;
                            case ".rar":
                            case ".zip":
                                iconControl.Attributes["class"] += " icon-documentfolder"; break;
                            // Archives and any extension not listed, for example ".ppt" or ".txt",
                            // get the folder icon.
                            default:
                                iconControl.Attributes["class"] += " icon-documentfolder"; break;
                        }
                    }
                    
                }

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
          
        }

        protected string GetQuickViewIcon(object filePathObj)
        {
            if (filePathObj == null)
                return string.Empty;

            // The lowercased copy is used only for matching, while the URL keeps the original
            // casing.
            string filePath = filePathObj.ToString().ToLower();

            // Apostrophes become %27 so the path cannot end the single-quoted JavaScript argument
            // or attribute value it is placed in.
            string resolvedPath = ResolveUrl(HttpUtility.UrlPathEncode(filePathObj.ToString())).Replace("'", "%27");

            // The "$" anchor makes only the final extension count, so "a.jpg.txt" is not an image.
            bool isImage = System.Text.RegularExpressions.Regex.IsMatch(filePath, @"\.(jpg|jpeg|png|gif|bmp|webp)$");
            // This set differs from the icon switch: ".webm" gets a play link here, while ".mkv"
            // and ".mp3" get none.
            bool isVideo = System.Text.RegularExpressions.Regex.IsMatch(filePath, @"\.(mp4|mov|avi|wmv|flv|webm)$");

            if (isImage)
            {
                // Images open in the client-side showQuickView viewer, and videos open in a new
                // tab.
                return $@"<div class='Pre-icon-btn' onclick=""showQuickView('{resolvedPath}')""><i class='fa fa-eye'></i></div>";
            }
            else if (isVideo)
            {
                return $@"<a class='Pre-icon-btn' href='{resolvedPath}' target='_blank'><i class='fa fa-play'></i></a>";
            }

            return string.Empty;
        }



        #endregion
    }
}
