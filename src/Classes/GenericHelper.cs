using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Classes
{
    /// <summary>
    /// Shared page helpers: toastr messages, upload checks, client address and the employee dropdown.
    /// </summary>
    public static class GenericHelper
    {
        private const int MaxFileBytes = 50 * 1024 * 1024;

        public static readonly HashSet<string> AllowedExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".csv", ".txt", ".ppt", ".pptx",
            ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".zip"
        };

        public const string FileValidationError = "Invalid file. Allowed types are PDF, Word, Excel, CSV, text, PowerPoint, images and ZIP, up to 50 MB.";

        public static void ShowToastrMessage(Page page, string message, string type)
        {
            string script = "toastr." + type.ToLowerInvariant() + "(" + HttpUtility.JavaScriptStringEncode(message, true) + ");";
            ScriptManager.RegisterStartupScript(page, page.GetType(), "toastr" + Guid.NewGuid().ToString("N"), script, true);
        }

        public static bool IsAllowedFile(string fileName, int contentLength)
        {
            return !string.IsNullOrEmpty(fileName)
                && contentLength > 0 && contentLength <= MaxFileBytes
                && AllowedExtensions.Contains(Path.GetExtension(fileName));
        }

        public static string GetClientIpAddress()
        {
            HttpRequest request = HttpContext.Current.Request;
            string forwarded = request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (!string.IsNullOrEmpty(forwarded))
                return forwarded.Split(',')[0].Trim();
            return request.ServerVariables["REMOTE_ADDR"];
        }

        public static string GetIPAddress()
        {
            return HttpContext.Current.Request.UserHostAddress;
        }

        /// <summary>
        /// Gives the signed-in user a new session id so that an id known before sign-in is no longer valid.
        /// </summary>
        public static void RegenerateSessionId()
        {
            HttpContext context = HttpContext.Current;
            var manager = new SessionIDManager();
            manager.Initialize();
            string newId = manager.CreateSessionID(context);
            manager.SaveSessionID(context, newId, out bool redirected, out bool cookieAdded);
        }

        /// <summary>
        /// A name for the file that no file in the folder has yet: the name itself, else "a (1).pdf",
        /// "a (2).pdf", ... The counter always starts from the original base name. If "a.pdf" and
        /// "a (1).pdf" exist, the result is "a (2).pdf", never "a (1) (1).pdf".
        /// </summary>
        public static string GetUniqueFileName(string destinationFolderPath, string originalFileName)
        {
            string baseName = Path.GetFileNameWithoutExtension(originalFileName);
            string ext = Path.GetExtension(originalFileName);
            string finalName = originalFileName;
            int counter = 1;

            while (File.Exists(Path.Combine(destinationFolderPath, finalName)))
            {
                finalName = $"{baseName} ({counter}){ext}";
                counter++;
            }

            return finalName;
        }

        /// <summary>
        /// Admin and HR act for other employees; everyone else sees only their own name.
        /// </summary>
        public static void SetEmployeeDropdownEnabled(DropDownList ddl)
        {
            ddl.Enabled = ActsForOtherEmployees(SessionState._User.role);
        }

        public static bool ActsForOtherEmployees(string role) => role == "Admin" || role == "Hr" || role == "HR";

        /// <summary>
        /// The signed-in user may act on this employee's records: their own, or anyone's as Admin or HR.
        /// </summary>
        public static bool MayActFor(long employeeId) => SessionState._User != null
            && (employeeId == SessionState._User.UserId || ActsForOtherEmployees(SessionState._User.role));

        public static void BindUserDropdown(DropDownList ddl)
        {
            DataTable users = new Common().GetAllUsersDDL().Tables[0];
            new FillControls().FillDropDownList(ddl, users, "Name", "Id", null, null, SessionState._User.UserId.ToString());
        }
    }
}
