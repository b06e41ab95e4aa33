/*
 * Streams one document from the folder named by the "Documents" app setting to a request whose
 * session has a user. The checks run in order: session, non-empty path, prefix stripping and
 * combining, containment under the base folder, extension allow-list, and file existence. Each
 * failing check ends the request with a status code and no body. Otherwise the MIME type and
 * Content-Disposition follow the "mode" query value, and the file is written out.
 */
using ElreDor.Classes;
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.SessionState;

namespace ElreDor.Document
{
    /// <summary>
    /// IRequiresSessionState is what makes Session readable in this handler.
    /// </summary>
    public class Download : IHttpHandler, IRequiresSessionState
    {
        public void ProcessRequest(HttpContext context)
        {
            if (HttpContext.Current.Session["_User"] == null)
            {
                context.Response.StatusCode = 401;
                return;
            }

            string pathParam = context.Request.QueryString["path"];
            if (string.IsNullOrWhiteSpace(pathParam))
            {
                context.Response.StatusCode = 400;
                return;
            }

            string baseFolder = ConfigurationManager.AppSettings["Documents"];
            // The trailing separator makes the prefix test below exact: with base "D:\Docs\", the
            // path "D:\DocsOld\a.pdf" does not pass.
            if (!baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
                baseFolder += Path.DirectorySeparatorChar;

            // Build candidate full path
            string candidate = "";

            // Remove any folder prefix from client and normalize slashes
            if (pathParam.StartsWith("OfficialDocument/", StringComparison.OrdinalIgnoreCase))
                pathParam = pathParam.Substring("OfficialDocument/".Length);
            else if (pathParam.StartsWith("OfficialDocument\\", StringComparison.OrdinalIgnoreCase))
                pathParam = pathParam.Substring("OfficialDocument\\".Length);

            // Normalize to backslashes for Windows paths
            pathParam = pathParam.Replace('/', Path.DirectorySeparatorChar);

            // For example, "OfficialDocument/HR/a.pdf" becomes "HR\a.pdf" and then
            // "D:\Docs\HR\a.pdf".
            candidate = Path.Combine(baseFolder, pathParam);

            // Prevent path traversal
            string fullCandidate = Path.GetFullPath(candidate);
            // GetFullPath resolves ".." segments, so "..\x.pdf" becomes "D:\x.pdf", fails the
            // prefix test and gets 403.
            string fullBase = Path.GetFullPath(baseFolder);
            if (!fullCandidate.StartsWith(fullBase, StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 403;
                return;
            }

            // Only allow extensions
            string ext = Path.GetExtension(candidate)?.Trim();
            // The extension includes its leading dot, e.g. ".pdf".
            if (!GenericHelper.AllowedExtensions.Contains(ext))
            {
                context.Response.StatusCode = 403;
                return;
            }

            // Check file existence
            if (!File.Exists(candidate))
            {
                context.Response.StatusCode = 404;
                return;
            }

            // Determine filename and mime
            string fileName = Path.GetFileName(candidate);
            // MimeMapping chooses the type from the extension and falls back to
            // application/octet-stream.
            string mime = MimeMapping.GetMimeMapping(fileName);
            context.Response.ContentType = mime;

            // If mode=view, show inline
            string mode = context.Request.QueryString["mode"];
            bool inline = string.Equals(mode, "view", StringComparison.OrdinalIgnoreCase);

            if (inline)
            {
                // Double quotes are removed so the name cannot end the quoted filename value
                // early.
                context.Response.AddHeader("Content-Disposition", $"inline; filename=\"{fileName.Replace("\"", "")}\"");
            }
            else
            {
                context.Response.AddHeader("Content-Disposition", $"attachment; filename=\"{fileName.Replace("\"", "")}\"");
            }

            context.Response.WriteFile(fullCandidate);
            context.Response.End();
        }

        /// <summary>
        /// Returning false makes ASP.NET create a new handler instance for each request.
        /// </summary>
        public bool IsReusable => false;
    }
}
