/*
 * Serves a browser view of marketing documents flagged as social media assets. Two page methods
 * answer client calls. One returns the whole folder hierarchy as JSON. The other lists the
 * subfolders and files directly inside a chosen folder. Both start from GetContentDocuments, which
 * reads every flagged row from the database on each call and turns its stored path into a relative
 * path. Folders are never stored on their own: they are inferred from those relative paths by
 * splitting on '/', in AddPathToTree for the tree and GetParentFolder for the listing.
 */
using System.Web.UI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using ElreDor.Classes;

namespace ElreDor.Marketing
{
    public class Content : Page
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;

        FillControls _FillControls = new FillControls();
        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        ErrorLog _ErrorLog = new ErrorLog();
        /// <summary>
        /// Tree node returned to the client. The lowercase property names become the JSON keys id,
        /// text, icon and children. For folders, id holds the full relative path; the root uses
        /// "__root__".
        /// </summary>
        public class JsTreeNode
        {
            public string id { get; set; }
            public string text { get; set; }
            public string icon { get; set; }
            public List<JsTreeNode> children { get; set; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

            if (!IsPostBack)
            {

            }
        }

        /// <summary>
        /// Builds the tree by passing each non-blank relative path to AddPathToTree under one root,
        /// then serializes a one-element array holding that root. Documents with no folder part add
        /// nothing, so with no documents the result is just the empty root.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string GetFolderTreeJson()
        {
            JsTreeNode rootNode = CreateRootNode("Content");
            List<string> relativePaths = GetContentDocuments()
                .Select(item => item.RelativePath)
                .Where(path => !string.IsNullOrWhiteSpace(path))
                .ToList();

            foreach (string path in relativePaths)
            {
                AddPathToTree(rootNode.children, path);
            }

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            return serializer.Serialize(new[] { rootNode });
        }

