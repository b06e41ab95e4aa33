/*
 * Serves a brand-guide document browser through two static web methods, each of which re-reads
 * every document row flagged as brand guide through GetBrandGuideDocuments. Folders are not stored
 * as rows; both methods derive them from each document's normalized relative path.
 * GetFolderTreeJson nests those folders under one synthetic root and returns the tree as a JSON
 * string. GetFilesInFolder lists one folder's immediate subfolders, sorted, followed by the
 * documents that sit directly in it. Nothing is cached between calls, so every request opens a new
 * database connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web;
using System.Collections.Generic;
using System.Web.UI.WebControls;
using System.Web.Security;
using ElreDor.Classes;
using System.Data.SqlClient;
using System.Data;
using System.Web.Services;
using System.Web.Script.Serialization;
namespace ElreDor.Marketing
{
    public partial class BrandGuide : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        ErrorLog _ErrorLog = new ErrorLog();
        protected void Page_Load(object sender, EventArgs e)
        {

            if (!IsPostBack)
            {
            }
        }
        // Model for tree
        public class JsTreeNode
        {
            public string id { get; set; }      // unique relative folder path used by endpoint
            public string text { get; set; }    // display label
            public string icon { get; set; }    // optional icon class
            public List<JsTreeNode> children { get; set; }
        }
        // Model for files grid
        public class FileModel
        {
            public string FileName { get; set; }
            /// <summary>
            /// For folder rows this holds the folder's relative path; for document rows it holds
            /// the stored FilePath unchanged.
            /// </summary>
            public string FilePath { get; set; }  // relative web path to open
            public string FileIcon { get; set; }  // CSS class for icon
            public bool IsFolder { get; set; }
            public string Extension { get; set; }
            public string Modified { get; set; }
            public string Size { get; set; }
            public string LastUpdatedBy { get; set; }
        }

        [WebMethod]
        public static string GetFolderTreeJson()
        {
            var rootLabel = "Brand Guide";
            var root = CreateRootNode(rootLabel);

            var docs = GetBrandGuideDocuments();
            // Blank paths are dropped here; paths with a single segment add nothing to the tree,
            // because AddPathToTree only creates nodes for folder segments.
            var paths = docs.Select(d => d.RelativePath).Where(path => !string.IsNullOrWhiteSpace(path)).ToList();

            foreach (var relativePath in paths)
            {
                AddPathToTree(root.children, relativePath);
            }

            var serializer = new JavaScriptSerializer();
            // The root is wrapped in an array, so the client receives a one-element list whose
            // only item is the root node.
            return serializer.Serialize(new[] { root });
        }

        /// <summary>
        /// Walks every segment except the last, which is the file name, and creates any missing
        /// folder node on the way. For example, "logos/print/a.pdf" creates node "logos" and, under
        /// it, node "logos/print" with text "print". A later "Logos/web/b.png" reuses "logos"
        /// because matching ignores case, and the node keeps its first-seen casing.
        /// </summary>
        static void AddPathToTree(List<JsTreeNode> nodes, string relativePath)
        {
            var segments = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // A single-segment path is a file at the top level, so it has no folder to add.
            if (segments.Length <= 1)
            {
                return;
            }

            var currentNodes = nodes;
            var currentPath = string.Empty;

            for (var index = 0; index < segments.Length - 1; index++)
            {
                var segment = segments[index];
                currentPath = string.IsNullOrEmpty(currentPath)
                    ? segment
                    : currentPath + "/" + segment;

                // Nodes are matched on the full accumulated path rather than the segment alone, so
                // same-named folders under different parents stay separate nodes.
                var node = currentNodes.FirstOrDefault(n =>
                    n.id.Equals(currentPath, StringComparison.OrdinalIgnoreCase));

                if (node == null)
                {
                    node = new JsTreeNode
                    {
                        id = currentPath,
                        text = segment,
                        icon = "fa fa-folder",
                        children = new List<JsTreeNode>()
                    };

                    currentNodes.Add(node);
                }

                currentNodes = node.children;
            }
        }


        [WebMethod]
        public static List<FileModel> GetFilesInFolder(string folderPath)
        {

            var list = new List<FileModel>();
            // Any exception inside this block, including database failures, is caught below. The
            // caller then gets the rows built so far plus one error row, instead of an exception.
            try
            {
                var docs = GetBrandGuideDocuments();
                // A null or empty folder means the top level. Slashes at either end are removed
                // and the value is lowercased, so "/Logos/" becomes "logos".
                var normalizedFolderPath = (folderPath ?? string.Empty).Trim('/').ToLowerInvariant();

                var immediateFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var doc in docs)
                {
                    var relativePath = doc.RelativePath ?? string.Empty;
                    var docFolder = GetParentFolder(relativePath);

                    // Keeps documents whose folder is the requested folder or lies beneath it. The
                    // appended "/" stops a request for "logo" from matching "logos".
                    if (!string.IsNullOrEmpty(normalizedFolderPath)
                        && !docFolder.Equals(normalizedFolderPath, StringComparison.OrdinalIgnoreCase)
                        && !docFolder.StartsWith(normalizedFolderPath + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    // Example: for requested folder "logos" and docFolder "logos/print/color", the
                    // substring after five characters is "/print/color", which is trimmed to
                    // "print/color". That yields nextFolder "print" and the immediate folder
                    // "logos/print".
                    var remainder = string.IsNullOrEmpty(normalizedFolderPath)
                        ? docFolder
                        : docFolder.Substring(normalizedFolderPath.Length).Trim('/');

                    // An empty remainder means the document sits directly in the requested folder;
                    // the second loop lists it as a file instead.
                    if (string.IsNullOrEmpty(remainder))
                    {
                        continue;
                    }

                    var nextFolder = remainder.Split('/')[0];
                    var immediateFolderPath = string.IsNullOrEmpty(normalizedFolderPath)
                        ? nextFolder
                        : normalizedFolderPath + "/" + nextFolder;

                    // The case-insensitive set collapses the many documents below one subfolder,
                    // and differently cased spellings of it, into a single folder row.
                    immediateFolders.Add(immediateFolderPath);
                }

                // Folder rows go first, in sorted order, and file rows are appended after them.
                foreach (var folder in immediateFolders.OrderBy(x => x))
                {
                    list.Add(new FileModel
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

                // Only documents whose parent folder exactly matches (ignoring case) are listed.
                // With an empty folder, these are the documents with no folder at all. Files keep
                // the order in which the query returned them.
                foreach (var doc in docs)
                {
                    var relativePath = doc.RelativePath ?? string.Empty;
                    var parentFolder = GetParentFolder(relativePath);

                    if (!string.Equals(parentFolder, normalizedFolderPath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    list.Add(new FileModel
                    {
                        FileName = doc.FileName,
                        FilePath = doc.WebPath,
                        FileIcon = GetFileIcon(Path.GetExtension(doc.FileName)),
                        IsFolder = false,
                        Extension = Path.GetExtension(doc.FileName).TrimStart('.').ToUpperInvariant(),
                        Modified = doc.UploadedDate,
                        Size = "-",
                        LastUpdatedBy = doc.UploadedBy
                    });
                }

            }
            catch (Exception ex)
            {
                // fallback error item
                list.Add(new FileModel
                {
                    FileName = "Error: " + ex.Message,
                    FilePath = "#",
                    FileIcon = "fa fa-exclamation-triangle text-danger"
                });
            }

            return list;
        }

        /// <summary>
        /// "__root__" is a fixed id for the top node only. AddPathToTree receives root.children, so
        /// no folder node gets this id.
        /// </summary>
        static JsTreeNode CreateRootNode(string rootLabel)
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
        /// Expects the extension with its leading dot, as Path.GetExtension returns it. An empty or
        /// unlisted extension falls through to the generic icon.
        /// </summary>
        static string GetFileIcon(string extension)
        {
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
                default: return "fa fa-file-o";
            }
        }

        /// <summary>
        /// Loads every brand-guide row on each call. The LEFT JOIN keeps documents whose uploader
        /// has no matching user row; those get "Unknown" as the uploader name.
        /// </summary>
        private static List<MarketingDocument> GetBrandGuideDocuments()
        {
            var documents = new List<MarketingDocument>();
            var connectionString = DbConfig.GetConnectionString();

            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(@"
SELECT d.FileName,
       d.FilePath,
       d.UploadedBy_Id,
       u.user_name AS UploadedByName,
       d.UploadedDate
FROM dbo.Zalrevia_MarketingDocuments d
LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
WHERE d.isBrandGuide = 1;", connection))
            {

                // The using blocks dispose the reader, command and connection even if reading
                // throws.
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var filePath = reader["FilePath"] == DBNull.Value ? string.Empty : reader["FilePath"].ToString();
                        var fileName = reader["FileName"] == DBNull.Value ? string.Empty : reader["FileName"].ToString();
                        var uploadedByName = reader["UploadedByName"] == DBNull.Value ? "Unknown" : reader["UploadedByName"].ToString();
                        // Dates are turned into "yyyy-MM-dd" strings here, so callers receive
                        // display text rather than DateTime values.
                        var uploadedDate = reader["UploadedDate"] == DBNull.Value
                            ? string.Empty
                            : Convert.ToDateTime(reader["UploadedDate"]).ToString("yyyy-MM-dd");
                        // RelativePath is used only to derive folders, while WebPath keeps the raw
                        // stored value for opening the file.
                        var relativePath = MarketingDocumentHelper.NormalizeDbRelativePath(filePath, "MarketingDocument");

                        documents.Add(new MarketingDocument
                        {
                            FileName = fileName,
                            RelativePath = relativePath,
                            WebPath = filePath,
                            UploadedBy = uploadedByName,
                            UploadedDate = uploadedDate
                        });
                    }
                }
            }

            return documents;
        }

        /// <summary>
        /// Returns everything before the last slash, after trimming slashes from both ends. For
        /// example, "/logos/print/a.pdf" gives "logos/print", while "a.pdf" gives an empty string.
        /// Casing is kept, so callers compare ignoring case.
        /// </summary>
        private static string GetParentFolder(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return string.Empty;
            }

            var trimmed = relativePath.Trim('/');
            var lastSlashIndex = trimmed.LastIndexOf('/');
            if (lastSlashIndex <= 0)
            {
                return string.Empty;
            }

            return trimmed.Substring(0, lastSlashIndex);
        }

        /// <summary>
        /// Holds one query row, with both path forms the two web methods need.
        /// </summary>
        private class MarketingDocument
        {
            public string FileName { get; set; }
            public string RelativePath { get; set; }
            public string WebPath { get; set; }
            public string UploadedBy { get; set; }
            public string UploadedDate { get; set; }
        }
    }
}
