/*
 * Builds HTML notification emails from template files on disk, then either sends each one at once
 * over SMTP or writes one row per recipient into a database notification queue. Each public method
 * loads a child template, and for some a main layout too, fills its @Token@ placeholders and gets
 * a MailMessage with sender and recipients from GetMyMail. It then passes the message to
 * SendFinalEMail or to QueueEmailNotification. Queueing looks up each recipient's user id and
 * per-user setting for the notification type, which can skip the recipient or switch it to a
 * scheduled or digest delivery mode. Notification type ids, user ids by email and checks for
 * optional schema columns are cached in static fields shared by every instance, so a cached answer
 * lasts for the whole process.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Web;

namespace ElreDor.Classes
{
    public class SendMail
    {
        /// <summary>
        /// Read once per instance; every queue insert, setting read, column probe and id lookup in
        /// this class opens its own connection with this string.
        /// </summary>
        private readonly string _connectionString = GlobalVars.GlobalVariables.Globals.conn;
        /// <summary>
        /// Used only by ExpenseRequestMail, Timesheetwithdrawal and Timesheetsubmitted to narrow
        /// the approver list before any template is read; when it returns an empty list those
        /// methods return false and nothing is sent or queued.
        /// </summary>
        private readonly ApprovalEmailPreferenceStore _approvalEmailPreferenceStore = new ApprovalEmailPreferenceStore();

        /// <summary>
        /// One lock guards both static lookup dictionaries. It is held only around dictionary reads
        /// and writes and never during a database call, so two threads that miss the cache at once
        /// both run the query and the later write wins.
        /// </summary>
        private static readonly object _emailQueueLookupLock = new object();

        /// <summary>
        /// Tri-state caches for HasTableColumn: null means not yet probed, true or false is the
        /// stored result. Nothing resets them, so a column added while the process runs is not seen
        /// until restart, and a probe that threw stays cached as false.
        /// </summary>
        private static bool? _hasEmailNotificationSettingDeliveryModeColumn;
        private static bool? _hasEmailNotificationSettingScheduledTimeColumn;
        private static bool? _hasEmailNotificationSettingDigestDayOfWeekColumn;
        private static bool? _hasEmailQueueDigestDayOfWeekColumn;

        /// <summary>
        /// Per-user, per-notification-type delivery preference that QueueEmailNotification applies
        /// to each recipient. Default stands in whenever the user or type id is unknown, no setting
        /// row exists, or reading the row fails.
        /// </summary>
        private sealed class EmailNotificationSetting
        {
            /// <summary>
            /// A single shared instance handed out from several places; its setters are public, so
            /// assigning to it would change the fallback for every later recipient. Enabled with
            /// Immediate delivery means a recipient with no stored preference gets a plain
            /// immediate row.
            /// </summary>
            public static readonly EmailNotificationSetting Default = new EmailNotificationSetting
            {
                IsEnabled = true,
                DeliveryMode = "Immediate"
            };

            public bool IsEnabled { get; set; }
            /// <summary>
            /// Compared case-insensitively by the resolver methods against Immediate, DailyDigest,
            /// WeeklyDigest, Individual and ScheduledIndividual; any other text yields no scheduled
            /// time and is not treated as a digest unless the caller forces it.
            /// </summary>
            public string DeliveryMode { get; set; }
            /// <summary>
            /// Time of day only; null when the setting row has no value or the ScheduledTime column
            /// does not exist.
            /// </summary>
            public TimeSpan? ScheduledTime { get; set; }
            /// <summary>
            /// Copied as-is into the queue row's DigestDayOfWeek when that queue column exists;
            /// nothing in this class interprets the number.
            /// </summary>
            public int? DigestDayOfWeek { get; set; }
        }

        /// <summary>
        /// Keyed case-insensitively, so differently cased keys share an entry. Only lookups that
        /// found an id are stored, so a missing or inactive key hits the database again on every
        /// call.
        /// </summary>
        private static readonly Dictionary<string, int?> _notificationTypeIdByKey =
            new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Case-insensitive email-to-user-id cache. Unlike the type-id cache it also stores null,
        /// both for addresses with no user row and for lookups that threw, so such an address stays
        /// unresolved until the process restarts.
        /// </summary>
        private static readonly Dictionary<string, int?> _userIdByEmail =
            new Dictionary<string, int?>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Translates the name given to GetNotificationTypeIdForMethod into a NotificationKey.
        /// Example: GoalApprovedMail maps to GoalApproved, which is then looked up. A name that is
        /// not a key here is looked up as itself, so passing ExpenseApproved, which appears only as
        /// a value, still queries the key ExpenseApproved.
        /// </summary>
        private static readonly Dictionary<string, string> _notificationKeyByMethod =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                // Expense notifications
                { "ExpenseApprovedMail", "ExpenseApproved" },
                { "ExpenseNotApprovedMail", "ExpenseRejected" },
                { "ExpenseRequestMail", "ExpenseRequest" },

                // Timesheet notifications
                { "TimeSheetApprovedMail", "TimesheetApproved" },
                { "TimeSheetRejectiondMail", "TimesheetRejected" },

                // Leave notifications
                { "LeaveApprovedPaidMail", "PaidLeaveApproved" },
                { "LeaveApprovedUnPaidMail", "UnpaidLeaveApproved" },
                { "LeaveApprovedMail", "LeaveApproved" },
                { "LeaveRejectiondMail", "LeaveRejected" },
                { "leaveRequestMail", "LeaveRequest" },
                { "LeaveRequestUpdatedMail", "LeaveRequestUpdated" },
                { "WithDrawRequestMail", "WithdrawalRequest" },

                // Timesheet/Project send notifications
                { "Timesheetsubmitted", "TimesheetSubmitted" },
                { "Timesheetwithdrawal", "TimesheetWithdrawal" },
                { "NotifyAdminsOnProjectCompletion", "ProjectCompletionAdmin" },
                { "AssignTask", "TaskAssigned" },
                { "TaskStatusUpdate", "TaskStatusUpdated" },
                { "SubTaskCreated", "SubTaskCreated" },
                { "AssignProject", "ProjectAssigned" },
                { "WaitingForPaymentNotificationForProject", "WaitingForPaymentProjectNotification" },
                { "ProjectNotificationForProjectEFile", "ProjectEFilingNotification" },
                { "ProjectAccountantNotification", "ProjectAccountantNotification" },

                // Goals/Performance
                { "GoalSubmit", "GoalSubmit" },
                { "GoalApprovedMail", "GoalApproved" },
                { "GoalRejectmail", "GoalRejected" },
                { "EvaluationSubmittedToEvaluator", "EvaluationSubmittedToEvaluator" },
                { "EvaluationCompletedToEmployee", "EvaluationCompletedToEmployee" }
            };

        #region Login Email Sending

        public bool SendLoginSecureLinkMailPassword(string fullName, string loginLink, string receiverEmail, string htmlTemplateLocation)
        {
            // GetMyMail throws before any file is read if SMTP_Username is not configured;
            // receiverEmail may hold several addresses separated by semicolons.
            MailMessage mm = GetMyMail(receiverEmail);
            mm.Subject = "Your Secure Login for change/forgot password in Northgate Intralink";
            mm.IsBodyHtml = true;

            // Plain concatenation, so htmlTemplateLocation must already end with a directory
            // separator; the role-update methods use Path.Combine and do not need one.
            string templatePath = htmlTemplateLocation + "main-template.html";
            string childPath = htmlTemplateLocation + "LoginSecureLinkPassword.html";

            string mainContent, childContent;

            // A missing template file throws from the StreamReader constructor; nothing here
            // catches it, so the exception reaches the caller and no mail is sent.
            using (StreamReader reader = new StreamReader(templatePath))
            {
                mainContent = reader.ReadToEnd();
            }

            using (StreamReader reader = new StreamReader(childPath))
            {
                childContent = reader.ReadToEnd();
            }

            // Values are inserted as given, without HTML encoding.
            childContent = childContent.Replace("@Name@", fullName);
            childContent = childContent.Replace("@LoginLink@", loginLink);

            // Order matters: @Child@ is replaced first so the later @Name@ and @EmailHeading@
            // passes cover text from both templates.
            string finalEmailContent = mainContent
                .Replace("@Child@", childContent)
                .Replace("@Name@", fullName)
                .Replace("@EmailHeading@", "Secure Login Access");

            mm.Body = finalEmailContent;

            // SendFinalEMail rethrows any SMTP failure, so this returns true or throws, never
            // false.
            return SendFinalEMail(mm);
        }

        /// <summary>
        /// Same flow as the password variant above, with a different subject and the
        /// LoginSecureLink.html child template.
        /// </summary>
        public bool SendLoginSecureLinkMail(string fullName, string loginLink, string receiverEmail, string htmlTemplateLocation) 
        {
            MailMessage mm = GetMyMail(receiverEmail);
            mm.Subject = "Your Secure Login to Northgate Intralink";
            mm.IsBodyHtml = true;

            string templatePath = htmlTemplateLocation + "main-template.html";
            string childPath = htmlTemplateLocation + "LoginSecureLink.html";

            string mainContent, childContent;

            using (StreamReader reader = new StreamReader(templatePath))
            {
                mainContent = reader.ReadToEnd();
            }

            using (StreamReader reader = new StreamReader(childPath))
            {
                childContent = reader.ReadToEnd();
            }

            childContent = childContent.Replace("@Name@", fullName);
            childContent = childContent.Replace("@LoginLink@", loginLink);

            string finalEmailContent = mainContent
                .Replace("@Child@", childContent)
                .Replace("@Name@", fullName)
                .Replace("@EmailHeading@", "Secure Login Access");

            mm.Body = finalEmailContent;

            return SendFinalEMail(mm);
        }

        public bool RegistrationAcknowledgementMail(string fullName, string recipientEmail, string subject, string htmlTemplateLocation, string mailHeading)
        {
            MailMessage mm = GetMyMail(recipientEmail);
            mm.Subject = subject;
            mm.IsBodyHtml = true;

            string finalEmailContent = string.Empty;

            string templatePath = htmlTemplateLocation + "main-template.html";
            using (StreamReader reader = new StreamReader(templatePath))
            {
                // From here templatePath holds the main layout's contents, not its path.
                templatePath = reader.ReadToEnd();
            }

            string childPath = htmlTemplateLocation + "RegistrationAcknowledgement.html";
            string childContent;
            using (StreamReader reader = new StreamReader(childPath))
            {
                childContent = reader.ReadToEnd();
            }
            childContent = childContent.Replace("@Username@", recipientEmail);

            // Child first, then @Name@ and @EmailHeading@ across the merged text, as in the login
            // methods.
            finalEmailContent = templatePath.Replace("@Child@", childContent);
            finalEmailContent = finalEmailContent.Replace("@Name@", fullName);
            finalEmailContent = finalEmailContent.Replace("@EmailHeading@", mailHeading);

            mm.Body = finalEmailContent;

            return SendFinalEMail(mm);
        }

        /// <summary>
        /// Same as RegistrationAcknowledgementMail except the outer layout is
        /// main-template-reset.html and the child is PasswordResetAcknowledgement.html.
        /// </summary>
        public bool ResetPasswordAcknowledgementMail(string fullName, string recipientEmail, string subject, string htmlTemplateLocation, string mailHeading)
        {
            MailMessage mm = GetMyMail(recipientEmail);
            mm.Subject = subject;
            mm.IsBodyHtml = true;

            string finalEmailContent = string.Empty;

            // Use main-template-reset.html for email reset
            string templatePath = htmlTemplateLocation + "main-template-reset.html";
            using (StreamReader reader = new StreamReader(templatePath))
            {
                // As in the registration method, the variable now holds the reset layout's text.
                templatePath = reader.ReadToEnd();
            }

            string childPath = htmlTemplateLocation + "PasswordResetAcknowledgement.html";
            string childContent;
            using (StreamReader reader = new StreamReader(childPath))
            {
                childContent = reader.ReadToEnd();
            }
            childContent = childContent.Replace("@Username@", recipientEmail);

            finalEmailContent = templatePath.Replace("@Child@", childContent);
            finalEmailContent = finalEmailContent.Replace("@Name@", fullName);
            finalEmailContent = finalEmailContent.Replace("@EmailHeading@", mailHeading);

            mm.Body = finalEmailContent;

            return SendFinalEMail(mm);
        }

        #endregion

        #region Admin Notification

        /// <summary>
        /// Returns false when there is no admin list; otherwise one message goes to all admins at
        /// once through SMTP, greeting them as Admin in the layout.
        /// </summary>
        public bool NotifyAdminsOnUserRegistration(string username, List<string> adminEmails, string htmlTemplateLocation)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;
            }

            // An empty TO makes GetMyMail add no recipient, so only the admin addresses added
            // below are on the message.
            MailMessage mm = GetMyMail("");
            mm.Subject = "New User Registration - Approval Required";
            mm.IsBodyHtml = true;

            string templatePath = htmlTemplateLocation + "main-template.html";
            string childPath = htmlTemplateLocation + "NotifyAdminOnUserRegistration.html";
            string mainContent, childContent;

            using (StreamReader reader = new StreamReader(templatePath))
            {
                mainContent = reader.ReadToEnd();
            }

            using (StreamReader reader = new StreamReader(childPath))
            {
                childContent = reader.ReadToEnd();
            }

            childContent = childContent.Replace("@Username@", username);

            string finalEmailContent = mainContent
                .Replace("@Child@", childContent)
                .Replace("@Name@", "Admin")
                .Replace("@EmailHeading@", "User Approval Notification");

            mm.Body = finalEmailContent;

            // Add admin emails
            foreach (string adminEmail in adminEmails)
            {
                // Each entry is trimmed before adding; a null entry throws at Trim, an empty or
                // malformed one is rejected by To.Add with an exception, and duplicates are kept.
                mm.To.Add(adminEmail.Trim());
            }

            return SendFinalEMail(mm);
        }

        #endregion

        #region Account Lockout Notification

        /// <summary>
        /// Sends an email notification to admins when a user account has been locked
        /// due to exceeding the maximum failed login attempts.
        /// </summary>
        public bool SendAccountLockedNotification(string username, int failedAttempts, List<string> adminEmails, string htmlTemplateLocation)
        {
            // With no admins there is nobody to alert, so nothing is built or sent and the caller
            // gets false.
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;
            }

            MailMessage mm = GetMyMail("");
            // The username goes into the subject without encoding.
            mm.Subject = "Security Alert: User Account Locked - " + username;
            mm.IsBodyHtml = true;

            string templatePath = htmlTemplateLocation + "main-template.html";
            string childPath = htmlTemplateLocation + "AccountLockedNotification.html";
            string mainContent, childContent;

            using (StreamReader reader = new StreamReader(templatePath))
            {
                mainContent = reader.ReadToEnd();
            }

            using (StreamReader reader = new StreamReader(childPath))
            {
                childContent = reader.ReadToEnd();
            }

            // Build the unlock link
            string portalUrl = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority;
            // portalUrl comes from the current request's scheme and authority, so this must run
            // inside an HTTP request; with no HttpContext.Current the line above throws a
            // NullReferenceException.
            string unlockLink = portalUrl + "/FirmDirectory/FirmDirectory.aspx";

            childContent = childContent.Replace("@Username@", username);
            childContent = childContent.Replace("@FailedAttempts@", failedAttempts.ToString());
            // Server local time at the moment of building the mail, in a 12-hour format with
            // seconds and an AM/PM marker.
            childContent = childContent.Replace("@LockedOn@", DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss tt"));
            childContent = childContent.Replace("@UnlockLink@", unlockLink);

            // The greeting is fixed to Admin for every recipient.
            string finalEmailContent = mainContent
                .Replace("@Child@", childContent)
                .Replace("@Name@", "Admin")
                .Replace("@EmailHeading@", "Account Lockout Notification");

            mm.Body = finalEmailContent;

            // Add admin emails
            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            return SendFinalEMail(mm);
        }

        #endregion

        #region Role Updated Email

        public bool SendUserRoleUpdatedMail(string recipientEmail, string templatePath)
        {
            MailMessage mm = GetMyMail(recipientEmail);

            mm.Subject = "Northgate Intralinks Access Granted";
            mm.IsBodyHtml = true;

            string finalEmailContent = string.Empty;

            // Get main layout
            string mainTemplatePath = System.IO.Path.Combine(templatePath, "main-template.html");
            string mainTemplate = System.IO.File.ReadAllText(mainTemplatePath);

            // Get child content
            string childTemplatePath = System.IO.Path.Combine(templatePath, "UserRoleUpdateNotification.html");
            string childContent = System.IO.File.ReadAllText(childTemplatePath);

            // The link targets the login page on the host serving the current request, which
            // therefore must exist.
            string loginLink = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/Login.aspx";
            childContent = childContent.Replace("@LoginLink@", loginLink);

            finalEmailContent = mainTemplate.Replace("@Child@", childContent);
            mm.Body = finalEmailContent;

            return SendFinalEMail(mm);
        }

        #endregion

        #region Role Update Email After and Role Remove Email

        /// <summary>
        /// Unlike the other role mails, the login link comes from the ToolkitLoginLink app setting
        /// rather than the request, so this can run without an HTTP context.
        /// </summary>
        public bool SendToolkitRoleUpdatedMail(string recipientEmail, string newRole, string templatePath)
        {
            MailMessage mm = GetMyMail(recipientEmail);

            mm.Subject = "Your Northgate Toolkit Role Has Been Updated";
            mm.IsBodyHtml = true;

            string mainTemplatePath = System.IO.Path.Combine(templatePath, "main-template.html");
            string mainTemplate = System.IO.File.ReadAllText(mainTemplatePath);

            string childTemplatePath = System.IO.Path.Combine(templatePath, "ToolkitRoleUpdateNotification.html");
            string childContent = System.IO.File.ReadAllText(childTemplatePath);

            string toolkitLoginLink = ConfigurationManager.AppSettings["ToolkitLoginLink"];
            if (string.IsNullOrWhiteSpace(toolkitLoginLink))
            {
                // Falling back to # still replaces @LoginLink@, so the raw token never appears in
                // the mail.
                toolkitLoginLink = "#";
            }

            // A blank role becomes an empty string, so the @NewRole@ token is removed rather than
            // printed.
            childContent = childContent.Replace("@LoginLink@", toolkitLoginLink)
                           .Replace("@NewRole@", string.IsNullOrWhiteSpace(newRole) ? string.Empty : newRole);

            string finalEmailContent = mainTemplate.Replace("@Child@", childContent);
            mm.Body = finalEmailContent;

            return SendFinalEMail(mm);
        }

        /// <summary>
        /// Same construction as SendUserRoleUpdatedMail with the removal child template and
        /// subject.
        /// </summary>
        public bool SendUserRoleRemovedMail(string recipientEmail, string templatePath)
        {
            MailMessage mm = GetMyMail(recipientEmail);

            mm.Subject = "Northgate Intralinks Access Removed";
            mm.IsBodyHtml = true;

            string finalEmailContent = string.Empty;

            // Get main layout
            string mainTemplatePath = System.IO.Path.Combine(templatePath, "main-template.html");
            string mainTemplate = System.IO.File.ReadAllText(mainTemplatePath);

            // Get child content
            string childTemplatePath = System.IO.Path.Combine(templatePath, "UserRoleRemovalNotification.html");
            string childContent = System.IO.File.ReadAllText(childTemplatePath);
            // Requires an active HTTP request, like the role-updated mail.
            string loginLink = HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/Login.aspx";
            childContent = childContent.Replace("@LoginLink@", loginLink);

            finalEmailContent = mainTemplate.Replace("@Child@", childContent);

            mm.Body = finalEmailContent;

            return SendFinalEMail(mm);
        }

        #endregion

        #region For Expense Module Emails

        /// <summary>
        /// The body is the ExpenseApproved.html child template with its placeholders filled; only
        /// Remarks is HTML-encoded. The message is queued rather than sent, so per-user settings
        /// decide whether and when it goes out.
        /// </summary>
        public bool ExpenseApprovedMail(string userName, string Remarks, string date, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation, string MailHeading)
        {

            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            // Readers are closed by hand; each read replaces the variable's path with the file's
            // contents.
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ExpenseApproved.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            // Remarks is encoded so text typed by users cannot add markup to the body.
            FinalMessage = FinalMessage.Replace("@ExpenseDescription@", HttpUtility.HtmlEncode(Remarks));
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@SubmissionDate@", date);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);

            mm.Body = FinalMessage;

            // ExpenseApproved is not a key of the method map, so it is looked up directly as the
            // NotificationKey. False means no row was inserted, for example because the recipient
            // has this notification disabled.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("ExpenseApproved"));
        }

        public bool ExpenseNotApprovedMail(string userName, string Remarks, string date, string RejectReason, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation, string MailHeading)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ExpenseNotApproved.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@ExpenseDescription@", HttpUtility.HtmlEncode(Remarks));
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@SubmissionDate@", date);
            FinalMessage = FinalMessage.Replace("@ReasonRejection@", HttpUtility.HtmlEncode(RejectReason));
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);

            mm.Body = FinalMessage;

            // ExpenseRejected is one of the map's values, not a key, so it is passed through
            // unchanged to the type lookup.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("ExpenseRejected"));
        }

        public bool ExpenseRequestMail(string userName, string fromTime, string toTime, string Subject, List<string> adminEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            // The Count check below needs the filter to return a list; every kept address gets its
            // own queue row.
            List<string> filteredAdminEmails = _approvalEmailPreferenceStore.FilterRecipientsForImmediateEmail("Expenses", adminEmails);
            if (filteredAdminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ExpenseRequest.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@fromDate@", fromTime);
            FinalMessage = FinalMessage.Replace("@toDate@", toTime);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in filteredAdminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            // ExpenseRequest is not a map key, so it is used directly as the NotificationKey.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("ExpenseRequest"));
        }

        #endregion

        #region Timesheet Approval Emails

        /// <summary>
        /// Sends a notification to staff or manager when their timesheet is approved.
        /// </summary>
        public bool TimeSheetApprovedMail(string UserName, string DateRange, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation, string MailHeading)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            // The body is the child TimesheetApproval.html with @Name@, @DateRange@ and
            // @EmailHeading@ filled, queued for one recipient string.
            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string timesheetTypePath = htmlTemplateLocation + "TimesheetApproval.html";
            sr = new StreamReader(timesheetTypePath);
            timesheetTypePath = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = timesheetTypePath;
            FinalMessage = FinalMessage.Replace("@Name@", UserName);
            FinalMessage = FinalMessage.Replace("@DateRange@", DateRange);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);

            mm.Body = FinalMessage;

            // TimesheetApproved is a map value rather than a key, so it is looked up as-is.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("TimesheetApproved"));
        }

        /// <summary>
        /// Sends a notification to staff or manager when their timesheet is rejected.
        /// </summary>
        public bool TimeSheetRejectiondMail(string UserName, string DateRange, string Subject, string ReceiverEmailAddress, string RejectionReason, string htmlTemplateLocation, string MailHeading)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string timesheetTypePath = htmlTemplateLocation + "TimesheetRejection.html";
            sr = new StreamReader(timesheetTypePath);
            timesheetTypePath = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = timesheetTypePath;
            FinalMessage = FinalMessage.Replace("@Name@", UserName);
            FinalMessage = FinalMessage.Replace("@DateRange@", DateRange);
            // Only the rejection reason is encoded; name and date range are inserted as given.
            FinalMessage = FinalMessage.Replace("@RejectionReason@", HttpUtility.HtmlEncode(RejectionReason));
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);

            mm.Body = FinalMessage;

            // Queued under the TimesheetRejected key, looked up directly.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("TimesheetRejected"));
        }

        #endregion

        #region Leave Approval Emails

        /// <summary>
        /// Unlike the queued methods, the leave mails merge the child into the main layout and send
        /// at once over SMTP, so the method map's entries for them are not consulted here and user
        /// notification settings do not apply.
        /// </summary>
        public bool LeaveApprovedPaidMail(string UserName, string DateRange, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string leaveTypePath = htmlTemplateLocation + "LeaveApprovalPaid.html";
            sr = new StreamReader(leaveTypePath);
            leaveTypePath = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            // Replacing after the merge fills @Name@ and @DateRange@ wherever they occur in either
            // template.
            FinalMessage = path.Replace("@Child@", leaveTypePath);
            FinalMessage = FinalMessage.Replace("@Name@", UserName);
            FinalMessage = FinalMessage.Replace("@DateRange@", DateRange);

            mm.Body = FinalMessage;
            return SendFinalEMail(mm);
        }

        /// <summary>
        /// Same as the paid variant with the LeaveApprovalUnPaid.html child template.
        /// </summary>
        public bool LeaveApprovedUnPaidMail(string UserName, string DateRange, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string leaveTypePath = htmlTemplateLocation + "LeaveApprovalUnPaid.html";
            sr = new StreamReader(leaveTypePath);
            leaveTypePath = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path.Replace("@Child@", leaveTypePath);
            FinalMessage = FinalMessage.Replace("@Name@", UserName);
            FinalMessage = FinalMessage.Replace("@DateRange@", DateRange);

            mm.Body = FinalMessage;
            return SendFinalEMail(mm);
        }

        public bool LeaveApprovedMail(string UserName, string DateRange, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string leaveTypePath = htmlTemplateLocation + "LeaveApproval.html";
            sr = new StreamReader(leaveTypePath);
            leaveTypePath = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path.Replace("@Child@", leaveTypePath);
            FinalMessage = FinalMessage.Replace("@Name@", UserName);
            FinalMessage = FinalMessage.Replace("@DateRange@", DateRange);
            // SessionState._User must be set; if it is null this line throws a
            // NullReferenceException and nothing is sent.
            FinalMessage = FinalMessage.Replace("@loginUser@", SessionState._User.UserName);
            mm.Body = FinalMessage;

            return SendFinalEMail(mm);
        }

        public bool LeaveRejectiondMail(string UserName, string DateRange, string Subject, string ReceiverEmailAddress, string RejectionReason, string htmlTemplateLocation)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string leaveTypePath = htmlTemplateLocation + "LeaveRejection.html";
            sr = new StreamReader(leaveTypePath);
            leaveTypePath = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path.Replace("@Child@", leaveTypePath);
            FinalMessage = FinalMessage.Replace("@Name@", UserName);
            FinalMessage = FinalMessage.Replace("@DateRange@", DateRange);
            FinalMessage = FinalMessage.Replace("@RejectionReason@", HttpUtility.HtmlEncode(RejectionReason));

            mm.Body = FinalMessage;
            return SendFinalEMail(mm);
        }
        #endregion

        /// <summary>
        /// Notifies a list of receivers that a leave request's dates changed. Returns false on an
        /// empty list; otherwise one merged message is sent over SMTP to everyone at once.
        /// </summary>
        public bool LeaveRequestUpdatedMail(
          string UserName,
          string OldFrom,
          string OldTo,
          string NewFrom,
          string NewTo,
          string CategoryName,
          string UpdatedBy,
          string Subject,
          List<string> ReceiverEmails,
          string htmlTemplateLocation)
        {
            if (ReceiverEmails == null || ReceiverEmails.Count == 0)
                return false;

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;

            // Load main template
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            // Load child template (LeaveRequestUpdated.html)
            string leaveTypePath = htmlTemplateLocation + "LeaveRequestUpdated.html";
            sr = new StreamReader(leaveTypePath);
            leaveTypePath = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            // Child merged first so the placeholder replacements below reach both templates.
            FinalMessage = path.Replace("@Child@", leaveTypePath);

            FinalMessage = FinalMessage.Replace("@UserName@", UserName);
            // Each date-time goes through ConvertTo12Hour, so a value at 14:30 shows its date
            // followed by 02:30 PM, a value at midnight shows only its date, and text that does
            // not parse is inserted unchanged.
            FinalMessage = FinalMessage.Replace("@OldFrom@", ConvertTo12Hour(OldFrom));
            FinalMessage = FinalMessage.Replace("@OldTo@", ConvertTo12Hour(OldTo));
            FinalMessage = FinalMessage.Replace("@NewFrom@", ConvertTo12Hour(NewFrom));
            FinalMessage = FinalMessage.Replace("@NewTo@", ConvertTo12Hour(NewTo));
            FinalMessage = FinalMessage.Replace("@CategoryName@", CategoryName);
            FinalMessage = FinalMessage.Replace("@UpdatedBy@", UpdatedBy);

            mm.Body = FinalMessage;

            // Add receivers
            foreach (string email in ReceiverEmails)
            {
                mm.To.Add(email.Trim());
            }

            return SendFinalEMail(mm);
        }
        /// <summary>
        /// Converts a date-time string to 12-hour format (MM/dd/yyyy hh:mm tt or MM/dd/yyyy for whole-day returns).
        /// </summary>
        private string ConvertTo12Hour(string value)
        {
            // Parsing uses the current culture. A null or unparsable value is returned as is;
            // since String.Replace treats a null replacement as empty, a null then simply removes
            // the placeholder.
            if (DateTime.TryParse(value, out DateTime dt))
            {
                // If time is midnight, treat as whole-day return
                if (dt.TimeOfDay == TimeSpan.Zero)
                    return dt.ToString("MM/dd/yyyy");

                return dt.ToString("MM/dd/yyyy hh:mm tt");
            }
            return value;
        }

        public bool Timesheetwithdrawal(string userName, string from, string to, string Subject, List<string> adminEmails, string htmlTemplateLocation, string loginLink)
        {
            List<string> filteredAdminEmails = _approvalEmailPreferenceStore.FilterRecipientsForImmediateEmail("Timesheet", adminEmails);
            if (filteredAdminEmails.Count == 0)
            {
                return false;
            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "Timesheetwithdrawal.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@from@", from);
            FinalMessage = FinalMessage.Replace("@to@", to);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in filteredAdminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            // Calls the type lookup directly, skipping the method map; TimesheetWithdrawal is the
            // key either way.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("TimesheetWithdrawal"));
        }

        /// <summary>
        /// Checks only for a null or empty list; there is no preference filter, so every listed
        /// address is queued, subject to that user's own setting for the notification type.
        /// </summary>
        public bool GoalSubmit(string userName, string GoalYear, string Subject, List<string> adminEmails, string htmlTemplateLocation, string loginLink)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "GoalSubmit.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@GoalYear@", GoalYear);
            // The three-letter year pattern prints at least three digits, so current years appear
            // in full, for example as 2025.
            FinalMessage = FinalMessage.Replace("@SubmittedOn@", DateTime.Now.ToString("MM/dd/yyy"));
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            // GoalSubmit is both a map key and its own value, so either lookup path gives the same
            // key.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("GoalSubmit"));
        }

        /// <summary>
        /// Every text value is null-coalesced, so missing data leaves the placeholder empty instead
        /// of removing it by accident.
        /// </summary>
        public bool EvaluationSubmittedToEvaluator(string employeeName, string reviewPeriod, string subject,
            List<string> evaluatorEmails, string htmlTemplateLocation, string loginLink)
        {
            if (evaluatorEmails == null || evaluatorEmails.Count == 0)
            {
                return false;
            }

            MailMessage mm = GetMyMail("");
            mm.Subject = subject;
            mm.IsBodyHtml = true;

            string mainTemplate;
            string childTemplate;
            using (StreamReader sr = new StreamReader(htmlTemplateLocation + "main-template.html"))
            {
                mainTemplate = sr.ReadToEnd();
            }

            using (StreamReader sr = new StreamReader(htmlTemplateLocation + "EvaluationSubmitToEvaluator.html"))
            {
                childTemplate = sr.ReadToEnd();
            }

            string finalMessage = childTemplate;
            finalMessage = finalMessage.Replace("@EmployeeName@", employeeName ?? string.Empty);
            finalMessage = finalMessage.Replace("@ReviewPeriod@", reviewPeriod ?? string.Empty);
            finalMessage = finalMessage.Replace("@loginLink@", loginLink ?? string.Empty);

            mm.Body = finalMessage;

            foreach (string evaluatorEmail in evaluatorEmails)
            {
                // A null entry becomes an empty string, which To.Add rejects with an exception, so
                // the caller must not pass null addresses.
                mm.To.Add((evaluatorEmail ?? string.Empty).Trim());
            }

            // This key contains spaces and is not in the method map; if no active type row has
            // exactly this key the type id is null and every recipient is queued with default
            // settings.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("Evaluation Submitted To Evaluator Notification"));
        }

        public bool EvaluationCompletedToEmployee(string employeeName, string evaluatorName, string reviewPeriod, string subject,
            List<string> employeeEmails, string htmlTemplateLocation, string loginLink)
        {
            if (employeeEmails == null || employeeEmails.Count == 0)
            {
                return false;
            }

            MailMessage mm = GetMyMail("");
            mm.Subject = subject;
            mm.IsBodyHtml = true;

            string mainTemplate;
            string childTemplate;
            using (StreamReader sr = new StreamReader(htmlTemplateLocation + "main-template.html"))
            {
                mainTemplate = sr.ReadToEnd();
            }

            using (StreamReader sr = new StreamReader(htmlTemplateLocation + "EvaluationCompletedToEmployee.html"))
            {
                childTemplate = sr.ReadToEnd();
            }

            string finalMessage = childTemplate;
            finalMessage = finalMessage.Replace("@EmployeeName@", employeeName ?? string.Empty);
            finalMessage = finalMessage.Replace("@EvaluatorName@", evaluatorName ?? string.Empty);
            finalMessage = finalMessage.Replace("@ReviewPeriod@", reviewPeriod ?? string.Empty);
            finalMessage = finalMessage.Replace("@loginLink@", loginLink ?? string.Empty);

            mm.Body = finalMessage;

            foreach (string employeeEmail in employeeEmails)
            {
                mm.To.Add((employeeEmail ?? string.Empty).Trim());
            }

            // As above, a missing type row means null type id and default immediate delivery for
            // every recipient.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("Evaluation Completed Notification"));
        }

        public bool Timesheetsubmitted(string userName, string fromTime, string toTime, string Subject, List<string> adminEmails, string htmlTemplateLocation, string loginLink)
        {
            List<string> filteredAdminEmails = _approvalEmailPreferenceStore.FilterRecipientsForImmediateEmail("Timesheet", adminEmails);
            if (filteredAdminEmails.Count == 0)
            {
                return false;
            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "TimesheetSubmitted.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@from@", fromTime);
            FinalMessage = FinalMessage.Replace("@to@", toTime);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in filteredAdminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            // TimesheetSubmitted is looked up directly.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("TimesheetSubmitted"));
        }

        /// <summary>
        /// Not filtered by approver preferences and not queued: the child is merged into the layout
        /// and one message goes to every listed admin over SMTP.
        /// </summary>
        public bool leaveRequestMail(string userName, string PTOType, string fromTime, string toTime, string Subject, List<string> adminEmails, string htmlTemplateLocation, string loginLink)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "LeaveRequest.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            // @PTOType@, @fromTime@ and @toTime@ are filled after the merge, as given and
            // unencoded.
            FinalMessage = path.Replace("@Child@", path1);
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@PTOType@", PTOType);
            FinalMessage = FinalMessage.Replace("@fromTime@", fromTime);
            FinalMessage = FinalMessage.Replace("@toTime@", toTime);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            return SendFinalEMail(mm);
        }

        public bool WithDrawRequestMail(string userName, string LeaveRange, string Subject, List<string> adminEmails, string htmlTemplateLocation)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "WithdrawLeaveNotification.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", userName);
            FinalMessage = FinalMessage.Replace("@LeaveRange@", LeaveRange);

            mm.Body = FinalMessage;

            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            return SendFinalEMail(mm);
        }

        /// <summary>
        /// Sends one summary to all recipients over SMTP. The two list arguments are inserted as
        /// HTML without encoding, so the caller must build that markup; a null list shows as a
        /// dash.
        /// </summary>
        public bool TimesheetSubmissionStatusSummary(
            string subject,
            string htmlTemplateLocation,
            List<string> recipientEmails,
            string timings,
            string notSubmittedListHtml,
            string noEntryListHtml)
        {
            if (recipientEmails == null || recipientEmails.Count == 0)
            {
                return false;
            }

            MailMessage mm = GetMyMail("");
            mm.Subject = subject;
            mm.IsBodyHtml = true;

            string templatePathMain = htmlTemplateLocation + "main-template.html";
            string templatePathPrev = htmlTemplateLocation + "TimesheetSubmissionStatusSummary.html";

            string mainTemplate;
            string templateContent;

            using (StreamReader reader = new StreamReader(templatePathMain))
            {
                mainTemplate = reader.ReadToEnd();
            }

            using (StreamReader reader = new StreamReader(templatePathPrev))
            {
                templateContent = reader.ReadToEnd();
            }

            // Merged before replacement so @Timings@ and the list tokens may sit in either
            // template.
            string FinalMessage = mainTemplate.Replace("@Child@", templateContent);

            // Replace placeholders
            FinalMessage = FinalMessage.Replace("@Timings@", timings ?? string.Empty);
            // Only null becomes a dash; an empty string leaves the spot blank.
            FinalMessage = FinalMessage.Replace("@NotSubmittedList@", notSubmittedListHtml ?? "-");
            FinalMessage = FinalMessage.Replace("@NoEntryList@", noEntryListHtml ?? "-");

            mm.Body = FinalMessage;

            foreach (string email in recipientEmails)
            {
                // Blank entries are skipped here, unlike the other list methods; if every entry is
                // blank the message has no recipients and SmtpClient.Send throws, which
                // SendFinalEMail rethrows.
                if (!string.IsNullOrWhiteSpace(email))
                    mm.To.Add(email.Trim());
            }

            return SendFinalEMail(mm);
        }


        /// <summary>
        /// Reminder to a single address, merged into the layout and sent at once; the two path
        /// variables end up holding the layout and child contents.
        /// </summary>
        public bool TimesheetReminder(string userName, string subject, string htmlTemplateLocation, string loginLink, string email)
        {
            MailMessage mm = GetMyMail(email);
            mm.Subject = subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path1 = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path2 = htmlTemplateLocation + "TimesheetReminderNotification.html";
            sr = new StreamReader(path2);
            path2 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            // Merge template
            FinalMessage = path1.Replace("@Child@", path2);
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            return SendFinalEMail(mm);
        }

        /// <summary>
        /// Same shape as TimesheetReminder using using-blocks and the
        /// ExpenseReimbursementExceptionReminder.html child.
        /// </summary>
        public bool ExpenseReimbursementExceptionReminder(string userName, string subject, string htmlTemplateLocation, string loginLink, string email)
        {
            MailMessage mm = GetMyMail(email);
            mm.Subject = subject;
            mm.IsBodyHtml = true;

            string mainTemplatePath = htmlTemplateLocation + "main-template.html";
            string childTemplatePath = htmlTemplateLocation + "ExpenseReimbursementExceptionReminder.html";

            string mainTemplate;
            using (StreamReader reader = new StreamReader(mainTemplatePath))
            {
                mainTemplate = reader.ReadToEnd();
            }

            string childTemplate;
            using (StreamReader reader = new StreamReader(childTemplatePath))
            {
                childTemplate = reader.ReadToEnd();
            }

            string finalMessage = mainTemplate.Replace("@Child@", childTemplate);
            finalMessage = finalMessage.Replace("@UserName@", userName);
            finalMessage = finalMessage.Replace("@loginLink@", loginLink);

            mm.Body = finalMessage;
            return SendFinalEMail(mm);
        }

        public bool AssignTask(string userName, string ClientName, string EntityName, string Subject, List<string> UserEmails, string htmlTemplateLocation, string MailHeading, string loginLink, string deadline, string taskCategory, string taskDescription)
        {
            if (UserEmails == null || UserEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "TaskAssign.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);
            FinalMessage = FinalMessage.Replace("@Deadline@", deadline);
            FinalMessage = FinalMessage.Replace("@TaskDescription@", HttpUtility.HtmlEncode(taskDescription));
            FinalMessage = FinalMessage.Replace("@TaskCategory@", HttpUtility.HtmlEncode(taskCategory));
            // Requires SessionState._User; with no signed-in user this throws before anything is
            // queued.
            FinalMessage = FinalMessage.Replace("@CreatedBy@", SessionState._User.UserName);

            mm.Body = FinalMessage;

            foreach (string UserEmail in UserEmails)
            {
                mm.To.Add(UserEmail.Trim());
            }

            // TaskAssigned is looked up directly; each address is queued separately and checked
            // against its own setting.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("TaskAssigned"));
        }

        /// <summary>
        /// Task heading, status and note are encoded because they hold free text; client, entity
        /// and service names are inserted as given.
        /// </summary>
        public bool TaskStatusUpdate(string userName, string ClientName, string EntityName, string ServiceName, string TaskHeading, string InternalStatus, string InternalNote, string Subject, List<string> UserEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            if (UserEmails == null || UserEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "TaskStatusUpdate.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@ServiceName@", ServiceName);
            FinalMessage = FinalMessage.Replace("@TaskHeading@", HttpUtility.HtmlEncode(TaskHeading));
            FinalMessage = FinalMessage.Replace("@InternalStatus@", HttpUtility.HtmlEncode(InternalStatus));
            FinalMessage = FinalMessage.Replace("@InternalNote@", HttpUtility.HtmlEncode(InternalNote));
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string UserEmail in UserEmails)
            {
                mm.To.Add(UserEmail.Trim());
            }

            // Queued under TaskStatusUpdated, looked up directly.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("TaskStatusUpdated"));
        }

        /// <summary>
        /// The creator is passed in here rather than read from the session, so this method does not
        /// depend on a signed-in user.
        /// </summary>
        public bool SubTaskCreated(string userName, string createdBy, string ClientName, string EntityName, string ServiceName, string TaskHeading, string SubTaskDescription, string Subject, List<string> UserEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            if (UserEmails == null || UserEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "TaskSubTaskCreated.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@CreatedBy@", createdBy);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@ServiceName@", ServiceName);
            FinalMessage = FinalMessage.Replace("@TaskHeading@", HttpUtility.HtmlEncode(TaskHeading));
            FinalMessage = FinalMessage.Replace("@SubTaskDescription@", HttpUtility.HtmlEncode(SubTaskDescription));
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string UserEmail in UserEmails)
            {
                mm.To.Add(UserEmail.Trim());
            }

            // Queued under SubTaskCreated, looked up directly.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("SubTaskCreated"));
        }

        public bool AssignProject(string userName, string ClientName, string EntityName, string Subject, List<string> UserEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            if (UserEmails == null || UserEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ProjectAssign.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);
            FinalMessage = FinalMessage.Replace("@loginUser@", SessionState._User.UserName);
            mm.Body = FinalMessage;

            foreach (string UserEmail in UserEmails)
            {
                mm.To.Add(UserEmail.Trim());
            }

            // Queued under ProjectAssigned, looked up directly.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("ProjectAssigned"));
        }

        /// <summary>
        /// Tells admins a project finished; the list is only checked for null or empty, then one
        /// queue row per address is written.
        /// </summary>
        public bool NotifyAdminsOnProjectCompletion(string userName, string ClientName, string EntityName, string ServiceName, string DeadlineDate, string Subject, List<string> adminEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ProjectCompletedNotification.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@ServiceName@", ServiceName);
            FinalMessage = FinalMessage.Replace("@DeadlineDate@", DeadlineDate);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            // ProjectCompletionAdmin is a map value, not a key, so this gives the same lookup as
            // calling GetNotificationTypeId directly.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("ProjectCompletionAdmin"));
        }

        /// <summary>
        /// Same shape as the completion notice, using the ProjectWaitingForPaymentNotification.html
        /// child.
        /// </summary>
        public bool WaitingForPaymentNotificationForProject(string userName, string ClientName, string EntityName, string ServiceName, string DeadlineDate, string Subject, List<string> adminEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ProjectWaitingForPaymentNotification.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@ServiceName@", ServiceName);
            FinalMessage = FinalMessage.Replace("@DeadlineDate@", DeadlineDate);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }


            // Queued under WaitingForPaymentProjectNotification.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("WaitingForPaymentProjectNotification"));
        }

        /// <summary>
        /// Same shape again with the ProjectEFileNotification.html child.
        /// </summary>
        public bool ProjectNotificationForProjectEFile(string userName, string ClientName, string EntityName, string ServiceName, string DeadlineDate, string Subject, List<string> adminEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ProjectEFileNotification.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@ServiceName@", ServiceName);
            FinalMessage = FinalMessage.Replace("@DeadlineDate@", DeadlineDate);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            // Queued under ProjectEFilingNotification.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("ProjectEFilingNotification"));
        }

        /// <summary>
        /// Same shape with the ProjectAccountantNotification.html child.
        /// </summary>
        public bool ProjectAccountantNotification(string userName, string ClientName, string EntityName, string ServiceName, string DeadlineDate, string Subject, List<string> adminEmails, string htmlTemplateLocation, string MailHeading, string loginLink)
        {
            if (adminEmails == null || adminEmails.Count == 0)
            {
                return false;

            }

            MailMessage mm = GetMyMail("");
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "ProjectAccountantNotification.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@UserName@", userName);
            FinalMessage = FinalMessage.Replace("@ClientName@", ClientName);
            FinalMessage = FinalMessage.Replace("@EntityName@", EntityName);
            FinalMessage = FinalMessage.Replace("@ServiceName@", ServiceName);
            FinalMessage = FinalMessage.Replace("@DeadlineDate@", DeadlineDate);
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@loginLink@", loginLink);

            mm.Body = FinalMessage;

            foreach (string adminEmail in adminEmails)
            {
                mm.To.Add(adminEmail.Trim());
            }

            // Queued under ProjectAccountantNotification, which is both a map key and its own
            // value.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeId("ProjectAccountantNotification"));
        }

        public bool GoalApprovedMail(string userName, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation, string MailHeading)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "GoalApprovove.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", userName);


            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);


            mm.Body = FinalMessage;

            // GoalApprovedMail is a map key, so the lookup uses GoalApproved.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("GoalApprovedMail"));
        }

        /// <summary>
        /// Mirror of GoalApprovedMail with the GoalReject.html child template.
        /// </summary>
        public bool GoalRejectmail(string userName, string Subject, string ReceiverEmailAddress, string htmlTemplateLocation, string MailHeading)
        {
            MailMessage mm = GetMyMail(ReceiverEmailAddress);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;
            string FinalMessage = string.Empty;

            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "GoalReject.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", userName);


            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);


            mm.Body = FinalMessage;

            // Mapped through the method table to GoalRejected.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("GoalRejectmail"));
        }
        /// <summary>
        /// Every message in this class starts here, so a missing sender setting fails every method
        /// before any template is read. The sender is the SMTP username, which also serves as the
        /// login in SendFinalEMail.
        /// </summary>
        private MailMessage GetMyMail(string TO)
        {
            string fromEmail = ConfigurationManager.AppSettings["SMTP_Username"];
            if (string.IsNullOrEmpty(fromEmail))
            {
                throw new Exception("SMTP_Username is not configured in IIS Application Settings.");
            }

            var mm = new MailMessage
            {
                From = new MailAddress(fromEmail)
            };

            // A null, empty or blank TO adds no recipient; list methods pass an empty string and
            // add addresses themselves afterwards.
            if (!string.IsNullOrWhiteSpace(TO))
            {
                if (TO.Contains(";"))
                {
                    // Semicolon lists are split with empty entries dropped, so a@x; b@y; yields
                    // two trimmed addresses.
                    var emails = TO.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    foreach (var email in emails)
                    {
                        mm.To.Add(email.Trim());
                    }
                }
                else
                {
                    mm.To.Add(TO.Trim());
                }
            }


            return mm;
        }

        /// <summary>
        /// Recipients come from the SupportNotificationEmails app setting, a semicolon list;
        /// without it the method returns false and sends nothing. Otherwise the mail goes out
        /// immediately over SMTP.
        /// </summary>
        public bool SendSupportRequestNotification(string requesterName, string supportCategory, string supportSubCategory, string description, string filePath, string htmlTemplateLocation)
        {
            string supportNotificationEmails = ConfigurationManager.AppSettings["SupportNotificationEmails"];            

            if (string.IsNullOrWhiteSpace(supportNotificationEmails))
            {
                return false;
            }

            MailMessage mm = GetMyMail(supportNotificationEmails);
            mm.Subject = "New Support Request Submitted by " + requesterName;
            mm.IsBodyHtml = true;

            string templatePath = Path.Combine(htmlTemplateLocation, "main-template.html");
            string childPath = Path.Combine(htmlTemplateLocation, "SupportRequestNotification.html");

            string mainContent;
            using (StreamReader reader = new StreamReader(templatePath))
            {
                mainContent = reader.ReadToEnd();
            }

            string childContent;
            using (StreamReader reader = new StreamReader(childPath))
            {
                childContent = reader.ReadToEnd();
            }

            // All caller text is encoded; the description also gets line breaks, and the
            // submission time is server local time.
            childContent = childContent
                .Replace("@RequesterName@", HttpUtility.HtmlEncode(requesterName))
                .Replace("@SupportCategory@", HttpUtility.HtmlEncode(supportCategory))
                .Replace("@SupportSubCategory@", HttpUtility.HtmlEncode(supportSubCategory))
                .Replace("@Description@", FormatEmailText(description))
                .Replace("@FilePath@", string.IsNullOrWhiteSpace(filePath) ? "N/A" : HttpUtility.HtmlEncode(filePath))
                .Replace("@SubmittedOn@", DateTime.Now.ToString("MM/dd/yyyy hh:mm tt"));

            // Only @Child@ and @EmailHeading@ are replaced in the layout, so a @Name@ token there
            // stays as-is.
            mm.Body = mainContent
                .Replace("@Child@", childContent)
                .Replace("@EmailHeading@", "New Support Request");

            return SendFinalEMail(mm);
        }

        /// <summary>
        /// Encodes first and inserts line breaks second; the other order would escape the inserted
        /// break tags into visible text.
        /// </summary>
        private string FormatEmailText(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return "N/A";
            }

            // Only the platform's newline sequence is replaced, so on Windows a value like line1
            // CR LF line2 becomes line1<br />line2 while bare line feeds are left as-is. A blank
            // value yields N/A.
            return HttpUtility.HtmlEncode(value).Replace(Environment.NewLine, "<br />");
        }

        /// <summary>
        /// Writes one pending row per To address instead of sending. For each recipient it resolves
        /// a user id, reads that user's setting for the notification type, skips them if disabled,
        /// and resolves delivery mode, time of day and digest key. It returns true when at least
        /// one row was inserted; database errors propagate to the caller.
        /// </summary>
        private bool QueueEmailNotification(MailMessage mm, int? userId = null, int? notificationTypeId = null, string deliveryMode = "Immediate", DateTime? scheduledSendOn = null, bool isDigestItem = false, string digestGroupKey = null, int? createdBy = null)
        {
            if (mm == null)
            {
                return false;
            }

            // These early returns happen before the try block, so the message is disposed only on
            // the path that reaches the database; after that the caller must not reuse it.
            if (mm.To == null || mm.To.Count == 0)
            {
                return false;
            }

            // Two CC addresses become a@x;b@y and the same string is copied onto every recipient's
            // row; none of the callers in this class set CC or Bcc, so here both stay null.
            string ccEmail = mm.CC != null && mm.CC.Count > 0
                ? string.Join(";", mm.CC.Select(a => a.Address).Where(a => !string.IsNullOrWhiteSpace(a)))
                : null;

            string bccEmail = mm.Bcc != null && mm.Bcc.Count > 0
                ? string.Join(";", mm.Bcc.Select(a => a.Address).Where(a => !string.IsNullOrWhiteSpace(a)))
                : null;

            // Resolved once for the whole batch; without an explicit creator it falls back to the
            // signed-in user, or null outside a session.
            int? effectiveCreatedBy = createdBy ?? TryGetCurrentUserId();
            int queuedCount = 0;

            try
            {
                // One connection and one command serve every recipient; the parameters are rebuilt
                // on each pass.
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
INSERT INTO dbo.ZALREVIA_EmailNotificationQueue
(
    UserId,
    NotificationTypeId,
    ToEmail,
    CCEmail,
    BCCEmail,
    EmailSubject,
    EmailBody,
    DeliveryMode,
    ScheduledSendOn,
    DigestDayOfWeek,
    IsDigestItem,
    DigestGroupKey,
    Status,
    CreatedOn,
    CreatedBy
)
VALUES
(
    @UserId,
    @NotificationTypeId,
    @ToEmail,
    @CCEmail,
    @BCCEmail,
    @EmailSubject,
    @EmailBody,
    @DeliveryMode,
    @ScheduledSendOn,
    @DigestDayOfWeek,
    @IsDigestItem,
    @DigestGroupKey,
    'Pending',
    GETDATE(),
    @CreatedBy
);", con))
                {
                    con.Open();

                    // Each recipient is handled on its own, so one message can produce immediate
                    // rows for some users, digest rows for others and none for opted-out users.
                    foreach (MailAddress recipient in mm.To)
                    {
                        if (recipient == null || string.IsNullOrWhiteSpace(recipient.Address))
                        {
                            continue;
                        }

                        // An explicit userId applies to every recipient; no caller here passes
                        // one, so each address goes through the cached email lookup.
                        int? recipientUserId = userId ?? GetUserIdByEmail(recipient.Address);
                        // The setting is read only when both ids are known; an unknown address or
                        // unresolved type gives Default, which is enabled and immediate.
                        EmailNotificationSetting recipientSetting = recipientUserId.HasValue && notificationTypeId.HasValue
                            ? GetEmailNotificationSetting(recipientUserId.Value, notificationTypeId.Value)
                            : EmailNotificationSetting.Default;

                        // Disabled recipients are skipped silently; if all are skipped, no rows
                        // are written and the method returns false.
                        if (!recipientSetting.IsEnabled)
                        {
                            continue;
                        }

                        // The stored mode wins over the parameter. A setting row always yields a
                        // mode, so the parameter only matters when the stored value is an empty
                        // string.
                        string effectiveDelivery = !string.IsNullOrWhiteSpace(recipientSetting.DeliveryMode)
                            ? recipientSetting.DeliveryMode
                            : (deliveryMode ?? "Immediate");

                        // Example: a ScheduledIndividual setting with time 09:00 gives 09:00; an
                        // Immediate setting gives null.
                        TimeSpan? effectiveScheduledTime = ResolveScheduledSendOn(effectiveDelivery, recipientSetting, scheduledSendOn);
                        bool effectiveIsDigestItem = ResolveIsDigestItem(effectiveDelivery, isDigestItem);
                        // A digest row with no caller key gets a composite key built from user,
                        // type, mode and time.
                        string effectiveDigestGroupKey = ResolveDigestGroupKey(effectiveIsDigestItem, digestGroupKey, recipientUserId, notificationTypeId, effectiveDelivery, effectiveScheduledTime);

                        // Cleared because the same command is reused, so each row starts with only
                        // its own parameters.
                        cmd.Parameters.Clear();
                        cmd.Parameters.Add("@UserId", SqlDbType.Int).Value = (object)recipientUserId ?? DBNull.Value;
                        cmd.Parameters.Add("@NotificationTypeId", SqlDbType.Int).Value = (object)notificationTypeId ?? DBNull.Value;
                        cmd.Parameters.Add("@ToEmail", SqlDbType.NVarChar, 500).Value = recipient.Address.Trim();
                        cmd.Parameters.Add("@CCEmail", SqlDbType.NVarChar, 500).Value = (object)ccEmail ?? DBNull.Value;
                        cmd.Parameters.Add("@BCCEmail", SqlDbType.NVarChar, 500).Value = (object)bccEmail ?? DBNull.Value;
                        cmd.Parameters.Add("@EmailSubject", SqlDbType.NVarChar, 500).Value = mm.Subject ?? string.Empty;
                        cmd.Parameters.Add("@EmailBody", SqlDbType.NVarChar).Value = mm.Body ?? string.Empty;
                        cmd.Parameters.Add("@DeliveryMode", SqlDbType.NVarChar, 30).Value = effectiveDelivery;
                        // Only a time of day is stored; the date part is never passed to the
                        // database.
                        cmd.Parameters.Add("@ScheduledSendOn", SqlDbType.Time).Value = (object)effectiveScheduledTime ?? DBNull.Value;

                        // The setting's digest day is sent only when the probe finds the queue
                        // column; otherwise the parameter is DBNull.
                        SqlParameter digestDayParameter = cmd.Parameters.Add("@DigestDayOfWeek", SqlDbType.Int);
                        digestDayParameter.Value = HasEmailQueueDigestDayOfWeekColumn()
                            ? ((object)recipientSetting.DigestDayOfWeek ?? DBNull.Value)
                            : DBNull.Value;

                        cmd.Parameters.Add("@IsDigestItem", SqlDbType.Bit).Value = effectiveIsDigestItem;
                        cmd.Parameters.Add("@DigestGroupKey", SqlDbType.NVarChar, 100).Value = (object)effectiveDigestGroupKey ?? DBNull.Value;
                        cmd.Parameters.Add("@CreatedBy", SqlDbType.Int).Value = (object)effectiveCreatedBy ?? DBNull.Value;

                        // Each successful insert adds one to the count.
                        queuedCount += cmd.ExecuteNonQuery();
                    }
                }

                return queuedCount > 0;
            }
            finally
            {
                // Disposed here whether the inserts succeed or throw, so the message cannot be
                // reused after a call that reaches this point.
                mm.Dispose();
            }
        }

        /// <summary>
        /// Reads one user's preference for one notification type. The query adapts to which
        /// optional columns exist, selecting NULL for missing ones. No row, or any exception,
        /// yields Default, so a database error results in ordinary immediate delivery.
        /// </summary>
        private EmailNotificationSetting GetEmailNotificationSetting(int userId, int notificationTypeId)
        {
            try
            {
                bool hasDeliveryModeColumn = HasEmailNotificationSettingDeliveryModeColumn();
                bool hasScheduledTimeColumn = HasEmailNotificationSettingScheduledTimeColumn();
                bool hasDigestDayOfWeekColumn = HasEmailNotificationSettingDigestDayOfWeekColumn();

                // Without a DeliveryMode column every stored row reads as immediate with no time
                // or day, and only the enabled flag matters. A null flag counts as enabled.
                string query = hasDeliveryModeColumn
                    ? @"
SELECT TOP 1
    IsEnabled = ISNULL(s.IsEnabled, 1),
    DeliveryMode = ISNULL(s.DeliveryMode, 'Immediate'),
    ScheduledTime = " + (hasScheduledTimeColumn ? "s.ScheduledTime" : "NULL") + @",
    DigestDayOfWeek = " + (hasDigestDayOfWeekColumn ? "s.DigestDayOfWeek" : "NULL") + @"
FROM dbo.ZALREVIA_EmailNotificationSetting s
WHERE s.UserId = @UserId
  AND s.NotificationTypeId = @NotificationTypeId;"
                    : @"
SELECT TOP 1
    IsEnabled = ISNULL(s.IsEnabled, 1),
    DeliveryMode = 'Immediate',
    ScheduledTime = NULL,
    DigestDayOfWeek = NULL
FROM dbo.ZALREVIA_EmailNotificationSetting s
WHERE s.UserId = @UserId
  AND s.NotificationTypeId = @NotificationTypeId;";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(query, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                    con.Open();

                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        if (!reader.Read())
                        {
                            return EmailNotificationSetting.Default;
                        }

                        // A ScheduledTime of any type other than a time value makes the cast
                        // throw; the catch below then returns Default.
                        return new EmailNotificationSetting
                        {
                            IsEnabled = Convert.ToBoolean(reader["IsEnabled"]),
                            DeliveryMode = Convert.ToString(reader["DeliveryMode"]),
                            ScheduledTime = reader["ScheduledTime"] != DBNull.Value ? (TimeSpan?)reader["ScheduledTime"] : null,
                            DigestDayOfWeek = reader["DigestDayOfWeek"] != DBNull.Value ? (int?)Convert.ToInt32(reader["DigestDayOfWeek"]) : null
                        };
                    }
                }
            }
            catch
            {
                return EmailNotificationSetting.Default;
            }
        }

        /// <summary>
        /// These four wrappers each bind one table and column to its own static cache, so each
        /// probe runs at most once per process unless threads race on the first call.
        /// </summary>
        private bool HasEmailNotificationSettingDeliveryModeColumn()
        {
            return HasTableColumn("ZALREVIA_EmailNotificationSetting", "DeliveryMode", ref _hasEmailNotificationSettingDeliveryModeColumn);
        }

        private bool HasEmailNotificationSettingScheduledTimeColumn()
        {
            return HasTableColumn("ZALREVIA_EmailNotificationSetting", "ScheduledTime", ref _hasEmailNotificationSettingScheduledTimeColumn);
        }

        private bool HasEmailNotificationSettingDigestDayOfWeekColumn()
        {
            return HasTableColumn("ZALREVIA_EmailNotificationSetting", "DigestDayOfWeek", ref _hasEmailNotificationSettingDigestDayOfWeekColumn);
        }

        /// <summary>
        /// This one probes the queue table, not the settings table; its result decides whether the
        /// digest day parameter gets a value.
        /// </summary>
        private bool HasEmailQueueDigestDayOfWeekColumn()
        {
            return HasTableColumn("ZALREVIA_EmailNotificationQueue", "DigestDayOfWeek", ref _hasEmailQueueDigestDayOfWeekColumn);
        }

        /// <summary>
        /// Returns the cached answer if one exists; otherwise it asks INFORMATION_SCHEMA whether
        /// the dbo table has the column and stores the result through the ref. Any row means true;
        /// no row or an exception means false, and both are cached.
        /// </summary>
        private bool HasTableColumn(string tableName, string columnName, ref bool? cache)
        {
            if (cache.HasValue)
            {
                return cache.Value;
            }

            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT 1
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_SCHEMA = 'dbo'
  AND TABLE_NAME = @TableName
  AND COLUMN_NAME = @ColumnName;", con))
                {
                    cmd.Parameters.AddWithValue("@TableName", tableName);
                    cmd.Parameters.AddWithValue("@ColumnName", columnName);
                    con.Open();
                    object result = cmd.ExecuteScalar();
                    // ExecuteScalar returns null when no row matches, so this stores false for a
                    // missing column.
                    cache = result != null;
                    return cache.Value;
                }
            }
            catch
            {
                // A probe that throws is treated as column absent and is not retried.
                cache = false;
                return false;
            }
        }

        /// <summary>
        /// An explicit time always wins and keeps only its time of day. Otherwise the mode decides:
        /// Immediate and unknown modes get null, while DailyDigest, WeeklyDigest, Individual and
        /// ScheduledIndividual get the setting's time, which may itself be null.
        /// </summary>
        private TimeSpan? ResolveScheduledSendOn(string deliveryMode, EmailNotificationSetting setting, DateTime? explicitScheduledSendOn)
        {
            if (explicitScheduledSendOn.HasValue)
            {
                return explicitScheduledSendOn.Value.TimeOfDay;
            }

            // The mode is trimmed and null-safe here, so a padded stored value still matches.
            string mode = (deliveryMode ?? string.Empty).Trim();
            TimeSpan? defaultTime = setting?.ScheduledTime;

            if (string.Equals(mode, "Immediate", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (string.Equals(mode, "WeeklyDigest", StringComparison.OrdinalIgnoreCase))
            {
                return defaultTime;
            }

            if (string.Equals(mode, "DailyDigest", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(mode, "Individual", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(mode, "ScheduledIndividual", StringComparison.OrdinalIgnoreCase))
            {
                return defaultTime;
            }

            return null;
        }

        /// <summary>
        /// An explicit true always makes a digest item; otherwise only DailyDigest or WeeklyDigest
        /// do. The mode is not trimmed here, so a padded value gets a scheduled time above but is
        /// not treated as a digest.
        /// </summary>
        private bool ResolveIsDigestItem(string deliveryMode, bool explicitValue)
        {
            if (explicitValue)
            {
                return true;
            }

            return string.Equals(deliveryMode, "DailyDigest", StringComparison.OrdinalIgnoreCase) ||
                   string.Equals(deliveryMode, "WeeklyDigest", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Non-digest rows keep whatever key the caller gave, null in this class. A digest row
        /// without a key gets user:type:mode:time, so user 42, type 7, DailyDigest at 08:30 gives
        /// 42:7:DailyDigest:08:30, and missing parts read nouser, notype or unscheduled.
        /// </summary>
        private string ResolveDigestGroupKey(bool isDigestItem, string digestGroupKey, int? userId, int? notificationTypeId, string deliveryMode, TimeSpan? scheduledSendOn)
        {
            if (!isDigestItem)
            {
                return digestGroupKey;
            }

            if (!string.IsNullOrWhiteSpace(digestGroupKey))
            {
                return digestGroupKey;
            }

            // The time is formatted as hh:mm.
            string timeToken = scheduledSendOn.HasValue ? scheduledSendOn.Value.ToString(@"hh\:mm") : "unscheduled";
            string modeToken = string.IsNullOrWhiteSpace(deliveryMode) ? "digest" : deliveryMode.Trim();

            return string.Format(
                "{0}:{1}:{2}:{3}",
                userId.HasValue ? userId.Value.ToString() : "nouser",
                notificationTypeId.HasValue ? notificationTypeId.Value.ToString() : "notype",
                modeToken,
                timeToken);
        }

        /// <summary>
        /// Trims the key and returns null for blank input. It checks the cache, then queries the
        /// first active type row with that key. Found ids are cached; a missing key or any
        /// exception returns null uncached, and a null id leaves every recipient on default
        /// settings.
        /// </summary>
        private int? GetNotificationTypeId(string notificationKey)
        {
            string normalizedKey = (notificationKey ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(normalizedKey))
            {
                return null;
            }

            lock (_emailQueueLookupLock)
            {
                int? cacheHit;
                // A cache hit always holds a value, because only found ids are written.
                if (_notificationTypeIdByKey.TryGetValue(normalizedKey, out cacheHit))
                {
                    return cacheHit;
                }
            }

            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT TOP 1 NotificationTypeId
FROM dbo.ZALREVIA_EmailNotificationType
WHERE NotificationKey = @NotificationKey
  AND IsActive = 1;", con))
                {
                    cmd.Parameters.AddWithValue("@NotificationKey", normalizedKey);
                    con.Open();

                    object result = cmd.ExecuteScalar();
                    // ExecuteScalar yields null when no row matches and DBNull when the column is
                    // null; both become a null id.
                    int? notificationTypeId = result == null || result == DBNull.Value ? null : (int?)Convert.ToInt32(result);

                    lock (_emailQueueLookupLock)
                    {
                        if (notificationTypeId.HasValue)
                        {
                            _notificationTypeIdByKey[normalizedKey] = notificationTypeId;
                        }
                    }

                    return notificationTypeId;
                }
            }
            catch
            {
                // Errors are swallowed so a failed lookup never stops queueing; the mail is then
                // queued without a type id.
                return null;
            }
        }

        /// <summary>
        /// Trims the name, returns null if blank, and maps it through the method table when
        /// present. Example: GoalRejectmail becomes GoalRejected. MailSendToSender has no entry and
        /// is looked up as MailSendToSender.
        /// </summary>
        private int? GetNotificationTypeIdForMethod(string methodName)
        {
            string normalizedMethod = (methodName ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(normalizedMethod))
            {
                return null;
            }

            string mappedKey;
            if (_notificationKeyByMethod.TryGetValue(normalizedMethod, out mappedKey) && !string.IsNullOrWhiteSpace(mappedKey))
            {
                return GetNotificationTypeId(mappedKey);
            }

            return GetNotificationTypeId(normalizedMethod);
        }

        /// <summary>
        /// Trims the address and returns null for blank input, then checks the cache and queries
        /// the first user row whose Email_id equals it. Found ids, misses and failures are all
        /// cached, so one failed lookup keeps that address unresolved for the process lifetime.
        /// </summary>
        private int? GetUserIdByEmail(string emailAddress)
        {
            string normalizedEmail = (emailAddress ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(normalizedEmail))
            {
                return null;
            }

            lock (_emailQueueLookupLock)
            {
                int? cacheHit;
                if (_userIdByEmail.TryGetValue(normalizedEmail, out cacheHit))
                {
                    return cacheHit;
                }
            }

            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT TOP 1 User_Id
FROM dbo.ZALREVIA_User
WHERE Email_id = @Email;", con))
                {
                    cmd.Parameters.AddWithValue("@Email", normalizedEmail);
                    con.Open();

                    object result = cmd.ExecuteScalar();
                    int? userId = result == null || result == DBNull.Value ? null : (int?)Convert.ToInt32(result);

                    lock (_emailQueueLookupLock)
                    {
                        // A null result is cached too, so unknown addresses do not cost a query on
                        // every later mail.
                        _userIdByEmail[normalizedEmail] = userId;
                    }

                    return userId;
                }
            }
            catch
            {
                lock (_emailQueueLookupLock)
                {
                    // A failed query is recorded the same way as not found.
                    _userIdByEmail[normalizedEmail] = null;
                }

                return null;
            }
        }

        /// <summary>
        /// Tries several places in turn and returns the first integer id found, or null. The order
        /// is SessionState._User, then six session keys, then an id-like property on the _User
        /// object stored in session. Any exception returns null at once, without trying the later
        /// places.
        /// </summary>
        private int? TryGetCurrentUserId()
        {
            try
            {
                // If _User exists but its UserId does not convert to an integer, the exception
                // jumps to the catch and null is returned even when a session key holds a valid
                // id.
                if (SessionState._User != null)
                {
                    return Convert.ToInt32(SessionState._User.UserId);
                }

                if (HttpContext.Current == null || HttpContext.Current.Session == null)
                {
                    return null;
                }

                // The first non-null value among these keys is used even if it is unusable; a
                // long, for example, is neither an int nor a string, so the code falls through to
                // the _User object.
                object sessionValue = HttpContext.Current.Session["UserId"]
                    ?? HttpContext.Current.Session["UserID"]
                    ?? HttpContext.Current.Session["EmployeeId"]
                    ?? HttpContext.Current.Session["EmployeeID"]
                    ?? HttpContext.Current.Session["EmpId"]
                    ?? HttpContext.Current.Session["EmpID"];

                // Only a boxed int or a numeric string is accepted.
                if (sessionValue is int)
                {
                    return (int)sessionValue;
                }

                string sessionValueText = sessionValue as string;
                int parsedId;
                if (sessionValueText != null && int.TryParse(sessionValueText, out parsedId))
                {
                    return parsedId;
                }

                object userValue = HttpContext.Current.Session["_User"];
                if (userValue == null)
                {
                    return null;
                }

                // Property names are tried in this order and must match exactly; only public
                // instance properties are found.
                Type type = userValue.GetType();
                PropertyInfo idProperty = type.GetProperty("UserId")
                    ?? type.GetProperty("UserID")
                    ?? type.GetProperty("Id")
                    ?? type.GetProperty("ID");

                if (idProperty == null)
                {
                    return null;
                }

                // As with session values, only an int or numeric string counts; any other type
                // gives null.
                object idValue = idProperty.GetValue(userValue, null);
                if (idValue is int)
                {
                    return (int)idValue;
                }

                string idValueText = idValue as string;
                int parsedUserId;
                if (idValueText != null && int.TryParse(idValueText, out parsedUserId))
                {
                    return parsedUserId;
                }

                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Sends the message synchronously over SMTP with SSL. Host and port come from SMTP_Host or
        /// Host and SMTP_Port or Port, and credentials from SMTP_Username and SMTP_Password. It
        /// returns true on success and rethrows every failure, so callers never see false from
        /// here.
        /// </summary>
        private bool SendFinalEMail(MailMessage mm)
        {
            try
            {
                // Read SMTP settings from the application settings
                string host = ConfigurationManager.AppSettings["SMTP_Host"]       ?? ConfigurationManager.AppSettings["Host"];
                // A missing port makes Convert.ToInt32 return 0, and setting Port to 0 throws, so
                // the mail fails before any connection is made.
                string port = ConfigurationManager.AppSettings["SMTP_Port"]       ?? ConfigurationManager.AppSettings["Port"];
                string username = ConfigurationManager.AppSettings["SMTP_Username"];
                string password = ConfigurationManager.AppSettings["SMTP_Password"];

                SmtpClient sc = new SmtpClient();

                sc.Host = host;

                sc.Port = Convert.ToInt32(port);

                // SSL is always on, so the configured server and port must accept encrypted
                // connections.
                sc.EnableSsl = true;

                sc.UseDefaultCredentials = false;

                sc.Credentials = new NetworkCredential(username, password);

                // Blocks until the server accepts or rejects the message.
                sc.Send(mm);



                sc.Dispose();

                // The message is disposed after a successful send, so the caller must not use it
                // afterwards.
                mm.Dispose();



                mm = null;

                sc = null;

                return true;

            }

            catch (Exception ex)

            {



                // Every failure reaches the caller as an exception, including configuration errors
                // such as a missing host or port.
                throw ex;

            }

        }

        public bool MailSendToSender(string Name, string Subject, string MailHeading, string htmlTemplateLocation, string SenderEmail, string ReceiverEmail, decimal Quantity)
        {
            MailMessage mm = GetMyMail(SenderEmail);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "send-email-to-sender.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", Name);
            FinalMessage = FinalMessage.Replace("@Quantity@", Convert.ToString(Quantity.ToString("00.00")));
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@Email@", ReceiverEmail);
            mm.Body = FinalMessage;

            // MailSendToSender is not in the method map, so it is looked up directly; if no active
            // type row has that key, every recipient gets default immediate delivery.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("MailSendToSender"));
        }

        /// <summary>
        /// Mirror of MailSendToSender with the two addresses swapped: sent to ReceiverEmail, with
        /// the sender's address shown in the body.
        /// </summary>
        public bool MailSendToReceiver(string Name, string Subject, string MailHeading, string htmlTemplateLocation, string ReceiverEmail, string SenderEmail, decimal Quantity)
        {
            MailMessage mm = GetMyMail(ReceiverEmail);
            mm.Subject = Subject;
            mm.IsBodyHtml = true;

            string FinalMessage = string.Empty;
            string path = htmlTemplateLocation + "main-template.html";
            StreamReader sr = new StreamReader(path);
            path = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            string path1 = htmlTemplateLocation + "send-email-to-receiver.html";
            sr = new StreamReader(path1);
            path1 = sr.ReadToEnd();
            sr.Close();
            sr.Dispose();

            FinalMessage = path1;
            FinalMessage = FinalMessage.Replace("@Name@", Name);
            // Same two-digit-minimum formatting as the sender mail, so 0.5 becomes 00.50.
            FinalMessage = FinalMessage.Replace("@Quantity@", Convert.ToString(Quantity.ToString("00.00")));
            FinalMessage = FinalMessage.Replace("@EmailHeading@", MailHeading);
            FinalMessage = FinalMessage.Replace("@Email@", SenderEmail);
            mm.Body = FinalMessage;

            // Looked up directly as MailSendToReceiver, which is not in the method map.
            return QueueEmailNotification(mm, notificationTypeId: GetNotificationTypeIdForMethod("MailSendToReceiver"));
        }
    }
}
