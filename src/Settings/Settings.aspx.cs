/*
 * Hosts the settings user controls and serves three static page methods that run with session
 * state. Each method first requires a session user whose role is "Admin", compared without regard
 * to case. Outcomes are reported through a result object with Success and Message rather than an
 * exception; exceptions are logged and replaced with a fixed message. Changing a Toolkit user's
 * role runs in stages: the role is checked against the Toolkit role list, and the update must
 * touch exactly one row. Only then are the audit entry and the notification email attempted, and
 * their failures add to Warning without undoing the success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    /// <summary>
    /// Result returned by ReactivateUser; Message carries either the error text or the success
    /// text.
    /// </summary>
    public class ReactivateUserResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// Users and Roles are assigned only inside GetToolkitTabData's try block, so they stay null on
    /// a denied request.
    /// </summary>
    public class ToolkitTabDataResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public List<ToolkitUser> Users { get; set; }
        public List<ToolkitRole> Roles { get; set; }
    }

    /// <summary>
    /// Warning is set only when the role change succeeded but the audit entry or the email failed.
    /// NewRole is the role reported by the update, not the role requested.
    /// </summary>
    public class UpdateToolkitRoleResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Warning { get; set; }
        public string NewRole { get; set; }
    }

    public partial class Settings : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // The first load opens the user-permission tab; on postback hfActiveTab keeps
                // whatever value the page posts back.
                hfActiveTab.Value = "#userperm";
            }
        }

        [WebMethod(EnableSession = true)]
        public static ReactivateUserResult ReactivateUser(int userId, string reason)
        {
            ReactivateUserResult result = new ReactivateUserResult();

            try
            {
                // This is the same test as IsAdmin. It runs before any input is checked, so a
                // caller without the Admin role gets no feedback about the arguments.
                if (SessionState._User == null || !string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase))
                {
                    result.Success = false;
                    result.Message = "You do not have permission to perform this action.";
                    return result;
                }

                if (userId <= 0)
                {
                    result.Success = false;
                    result.Message = "Invalid user.";
                    return result;
                }

                // A null reason becomes empty and is rejected below. The length limit applies
                // after trimming, so 500 characters pass and 501 fail.
                reason = (reason ?? string.Empty).Trim();

                if (string.IsNullOrEmpty(reason))
                {
                    result.Success = false;
                    result.Message = "Please enter a reason.";
                    return result;
                }

                if (reason.Length > 500)
                {
                    result.Success = false;
                    result.Message = "Reason must be 500 characters or fewer.";
                    return result;
                }

                // The acting admin's id is passed with the user id and the reason.
                long adminUserId = SessionState._User.UserId;
                UserClass userClass = new UserClass();
                userClass.ReactivateUser(userId, adminUserId, reason);

                result.Success = true;
                result.Message = "User marked as active successfully.";
                return result;
            }
            catch (Exception ex)
            {
                new ErrorLog().InsertErrorlog(ex);
                result.Success = false;
                result.Message = "Something went wrong. Please try again.";
                return result;
            }
        }

        private static bool IsAdmin()
        {
            // A missing session user counts as not an admin.
            return SessionState._User != null
                   && string.Equals(SessionState._User.role, "Admin", StringComparison.OrdinalIgnoreCase);
        }

        [WebMethod(EnableSession = true)]
        public static ToolkitTabDataResult GetToolkitTabData()
        {
            ToolkitTabDataResult result = new ToolkitTabDataResult();

            // The permission check sits outside the try block, since it does not touch the Toolkit
            // database.
            if (!IsAdmin())
            {
                result.Success = false;
                result.Message = "You do not have permission to view this data.";
                return result;
            }

            try
            {
                ToolkitUserClass toolkitClass = new ToolkitUserClass();
                result.Users = toolkitClass.GetToolkitUsers();
                result.Roles = toolkitClass.GetToolkitRoles();
                result.Success = true;
                return result;
            }
            catch (Exception ex)
            {
                new ErrorLog().InsertErrorlog(ex);
                result.Success = false;
                result.Message = "Could not load Toolkit users. The Toolkit database may be unreachable.";
                return result;
            }
        }

        [WebMethod(EnableSession = true)]
        public static UpdateToolkitRoleResult UpdateToolkitUserRole(int userId, string userName, string newRole)
        {
            UpdateToolkitRoleResult result = new UpdateToolkitRoleResult();

            if (!IsAdmin())
            {
                result.Success = false;
                result.Message = "You do not have permission to perform this action.";
                return result;
            }

            if (userId <= 0)
            {
                result.Success = false;
                result.Message = "Invalid user.";
                return result;
            }

            newRole = (newRole ?? string.Empty).Trim();

            if (string.IsNullOrEmpty(newRole))
            {
                result.Success = false;
                result.Message = "Please select a role.";
                return result;
            }

            ToolkitUserClass toolkitClass = new ToolkitUserClass();
            string oldRole;

            try
            {
                // Validate the role against the reference list, not the request.
                List<ToolkitRole> toolkitRoles = toolkitClass.GetToolkitRoles();
                bool roleExists = toolkitRoles.Any(r => string.Equals(r.Role, newRole, StringComparison.OrdinalIgnoreCase));

                if (!roleExists)
                {
                    result.Success = false;
                    result.Message = "That role is not valid.";
                    return result;
                }

                ToolkitRoleUpdateResult updateResult = toolkitClass.UpdateToolkitUserRole(userId, newRole);

                // Zero rows and more than one row both fail; only an update of exactly one row
                // counts as success.
                if (updateResult.RowsUpdated != 1)
                {
                    result.Success = false;
                    result.Message = "User not found, or more than one row would have been affected.";
                    return result;
                }

                // oldRole is assigned only here, and every other path through the try block
                // returns, so the audit step below always has a value.
                oldRole = updateResult.OldRole;
                result.Success = true;
                result.NewRole = updateResult.NewRole;
                result.Message = "Role updated successfully.";
            }
            catch (Exception ex)
            {
                new ErrorLog().InsertErrorlog(ex);
                result.Success = false;
                result.Message = "Could not update the role. The Toolkit database may be unreachable.";
                return result;
            }

            // Audit log — one row per role change that actually happened.
            try
            {
                // This step runs only after a confirmed update. A logging failure sets Warning but
                // leaves Success true.
                long auditUserId = SessionState._User.UserId;
                new ErrorLog().InsertAuditLog("ToolkitUser", userId, "Role", oldRole, result.NewRole, "Edit", auditUserId);
            }
            catch (Exception ex)
            {
                new ErrorLog().InsertErrorlog(ex);
                result.Warning = "Role was updated, but the audit log entry could not be recorded.";
            }

            // Email — only after a confirmed update. Skip silently if no email on file.
            try
            {
                // The address is read again from the Toolkit user list by id. A user with no
                // address gets no email and no warning.
                string userEmail = GetToolkitUserEmail(toolkitClass, userId);

                if (!string.IsNullOrWhiteSpace(userEmail))
                {
                    SendMail mailSender = new SendMail();
                    mailSender.SendToolkitRoleUpdatedMail(userEmail, result.NewRole, HttpContext.Current.Server.MapPath("~/Template/"));
                }
            }
            catch (Exception ex)
            {
                new ErrorLog().InsertErrorlog(ex);
                // The email warning is appended to any audit warning after a space, so when both
                // fail, Warning holds both sentences.
                result.Warning = (result.Warning == null ? string.Empty : result.Warning + " ") + "Role was updated, but the notification email could not be sent.";
            }

            return result;
        }

        // Looks up a single user's email from the list the Toolkit DB returned, rather than
        // trusting a value passed down from the grid.
        private static string GetToolkitUserEmail(ToolkitUserClass toolkitClass, int userId)
        {
            // Fetches the whole list and takes the first user with this id, returning null when
            // none matches.
            List<ToolkitUser> users = toolkitClass.GetToolkitUsers();
            ToolkitUser match = users.FirstOrDefault(u => u.UserId == userId);
            return match?.Email;
        }
    }
}
