/*
 * Serves a browser view of marketing documents flagged as social media assets. Two page methods
 * answer client calls. One returns the whole folder hierarchy as JSON. The other lists the
 * subfolders and files directly inside a chosen folder. Both start from
 * GetSocialMediaAssetsDocuments, which reads every flagged row from the database on each call and
 * turns its stored path into a relative path. Folders are never stored on their own: they are
 * inferred from those relative paths by splitting on '/', in AddPathToTree for the tree and
 * GetParentFolder for the listing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using ElreDor.Classes;
using System.Web.UI;

namespace ElreDor.Marketing
{
    public class SocialMediaAssets : Page
    {
        protected System.Web.UI.HtmlControls.HtmlGenericControl clientDetailBox;
        FillControls _FillControls = new FillControls();
        AdminDocumentClass _AdminDocumentClass = new AdminDocumentClass();
        ErrorLog _ErrorLog = new ErrorLog();

        /// <summary>
        /// Tree node returned to the client. Its lowercase property names become the JSON keys id,
        /// text, icon and children. For folders, id is the full relative path; the root uses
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
        /// Adds every non-blank relative path under a single root labelled "Social Media Assets"
        /// and serializes a one-element array holding it. Documents without a folder part add
        /// nothing, so with no documents the root has no children.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static string GetFolderTreeJson()
        {
            JsTreeNode rootNode = CreateRootNode("Social Media Assets");
            List<string> relativePaths = GetSocialMediaAssetsDocuments()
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
        /// Treats the last segment as the file name and walks the segments before it, reusing or
        /// creating a folder node at each level. For "campaigns/banners/b.png" it visits
        /// "campaigns" then "campaigns/banners"; no node is made for b.png.
        /// </summary>
        private static void AddPathToTree(List<JsTreeNode> nodes, string relativePath)
        {
            string[] parts = relativePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            // A single segment means a file with no folder, so the tree is left unchanged.
            if (parts.Length <= 1)
            {
                return;
            }

            List<JsTreeNode> currentChildren = nodes;
            string currentPath = "";

            for (int i = 0; i < parts.Length - 1; i++)
            {
                string part = parts[i];
                // Ids are built from the full path, not the segment alone, so two folders named
                // "banners" under different parents stay separate.
                currentPath = string.IsNullOrEmpty(currentPath) ? part : currentPath + "/" + part;

                // The lookup ignores case, so "Campaigns/..." and "campaigns/..." fall into one
                // node that keeps the first casing seen.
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
        /// Lists one folder: sorted immediate subfolders first, then files whose parent folder
        /// equals it exactly. A null, empty or "/" folderPath selects the top level.
        /// </summary>
        [System.Web.Services.WebMethod]
        public static List<FileModel> GetFilesInFolder(string folderPath)
        {
            List<FileModel> fileList = new List<FileModel>();

            try
            {
                List<MarketingDocument> docs = GetSocialMediaAssetsDocuments();

                // Outer slashes are trimmed, so "/Campaigns/" and "campaigns" select the same
                // folder. Comparisons below ignore case, but this lowercased form is what appears
                // in the subfolder paths returned.
                string normalizedFolder = (folderPath ?? string.Empty).Trim('/').ToLowerInvariant();
                HashSet<string> seenSubfolders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

                foreach (MarketingDocument item in docs)
                {
                    string relativePath = item.RelativePath ?? string.Empty;
                    string parent = GetParentFolder(relativePath);

                    // An empty folder accepts every parent. Otherwise the trailing "/" in the
                    // prefix means only parents strictly below the folder match, not the folder
                    // itself or a name that merely starts the same way.
                    if (string.IsNullOrEmpty(normalizedFolder) ||
                        parent.StartsWith(normalizedFolder + "/", StringComparison.OrdinalIgnoreCase))
                    {
                        // Example: folder "campaigns" and parent "campaigns/banners/wide" give
                        // remainder "banners/wide", first segment "banners" and subfolder
                        // "campaigns/banners". The set collapses repeats from many documents into
                        // one entry.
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

                // Subfolders are emitted in order of path using the default string comparer.
                // FilePath carries the folder path in the form this method takes as folderPath.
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

                    // Only exact parent matches are listed as files; deeper files are reached by
                    // opening a subfolder row. A file with no folder part has an empty parent and
                    // shows at the top level.
                    if (string.Equals(parent, normalizedFolder, StringComparison.OrdinalIgnoreCase))
                    {
                        // FilePath carries the stored database path rather than the relative one.
                        // Extension is upper-cased with its dot removed, and Size is always "-".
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
                // On any exception, one error row is appended after the rows already built, so the
                // client receives a list rather than a failure.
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
        /// Lower-cases the dotted extension and maps it to icon CSS classes. An empty or unlisted
        /// extension falls back to the generic file icon.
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
        /// Reads rows flagged isSocialMediaAssets. A missing user in the LEFT JOIN becomes
        /// "Unknown", a null date becomes empty, and a set date becomes yyyy-MM-dd text. Both the
        /// raw FilePath and the relative path that MarketingDocumentHelper derives from it are
        /// kept.
        /// </summary>
        private static List<MarketingDocument> GetSocialMediaAssetsDocuments()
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
WHERE d.isSocialMediaAssets = 1;", con))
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

                        // RelativePath alone decides placement. A blank value is left out of the
                        // tree but appears at the top level in GetFilesInFolder, because its
                        // parent is empty.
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
        /// Converts backslashes to '/', trims outer slashes and returns everything before the last
        /// '/'. "campaigns/banners/b.png" gives "campaigns/banners"; "b.png" or a blank path gives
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
            // After trimming, no path starts with '/', so this branch is reached only when the
            // path has no '/' at all.
            if (lastSlash <= 0)
            {
                return string.Empty;
            }

            return normalized.Substring(0, lastSlash).Trim('/');
        }

        /// <summary>
        /// Row returned to the client for folders and files alike. IsFolder marks folders, whose
        /// other columns are "-".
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
        /// A database row as used by this page, holding both the stored WebPath and the normalized
        /// RelativePath.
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
