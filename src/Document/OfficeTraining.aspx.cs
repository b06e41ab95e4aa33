/*
 * Shows office-training documents from the database as browsable folders. Every request selects
 * the rows flagged for training into AdminDocument objects; their slash-separated RelativePath
 * feeds both page methods, with GetFolderTreeJson nesting the folder segments into a JSON tree and
 * GetFilesInFolder listing one folder's direct subfolders and then its files. No state is shared
 * between calls, since each one runs the query again. Node ids in the tree are slash-joined paths
 * of the same form that GetFilesInFolder matches.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Services;

namespace ElreDor.Document
{
    public partial class OfficeTraining : System.Web.UI.Page
    {
        #region | Property |
        FillControls _FillControls = new FillControls();
        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        ErrorLog _ErrorLog = new ErrorLog();
        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
            }
        }


        #region class
        /// <summary>
        /// Property names are lower case because they are serialized as the JSON keys unchanged;
        /// nodes created in this class always receive a non-null children list.
        /// </summary>
        public class JsTreeNode
        {
            public string id { get; set; }
            public string text { get; set; }
            public string icon { get; set; }
            public List<JsTreeNode> children { get; set; }
        }


        /// <summary>
        /// A single listing entry; Size is always "-" since no size is loaded, and folder entries
        /// fill the other details with "-".
        /// </summary>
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

        /// <summary>
        /// A database row after null handling; RelativePath is used for grouping and WebPath is the
        /// stored FilePath as is.
        /// </summary>
        private class AdminDocument
        {
            public string FileName { get; set; }
            public string RelativePath { get; set; }
            public string WebPath { get; set; }
            public string UploadedBy { get; set; }
            public string UploadedDate { get; set; }
        }
        #endregion

        #region web_method
        [WebMethod]
        public static string GetFolderTreeJson()
        {
            // The root id is the fixed "__root__"; top-level folders are attached beneath it and
            // the result is serialized as a one-element array.
            var root = CreateRootNode("Office Training");

            var paths = GetOfficeTrainingDocuments()
                .Select(item => item.RelativePath)
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .ToList();

            foreach (var relativePath in paths)
            {
                // Files themselves never become nodes; only their folder segments do.
                AddPathToTree(root.children, relativePath);
            }

            var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            return serializer.Serialize(new[] { root });
        }

        /// <summary>
        /// Looks up each cumulative id among the current level's nodes ignoring case, creating a
        /// node only if none matches, so shared prefixes form one branch. Example:
        /// "Safety/Fire/drill.pptx" yields ids "Safety" and "Safety/Fire" with texts "Safety" and
        /// "Fire"; the last part is the file and is skipped.
        /// </summary>
        private static void AddPathToTree(List<JsTreeNode> nodes, string relativePath)
        {
            // With RemoveEmptyEntries, slashes at the ends or doubled in the middle produce no
            // empty segments.
            var parts = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // One part means a file at the top level, with no folder to create.
            if (parts.Length <= 1)
            {
                return;
            }

            var currentChildren = nodes;
            string currentPath = "";

            // Only create folder nodes for all but the last part (file)
            for (int i = 0; i < parts.Length - 1; i++)
            {
                var part = parts[i];
                // Because the id is the whole path so far, a "Fire" folder under two different
                // parents gives two nodes.
                currentPath = string.IsNullOrEmpty(currentPath) ? part : currentPath + "/" + part;

                var node = currentChildren.FirstOrDefault(n =>
                    n.id.Equals(currentPath, StringComparison.OrdinalIgnoreCase));

                if (node == null)
                {
                    node = new JsTreeNode
                    {
                        id = currentPath,
                        text = part,
                        icon = "fa fa-folder",
                        children = new List<JsTreeNode>()
                    };
                    currentChildren.Add(node);
                }
                currentChildren = node.children;
            }
        }

        /// <summary>
        /// An empty, null or slash-only folderPath selects the top level. If anything throws, one
        /// row with FileName "Error: " plus the message is appended to what was already collected
        /// and the list is returned.
        /// </summary>
        [WebMethod]
        public static List<FileModel> GetFilesInFolder(string folderPath)
        {
            var files = new List<FileModel>();
            try
            {
                var docs = GetOfficeTrainingDocuments();
                // After lower-casing, folder paths in the result start with the requested prefix
                // in lower case; "/Safety/" becomes "safety".
                string normalizedFolder = (folderPath ?? string.Empty).Trim('/').ToLowerInvariant();
                var folders = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

                // Find all immediate subfolders
                foreach (var doc in docs)
                {
                    var relPath = doc.RelativePath ?? string.Empty;
                    var parent = GetParentFolder(relPath);

                    // Every document qualifies at the top level; elsewhere the parent must lie
                    // deeper than the requested folder, and the trailing "/" keeps "safety" from
                    // matching "safety2".
                    if (string.IsNullOrEmpty(normalizedFolder) || parent.StartsWith(normalizedFolder + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: folder "safety" with parent "Safety/Fire/Basics" leaves
                        // "/Fire/Basics", trimmed to "Fire/Basics".
                        var remainder = string.IsNullOrEmpty(normalizedFolder)
                            ? parent
                            : parent.Substring(normalizedFolder.Length).Trim('/');

                        if (!string.IsNullOrEmpty(remainder))
                        {
                            // Only the next segment is taken, giving child "Fire" and fullChild
                            // "safety/Fire"; lower levels are listed when that folder is opened.
                            var child = remainder.Split('/')[0];
                            var fullChild = string.IsNullOrEmpty(normalizedFolder) ? child : normalizedFolder + "/" + child;
                            // Because the set ignores case, "Fire" and "fire" collapse into one
                            // entry keeping the spelling seen first.
                            folders.Add(fullChild);
                        }
                    }
                }

                // Add subfolders first
                foreach (var subfolder in folders.OrderBy(x => x))
                {
                    // For folders, FilePath holds the folder path so it can be requested next as
                    // folderPath.
                    files.Add(new FileModel
                    {
                        FileName = subfolder.Split('/').Last(),
                        FilePath = subfolder,
                        FileIcon = "fa fa-folder",
                        IsFolder = true,
                        Extension = "Folder",
                        Modified = "-",
                        Size = "-",
                        LastUpdatedBy = "-"
                    });
                }

                // Add files in this folder
                foreach (var doc in docs)
                {
                    var relPath = doc.RelativePath ?? string.Empty;
                    var parent = GetParentFolder(relPath);

                    // A file whose path contains no slash has an empty parent and is listed only
                    // at the top level.
                    if (string.Equals(parent, normalizedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        files.Add(new FileModel
                        {
                            FileName = doc.FileName,
                            FilePath = doc.WebPath, // Use actual file web path
                            FileIcon = GetFileIcon(System.IO.Path.GetExtension(doc.FileName)),
                            IsFolder = false,
                            Extension = System.IO.Path.GetExtension(doc.FileName).TrimStart('.').ToUpperInvariant(),
                            Modified = doc.UploadedDate,
                            Size = "-",
                            LastUpdatedBy = doc.UploadedBy
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Fields not set here keep defaults, so IsFolder is false and Extension is null.
                files.Add(new FileModel
                {
                    FileName = "Error: " + ex.Message,
                    FilePath = "#",
                    FileIcon = "fa fa-exclamation-triangle text-danger"
                });
            }
            return files;
        }

        #region | helper class |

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
        #endregion


        /// <summary>
        /// Assigns an icon for a file based on its extension.
        /// </summary>
        private static string GetFileIcon(string extension)
        {
            // Names without an extension give "" from Path.GetExtension and therefore the default
            // icon.
            extension = extension.ToLower();
            switch (extension)
            {
                case ".pdf": return "fa fa-file-pdf-o text-danger";
                case ".doc":
                case ".docx": return "fa fa-file-word-o text-primary";
                case ".xls":
                case ".xlsx": return "fa fa-file-excel-o text-success";
                case ".ppt":
                case ".pptx": return "fa fa-file-powerpoint-o text-warning";
                case ".png":
                case ".jpg":
                case ".gif":
                case ".bmp":
                case ".jpeg": return "fa fa-file-image-o text-info";
                case ".zip":
                case ".rar": return "fa fa-file-archive-o text-muted";
                case ".txt": return "fa fa-file-text-o text-secondary";
                case ".ttf":
                case ".otf":
                case ".eot":
                case ".woff":
                case ".woff2": return "fa fa-font text-primary";
                default: return "fa fa-file-o";
            }
        }

        /// <summary>
        /// Documents whose uploader has no matching user row still come back through the left join.
        /// The using blocks dispose the connection, command and reader; a database error is not
        /// caught here, so it propagates out of GetFolderTreeJson, and GetFilesInFolder reports it
        /// as its error row.
        /// </summary>
        private static List<AdminDocument> GetOfficeTrainingDocuments()
        {
            var results = new List<AdminDocument>();

            string connectionString = DbConfig.GetConnectionString();
            using (var con = new System.Data.SqlClient.SqlConnection(connectionString))
            using (var cmd = new System.Data.SqlClient.SqlCommand(@"
SELECT d.FileName,
       d.FilePath,
       d.UploadedBy_Id,
       u.user_name AS UploadedByName,
       d.UploadedDate
FROM dbo.Zalrevia_AdminDocuments d
LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
WHERE d.IsOffice_Training = 1;", con))
            {
                con.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // FilePath and FileName that are null in the database become empty strings
                        // instead of null.
                        var filePath = reader["FilePath"] == DBNull.Value
                            ? string.Empty
                            : reader["FilePath"].ToString();

                        var fileName = reader["FileName"] == DBNull.Value
                            ? string.Empty
                            : reader["FileName"].ToString();

                        var uploadedBy = reader["UploadedByName"] == DBNull.Value
                            ? "Unknown"
                            : reader["UploadedByName"].ToString();

                        // Only the date part is kept, as yyyy-MM-dd text; a missing date becomes
                        // an empty string.
                        var uploadedDate = reader["UploadedDate"] == DBNull.Value
                            ? string.Empty
                            : Convert.ToDateTime(reader["UploadedDate"]).ToString("yyyy-MM-dd");

                        // Normalize path for folder tree
                        string relativePath = OfficialDocumentHelper.NormalizeDbRelativePath(filePath, "OfficialDocument");

                        // Always use the actual file path as the web-accessible path
                        string webPath = filePath;

                        results.Add(new AdminDocument
                        {
                            FileName = fileName,
                            RelativePath = relativePath,
                            WebPath = webPath,
                            UploadedBy = uploadedBy,
                            UploadedDate = uploadedDate
                        });
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Example: "/Safety/Fire/drill.pptx" trims to "Safety/Fire/drill.pptx", whose last slash
        /// is at index 11, returning "Safety/Fire"; "drill.pptx" contains no slash and returns "".
        /// </summary>
        private static string GetParentFolder(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return string.Empty;
            }

            var cleanPath = relativePath.Trim('/');
            var idx = cleanPath.LastIndexOf('/');
            // The Trim removes any leading slash, so index 0 cannot occur and this catches the -1
            // of a path without a slash.
            if (idx <= 0)
            {
                return string.Empty;
            }

            return cleanPath.Substring(0, idx);
        }
        #endregion
    }
}
