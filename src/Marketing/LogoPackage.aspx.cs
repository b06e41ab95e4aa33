/*
 * Serves a read-only browser over the marketing documents flagged as the logo package. It exposes
 * two page web methods, and each one reloads the full flagged set from the database on every call.
 * GetFolderTreeJson turns each document's normalized relative path into a nested folder tree,
 * treating the last segment as the file name, and returns it as JSON under one fixed root node.
 * GetFilesInFolder takes a slash-separated folder path in the same form as the tree's node ids,
 * and lists that folder's direct subfolders first, then the documents sitting directly in it. No
 * state is kept between calls, so the methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;
using ElreDor.Classes;
using System.Web.Script.Serialization;

namespace ElreDor.Marketing
{
    public partial class LogoPackage : System.Web.UI.Page
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;

        FillControls _FillControls = new FillControls();
        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
            }
        }

        [WebMethod]
        public static string GetFolderTreeJson()
        {
            var rootNode = CreateRootNode("Logo Package");

            var documents = GetLogoPackageDocuments();
            var relativePaths = documents
                .Select(item => item.RelativePath)
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .ToList();

            foreach (string relativePath in relativePaths)
            {
                AddPathToTree(rootNode.children, relativePath);
            }

            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(new[] { rootNode });
        }

        /// <summary>
        /// Extends the tree in place one folder segment at a time. For example,
        /// "Brand/Print/logo.png" splits into three parts; only "Brand" and "Brand/Print" become
        /// nodes, and the second is nested in the first. A single-part path adds nothing.
        /// </summary>
        private static void AddPathToTree(List<JsTreeNode> nodes, string relativePath)
        {
            string[] parts = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            
            if (parts.Length <= 1)
                return;

            var currentLevel = nodes;
            string currentPath = "";

            // Stops before the last part, because that part is the file name and not a folder.
            for (int i = 0; i < parts.Length - 1; i++)
            {
                string folderName = parts[i];
                // Ids hold the whole path so far, so same-named folders under different parents
                // stay distinct nodes.
                currentPath = string.IsNullOrEmpty(currentPath) ? folderName : currentPath + "/" + folderName;

                // Matching ignores case, so "brand/a.png" and "Brand/b.png" share one node whose
                // text keeps the casing seen first.
                var existing = currentLevel.FirstOrDefault(n => n.id.Equals(currentPath, StringComparison.OrdinalIgnoreCase));
                if (existing == null)
                {
                    existing = new JsTreeNode
                    {
                        id = currentPath,
                        text = folderName,
                        icon = "fa fa-folder",
                        children = new List<JsTreeNode>()
                    };
                    currentLevel.Add(existing);
                }

                currentLevel = existing.children;
            }
        }

        /// <summary>
        /// Lists one folder level. Example: folderPath "/Brand/" with a document under
        /// "Brand/Print/Large/a.pdf". The folder normalizes to "brand", and the parent
        /// "Brand/Print/Large" starts with "brand/". The remainder trims to "Print/Large", so
        /// "brand/Print" becomes a folder row.
        /// </summary>
        [WebMethod]
        public static List<FileModel> GetFilesInFolder(string folderPath)
        {
            var fileList = new List<FileModel>();

            try
            {
                var documents = GetLogoPackageDocuments();
                // Null and empty both mean the top level; lowercasing means folder rows built
                // below carry a lowercase prefix.
                string normalizedFolder = (folderPath ?? string.Empty).Trim('/').ToLowerInvariant();

                HashSet<string> folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var item in documents)
                {
                    string relativePath = item.RelativePath ?? string.Empty;
                    string parentFolder = GetParentFolder(relativePath);

                    // The trailing slash in the prefix keeps "brand" from matching a sibling such
                    // as "brandold/x.png".
                    if (string.IsNullOrEmpty(normalizedFolder) || parentFolder.StartsWith(normalizedFolder + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        // At the top level the whole parent path is the remainder; files at the
                        // top level leave it empty and add no folder row.
                        string sub = string.IsNullOrEmpty(normalizedFolder) ? parentFolder : parentFolder.Substring(normalizedFolder.Length).Trim('/');
                        if (!string.IsNullOrEmpty(sub))
                        {
                            // Only the first remaining segment is kept, so deeper folders appear
                            // as their ancestor at this level.
                            string firstSubfolder = sub.Split('/')[0];
                            string fullPath = string.IsNullOrEmpty(normalizedFolder) ? firstSubfolder : normalizedFolder + "/" + firstSubfolder;
                            folders.Add(fullPath);
                        }
                    }
                }

                // Folder rows come before file rows and are sorted by path; a case-insensitive set
                // has already merged duplicates.
                foreach (var folder in folders.OrderBy(x => x))
                {
                    fileList.Add(new FileModel
                    {
                        FileName = folder.Split('/').Last(),
                        FilePath = folder,
                        FileIcon = "fa fa-folder",
                        IsFolder = true,
                        Extension = "Folder",
                        Modified = "-",
                        Size = "-",
                        LastUpdatedBy = "-"
                    });
                }

                // Second pass: only documents whose parent equals the requested folder, ignoring
                // case; an empty folder selects the files at the top level.
                foreach (var item in documents)
                {
                    string relativePath = item.RelativePath ?? string.Empty;
                    string parentFolder = GetParentFolder(relativePath);

                    if (string.Equals(parentFolder, normalizedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        // File rows carry the path exactly as stored, not the normalized one. The
                        // extension loses its dot and is uppercased, e.g. "logo.png" gives "PNG",
                        // and a name with no extension gives "". Size is never read and stays "-".
                        fileList.Add(new FileModel
                        {
                            FileName = item.FileName,
                            FilePath = item.WebPath,
                            FileIcon = GetFileIcon(Path.GetExtension(item.FileName)),
                            IsFolder = false,
                            Extension = Path.GetExtension(item.FileName).TrimStart('.').ToUpperInvariant(),
                            Modified = item.UploadedDate,
                            Size = "-",
                            LastUpdatedBy = item.UploadedBy
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a database error, appends one error row with the
                // exception message after rows already added, so the caller still gets a list.
                fileList.Add(new FileModel { FileName = "Error: " + ex.Message, FilePath = "#", FileIcon = "fa fa-exclamation-triangle text-danger" });
            }

            return fileList;
        }

        private static JsTreeNode CreateRootNode(string rootLabel)
        {
            return new JsTreeNode
            {
                id = "__root__",
                text = rootLabel,
                icon = "fa fa-folder",
                children = new List<JsTreeNode>()
            };
        }

        /// <summary>
        /// Picks a Font Awesome class from the extension after lowercasing, e.g. ".JPG" gets the
        /// image icon; empty or unlisted extensions get the plain file icon.
        /// </summary>
        private static string GetFileIcon(string extension)
        {
            extension = extension.ToLower();
            switch (extension)
            {
                case ".pdf": return "fa fa-file-pdf-o text-danger";
                case ".doc": case ".docx": return "fa fa-file-word-o text-primary";
                case ".xls": case ".xlsx": return "fa fa-file-excel-o text-success";
                case ".ppt": case ".pptx": return "fa fa-file-powerpoint-o text-warning";
                case ".png": case ".jpg": case ".gif": case ".bmp": case ".jpeg": return "fa fa-file-image-o text-info";
                case ".zip": case ".rar": return "fa fa-file-archive-o text-muted";
                case ".txt": return "fa fa-file-text-o text-secondary";
                case ".ttf": case ".otf": case ".eot": case ".woff": case ".woff2": return "fa fa-font text-primary";
                default: return "fa fa-file-o";
            }
        }

        private class MarketingDocument
        {
            public string FileName { get; set; }
            public string RelativePath { get; set; }
            public string WebPath { get; set; }
            public string UploadedBy { get; set; }
            public string UploadedDate { get; set; }
        }

        /// <summary>
        /// Opens its own connection per call and reads every row whose logo package flag is 1.
        /// </summary>
        private static List<MarketingDocument> GetLogoPackageDocuments()
        {
            var documents = new List<MarketingDocument>();
            string connectionString = DbConfig.GetConnectionString();

            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand(@"
SELECT d.FileName,
       d.FilePath,
       d.UploadedBy_Id,
       u.user_name AS UploadedByName,
       d.UploadedDate
FROM dbo.Zalrevia_MarketingDocuments d
LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
WHERE d.isLogoPackage = 1;", conn))
            {
                conn.Open();
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Null columns become empty strings; an uploader the LEFT JOIN could not
                        // find shows as "Unknown".
                        string rawPath = reader["FilePath"] == DBNull.Value ? string.Empty : reader["FilePath"].ToString();
                        string fileName = reader["FileName"] == DBNull.Value ? string.Empty : reader["FileName"].ToString();
                        string uploadedBy = reader["UploadedByName"] == DBNull.Value ? "Unknown" : reader["UploadedByName"].ToString();
                        // Only the date part is kept, formatted "yyyy-MM-dd".
                        string uploadedDate = reader["UploadedDate"] == DBNull.Value ? string.Empty : Convert.ToDateTime(reader["UploadedDate"]).ToString("yyyy-MM-dd");

                        string relativePath = MarketingDocumentHelper.NormalizeDbRelativePath(rawPath, "MarketingDocument");

                        documents.Add(new MarketingDocument
                        {
                            FileName = fileName,
                            RelativePath = relativePath,
                            WebPath = rawPath,
                            UploadedBy = uploadedBy,
                            UploadedDate = uploadedDate
                        });
                    }
                }
            }

            return documents;
        }

        /// <summary>
        /// Returns the folder part, accepting backslashes too: "Brand\Print\logo.png" gives
        /// "Brand/Print", while "logo.png" or "/logo.png" gives "".
        /// </summary>
        private static string GetParentFolder(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
                return string.Empty;

            string normalized = relativePath.Replace("\\", "/").Trim('/');
            int lastSlash = normalized.LastIndexOf('/');
            if (lastSlash <= 0)
                return string.Empty;

            return normalized.Substring(0, lastSlash).Trim('/');
        }

        /// <summary>
        /// Property names are lowercase because JavaScriptSerializer writes them as-is, producing
        /// id, text, icon and children keys.
        /// </summary>
        public class JsTreeNode
        {
            public string id { get; set; }
            public string text { get; set; }
            public string icon { get; set; }
            public List<JsTreeNode> children { get; set; }
        }

        public class FileModel
        {
            public string FileName { get; set; }
            public string FilePath { get; set; }
            public string FileIcon { get; set; }
            public bool IsFolder { get; set; }
            public string Extension { get; set; }
            public string Modified { get; set; }
            public string Size { get; set; }
            public string LastUpdatedBy { get; set; }
        }
    }
}
