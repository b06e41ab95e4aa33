/*
 * Streams one marketing file to a user with a session. The path from the query has a leading
 * "MarketingDocument" folder stripped and is joined to the root folder from the "Marketing" app
 * setting. It is then resolved to a full path and refused unless it still starts with the resolved
 * root, has an allowed extension and exists on disk. The content type comes from the file name.
 * The file is shown inline when mode=view and otherwise offered as a download.
 */
using ElreDor.Classes;
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace ElreDor.Marketing
{
    public class Download : IHttpHandler, System.Web.SessionState.IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            // Requires a session value under "_User". The handler implements
            // IRequiresSessionState, which is what makes the session available here.
            if (HttpContext.Current.Session["_User"] == null)
            {
                context.Response.StatusCode = 401;
                return;
            }

            string relativePath = context.Request.QueryString["path"];

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                context.Response.StatusCode = 400;
                return;
            }

            string rootFolder = ConfigurationManager.AppSettings["Marketing"];

            // The trailing separator carries into normalizedRoot, so a sibling folder such as
            // "Marketing2" cannot meet the prefix test below.
            if (!rootFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                rootFolder += Path.DirectorySeparatorChar;

            string fullPath = "";

            // Handle Windows separators
            if (relativePath.StartsWith("MarketingDocument/", StringComparison.OrdinalIgnoreCase))
                relativePath = relativePath.Substring("MarketingDocument/".Length);
            else if (relativePath.StartsWith("MarketingDocument\\", StringComparison.OrdinalIgnoreCase))
                relativePath = relativePath.Substring("MarketingDocument\\".Length);
            relativePath = relativePath.Replace('/', Path.DirectorySeparatorChar);
            fullPath = Path.Combine(rootFolder, relativePath);

            // Path.GetFullPath resolves ".." segments before the comparison. If relativePath is
            // rooted, Path.Combine returns it alone, and it then fails the prefix test with 403.
            string normalizedRoot = Path.GetFullPath(rootFolder);
            string normalizedTarget = Path.GetFullPath(fullPath);

            //  Security: prevent directory escape
            if (!normalizedTarget.StartsWith(normalizedRoot, StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 403;
                return;
            }

            //  Extension whitelist check
            string extension = Path.GetExtension(fullPath)?.Trim();

            if (!GenericHelper.AllowedExtensions.Contains(extension))
            {
                context.Response.StatusCode = 403;
                return;
            }

            if (!File.Exists(fullPath))
            {
                context.Response.StatusCode = 404;
                return;
            }

            string actualFileName = Path.GetFileName(fullPath);

            // Determine content type using existing MimeMapping
            string actualMimeType = System.Web.MimeMapping.GetMimeMapping(actualFileName);

            context.Response.ContentType = actualMimeType;

            string mode = context.Request.QueryString["mode"];

            if (string.Equals(mode, "view", StringComparison.OrdinalIgnoreCase))
            {
                // Double quotes are removed from the file name so it cannot close the quoted
                // filename value early.
                context.Response.AddHeader(
                    "Content-Disposition",
                    "inline; filename=\"" + actualFileName.Replace("\"", "") + "\""
                );
            }
            else
            {
                context.Response.AddHeader(
                    "Content-Disposition",
                    "attachment; filename=\"" + actualFileName.Replace("\"", "") + "\""
                );
            }

            // The file written out is the resolved path that passed every check above.
            context.Response.WriteFile(normalizedTarget);
            context.Response.End();
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }
    }
}