        /// <summary>
        /// Walks all segments except the last, which is taken as the file name, creating any
        /// missing folder node and descending into it. For "flyers/print/a.pdf" the parts are
        /// flyers, print and a.pdf. The loop visits "flyers" then "flyers/print", so the file
        /// itself never becomes a node.
        /// </summary>
        private static void AddPathToTree(List<JsTreeNode> nodes, string relativePath)
        {
            string[] parts = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // A path with a single segment is a file with no folder, so there is nothing to add.
            if (parts.Length <= 1)
            {
                return;
            }

            List<JsTreeNode> currentChildren = nodes;
            string currentPath = "";

            for (int i = 0; i < parts.Length - 1; i++)
            {
                string part = parts[i];
                // currentPath grows to the full path of the current segment, so each id is unique
                // across the whole tree and not only among siblings.
                currentPath = string.IsNullOrEmpty(currentPath) ? part : currentPath + "/" + part;

                // Siblings are matched by full path without regard to case. So "Flyers/x" and
                // "flyers/y" share one node, and its text keeps the casing seen first.
                JsTreeNode node = currentChildren.FirstOrDefault(n => n.id.Equals(currentPath, StringComparison.OrdinalIgnoreCase));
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
        /// Returns the entries shown for one folder: first its immediate subfolders in sorted
        /// order, then the files whose parent folder is exactly that folder. A null, empty or "/"
        /// path means the top level.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static List<FileModel> GetFilesInFolder(string folderPath)
        {
            List<FileModel> fileList = new List<FileModel>();

            try
            {
                List<MarketingDocument> docs = GetContentDocuments();

                // Slashes at both ends are dropped, so "/Flyers/" and "flyers" name the same
                // folder. Later comparisons ignore case, but this lowercased form is what gets
                // written into the subfolder paths below.
                string normalizedFolder = (folderPath ?? string.Empty).Trim('/').ToLowerInvariant();
                HashSet<string> seenSubfolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (MarketingDocument item in docs)
                {
                    string relativePath = item.RelativePath ?? string.Empty;
                    string parent = GetParentFolder(relativePath);

                    // At the top level every parent counts. Otherwise only parents strictly below
                    // the chosen folder match, because of the trailing "/" in the prefix test.
                    if (string.IsNullOrEmpty(normalizedFolder) ||
                        parent.StartsWith(normalizedFolder + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: folder "flyers" and parent "flyers/print/large" give remainder
                        // "print/large", first segment "print" and subfolder "flyers/print". The
                        // set keeps one entry however many documents sit beneath it.
                        string remainder = string.IsNullOrEmpty(normalizedFolder)
                            ? parent
                            : parent.Substring(normalizedFolder.Length).Trim('/');

                        if (!string.IsNullOrEmpty(remainder))
                        {
                            string firstSegment = remainder.Split('/')[0];
                            string subfolderFullPath = string.IsNullOrEmpty(normalizedFolder)
                                ? firstSegment
                                : normalizedFolder + "/" + firstSegment;

                            seenSubfolders.Add(subfolderFullPath);
                        }
                    }
                }

                // Folder rows come first, ordered by path with the default string comparer. Their
                // FilePath holds the folder's relative path in the same form this method accepts
                // as folderPath.
                foreach (string subfolder in seenSubfolders.OrderBy(x => x))
                {
                    fileList.Add(new FileModel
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

                foreach (MarketingDocument item in docs)
                {
                    string relativePath = item.RelativePath ?? string.Empty;
                    string parent = GetParentFolder(relativePath);

                    // A file belongs here only when its parent matches exactly; files in deeper
                    // folders are reached through the subfolder rows. Files with no folder part
                    // have an empty parent and are listed at the top level.
                    if (string.Equals(parent, normalizedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        // FilePath is the stored database value, not the normalized relative path.
                        // Size is not known here, and the shown extension is upper-case without
                        // its dot, or empty when the name has none.
                        fileList.Add(new FileModel
                        {
                            FileName = item.FileName,
                            FilePath = item.WebPath,
                            FileIcon = GetFileIcon(System.IO.Path.GetExtension(item.FileName)),
                            IsFolder = false,
                            Extension = System.IO.Path.GetExtension(item.FileName).TrimStart('.').ToUpperInvariant(),
                            Modified = item.UploadedDate,
                            Size = "-",
                            LastUpdatedBy = item.UploadedBy
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure appends one error row after whatever rows were already built. The
                // caller therefore still receives a list and never an exception.
                fileList.Add(new FileModel
                {
                    FileName = "Error: " + ex.Message,
                    FilePath = "#",
                    FileIcon = "fa fa-exclamation-triangle text-danger"
                });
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
        /// Maps an extension with its leading dot, in any case, to icon CSS classes. Unknown or
        /// empty extensions get the generic file icon.
        /// </summary>
        private static string GetFileIcon(string extension)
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
                case ".ttf": return "fa fa-font text-primary";
                case ".otf": return "fa fa-font text-primary";
                case ".eot": return "fa fa-font text-primary";
                case ".woff": return "fa fa-font text-primary";
                case ".woff2": return "fa fa-font text-primary";
                default: return "fa fa-file-o";
            }
        }

        /// <summary>
        /// Reads every row flagged isContent. A row with no matching user in the LEFT JOIN shows
        /// "Unknown" as uploader. A null date becomes empty, and a set date becomes yyyy-MM-dd
        /// text. Each row keeps both the raw FilePath and the relative path that
        /// MarketingDocumentHelper derives from it.
        /// </summary>
        private static List<MarketingDocument> GetContentDocuments()
        {
            List<MarketingDocument> docs = new List<MarketingDocument>();
            string connStr = DbConfig.GetConnectionString();

            using (SqlConnection con = new SqlConnection(connStr))
            using (SqlCommand cmd = new SqlCommand(
                @"
SELECT d.FileName,
       d.FilePath,
       d.UploadedBy_Id,
       u.user_name AS UploadedByName,
       d.UploadedDate
FROM dbo.Zalrevia_MarketingDocuments d
LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
WHERE d.isContent = 1;", con))
            {
                con.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string filePathColumn = dr["FilePath"] == DBNull.Value ? string.Empty : dr["FilePath"].ToString();
                        string fileNameColumn = dr["FileName"] == DBNull.Value ? string.Empty : dr["FileName"].ToString();
                        string uploadedBy = dr["UploadedByName"] == DBNull.Value ? "Unknown" : dr["UploadedByName"].ToString();
                        string uploadedDate = dr["UploadedDate"] == DBNull.Value ? string.Empty : Convert.ToDateTime(dr["UploadedDate"]).ToString("yyyy-MM-dd");

                        // RelativePath decides where a row appears. A blank result is skipped by
                        // the tree, but GetFilesInFolder sees an empty parent and lists that row
                        // at the top level.
                        string relativePath = MarketingDocumentHelper.NormalizeDbRelativePath(filePathColumn, "MarketingDocument");

                        docs.Add(new MarketingDocument
                        {
                            FileName = fileNameColumn,
                            RelativePath = relativePath,
                            WebPath = filePathColumn,
                            UploadedBy = uploadedBy,
                            UploadedDate = uploadedDate
                        });
                    }
                }
            }

            return docs;
        }

        /// <summary>
        /// Returns the folder part of a path after turning backslashes into '/' and trimming outer
        /// slashes. "flyers/print/a.pdf" gives "flyers/print", while "a.pdf" or a blank path gives
        /// "".
        /// </summary>
        private static string GetParentFolder(string relativePath)
        {
            if (string.IsNullOrWhiteSpace(relativePath))
            {
                return string.Empty;
            }

            string normalized = relativePath.Replace("\\", "/").Trim('/');
            int lastSlash = normalized.LastIndexOf('/');
            // After the trim the string cannot start with '/', so lastSlash is never 0. This
            // branch in effect catches paths with no '/' at all.
            if (lastSlash <= 0)
            {
                return string.Empty;
            }

            return normalized.Substring(0, lastSlash).Trim('/');
        }

        /// <summary>
        /// Row sent to the client for both folders and files. IsFolder tells them apart, and folder
        /// rows fill the remaining columns with "-".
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
        /// One database row as used inside this page. WebPath is the stored path; RelativePath is
        /// the normalized one used for folder placement.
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
