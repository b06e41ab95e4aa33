/*
 * Backs the Mailing Labels document browser with two static page methods: GetFolderTreeJson for a
 * nested folder tree and GetFilesInFolder for one folder's subfolders and files. Each calls
 * GetMailingLabelDocuments, which on every request queries admin documents flagged
 * IsMailing_Labels together with uploader names. Folders are inferred from the slash-separated
 * relative path of each document rather than stored, and GetParentFolder strips the final file
 * name segment. The tree's folder ids and the folder rows' paths use the same slash-joined form,
 * compared without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web.Script.Serialization;
using System.Web.Services;
using System.Web.UI;
using ElreDor.Classes;

namespace ElreDor.Document
{
    public partial class MailingLabels : System.Web.UI.Page
    {
        private FillControls _FillControls = new FillControls();
        private AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        private ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
            }
        }

        /// <summary>
        /// Returns JSON for an array containing just the root, labelled "Mailing Labels", with
        /// folders nested below; blank paths are ignored and query exceptions propagate.
        /// </summary>
        [WebMethod]
        public static string GetFolderTreeJson()
        {
            var root = CreateRootNode("Mailing Labels");

            var relativePaths = GetMailingLabelDocuments()
                .Select(item => item.RelativePath)
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .ToList();

            foreach (var relativePath in relativePaths)
            {
                AddPathToTree(root.children, relativePath);
            }
            
            var serializer = new JavaScriptSerializer();
            return serializer.Serialize(new[] { root });
        }

        /// <summary>
        /// Descends one folder segment at a time, reusing a child whose id equals the path built so
        /// far or adding it. Example: "Labels/Avery/x.pdf" ensures "Labels" then "Labels/Avery";
        /// "x.pdf" is not added.
        /// </summary>
        private static void AddPathToTree(List<JsTreeNode> nodes, string relativePath)
        {
            var segments = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // A root-level file has one segment and creates no folder.
            if (segments.Length <= 1)
            {
                return;
            }

            var currentNodes = nodes;
            var currentPath = "";

            for (int i = 0; i < segments.Length - 1; i++)
            {
                var segment = segments[i];
                currentPath = string.IsNullOrEmpty(currentPath) ? segment : currentPath + "/" + segment;

                // Case-insensitive ids merge "labels" and "Labels" into the node created first.
                var node = currentNodes.FirstOrDefault(n => n.id.Equals(currentPath, StringComparison.OrdinalIgnoreCase));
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

        /// <summary>
        /// Yields subfolders of folderPath sorted by path, then its direct documents in query
        /// order; null, empty or slash-only input means the root. An exception appends one error
        /// row holding the message.
        /// </summary>
        [WebMethod]
        public static List<FileModel> GetFilesInFolder(string folderPath)
        {
            var files = new List<FileModel>();

            try
            {
                var documents = GetMailingLabelDocuments();
                // "/Labels/" becomes "labels", the prefix of every subfolder path built below.
                var normalizedFolderPath = (folderPath ?? string.Empty).Trim('/').ToLowerInvariant();
                var childFolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (var document in documents)
                {
                    var relativePath = document.RelativePath ?? string.Empty;
                    var parentFolder = GetParentFolder(relativePath);

                    // The trailing slash limits this to true descendants, so "labels" does not
                    // match "labelsold"; documents directly in the folder are left to the second
                    // loop.
                    if (!(string.IsNullOrEmpty(normalizedFolderPath) || parentFolder.StartsWith(normalizedFolderPath + "/", StringComparison.OrdinalIgnoreCase)))
                    {
                        continue;
                    }

                    // Example: folder "labels", parent "Labels/Avery/Sheets" leaves "Avery/Sheets"
                    // after removing six characters and trimming, so the candidate is
                    // "labels/Avery".
                    var remainingPath = string.IsNullOrEmpty(normalizedFolderPath)
                        ? parentFolder
                        : parentFolder.Substring(normalizedFolderPath.Length).Trim('/');

                    // Empty only at the root for documents with no folder.
                    if (string.IsNullOrEmpty(remainingPath))
                    {
                        continue;
                    }

                    var nextSegment = remainingPath.Split(new[] { '/' })[0];
                    var folderPathCandidate = string.IsNullOrEmpty(normalizedFolderPath)
                        ? nextSegment
                        : normalizedFolderPath + "/" + nextSegment;

                    childFolders.Add(folderPathCandidate);
                }

                foreach (var childFolder in childFolders.OrderBy(x => x))
                {
                    files.Add(new FileModel
                    {
                        FileName = childFolder.Split('/').Last(),
                        FilePath = childFolder,
                        FileIcon = "fa fa-folder",
                        IsFolder = true,
                        Extension = "Folder",
                        Modified = "-",
                        Size = "-",
                        LastUpdatedBy = "-"
                    });
                }

                foreach (var document in documents)
                {
                    var relativePath = document.RelativePath ?? string.Empty;
                    var parentFolder = GetParentFolder(relativePath);
                    // Requires the parent folder to equal the requested folder, so nested
                    // documents are not listed as files here.
                    var isMatch = string.Equals(parentFolder, normalizedFolderPath, StringComparison.OrdinalIgnoreCase);

                    if (!isMatch)
                    {
                        continue;
                    }

                    // File rows link the raw database path; "Sheet.Xlsx" gives the Excel icon and
                    // extension "XLSX".
                    files.Add(new FileModel
                    {
                        FileName = document.FileName,
                        FilePath = document.WebPath,
                        FileIcon = GetFileIcon(Path.GetExtension(document.FileName)),
                        IsFolder = false,
                        Extension = Path.GetExtension(document.FileName).TrimStart('.').ToUpperInvariant(),
                        Modified = document.UploadedDate,
                        Size = "-",
                        LastUpdatedBy = document.UploadedBy
                    });
                }
            }
            catch (Exception ex)
            {
                files.Add(new FileModel { FileName = "Error: " + ex.Message, FilePath = "#", FileIcon = "fa fa-exclamation-triangle text-danger" });
            }

            return files;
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
        /// Lowercases before matching, so case never changes the icon; unmatched or missing
        /// extensions use the generic icon.
        /// </summary>
        private static string GetFileIcon(string extension)
        {
            extension = extension.ToLower();
            switch (extension)
            {
                case ".pdf":
                    return "fa fa-file-pdf-o text-danger";
                case ".doc":
                case ".docx":
                    return "fa fa-file-word-o text-primary";
                case ".xls":
                case ".xlsx":
                    return "fa fa-file-excel-o text-success";
                case ".ppt":
                case ".pptx":
                    return "fa fa-file-powerpoint-o text-warning";
                case ".png":
                case ".jpg":
                case ".gif":
                case ".bmp":
                case ".jpeg":
                    return "fa fa-file-image-o text-info";
                case ".zip":
                case ".rar":
                    return "fa fa-file-archive-o text-muted";
                case ".txt":
                    return "fa fa-file-text-o text-secondary";
                case ".ttf":
                case ".otf":
                case ".eot":
                case ".woff":
                case ".woff2":
                    return "fa fa-font text-primary";
                default:
                    return "fa fa-file-o";
            }
        }

        /// <summary>
        /// Reads all flagged rows into a list and disposes the connection before returning. Missing
        /// uploaders become "Unknown" through the left join; null name, path or date become empty
        /// strings, and dates are formatted yyyy-MM-dd.
        /// </summary>
        private static List<AdminDocument> GetMailingLabelDocuments()
        {
            var documents = new List<AdminDocument>();
            var connectionString = DbConfig.GetConnectionString();

            using (var connection = new SqlConnection(connectionString))
            using (var command = new SqlCommand(@"
SELECT d.FileName,
       d.FilePath,
       d.UploadedBy_Id,
       u.user_name AS UploadedByName,
       d.UploadedDate
FROM dbo.Zalrevia_AdminDocuments d
LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
WHERE d.IsMailing_Labels = 1;", connection))
            {
                connection.Open();
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var dbPath = reader["FilePath"] == DBNull.Value ? string.Empty : reader["FilePath"].ToString();
                        var fileName = reader["FileName"] == DBNull.Value ? string.Empty : reader["FileName"].ToString();
                        var uploadedBy = reader["UploadedByName"] == DBNull.Value ? "Unknown" : reader["UploadedByName"].ToString();
                        var uploadedDate = reader["UploadedDate"] == DBNull.Value ? string.Empty : Convert.ToDateTime(reader["UploadedDate"]).ToString("yyyy-MM-dd");
                        // Grouping relies on this helper output, while WebPath keeps the stored
                        // path unchanged for file links.
                        var relativePath = OfficialDocumentHelper.NormalizeDbRelativePath(dbPath, "OfficialDocument");

                        documents.Add(new AdminDocument
                        {
                            FileName = fileName,
                            RelativePath = relativePath,
                            WebPath = dbPath,
                            UploadedBy = uploadedBy,
                            UploadedDate = uploadedDate
                        });
                    }
                }
            }

            return documents;
        }

        /// <summary>
        /// After trimming outer slashes, returns the part before the last slash, or empty when
        /// none. Example: "Labels/Avery/x.pdf" gives "Labels/Avery".
        /// </summary>
        private static string GetParentFolder(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return string.Empty;
            }

            var normalized = relativePath.Trim('/');
            var lastSlash = normalized.LastIndexOf('/');
            if (lastSlash <= 0)
            {
                return string.Empty;
            }

            return normalized.Substring(0, lastSlash);
        }

        /// <summary>
        /// The lowercase names carry straight into the JSON keys; each folder node begins with an
        /// empty children list.
        /// </summary>
        public class JsTreeNode
        {
            public string id { get; set; }
            public string text { get; set; }
            public string icon { get; set; }
            public List<JsTreeNode> children { get; set; }
        }

        /// <summary>
        /// Used for folder, file and error rows alike; folder rows fill "-" placeholders and the
        /// label "Folder".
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

        private class AdminDocument
        {
            public string FileName { get; set; }
            public string RelativePath { get; set; }
            public string WebPath { get; set; }
            public string UploadedBy { get; set; }
            public string UploadedDate { get; set; }
        }
    }
}
