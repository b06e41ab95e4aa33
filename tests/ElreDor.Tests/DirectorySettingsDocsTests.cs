/*
 * Drives the firm directory, settings, e-mail notification and document pages of the running site
 * over HTTP, then checks each outcome in the returned HTML, in SQL Server rows and, where mail is
 * expected, through SiteClient.WaitForMail. Every test gets a signed-in SiteClient from Admin()
 * and uses Scalar or Count for parameterised SQL to seed rows, read results and clean up in
 * finally blocks. Most page actions need a Get of the page first, because PostBack replays that
 * page and leaves the reply in site.Html for the next step. GUID fragments or random ids keep each
 * run's rows apart from earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace ElreDor.Tests
{
    /// <summary>
    /// Firm directory, settings and document jobs (DSD-nn) through their pages on the running site, signed in as
    /// the seeded admin with the admin console on; results are read from the page, the database and the mail folder.
    /// </summary>
    public class DirectorySettingsDocsTests
    {
        /// <summary>
        /// Local SQL Server on the default port. The site under test must use this same database,
        /// because tests seed rows here and expect the pages to show them.
        /// </summary>
        private const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=ElreDor;User ID=elredor;Password=elredor;Encrypt=False";

        /// <summary>
        /// Runs one batch on a fresh connection and returns the first column of the first row of
        /// the first result set, or null when there is none. A DELETE or UPDATE therefore returns
        /// null, while "INSERT ...; SELECT SCOPE_IDENTITY()" returns the new id, since the insert
        /// yields no result set. The connection is disposed after every call.
        /// </summary>
        private static object Scalar(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // nameValues alternates name and value, so ("@e", email) adds one parameter. An
                // odd count throws at i + 1.
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Signs in a new client, opens the dashboard and turns the admin console on only if its
        /// exit link is missing. The returned client is therefore in console mode whatever an
        /// earlier session left behind.
        /// </summary>
        private static SiteClient Admin()
        {
            var site = new SiteClient();
            site.SignIn();
            site.Get("/Dashboard/UserDashboard.aspx");
            if (!site.Html.Contains("Exit Admin Console"))
                site.PostBack(null, null, "ctl00$lnkAdminConsole");
            return site;
        }

        /// <summary>The value of the first option of the select (by id suffix) other than the placeholder "0"/"".</summary>
        private static string FirstOption(SiteClient site, string id)
        {
            // The id must end the element's id attribute, so a prefixed ASP.NET id such as
            // "..._ddlJobTitle" matches. Singleline lets the lazy body span lines and stop at the
            // first closing select tag.
            var select = Regex.Match(site.Html, "<select[^>]*id=\"[^\"]*" + id + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            Assert.True(select.Success, id + " not on the page");
            // Options are read in page order. For value="0" then value="4", the "0" is skipped and
            // "4" is returned.
            foreach (Match option in Regex.Matches(select.Groups[1].Value, "value=\"([^\"]*)\""))
                if (option.Groups[1].Value != "0" && option.Groups[1].Value != "")
                    return option.Groups[1].Value;
            // Reached only when every option is the "0" or empty placeholder.
            throw new Exception("no option in " + id);
        }

        /// <summary>
        /// Eight hex digits from a new GUID make the address unique per call, so duplicate checks
        /// and the cleanup in RemoveUser touch only this test's user.
        /// </summary>
        private static string NewEmail(string who) => who + "." + Guid.NewGuid().ToString("N").Substring(0, 8) + "@contoso-staff.example";

        /// <summary>Takes away a user a test added, so the firm list (and its view state) stays the seeded size.</summary>
        private static void RemoveUser(string email)
        {
            // Removes the manager rows that reference the user's ids first, then the user rows
            // themselves. With no matching user, both statements delete nothing, so finally blocks
            // can call it even when the add failed.
            Scalar("DELETE FROM dbo.ZALREVIA_UserManager WHERE UserId IN (SELECT user_id FROM dbo.ZALREVIA_User WHERE Email_id = @e); DELETE FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", email);
        }

        /// <summary>
        /// Fills the firm-user form with the required fields and saves it, picking the first real
        /// option of each dropdown. It returns the highest user_id stored under that e-mail, or 0
        /// when nothing was saved. site.Html is left holding the save reply, which callers read for
        /// the outcome message.
        /// </summary>
        private static int AddFirmUser(SiteClient site, string email)
        {
            site.Get("/FirmDirectory/FirmDirectory.aspx");
            // The FirstOption calls read the form fetched just above, because the dictionary is
            // built before PostBack runs.
            site.PostBack("btnSave", new Dictionary<string, string>
            {
                { "txtPrefered", "Test Person" }, { "txtFullName", "Tess" }, { "ddlEmploymentType", FirstOption(site, "ddlEmploymentType") },
                { "txtWorkingHours", "8" }, { "ddlJobTitle", FirstOption(site, "ddlJobTitle") }, { "txtEmail", email },
                { "txtBusinessContact", "212-555-0142" }, { "ddlLocation", FirstOption(site, "ddlLocation") }, { "txtFullTimeHireDate", "01/15/2025" },
            });
            // ISNULL turns the NULL that MAX gives over no rows into 0. MAX also picks the newest
            // id if duplicates ever exist.
            return Convert.ToInt32(Scalar("SELECT ISNULL(MAX(user_id), 0) FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", email));
        }

        /// <summary>
        /// The detail list must render its table, the seeded admin's address and a deactivate link
        /// carrying a user id.
        /// </summary>
        [Fact]
        public void FirmUserListShowsTheSeededUsers()
        {
            using (var site = Admin())
            {
                string html = site.Get("/FirmDirectory/FirmDirectoryDetail.aspx");
                Assert.Contains("firmUserTable", html);
                Assert.Contains("admin@elredor.example", html);
                Assert.Contains("DeactivateAndReassign.aspx?User_Id=", html);
            }
        }

        [Fact]
        public void AddingAFirmUserSavesItAndARepeatedEmailIsRefused()
        {
            using (var site = Admin())
            {
                string email = NewEmail("tess");
                try
                {
                    // The first save must create a row and report success.
                    int id = AddFirmUser(site, email);
                    Assert.True(id > 0);
                    Assert.Contains("User created successfully.", site.Html);
                    // The same address a second time must be refused, and the row count for it
                    // must stay at one.
                    AddFirmUser(site, email);
                    Assert.Contains("Email already exists.", site.Html);
                    Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", email)));
                }
                finally { RemoveUser(email); }
            }
        }

        [Fact]
        public void AnAccountIsLockedAndUnlocked()
        {
            using (var site = Admin())
            {
                string email = NewEmail("lock");
                try
                {
                    int id = AddFirmUser(site, email);
                    // The list page is loaded so that the lock postback replays it.
                    site.Get("/FirmDirectory/FirmDirectoryDetail.aspx");
                    // The hidden fields select the user by e-mail; hfLockStatus "true" asks for a
                    // lock and "false" for an unlock. Both directions are checked on the page and
                    // in AccountLocked.
                    site.PostBack("btnToggleLock", new Dictionary<string, string> { { "hfSelectedUser", email }, { "hfLockStatus", "true" } });
                    Assert.Contains("Account locked successfully.", site.Html);
                    Assert.True(Convert.ToBoolean(Scalar("SELECT AccountLocked FROM dbo.ZALREVIA_User WHERE user_id = @id", "@id", id)));
                    site.PostBack("btnToggleLock", new Dictionary<string, string> { { "hfSelectedUser", email }, { "hfLockStatus", "false" } });
                    Assert.Contains("Account unlocked successfully.", site.Html);
                    Assert.False(Convert.ToBoolean(Scalar("SELECT AccountLocked FROM dbo.ZALREVIA_User WHERE user_id = @id", "@id", id)));
                }
                finally { RemoveUser(email); }
            }
        }

        [Fact]
        public void ResettingSecurityAccessMailsASecureLoginLink()
        {
            using (var site = Admin())
            {
                string email = NewEmail("reset");
                try
                {
                    int id = AddFirmUser(site, email);
                    // Taken before the postback, so it is no later than the mail that WaitForMail
                    // is asked to find.
                    DateTime asked = DateTime.UtcNow;
                    site.Get("/FirmDirectory/FirmDirectoryDetail.aspx");
                    site.PostBack("btnResetSecurityAccess", new Dictionary<string, string> { { "hfResetUserId", id.ToString() } });
                    Assert.Contains("User security access reset and login email sent successfully.", site.Html);
                    // The mail body is quoted-printable. Dropping "=\r\n" soft line breaks and
                    // turning "=3D" back into "=" rejoins a link that was split or encoded, so the
                    // token link can be found as plain text.
                    Assert.Contains("SecureLogin.aspx?token", SiteClient.WaitForMail(email, asked).Replace("=\r\n", "").Replace("=3D", "="));
                }
                finally { RemoveUser(email); }
            }
        }

        [Fact]
        public void AnEmployeeContactIsAddedAndListed()
        {
            using (var site = Admin())
            {
                string email = NewEmail("contact");
                site.Get("/FirmDirectory/UserEntry.aspx");
                // Contacts are saved through a separate entry form that has fewer fields than the
                // firm-user form.
                site.PostBack("btnSave", new Dictionary<string, string>
                {
                    { "txtFullName", "Carla Contact" }, { "ddlJobTitle", FirstOption(site, "ddlJobTitle") }, { "txtEmail", email },
                    { "txtBusinessContact", "777" }, { "ddlLocation", FirstOption(site, "ddlLocation") }, { "txtFullTimeHireDate", "03/01/2025" },
                });
                Assert.Contains("User saved successfully.", site.Html);
                // The new contact must appear on the contact detail list.
                Assert.Contains(email, site.Get("/FirmDirectory/UserEntryDetail.aspx"));
            }
        }

        [Fact]
        public void CompanyWideLeaveIsAppliedOnceForADate()
        {
            using (var site = Admin())
            {
                // Picks a random day within about 3000 days after a fixed start, so a rerun rarely
                // reuses a date that already has leave. The format is the ISO date the form field
                // takes.
                string day = new DateTime(2031, 1, 2).AddDays(new Random().Next(0, 3000)).ToString("yyyy-MM-dd");
                site.Get("/FirmDirectory/PanCompanyLeaveEntry.aspx");
                site.PostBack("btnProceed", new Dictionary<string, string> { { "txtDisconnectDate", day }, { "txtDescription", "Office closed" } });
                Assert.Contains("Pan company leave applied successfully.", site.Html);
                // Posting the same day again must be refused, which shows that leave is kept once
                // per date.
                site.PostBack("btnProceed", new Dictionary<string, string> { { "txtDisconnectDate", day }, { "txtDescription", "Office closed" } });
                Assert.Contains("Leave already exists for this date.", site.Html);
            }
        }

        [Fact]
        public void ChangingARoleStoresItAndMailsTheUser()
        {
            using (var site = Admin())
            {
                string email = NewEmail("role");
                try
                {
                    int id = AddFirmUser(site, email);
                    DateTime asked = DateTime.UtcNow;
                    site.Get("/Settings/UserPermissions.aspx");
                    // Finds the row whose input carries the user id, then the next input, then the
                    // role select, and captures that select's name. This depends on that markup
                    // order.
                    var select = Regex.Match(site.Html, "value=\"" + id + "\"[^>]*/>\\s*<input[^>]*/>\\s*<select name=\"([^\"]+)\"");
                    Assert.True(select.Success, "role list of the new user");
                    // Posts the select's own name as the event target with the new value, as its
                    // change would, so no save button is involved.
                    site.PostBack(null, new Dictionary<string, string> { { select.Groups[1].Value, "Accountant" } }, select.Groups[1].Value);
                    Assert.Equal("Accountant", Convert.ToString(Scalar("SELECT Role FROM dbo.ZALREVIA_User WHERE user_id = @id", "@id", id)));
                    // A role change must also send mail to the user.
                    SiteClient.WaitForMail(email, asked);
                }
                finally { RemoveUser(email); }
            }
        }

        [Fact]
        public void TheSettingsPageListsCategoriesMasterTasksAndPreferences()
        {
            using (var site = Admin())
            {
                // Checks a seeded category, a seeded master task, the approval preference radio
                // list and the leave-balance grid on the one page.
                string html = site.Get("/Settings/Settings.aspx");
                Assert.Contains("Tax Compliance", html);
                Assert.Contains("Monthly bank reconciliation", html);
                Assert.Contains("rblTimesheetMode", html);
                Assert.Contains("gvLeaveBalance", html);
            }
        }

        [Fact]
        public void TheErrorAndAuditLogsOpenWithTheirFilters()
        {
            using (var site = Admin())
            {
                // Each log viewer must render its filter controls.
                Assert.Contains("btnApplyFilters", site.Get("/Settings/ErrorLogViewer.aspx"));
                Assert.Contains("lstActionTypes", site.Get("/Settings/AuditLogViewer.aspx"));
            }
        }

        [Fact]
        public void DocumentDownloadsNeedASessionAndStayInsideTheStore()
        {
            // A plain client with no sign-in cookie. The reply must carry no Content-Disposition
            // header, so no file is handed out without a session.
            using (var anonymous = new HttpClient())
            {
                var response = anonymous.GetAsync(SiteClient.BaseUrl + "/Document/Download.ashx?path=OfficialDocument%2Fx.pdf").Result;
                Assert.Null(response.Content.Headers.ContentDisposition);
            }
            using (var site = Admin())
            {
                // EscapeDataString keeps the "../" steps, encoded as %2F, inside the single path
                // value. The reply must not be the site's configuration file.
                site.Get("/Document/Download.ashx?path=" + Uri.EscapeDataString("OfficialDocument/../../Web.config"));
                Assert.DoesNotContain("<configuration", site.Html);
            }
        }

        // Documents.aspx shows the folders of "Official Documents" as buttons, and a folder lists just its documents.
        [Fact]
        public void OfficialDocumentsAreBrowsedByFolder()
        {
            // Seeds a compliance document outside the folder that is opened next. Count turns the
            // SCOPE_IDENTITY value into the row id used for cleanup.
            int id = Count("INSERT INTO dbo.Zalrevia_AdminDocuments (FileName, FilePath, UploadedBy_Id, UploadedDate, IsCompliance) VALUES (N'elsewhere.pdf', N'OfficialDocument/Compliance/elsewhere.pdf', 1, GETDATE(), 1); SELECT CAST(SCOPE_IDENTITY() AS INT)");
            try
            {
                using (var site = Admin())
                {
                    // The unfiltered page lists every document, including the seeded one.
                    Assert.Contains("elsewhere.pdf", site.Get("/Document/Documents.aspx"));
                    // Target without "after" returns the first folder button on the page.
                    string html = site.PostBack(null, null, Target(site, "lnkFolder"));
                    // The opened folder's heading is expected to be Policies, and its listing must
                    // leave out the seeded compliance file.
                    Assert.Contains("fa-folder me-1\"></i>Policies", html);
                    Assert.DoesNotContain("elsewhere.pdf", html);
                    // [^'&]* keeps the match inside one query value; the space in the file name
                    // appears as "+".
                    var link = Regex.Match(html, "href='(/Document/Download.ashx\\?path=[^'&]*Office\\+Policies.pdf)'");
                    Assert.True(link.Success, "no download of the folder's document");
                    // A PDF ends with the %%EOF marker, so the actual file body was streamed.
                    // TrimEnd drops a trailing newline.
                    Assert.EndsWith("%%EOF", site.Get(link.Groups[1].Value).TrimEnd());
                }
            }
            finally { Scalar("DELETE FROM dbo.Zalrevia_AdminDocuments WHERE DocumentID = @id", "@id", id); }
        }

        [Fact]
        public void TheDocumentAdminPageCreatesItsTypeFolders()
        {
            using (var site = Admin())
            {
                string html = site.Get("/Document/OfficialDocuments.aspx");
                // Each document type must be offered as an option value, which the page is
                // expected to create as a folder.
                foreach (string folder in new[] { "Compliance", "Employment", "Mailing_Labels", "Notice_Templates", "Office_Training" })
                    Assert.Contains("value=\"" + folder + "\"", html);
                Assert.Contains("btnUpload", html);
            }
        }

        // Right after a rename the grid links to the renamed paths, and they download.
        [Theory]
        [InlineData("/Document/OfficialDocuments.aspx", "Documents", "OfficialDocument", "Compliance", "Zalrevia_AdminDocuments")]
        [InlineData("/Marketing/Marketingstuff.aspx", "Marketing", "MarketingDocument", "Content", "Zalrevia_MarketingDocuments")]
        public void ARenamedFolderIsListedAndDownloadedUnderItsNewName(string page, string root, string prefix, string type, string table)
        {
            // Both names share the same eight hex digits: "Oldab12cd34" is renamed to
            // "Newab12cd34", because Substring(3) drops "Old".
            string folder = "Old" + Guid.NewGuid().ToString("N").Substring(0, 8), renamed = "New" + folder.Substring(3);
            // Files live under src/App_Data/<root>/<type> in the repository, so the site must
            // serve from that tree for the download check to work.
            string disk = System.IO.Path.Combine(SiteClient.RepoRoot(), "src", "App_Data", root, type);
            System.IO.Directory.CreateDirectory(System.IO.Path.Combine(disk, folder));
            // The content includes the old folder name, so the downloaded text proves the right
            // file was served.
            System.IO.File.WriteAllText(System.IO.Path.Combine(disk, folder, "memo.txt"), "memo " + folder);
            // The table name is concatenated because identifiers cannot be parameters; it only
            // ever comes from the InlineData values. The stored path is, for example,
            // "OfficialDocument/Compliance/Oldab12cd34/memo.txt".
            int id = Count("INSERT INTO dbo." + table + " (FileName, FilePath, UploadedBy_Id, UploadedDate) VALUES (N'memo.txt', @p, 1, GETDATE()); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@p", prefix + "/" + type + "/" + folder + "/memo.txt");
            try
            {
                using (var site = Admin())
                {
                    site.Get(page + "?doctype=" + type);
                    // The folder to rename is given relative to the type, together with the new
                    // leaf name.
                    string html = site.PostBack("btnRenameFolder", new Dictionary<string, string> { { "hfFolderToRename", type + "/" + folder }, { "txtRenameFolderName", renamed } });
                    // The seeded row is the only document under the folder, so exactly one link
                    // must be updated.
                    Assert.Contains("Folder renamed successfully. Updated 1 document link(s).", html);
                    // The link must point at the new folder; the slash before memo.txt is expected
                    // as lowercase "%2f", and the match is case-sensitive.
                    var link = Regex.Match(html, "href='(/[^']*Download.ashx\\?path=[^']*" + renamed + "%2fmemo.txt)'");
                    Assert.True(link.Success, "no link to the renamed path");
                    Assert.Equal("memo " + folder, site.Get(link.Groups[1].Value));
                }
            }
            finally
            {
                Scalar("DELETE FROM dbo." + table + " WHERE DocumentID = @id", "@id", id);
                // Either folder may be left on disk depending on whether the rename happened, so
                // both are checked and removed.
                foreach (string left in new[] { folder, renamed })
                    if (System.IO.Directory.Exists(System.IO.Path.Combine(disk, left))) System.IO.Directory.Delete(System.IO.Path.Combine(disk, left), true);
            }
        }

        [Fact]
        public void ACategoryTreeShowsTheFoldersAndFilesOfItsDocuments()
        {
            string folder = "Tree" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The IsOffice_Training flag ties the seeded document to the training category, so
            // only that category's tree should show its folder.
            int id = Count("INSERT INTO dbo.Zalrevia_AdminDocuments (FileName, FilePath, UploadedBy_Id, UploadedDate, IsOffice_Training) VALUES (N'guide.pdf', @p, 1, GETDATE(), 1); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@p", "OfficialDocument/Office_Training/" + folder + "/guide.pdf");
            try
            {
                using (var site = Admin())
                {
                    // The tree arrives as a JSON string inside the JSON reply, so its quotes
                    // appear escaped as \" in the raw text.
                    Assert.Contains("\\\"id\\\":\\\"Office_Training/" + folder + "\\\"", PageMethod(site, "/Document/OfficeTraining.aspx", "GetFolderTreeJson"));
                    // Asking for the folder's files by its relative path must return the seeded
                    // file name.
                    Assert.Contains("\"FileName\":\"guide.pdf\"", PageMethod(site, "/Document/OfficeTraining.aspx", "GetFilesInFolder", "{\"folderPath\":\"Office_Training/" + folder + "\"}"));
                    // The compliance tree must not include the training folder.
                    Assert.DoesNotContain(folder, PageMethod(site, "/Document/Compliance.aspx", "GetFolderTreeJson"));
                }
            }
            finally { Scalar("DELETE FROM dbo.Zalrevia_AdminDocuments WHERE DocumentID = @id", "@id", id); }
        }

        /// <summary>
        /// User id under which the signed-in admin's notification settings and approval preferences
        /// are read and cleaned up.
        /// </summary>
        private const int AdminId = 1;

        /// <summary>The first postback target (a link button) whose name ends with the id, after the text given (searched from the region's start).</summary>
        private static string Target(SiteClient site, string id, string after = null, string region = null)
        {
            // When a region is given, the search starts at its first occurrence. A missing region
            // gives -1, which fails the assertion unless "after" is also given, in which case
            // Math.Max restarts that search from the top.
            int start = region == null ? 0 : site.Html.IndexOf(region);
            if (after != null) start = site.Html.IndexOf(after, Math.Max(0, start));
            Assert.True(start >= 0, after + " not on the page");
            // Accepts plain or HTML-encoded (&#39;) quotes in the __doPostBack call and captures
            // the full UniqueID ending in "$id". id is regex text, so callers may pass a pattern.
            var m = new Regex("__doPostBack\\((?:'|&#39;)([^'&]*\\$" + id + ")(?:'|&#39;)").Match(site.Html, start);
            Assert.True(m.Success, id + " not on the page");
            return m.Groups[1].Value;
        }

        /// <summary>The notification type of the first grid row (found by its description, returned too).</summary>
        private static int FirstType(SiteClient site, out string description)
        {
            // The first grid row is a checkbox (optionally wrapped in a span), then one cell, then
            // the description cell that is captured.
            var m = Regex.Match(site.Html, "chkSelectRow\"[^>]*/>(?:</span>)?</td><td>[^<]*</td><td>([^<]*)</td>");
            Assert.True(m.Success, "no notification rows");
            description = m.Groups[1].Value;
            // The description is HTML-decoded before the lookup, so "&amp;" on the page matches
            // "&" in the table.
            return Convert.ToInt32(Scalar("SELECT NotificationTypeId FROM dbo.ZALREVIA_EmailNotificationType WHERE Description = @d", "@d", WebUtility.HtmlDecode(description)));
        }

        /// <summary>
        /// column is concatenated into the SQL and only receives constant names from this class.
        /// With no setting row this returns null, which Convert.ToBoolean reads as false.
        /// </summary>
        private static object Setting(string column, int typeId) =>
            Scalar("SELECT " + column + " FROM dbo.ZALREVIA_EmailNotificationSetting WHERE UserId = @u AND NotificationTypeId = @t", "@u", AdminId, "@t", typeId);

        [Fact]
        public void MyNotificationSettingsAreListedAndOneIsTurnedOffAndOn()
        {
            using (var site = Admin())
            {
                site.Get("/ManageEmailNotifications.aspx");
                Assert.Contains("Your timesheet was approved", site.Html);
                int type = FirstType(site, out string row);
                // Toggles the button in the row after the row's description inside the
                // notifications grid, so the row is found again on each re-rendered page.
                site.PostBack(null, null, Target(site, "btnToggle", row, "gvEmailNotifications"));
                // Only the change between the two toggles is asserted, so the test does not depend
                // on the starting state.
                bool first = Convert.ToBoolean(Setting("IsEnabled", type));
                site.PostBack(null, null, Target(site, "btnToggle", row, "gvEmailNotifications"));
                Assert.NotEqual(first, Convert.ToBoolean(Setting("IsEnabled", type)));
            }
        }

        [Fact]
        public void ANotificationGetsADailyDigestTime()
        {
            using (var site = Admin())
            {
                site.Get("/ManageEmailNotifications.aspx");
                int type = FirstType(site, out string row);
                // Target without "after" takes the first row's edit button, the same row that
                // FirstType read.
                site.PostBack(null, null, Target(site, "btnEditDelivery"));
                site.PostBack("btnSaveDeliveryMode", new Dictionary<string, string> { { "ddlDeliveryMode", "DailyDigest" }, { "txtDeliveryTime", "09:30" } });
                Assert.Equal("DailyDigest", Convert.ToString(Setting("DeliveryMode", type)));
                // ScheduledTime comes back as a TimeSpan; a missing row would make the cast throw.
                Assert.Equal(new TimeSpan(9, 30, 0), (TimeSpan)Setting("ScheduledTime", type));
            }
        }

        [Fact]
        public void SelectedNotificationsAreDisabledAndEnabledTogether()
        {
            using (var site = Admin())
            {
                site.Get("/ManageEmailNotifications.aspx");
                int type = FirstType(site, out string row);
                // Ticks the row checkbox and fires the bulk disable link in one postback.
                site.PostBack(null, new Dictionary<string, string> { { "chkSelectRow", "on" } }, Target(site, "btnBulkDisable"));
                Assert.Contains("Selected notifications disabled successfully.", site.Html);
                Assert.False(Convert.ToBoolean(Setting("IsEnabled", type)));
                // The first row is read again from the re-rendered page before the bulk enable,
                // and the check follows that row.
                type = FirstType(site, out row);
                site.PostBack(null, new Dictionary<string, string> { { "chkSelectRow", "on" } }, Target(site, "btnBulkEnable"));
                Assert.Contains("Selected notifications enabled successfully.", site.Html);
                Assert.True(Convert.ToBoolean(Setting("IsEnabled", type)));
            }
        }

        [Fact]
        public void SelectedNotificationsGetAWeeklyDigestOnlyWithADay()
        {
            using (var site = Admin())
            {
                site.Get("/ManageEmailNotifications.aspx");
                int type = FirstType(site, out string row);
                // The same fields are posted twice; the first post, without a day, must be
                // refused.
                var fields = new Dictionary<string, string> { { "chkSelectRow", "on" }, { "ddlBulkDeliveryMode", "WeeklyDigest" }, { "txtBulkTime", "08:00" } };
                site.PostBack("btnApplyBulkUpdate", fields);
                Assert.Contains("Day is required for WeeklyDigest.", site.Html);
                // Adding the day turns the refused request into an accepted one, and the stored
                // day number is checked.
                fields["ddlBulkDay"] = "3";
                site.PostBack("btnApplyBulkUpdate", fields);
                Assert.Contains("Selected notification settings updated successfully.", site.Html);
                Assert.Equal("WeeklyDigest", Convert.ToString(Setting("DeliveryMode", type)));
                Assert.Equal(3, Convert.ToInt32(Setting("DigestDayOfWeek", type)));
            }
        }

        /// <summary>
        /// Inserts a project with the given lead and co-lead ids, plus one service row per category
        /// name, and returns the project id. A null co-lead is stored as NULL.
        /// </summary>
        private static int NewProject(long leadId, long? coLeadId, params string[] services)
        {
            int id = Convert.ToInt32(Scalar("INSERT INTO dbo.Zalrevia_ProjectMaster (ProjectName, ProjectLeadID, ProjectLead, ProjectCoLeadID, ProjectCoLead) VALUES (N'Reassign test', @l, N'Lead', @c, N'Co-lead'); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@l", leadId, "@c", coLeadId));
            foreach (string service in services)
                Scalar("INSERT INTO dbo.Zalrevia_ProjectService (ProjectID, TaskCategory) VALUES (@p, @s)", "@p", id, "@s", service);
            return id;
        }

        /// <summary>
        /// Joins the numeric values of every checkbox of the given class, either quote style, with
        /// commas, for example "12,15". No boxes give an empty string.
        /// </summary>
        private static string Ids(string html, string cssClass) =>
            string.Join(",", Regex.Matches(html, "class=\"" + cssClass + "\" value=['\"](\\d+)['\"]").Cast<Match>().Select(m => m.Groups[1].Value));

        [Fact]
        public void AssignAllMovesALeaversLeadAndCoLeadProjects()
        {
            using (var site = Admin())
            {
                string email = NewEmail("leaver");
                int led = 0, coLed = 0;
                try
                {
                    int id = AddFirmUser(site, email);
                    // One project led by the new user and one co-led by them, so both kinds of
                    // reassignment are exercised.
                    led = NewProject(id, 3, "Tax Compliance", "Bookkeeping");
                    coLed = NewProject(1, id, "Tax Compliance");
                    site.Get("/FirmDirectory/DeactivateAndReassign.aspx?User_Id=" + id);
                    // Sends every task, lead and co-lead id listed on the page to user 5 in one
                    // action, as the page's own script would collect them into hidden fields.
                    site.PostBack("btnAssignAll", new Dictionary<string, string>
                    {
                        { "ddlAssignAllUser", "5" }, { "hfAssignAllTaskIds", Ids(site.Html, "dar-task-chk") },
                        { "hfAssignAllLeadIds", Ids(site.Html, "dar-lead-chk") }, { "hfAssignAllCoLeadIds", Ids(site.Html, "dar-colead-chk") },
                    });
                    Assert.Contains("All work assigned successfully.", site.Html);
                    Assert.Equal(5, Convert.ToInt32(Scalar("SELECT ProjectLeadID FROM dbo.Zalrevia_ProjectMaster WHERE Project_id = @p", "@p", led)));
                    Assert.Equal(5, Convert.ToInt32(Scalar("SELECT ProjectCoLeadID FROM dbo.Zalrevia_ProjectMaster WHERE Project_id = @p", "@p", coLed)));
                }
                finally
                {
                    // Services are deleted before their projects. If setup failed early, the ids
                    // are still 0 and match nothing.
                    Scalar("DELETE FROM dbo.Zalrevia_ProjectService WHERE ProjectID IN (@a, @b); DELETE FROM dbo.Zalrevia_ProjectMaster WHERE Project_id IN (@a, @b)", "@a", led, "@b", coLed);
                    RemoveUser(email);
                }
            }
        }

        private const string SettingsPage = "/Settings/Settings.aspx";
        /// <summary>
        /// UniqueID prefix of controls on content pages, used to name buttons inside the settings
        /// user controls, for example Controls + "TaskCategories1$btnSave".
        /// </summary>
        private const string Controls = "ctl00$MainContent$";

        /// <summary>
        /// Calls a page method by posting JSON to page/method through the client's own HttpClient,
        /// so the session cookie goes with it, and returns the raw reply body. The .Result calls
        /// block until the reply arrives.
        /// </summary>
        private static string PageMethod(SiteClient site, string page, string method, string json = "{}")
        {
            var http = SiteClient.Http(site);
            return http.PostAsync(page + "/" + method, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Convert.ToInt32 turns a null result into 0, so "MAX(...) + 1" over no rows also gives 0.
        /// </summary>
        private static int Count(string sql, params object[] nameValues) => Convert.ToInt32(Scalar(sql, nameValues));

        private static void SaveCategory(SiteClient site, int id, string name) =>
            site.PostBack(Controls + "TaskCategories1$btnSave", new Dictionary<string, string> { { "txtCategoryID", id.ToString() }, { "txtCategoryName", name } });

        [Fact]
        public void ATaskCategoryIsAddedOnlyWithAName()
        {
            using (var site = Admin())
            {
                // An id from 900 to 998. Any leftover row with it is deleted first, so the add
                // starts clean.
                int id = 900 + new Random().Next(0, 99);
                Scalar("DELETE FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @id", "@id", id);
                site.Get(SettingsPage);
                // An empty name must be refused before a name is given.
                SaveCategory(site, id, "");
                Assert.Contains("Task category is required.", site.Html);
                SaveCategory(site, id, "Payroll Services");
                Assert.Contains("Payroll Services", site.Html);
                Assert.Equal("Payroll Services", Convert.ToString(Scalar("SELECT category_name FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @id", "@id", id)));
                Scalar("DELETE FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @id", "@id", id);
            }
        }

        [Fact]
        public void ATaskCategoryIsRenamedAndDeleted()
        {
            using (var site = Admin())
            {
                int id = 900 + new Random().Next(0, 99);
                Scalar("DELETE FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @id; INSERT INTO dbo.ZALREVIA_TaskCategoryCode (category_id, category_name) VALUES (@id, @n)", "@id", id, "@n", "Estate Planning " + id);
                site.Get(SettingsPage);
                // Clicks the edit link in the categories grid on the row after the seeded name,
                // which loads that category into the form.
                site.PostBack(null, null, Target(site, "lnkEditCategory", "Estate Planning " + id, "gvTaskCategories"));
                SaveCategory(site, id, "Estate and Trust Planning " + id);
                Assert.Equal("Estate and Trust Planning " + id, Convert.ToString(Scalar("SELECT category_name FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @id", "@id", id)));
                // The delete link is found by the new name, which also shows the grid re-rendered
                // after the rename.
                site.PostBack(null, null, Target(site, "lnkDeleteCategory", "Estate and Trust Planning " + id, "gvTaskCategories"));
                Assert.Equal(0, Count("SELECT COUNT(*) FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @id", "@id", id));
                Assert.DoesNotContain("Estate and Trust Planning " + id, site.Html);
            }
        }

        [Fact]
        public void AMasterTaskGetsTheNextIdOfItsCategoryAndReachesTheTimesheet()
        {
            using (var site = Admin())
            {
                string name = "Sales tax filing " + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Tasks of category 3 are expected to be numbered in the 3000 block. If the
                // highest is 3012, the new task must get 3013 and be stored under the category
                // name Bookkeeping.
                int next = Count("SELECT MAX(TaskID) + 1 FROM dbo.Zalrevia_Task WHERE TaskID BETWEEN 3000 AND 3999");
                try
                {
                    site.Get(SettingsPage);
                    site.PostBack(Controls + "MasterTasks1$btnSave", new Dictionary<string, string>
                        { { "ddlTaskCategory", "3" }, { "ddlClient", FirstOption(site, "ddlClient") }, { "txtTaskDescription", name } });
                    Assert.Contains(name, site.Html);
                    Assert.Equal("Bookkeeping", Convert.ToString(Scalar("SELECT TaskCategory FROM dbo.Zalrevia_Task WHERE TaskID = @id AND TaskDescription = @n", "@id", next, "@n", name)));
                    // The timesheet page is loaded in the same session before its page method is
                    // called; the new task must be in its dropdown data.
                    site.Get("/Timesheet/Timesheet.aspx");
                    Assert.Contains(name, PageMethod(site, "/Timesheet/Timesheet.aspx", "GetTasksForDropdown"));
                }
                finally { Scalar("DELETE FROM dbo.Zalrevia_Task WHERE TaskDescription = @n", "@n", name); }
            }
        }

        [Fact]
        public void AMasterTaskIsMovedToAnotherCategoryAndRenamed()
        {
            using (var site = Admin())
            {
                string name = "Nexus review " + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Picks the next free id in the 2000 block used by Advisory Services and seeds an
                // inactive task there.
                int id = Count("SELECT MAX(TaskID) + 1 FROM dbo.Zalrevia_Task WHERE TaskID BETWEEN 2000 AND 2999");
                Scalar("INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, DependencyID, Is_Active) VALUES (@id, N'Advisory Services', @n, N'2', 1, 0)", "@id", id, "@n", name);
                try
                {
                    site.Get(SettingsPage);
                    site.PostBack(null, null, Target(site, "lnkEditTask", name, "gvTasks"));
                    // Editing loads the task into the form, so its id appears as a field value.
                    Assert.Contains("value=\"" + id + "\"", site.Html);
                    site.PostBack(Controls + "MasterTasks1$btnSave", new Dictionary<string, string>
                        { { "ddlTaskCategory", "1" }, { "txtTaskDescription", name + " (state)" } });
                    // After moving to category 1 and renaming, the task must keep its id and stay
                    // inactive, which shows an edit does not renumber or reactivate it.
                    Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.Zalrevia_Task WHERE TaskID = @id AND TaskCategory = N'Tax Compliance' AND Is_Active = 0 AND TaskDescription = @n", "@id", id, "@n", name + " (state)"));
                }
                finally { Scalar("DELETE FROM dbo.Zalrevia_Task WHERE TaskID = @id", "@id", id); }
            }
        }

        private static void SaveBucket(SiteClient site, string name) =>
            site.PostBack(Controls + "DependencyClients1$btnSave", new Dictionary<string, string> { { "txtCompanyBucket", name } });

        [Fact]
        public void ADependencyClientIsAddedOnlyWithAName()
        {
            using (var site = Admin())
            {
                string name = "Payroll provider " + Guid.NewGuid().ToString("N").Substring(0, 6);
                site.Get(SettingsPage);
                SaveBucket(site, "");
                // An empty bucket name must be refused.
                Assert.Contains("Client bucket is required.", site.Html);
                SaveBucket(site, name);
                Assert.Contains(name, site.Html);
                Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.ZALREVIA_TaskDependency WHERE CompanyBucket = @n", "@n", name));
                Scalar("DELETE FROM dbo.ZALREVIA_TaskDependency WHERE CompanyBucket = @n", "@n", name);
            }
        }

        [Fact]
        public void ADependencyClientIsRenamedAndDeleted()
        {
            using (var site = Admin())
            {
                string name = "Bank statements " + Guid.NewGuid().ToString("N").Substring(0, 6);
                int id = Count("INSERT INTO dbo.ZALREVIA_TaskDependency (CompanyBucket) VALUES (@n); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@n", name);
                site.Get(SettingsPage);
                // Edits and deletes go through the grid links found after the bucket's name.
                site.PostBack(null, null, Target(site, "lnkEditDependency", name, "gvDependencyClients"));
                SaveBucket(site, name + " (monthly)");
                Assert.Equal(name + " (monthly)", Convert.ToString(Scalar("SELECT CompanyBucket FROM dbo.ZALREVIA_TaskDependency WHERE DependencyID = @id", "@id", id)));
                site.PostBack(null, null, Target(site, "lnkDeleteDependency", name + " (monthly)", "gvDependencyClients"));
                Assert.Equal(0, Count("SELECT COUNT(*) FROM dbo.ZALREVIA_TaskDependency WHERE DependencyID = @id", "@id", id));
            }
        }

        /// <summary>Opens the leave-balance row of the e-mail for editing and saves it with the NY unpaid sick leave given.</summary>
        private static void SaveNyUnpaidSickLeave(SiteClient site, string email, string value)
        {
            const string Grid = Controls + "LeaveBalances1$gvLeaveBalance";
            site.Get(SettingsPage);
            // Searches from the e-mail's position after the grid's start for the next Edit$n
            // postback argument, taking n as that row's index.
            var edit = new Regex("gvLeaveBalance(?:'|&#39;),(?:'|&#39;)Edit\\$(\\d+)").Match(site.Html, site.Html.IndexOf(email, site.Html.IndexOf("gvLeaveBalance")));
            // Posts the grid's UniqueID as target with "Edit$n" as argument, as the row's edit
            // link would, which renders that row's text boxes.
            site.PostBack(null, new Dictionary<string, string> { { "__EVENTARGUMENT", "Edit$" + edit.Groups[1].Value } }, Grid);
            var boxes = Regex.Matches(site.Html, "<input type=\"text\"[^>]*name=\"([^\"]*gvLeaveBalance[^\"]*)\"").Cast<Match>().ToList();
            // The row in edit mode is expected to show seven text boxes, and the seventh (index 6)
            // is the NY unpaid sick leave field.
            Assert.Equal(7, boxes.Count);
            // Fires the first auto-named link inside the grid, which is taken as the edited row's
            // save link, with the new value in the seventh box.
            site.PostBack(null, new Dictionary<string, string> { { boxes[6].Groups[1].Value, value } }, Target(site, "gvLeaveBalance\\$ctl\\d+\\$ctl\\d+"));
        }

        [Fact]
        public void LeaveBalancesAreListedAndNyUnpaidSickLeaveIsSavedOnlyAsANumber()
        {
            using (var site = Admin())
            {
                const string Hana = "hana.hr@contoso-staff.example";
                const string Read = "SELECT [NY Unpaid Sick Leave] FROM dbo.Employee_LeaveBalance WHERE UserEmail = @e";
                try
                {
                    // Uses a seeded employee; the finally block sets the field back to NULL.
                    SaveNyUnpaidSickLeave(site, Hana, "7.5");
                    Assert.Equal(7.5m, Convert.ToDecimal(Scalar(Read, "@e", Hana)));
                    // The saved 7.5 is shown with two decimals.
                    Assert.Contains("<td>7.50</td>", site.Html);
                    // Text that is not a number must be refused and leave the stored 7.5
                    // unchanged.
                    SaveNyUnpaidSickLeave(site, Hana, "seven");
                    Assert.Contains("Please enter a valid number for all leave balance fields.", site.Html);
                    Assert.Equal(7.5m, Convert.ToDecimal(Scalar(Read, "@e", Hana)));
                }
                finally { Scalar("UPDATE dbo.Employee_LeaveBalance SET [NY Unpaid Sick Leave] = NULL WHERE UserEmail = @e", "@e", Hana); }
            }
        }

        [Fact]
        public void ApprovalEmailPreferencesAreSavedAndShown()
        {
            using (var site = Admin())
            {
                try
                {
                    site.Get(SettingsPage);
                    // Chooses digest mails for timesheets and individual mails for expenses.
                    site.PostBack(Controls + "ApprovalEmailPreferences1$btnSavePreferences", new Dictionary<string, string> { { "rblTimesheetMode", "Digest" }, { "rblExpensesMode", "Individual" } });
                    Assert.Contains("Approval email preferences saved successfully.", site.Html);
                    Assert.Equal("Digest", Convert.ToString(Scalar("SELECT DeliveryMode FROM dbo.ZALREVIA_ApprovalEmailPreference WHERE UserId = @u AND ModuleName = N'Timesheet'", "@u", AdminId)));
                    // Reloading the page must show the Digest option checked, so the saved value
                    // is read back into the form.
                    Assert.Matches("<input id=\"[^\"]*rblTimesheetMode_1\" type=\"radio\" name=\"[^\"]*\" value=\"Digest\" checked=\"checked\"", site.Get(SettingsPage));
                }
                finally { Scalar("DELETE FROM dbo.ZALREVIA_ApprovalEmailPreference WHERE UserId = @u", "@u", AdminId); }
            }
        }

        /// <summary>
        /// Same role-select lookup and change postback as the role test; role is posted as the
        /// select's new value.
        /// </summary>
        private static void SetRole(SiteClient site, int userId, string role)
        {
            site.Get("/Settings/UserPermissions.aspx");
            var select = Regex.Match(site.Html, "value=\"" + userId + "\"[^>]*/>\\s*<input[^>]*/>\\s*<select name=\"([^\"]+)\"");
            Assert.True(select.Success, "role list of user " + userId);
            site.PostBack(null, new Dictionary<string, string> { { select.Groups[1].Value, role } }, select.Groups[1].Value);
        }

        [Fact]
        public void ARemovedUserIsMailedListedAsRemovedAndReactivated()
        {
            using (var site = Admin())
            {
                string email = NewEmail("leaver");
                try
                {
                    int id = AddFirmUser(site, email);
                    DateTime asked = DateTime.UtcNow;
                    SetRole(site, id, "Removed");
                    Assert.Equal("Removed", Convert.ToString(Scalar("SELECT Role FROM dbo.ZALREVIA_User WHERE user_id = @id", "@id", id)));
                    SiteClient.WaitForMail(email, asked);
                    string removed = site.Get(SettingsPage);
                    // Searches only from the removed-users table onward, so the id must appear in
                    // that section and not just anywhere on the page.
                    Assert.Contains("data-id='" + id + "'", removed.Substring(removed.IndexOf("removedUsersTable")));
                    // A reason of only a space must be refused.
                    Assert.Contains("Please enter a reason.", PageMethod(site, SettingsPage, "ReactivateUser", "{\"userId\":" + id + ",\"reason\":\" \"}"));
                    Assert.Contains("User marked as active successfully.", PageMethod(site, SettingsPage, "ReactivateUser", "{\"userId\":" + id + ",\"reason\":\"Rehired\"}"));
                    // Reactivation puts the user back on the User role.
                    Assert.Equal("User", Convert.ToString(Scalar("SELECT Role FROM dbo.ZALREVIA_User WHERE user_id = @id", "@id", id)));
                }
                finally { RemoveUser(email); }
            }
        }

        // A long reason reactivates the user and is audited under the one action.
        [Fact]
        public void ALongReactivationReasonIsAuditedUnderOneAction()
        {
            using (var site = Admin())
            {
                string email = NewEmail("rehire");
                // A reason of 120 characters ("Rehired ", 100 letters and 12 hex digits); the hex
                // digits make it unique enough to find in the audit log.
                string reason = "Rehired " + new string('r', 100) + Guid.NewGuid().ToString("N").Substring(0, 12);
                try
                {
                    int id = AddFirmUser(site, email);
                    SetRole(site, id, "Removed");
                    site.Get(SettingsPage);
                    Assert.Contains("User marked as active successfully.", PageMethod(site, SettingsPage, "ReactivateUser", "{\"userId\":" + id + ",\"reason\":\"" + reason + "\"}"));
                    string log = site.Get("/Settings/AuditLogViewer.aspx");
                    Assert.Contains(reason, log);
                    // Reactivation must appear as a selectable action type in the audit filter.
                    Assert.Contains("<option value=\"Reactivate\">", log);
                }
                finally { RemoveUser(email); }
            }
        }

        [Fact]
        public void ToolkitUsersAreListedAndARoleChangeIsAuditedAndMailed()
        {
            using (var site = Admin())
            {
                site.Get(SettingsPage);
                // Returns the toolkit users as JSON, which must include a seeded user name.
                string data = PageMethod(site, SettingsPage, "GetToolkitTabData");
                Assert.Contains("dokafor", data);
                // [^}]* keeps the id and the user name inside the same JSON object.
                var luis = Regex.Match(data, "\"UserId\":(\\d+)[^}]*\"UserName\":\"lferreira\"");
                Assert.True(luis.Success, data);
                string body = "{\"userId\":" + luis.Groups[1].Value + ",\"userName\":\"lferreira\",\"newRole\":\"{0}\"}";
                // A role outside the allowed set must be refused.
                Assert.Contains("That role is not valid.", PageMethod(site, SettingsPage, "UpdateToolkitUserRole", body.Replace("{0}", "Owner")));
                DateTime asked = DateTime.UtcNow;
                Assert.Contains("Role updated successfully.", PageMethod(site, SettingsPage, "UpdateToolkitUserRole", body.Replace("{0}", "Viewer")));
                SiteClient.WaitForMail("luis.ferreira@elredor.example", asked);
                // The change must leave an audit row for the toolkit user with the new role as
                // NewValue.
                Assert.True(Count("SELECT COUNT(*) FROM dbo.AuditLog WHERE TableName = N'ToolkitUser' AND RecordId = @id AND NewValue = N'Viewer'", "@id", Convert.ToInt32(luis.Groups[1].Value)) > 0);
                // Sets Editor at the end, so every run leaves this user on the same role.
                PageMethod(site, SettingsPage, "UpdateToolkitUserRole", body.Replace("{0}", "Editor"));
            }
        }

        [Fact]
        public void AMenuItemIsAddedOnlyWithATitleAndListed()
        {
            using (var site = Admin())
            {
                string id = "mnuTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
                try
                {
                    site.Get("/Settings/MenuRoleManager.aspx");
                    var fields = new Dictionary<string, string> { { "txtMenuId", id }, { "ddlParentMenu", "grpSettings" }, { "txtMenuUrl", "/Settings/AuditLogViewer.aspx?menu=" + id }, { "txtSortOrder", "99" } };
                    // Posted without a title first, which must be refused.
                    site.PostBack("btnSaveMenu", fields);
                    Assert.Contains("Menu Id and Menu Title are required.", site.Html);
                    fields["txtMenuTitle"] = "Audit " + id;
                    site.PostBack("btnSaveMenu", fields);
                    Assert.Contains("Menu item saved successfully.", site.Html);
                    Assert.Contains("Audit " + id, site.Get("/Settings/MenuRoleManager.aspx"));
                    // The parent chosen in the form must be stored with the item.
                    Assert.Equal("grpSettings", Convert.ToString(Scalar("SELECT ParentMenuId FROM dbo.SidebarMenu WHERE MenuId = @m", "@m", id)));
                }
                finally { Scalar("DELETE FROM dbo.SidebarMenuRoleAccess WHERE MenuId = @m; DELETE FROM dbo.SidebarMenu WHERE MenuId = @m", "@m", id); }
            }
        }

        [Fact]
        public void AMenuItemIsRenamedAndItsRolesDecideWhoSeesIt()
        {
            using (var site = Admin())
            {
                string id = "mnuTest" + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Seeds an active item under the settings group that requires a permission, so
                // only roles given access should see it.
                Scalar("INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (@m, N'grpSettings', @t, @u, N'fa fa-history', 99, 1, 0, 1)",
                    "@m", id, "@t", "Old " + id, "@u", "/Settings/AuditLogViewer.aspx?menu=" + id);
                try
                {
                    site.Get("/Settings/MenuRoleManager.aspx");
                    // The edit link is found after the cell holding the item's id.
                    site.PostBack(null, null, Target(site, "lnkEditMenu", "<td>" + id + "</td>"));
                    site.PostBack("btnSaveMenu", new Dictionary<string, string> { { "txtMenuTitle", "Ledger " + id } });
                    Assert.Equal("Ledger " + id, Convert.ToString(Scalar("SELECT MenuTitle FROM dbo.SidebarMenu WHERE MenuId = @m", "@m", id)));
                    // Choosing the item in the assign dropdown posts back and renders its role
                    // checkboxes.
                    site.PostBack(null, new Dictionary<string, string> { { "ddlAssignMenu", id } }, "ddlAssignMenu");
                    // Captures the checkbox list entry name for the Accountant role.
                    var accountant = Regex.Match(site.Html, "name=\"([^\"]*cblRoles\\$\\d+)\" value=\"Accountant\"");
                    Assert.True(accountant.Success, "Accountant role box");
                    site.PostBack("btnSaveRoleAccess", new Dictionary<string, string> { { accountant.Groups[1].Value, "Accountant" } });
                    Assert.Contains("Role access updated successfully.", site.Html);
                    // A separate session for a seeded accountant must see the renamed item on the
                    // dashboard, which shows the role access reaches the sidebar.
                    using (var alan = new SiteClient())
                    {
                        alan.SignIn("alan.accountant@contoso-staff.example");
                        Assert.Contains("Ledger " + id, alan.Get("/Dashboard/UserDashboard.aspx"));
                    }
                }
                finally { Scalar("DELETE FROM dbo.SidebarMenuRoleAccess WHERE MenuId = @m; DELETE FROM dbo.SidebarMenu WHERE MenuId = @m", "@m", id); }
            }
        }

        [Fact]
        public void TheErrorLogIsFilteredByUserAndText()
        {
            using (var site = Admin())
            {
                string user = "filter." + Guid.NewGuid().ToString("N").Substring(0, 6), text = "Timeout " + user;
                // Two errors for the same unique user that differ only in their message.
                Scalar("INSERT INTO dbo.ZALREVIA_ErrorLog (ErrorDate, ErrorMessage, StackTrace, UserName) VALUES (GETDATE(), @m, N'at Test', @u); INSERT INTO dbo.ZALREVIA_ErrorLog (ErrorDate, ErrorMessage, StackTrace, UserName) VALUES (GETDATE(), @m2, N'at Test', @u)",
                    "@m", text, "@m2", "Deadlock " + user, "@u", user);
                try
                {
                    site.Get("/Settings/ErrorLogViewer.aspx");
                    // Filtering by the user and by "Timeout" must keep one entry and drop the
                    // other.
                    site.PostBack("btnApplyFilters", new Dictionary<string, string> { { "lstUsers", user }, { "txtSearch", "Timeout" } });
                    Assert.Contains(text, site.Html);
                    Assert.DoesNotContain("Deadlock " + user, site.Html);
                }
                finally { Scalar("DELETE FROM dbo.ZALREVIA_ErrorLog WHERE UserName = @u", "@u", user); }
            }
        }

        [Fact]
        public void TheAuditLogIsFilteredByTableFieldActionAndText()
        {
            using (var site = Admin())
            {
                string table = "Test" + Guid.NewGuid().ToString("N").Substring(0, 6);
                // Two audit rows that differ only in record id and new value, under a table name
                // unique to this run.
                Scalar("INSERT INTO dbo.AuditLog (TableName, RecordId, FieldName, OldValue, NewValue, ActionType, ActionBy, ActionTime) VALUES (@t, 7, N'Role', N'User', N'Manager', N'Edit', N'1', GETDATE()); INSERT INTO dbo.AuditLog (TableName, RecordId, FieldName, OldValue, NewValue, ActionType, ActionBy, ActionTime) VALUES (@t, 8, N'Role', N'User', N'Accountant', N'Edit', N'1', GETDATE())", "@t", table);
                try
                {
                    site.Get("/Settings/AuditLogViewer.aspx");
                    site.PostBack("btnApplyFilters", new Dictionary<string, string> { { "lstTableNames", table }, { "lstFieldNames", "Role" }, { "lstActionTypes", "Edit" }, { "lstActionBy", "1" }, { "txtSearch", "Accountant" } });
                    Assert.Contains(table, site.Html);
                    Assert.Contains("Accountant", site.Html);
                    // Looks for the value as cell text, so other uses of the word on the page do
                    // not count.
                    Assert.DoesNotContain(">Manager<", site.Html);
                }
                finally { Scalar("DELETE FROM dbo.AuditLog WHERE TableName = @t", "@t", table); }
            }
        }

        [Fact]
        public void AQueuedMailFollowsTheRecipientsDeliverySetting()
        {
            using (var site = Admin())
            {
                // Looks up the payment-waiting notification by its key, so the check and the
                // cleanup use its id.
                int type = Count("SELECT NotificationTypeId FROM dbo.ZALREVIA_EmailNotificationType WHERE NotificationKey = N'WaitingForPaymentProjectNotification'");
                string client = "Digest Client " + Guid.NewGuid().ToString("N").Substring(0, 8);
                int project = 0;
                try
                {
                    site.Get("/ManageEmailNotifications.aspx");
                    // Sets the admin's delivery for that notification to a daily digest at 16:45
                    // before the mail is triggered.
                    site.PostBack(null, null, Target(site, "btnEditDelivery", "A project waits for payment", "gvEmailNotifications"));
                    site.PostBack("btnSaveDeliveryMode", new Dictionary<string, string> { { "ddlDeliveryMode", "DailyDigest" }, { "txtDeliveryTime", "16:45" } });
                    Assert.Equal("DailyDigest", Convert.ToString(Setting("DeliveryMode", type)));
                    // A unique client name puts a marker in the mail body, so the queued row can
                    // be found by LIKE.
                    project = Count("INSERT INTO dbo.Zalrevia_ProjectMaster (ProjectName, Client, Entity, ProjectLeadID, ProjectLead) VALUES (N'2025 Tax', @c, N'Self', 2, N'Mary Manager'); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@c", client);
                    int service = Count("INSERT INTO dbo.Zalrevia_ProjectService (ProjectID, TaskCategory, DeadlineDate, Status) VALUES (@p, N'Tax Compliance', '2027-04-15', N'Active'); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@p", project);
                    site.Get("/Project/ReadyforEfile.aspx");
                    // Approving the service on the ready-for-e-file page with its hidden ids is
                    // the action expected to queue the notification to the admin.
                    site.PostBack("btn_approved", new Dictionary<string, string> { { "hiddenCommandArgument", "Tax Compliance" }, { "hdnId", service.ToString() }, { "hdnProjectId", project.ToString() } });
                    Assert.Contains("Status marked successfully.", site.Html);
                    const string Queued = "SELECT {0} FROM dbo.ZALREVIA_EmailNotificationQueue WHERE ToEmail = @t AND EmailBody LIKE @c";
                    // The queued row must carry the recipient's delivery mode and time rather than
                    // being sent at once.
                    Assert.Equal("DailyDigest", Convert.ToString(Scalar(string.Format(Queued, "DeliveryMode"), "@t", SiteClient.AdminEmail, "@c", "%" + client + "%")));
                    Assert.Equal(new TimeSpan(16, 45, 0), (TimeSpan)Scalar(string.Format(Queued, "ScheduledSendOn"), "@t", SiteClient.AdminEmail, "@c", "%" + client + "%"));
                }
                finally
                {
                    // Deleting the setting row returns the admin to the default delivery; project
                    // rows are removed services first, and a project id of 0 matches nothing.
                    Scalar("DELETE FROM dbo.ZALREVIA_EmailNotificationSetting WHERE UserId = @u AND NotificationTypeId = @t", "@u", AdminId, "@t", type);
                    Scalar("DELETE FROM dbo.Zalrevia_ProjectService WHERE ProjectID = @p; DELETE FROM dbo.Zalrevia_ProjectMaster WHERE Project_id = @p", "@p", project);
                }
            }
        }
    }
}
