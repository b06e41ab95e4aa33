/*
 * Exercises the project, service, tier, task, subtask, comment, feedback and report pages of the
 * running site, mostly as the admin with the admin console on. Post stands in for
 * SiteClient.PostBack: it rebuilds the form from the current HTML, drops every submit button, adds
 * the pressed button or event target, and writes the body itself, then updates Url, Html and Bytes
 * from the response. NewProject and NewTask create the rows the tests act on and find them again
 * by a random internal deadline or by the highest assignment ID. Mails counts queued notices
 * against the database clock read by DbNow.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using static ElreDor.Tests.SiteClient;

namespace ElreDor.Tests
{
    /// <summary>
    /// The project and task jobs done through their pages on the running site, signed in as the seeded
    /// admin with the admin console on; results are read from the page and the database.
    /// </summary>
    public class ProjectsTasksTests
    {
        /// <summary>
        /// Picks the random internal deadline that lets NewProject find the project it has just
        /// saved.
        /// </summary>
        private static readonly Random Rng = new Random();

        // ---------------------------------------------------------------- helpers

        private static int Count(string sql, params object[] nameValues) => Convert.ToInt32(Scalar(sql, nameValues));

        /// <summary>Signs in as the admin and turns the admin console on (the admin signs in as Manager).</summary>
        internal static SiteClient Admin()
        {
            var site = new SiteClient();
            // Signs in with SiteClient's default account, then loads a page that renders the
            // master layout with the console link.
            site.SignIn();
            site.Get("/Task/TaskFeedback.aspx");
            // The link reads Exit Admin Console only while the console is on, so the toggle is
            // posted as the event target only when that text is missing.
            if (!site.Html.Contains("Exit Admin Console"))
                Post(site, null, null, "ctl00$lnkAdminConsole");
            return site;
        }

        /// <summary>The naming prefix ("ctl00$MainContent$Repeater1$ctl02") of the repeater item whose control holds the value.</summary>
        private static string Item(SiteClient site, string controlId, string value)
        {
            // Finds an element named prefix$controlId whose value attribute equals the value, with
            // the name written first, and captures the prefix. For a hidden field
            // ctl00$MainContent$Repeater1$ctl02$hdnTaskID holding 42, it returns
            // ctl00$MainContent$Repeater1$ctl02.
            var m = Regex.Match(site.Html, "name=\"([^\"]+)\\$" + controlId + "\"[^>]*value=\"" + Regex.Escape(value) + "\"");
            // Tries again with the value attribute before the name, since the markup may render
            // the two in either order.
            if (!m.Success) m = Regex.Match(site.Html, "value=\"" + Regex.Escape(value) + "\"[^>]*name=\"([^\"]+)\\$" + controlId + "\"");
            Assert.True(m.Success, controlId + "=" + value + " not on the page");
            return m.Groups[1].Value;
        }

        /// <summary>The naming prefix of the repeater item whose rendered row shows the text as an element's whole content.</summary>
        private static string ItemWithText(SiteClient site, string controlId, string text)
        {
            // Locates the first element whose whole text is the label, then takes the last control
            // with the id that appears before it. The control must render ahead of its label in
            // the row, as a service checkbox does before the service name.
            int at = site.Html.IndexOf(">" + text + "<", StringComparison.Ordinal);
            Assert.True(at >= 0, text + " not on " + site.Url);
            var before = Regex.Matches(site.Html.Substring(0, at), "name=\"([^\"]+)\\$" + controlId + "\"");
            // The last match before the label belongs to the label's own row; at least one such
            // control must exist, or the index is out of range.
            return before[before.Count - 1].Groups[1].Value;
        }

        /// <summary>
        /// SiteClient.PostBack as a browser posts: the form encoded by HttpUtility (FormUrlEncodedContent refuses a field
        /// longer than 65,519 characters, and the ViewState of the project and task lists grows past that), and a checked
        /// box without a value attribute sent as "on" (an empty value reads as unchecked), every chosen item of a
        /// multiple list sent (a value with line breaks posts one item per line).
        /// </summary>
        private static string Post(SiteClient site, string button, IDictionary<string, string> values = null, string eventTarget = null)
        {
            // Starts from the fields of the page now loaded, so every post carries its ViewState
            // and the values the server last rendered.
            var fields = SiteClient.FormFields(site.Html);
            // A checked box with no value attribute is sent as on, as a browser would send it; an
            // empty value would read as unchecked.
            foreach (Match box in Regex.Matches(site.Html, "<input[^>]*type=\"checkbox\"[^>]*checked=\"checked\"[^>]*>"))
                if (!box.Value.Contains(" value=\""))
                    fields[HttpUtility.HtmlDecode(Regex.Match(box.Value, "name=\"([^\"]+)\"").Groups[1].Value)] = "on";
            // Drops every submit, button and image input, because WebForms raises the click of any
            // button whose name arrives; only the button the caller names may be sent.
            foreach (Match submit in Regex.Matches(site.Html, "<input[^>]*type=\"(?:submit|button|image)\"[^>]*>"))
                fields.Remove(HttpUtility.HtmlDecode(Regex.Match(submit.Value, "name=\"([^\"]+)\"").Groups[1].Value));
            // Two patterns cover multiple lists, with multiple= either before or after name=. Only
            // one pair of groups is filled, so joining groups 1 with 3 and 2 with 4 yields the
            // list that matched. Selected options must carry selected before value, and their
            // values are joined with line breaks.
            foreach (Match list in Regex.Matches(site.Html, "<select[^>]*multiple=\"multiple\"[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>|<select[^>]*name=\"([^\"]+)\"[^>]*multiple=\"multiple\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
                fields[HttpUtility.HtmlDecode(list.Groups[1].Value + list.Groups[3].Value)] = string.Join("\n",
                    Regex.Matches(list.Groups[2].Value + list.Groups[4].Value, "<option[^>]*selected=\"selected\"[^>]*value=\"([^\"]*)\"").Cast<Match>().Select(o => HttpUtility.HtmlDecode(o.Groups[1].Value)));
            // Sends the pressed button under its full name. WebForms checks only that the name is
            // present, so posting the id as its value is enough.
            if (button != null) fields[site.FindName(button)] = button;
            // For a LinkButton, a list with automatic postback or a clickable label, the control's
            // full name goes in __EVENTTARGET instead.
            if (eventTarget != null) fields["__EVENTTARGET"] = site.FindName(eventTarget);
            // Caller values are applied last and override the page's own; FindName turns a short
            // id into the field's full name.
            if (values != null)
                foreach (var pair in values) fields[site.FindName(pair.Key)] = pair.Value;
            var form = Regex.Match(site.Html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            // Posts to the form's action resolved against the current URL, or to the current URL
            // itself when the page has no form action.
            var url = new Uri(new Uri(site.Url), form.Success ? HttpUtility.HtmlDecode(form.Groups[1].Value) : site.Url);
            // Each line of a value becomes its own pair under the same name, so a multiple list
            // holding Open and Pending sends its name twice. Keys and values are URL-encoded,
            // which turns $ into %24.
            string body = string.Join("&", fields.SelectMany(f => f.Value.Split('\n').Select(v => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(v))));
            var response = Http(site).PostAsync(url, new StringContent(body, Encoding.UTF8, "application/x-www-form-urlencoded")).Result;
            // RequestMessage.RequestUri gives the address after any redirect the client followed;
            // the tests check it to see where a save or action leads.
            site.Url = response.RequestMessage.RequestUri.ToString();
            site.Html = response.Content.ReadAsStringAsync().Result;
            // Keeps the raw bytes as well, for responses such as an exported spreadsheet.
            site.Bytes = response.Content.ReadAsByteArrayAsync().Result;
            return site.Html;
        }

        /// <summary>Calls a [WebMethod] of the current page as its script does (JSON in, JSON out).</summary>
        private static string PageMethod(SiteClient site, string method, string json)
        {
            // Cuts off any query string and any .aspx, then appends .aspx and the method name.
            // Both /Project/UserProjects.aspx?x=1 and /Project/UserProjects become
            // /Project/UserProjects.aspx/ followed by the method.
            string url = site.Url.Split('?')[0].Replace(".aspx", "") + ".aspx/" + method;
            // Posts the JSON text as the page's script would and returns the reply unparsed;
            // callers match substrings in it.
            return Http(site).PostAsync(url, new StringContent(json, Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Fills CreateProject for client 2 (Bluebird) and saves; returns the new Project_id.</summary>
        internal static int NewProject(SiteClient site, string entity = "Self", string lead = "2", string coLead = "3", params string[] services)
        {
            // With no services named, the project gets Tax Compliance alone.
            if (services.Length == 0) services = new[] { "Tax Compliance" };
            site.Get("/Project/CreateProject.aspx");
            // Choosing the client posts back first, because the entity list is filled only for the
            // chosen client.
            Post(site, null, new Dictionary<string, string> { { "ddlClient", "2" } }, "ddlClient");
            // An entity named All for followed by a parent's name appears only after parent entity
            // 1000001 is chosen, which takes a second postback.
            if (entity.StartsWith("All for"))
                Post(site, null, new Dictionary<string, string> { { "ddlEntity", "1000001" } }, "ddlEntity");
            // A random day up to 20,000 days after a fixed base day, formatted as the date boxes
            // expect. It is the key the final query uses to find this project, so two projects in
            // one run are unlikely to share it.
            string internalDeadline = new DateTime(2030, 1, 1).AddDays(Rng.Next(0, 20000)).ToString("MM-dd-yyyy");
            // The entity's id is read from the option whose whole text equals the entity argument;
            // with no such option, an empty id is posted.
            var fields = new Dictionary<string, string>
            {
                { "ddProjectName", "2" }, { "ddlEntity", Regex.Match(site.Html, "<option[^>]*value=\"(\\d+)\">" + Regex.Escape(entity) + "</option>").Groups[1].Value },
                { "ddlLocation", "1" }, { "ddlProjectLead", lead }, { "ddlProjectCoLead", coLead },
                { "txtLeadDeadline", "12-20-2026" }, { "txtcoLeadDeadline", "12-22-2026" }, { "txtInternalDeadline", internalDeadline },
                { "ddlFederalTaxReturn", "1065" }
            };
            // Ticks each service and gives it a deadline, both under the naming prefix of the row
            // that shows that service's name.
            foreach (string service in services)
            {
                string item = ItemWithText(site, "chkService", service);
                fields[item + "$chkService"] = "on";
                fields[item + "$txtServiceDate"] = "01-31-2027";
            }
            Post(site, "btnSave", fields);
            // A successful save redirects to the project list; staying on the form means the save
            // was refused.
            Assert.Contains("/Project/Projects", site.Url);
            // MIN is taken because choosing All also creates copies for other entities with the
            // same internal deadline, and the lowest id is the project saved first.
            return Convert.ToInt32(Scalar("SELECT MIN(Project_id) FROM Zalrevia_ProjectMaster WHERE InternalDeadline = @d",
                "@d", DateTime.ParseExact(internalDeadline, "MM-dd-yyyy", null)));
        }

        /// <summary>
        /// Id of the project's service row for the category; ManageTierUrl and the service actions
        /// post this id.
        /// </summary>
        private static int ServiceId(int projectId, string service = "Tax Compliance") =>
            Convert.ToInt32(Scalar("SELECT Id FROM Zalrevia_ProjectService WHERE ProjectID = @p AND TaskCategory = @c", "@p", projectId, "@c", service));

        /// <summary>
        /// HttpUtility.UrlEncode writes a space as +, so Tax Compliance travels as Tax+Compliance.
        /// </summary>
        private static string ManageTierUrl(int projectId, string service = "Tax Compliance") =>
            "/Project/ManageTier.aspx?projectid=" + projectId + "&service=" + HttpUtility.UrlEncode(service) + "&ServiceId=" + ServiceId(projectId, service);

        /// <summary>Adds a task row on ManageTier; returns the new assignment ID.</summary>
        internal static long NewTask(SiteClient site, int projectId, string userId = "3", string deadline = "02/01/2027", string taskId = "1001")
        {
            // Loads the tier page of the project's Tax Compliance row, adds an empty row, then
            // inserts the task with the hidden fields the row's script would fill.
            site.Get(ManageTierUrl(projectId));
            Post(site, "btnAddNewRow");
            Post(site, "btnInsertTask", new Dictionary<string, string>
                { { "hdnTaskId", taskId }, { "hdnTaskText", "Prepare federal income tax return" }, { "hdnUserId", userId }, { "hdnDeadline", deadline } });
            // The project's highest assignment ID is the row just inserted, provided no other row
            // is added to the project in the meantime.
            return Convert.ToInt64(Scalar("SELECT MAX(ID) FROM Zalrevia_TaskAssignment WHERE ProjectID = @p", "@p", projectId));
        }

        /// <summary>
        /// Counts queued notices to the address created at or after five seconds before the given
        /// time, so a notice stamped just before that time still counts.
        /// </summary>
        private static int Mails(string to, DateTime after) =>
            Count("SELECT COUNT(*) FROM ZALREVIA_EmailNotificationQueue WHERE ToEmail = @t AND CreatedOn >= @a", "@t", to, "@a", after.AddSeconds(-5));

        /// <summary>
        /// Reads the database server's clock, so Mails compares CreatedOn with that clock and never
        /// with the test machine's clock.
        /// </summary>
        private static DateTime DbNow() => Convert.ToDateTime(Scalar("SELECT GETDATE()"));

        // ---------------------------------------------------------------- projects

        [Fact]
        public void AllProjectsListsTheSavedProject()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                // The closing quote after the id keeps project 12 from matching a link to project
                // 123.
                Assert.Contains("CreateProject.aspx?projectid=" + id + "'", site.Get("/Project/Projects.aspx"));
            }
        }

        [Fact]
        public void CreatingAProjectSavesItsServicesAndMailsLeadAndCoLead()
        {
            using (var site = Admin())
            {
                site.Get("/Project/CreateProject.aspx");
                // Posts a complete form with no service ticked, which must be refused with the
                // service message.
                Post(site, "btnSave", new Dictionary<string, string> { { "ddProjectName", "2" }, { "ddlClient", "2" }, { "ddlLocation", "1" }, { "ddlProjectLead", "2" }, { "txtLeadDeadline", "12-20-2026" } });
                Assert.Contains("Please select at least one service to continue.", site.Html);

                // Taken from the database clock before saving, so only notices queued by this save
                // are counted.
                DateTime before = DbNow();
                int id = NewProject(site, services: new[] { "Tax Compliance", "Bookkeeping" });
                Assert.Equal(2, Count("SELECT COUNT(*) FROM Zalrevia_ProjectService WHERE ProjectID = @p AND Status = 'Active'", "@p", id));
                // Notices must be queued for the lead, user 2, and the co-lead, user 3, which are
                // NewProject's defaults.
                Assert.True(Mails("mary.manager@contoso-staff.example", before) > 0);
                Assert.True(Mails("uma.user@contoso-staff.example", before) > 0);
            }
        }

        [Fact]
        public void EditingAProjectLoadsItsFieldsServicesAndTiers()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                site.Get("/Project/CreateProject.aspx?projectid=" + id);
                // Adds a tier row, picks user 5 in its list through the list's own postback, then
                // saves.
                Post(site, "btnAddTier");
                // FindName gives the tier list's full name, used both as the posted field and as
                // the event target.
                string tier = site.FindName("ddlUser");
                Post(site, null, new Dictionary<string, string> { { tier, "5" } }, tier);
                Post(site, "btnSave");
                string html = site.Get("/Project/CreateProject.aspx?projectid=" + id);
                Assert.Contains("value=\"12-20-2026\"", html);
                // The saved Tax Compliance checkbox must render checked in the cell before its
                // label.
                Assert.Matches("checked=\"checked\"[^>]*/>\\s*</td>\\s*<td><span[^>]*>Tax Compliance", html);
                Assert.Contains("Tier 1:", html);
                Assert.Matches("selected=\"selected\" value=\"5\"", html);
            }
        }

        [Fact]
        public void SavingServicesKeepsTheirDeadlinesAndAddsNewOnes()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                site.Get("/Project/CreateProject.aspx?projectid=" + id);
                string tax = ItemWithText(site, "chkService", "Tax Compliance"), advisory = ItemWithText(site, "chkService", "Advisory Services");
                // In one save, changes the existing service's deadline and ticks a second service
                // with its own deadline.
                Post(site, "btnSave", new Dictionary<string, string>
                    { { tax + "$txtServiceDate", "03-15-2027" }, { advisory + "$chkService", "on" }, { advisory + "$txtServiceDate", "05-31-2027" } });
                Assert.Equal(new DateTime(2027, 3, 15), Convert.ToDateTime(Scalar("SELECT DeadlineDate FROM Zalrevia_ProjectService WHERE ProjectID = @p AND TaskCategory = 'Tax Compliance'", "@p", id)));
                Assert.Equal(new DateTime(2027, 5, 31), Convert.ToDateTime(Scalar("SELECT DeadlineDate FROM Zalrevia_ProjectService WHERE ProjectID = @p AND TaskCategory = 'Advisory Services'", "@p", id)));
            }
        }

        // On edit, the page's script enables a service's disabled deadline box when its checkbox is ticked.
        [Fact]
        public void TickingAServiceOnEditEnablesItsDeadlineBox()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                string html = site.Get("/Project/CreateProject.aspx?projectid=" + id);
                // Looks for a disabled attribute in the markup from the unticked service's
                // deadline box onward.
                Assert.Contains("disabled=\"disabled\"", html.Substring(html.IndexOf(ItemWithText(site, "chkService", "Advisory Services") + "$txtServiceDate")));
                // The page script must set a deadline box's disabled state to the opposite of its
                // checkbox whenever a checkbox in the services table changes.
                Assert.Matches("\\$\\('#servicesTable'\\)\\.on\\('change', 'input\\[type=checkbox\\]'[^<]*\\.prop\\('disabled', !this\\.checked\\)", html);
            }
        }

        [Fact]
        public void CopiesGoToAllEntitiesOrToTheChildrenOfOne()
        {
            using (var site = Admin())
            {
                // One copy per entity that has no project of that name yet.
                const string Missing = "SELECT COUNT(*) FROM Zalrevia_Entity e WHERE {0} AND NOT EXISTS (SELECT 1 FROM Zalrevia_ProjectMaster p WHERE p.EntityID = e.EntityID AND p.ProjectName = '2025 Tax')";
                // Later projects that share the internal deadline of project @p are the copies
                // made when it was saved.
                const string Copies = "SELECT COUNT(*) FROM Zalrevia_ProjectMaster WHERE Project_id > @p AND InternalDeadline = (SELECT InternalDeadline FROM Zalrevia_ProjectMaster WHERE Project_id = @p)";
                int missing = Count(string.Format(Missing, "e.ClientID = 2"));
                int all = NewProject(site, entity: "All");
                // Choosing All must create as many copies as there were entities without the
                // project, after which none is missing.
                Assert.Equal(missing, Count(Copies, "@p", all));
                Assert.Equal(0, Count(string.Format(Missing, "e.ClientID = 2")));
                int children = NewProject(site, entity: "All for Bluebird Properties LP");
                // The children of entity 1000001 already got copies from the All save, so this
                // save leaves none missing and creates no copies.
                Assert.Equal(0, Count(string.Format(Missing, "e.ParentEntityID = 1000001")));
                Assert.Equal(0, Count(Copies, "@p", children));
            }
        }

        [Fact]
        public void ClientAndEntityChoicesFillTheEntityList()
        {
            using (var site = Admin())
            {
                site.Get("/Project/CreateProject.aspx");
                // Each choice posts back through its own list to refill the entity list.
                Post(site, null, new Dictionary<string, string> { { "ddlClient", "2" } }, "ddlClient");
                Assert.Contains(">Bluebird Properties LP</option>", site.Html);
                Assert.Contains(">Self</option>", site.Html);
                Post(site, null, new Dictionary<string, string> { { "ddlEntity", "1000001" } }, "ddlEntity");
                Assert.Contains(">All for Bluebird Properties LP</option>", site.Html);
                Assert.Contains(">Bluebird Oakland Unit 4 LLC</option>", site.Html);
            }
        }

        [Fact]
        public void TiersAreAddedPickedAndRemoved()
        {
            using (var site = Admin())
            {
                site.Get("/Project/CreateProject.aspx");
                Post(site, "btnAddTier");
                Post(site, "btnAddTier");
                Assert.Contains("Tier 2:", site.Html);
                // ctl01 is the second item of the tier repeater, so this removes Tier 2.
                Post(site, "ctl00$MainContent$TierRepeater$ctl01$btnRemoveTier");
                Assert.Contains("Tier 1:", site.Html);
                Assert.DoesNotContain("Tier 2:", site.Html);
                // With Tier 1 removed, the next tier added takes its free label, not Tier 2 again.
                Post(site, "btnAddTier");
                // ctl00 is the first item, so this removes Tier 1 and leaves only the tier added
                // just before.
                Post(site, "ctl00$MainContent$TierRepeater$ctl00$btnRemoveTier");
                Post(site, "btnAddTier");
                Assert.Contains("Tier 1:", site.Html);
                Assert.Contains("Tier 2:", site.Html);
            }
        }

        [Fact]
        public void CancelClearsTheForm()
        {
            using (var site = Admin())
            {
                site.Get("/Project/CreateProject.aspx");
                Post(site, "btnAddTier");
                // Button1 is pressed with a client and a deadline filled in; both must be cleared,
                // along with the added tier.
                Post(site, "Button1", new Dictionary<string, string> { { "ddlClient", "2" }, { "txtLeadDeadline", "12-20-2026" } });
                Assert.Contains("Fields have been cleared successfully!", site.Html);
                Assert.DoesNotContain("value=\"12-20-2026\"", site.Html);
                Assert.DoesNotContain("Tier 1:", site.Html);
            }
        }

        [Fact]
        public void MyProjectsShowsOneRowPerService()
        {
            using (var site = Admin())
            {
                int id = NewProject(site, services: new[] { "Tax Compliance", "Bookkeeping" });
                string html = site.Get("/Project/UserProjects.aspx");
                // There is one row per service, so two services give exactly two rows tagged with
                // the project's id.
                Assert.Equal(2, Regex.Matches(html, "data-project='" + id + "'").Count);
            }
        }

        [Fact]
        public void ColumnLayoutIsKeptPerUser()
        {
            using (var site = Admin())
            {
                site.Get("/Project/UserProjects.aspx");
                string columns = PageMethod(site, "GetUserProjectColumns", "{}");
                Assert.Contains("\"Key\":\"entity\"", columns);
                // Takes the JSON array out of the reply and sets IsVisible of the entity column to
                // false, leaving the other columns unchanged.
                string hidden = Regex.Replace(Regex.Match(columns, "\\[.*\\]").Value, "(\"Key\":\"entity\"[^}]*\"IsVisible\":)true", "$1false");
                Assert.Contains("true", PageMethod(site, "SaveUserProjectColumns", "{\"columns\":" + hidden + "}"));
                Assert.Matches("\"Key\":\"entity\"[^}]*\"IsVisible\":false", PageMethod(site, "GetUserProjectColumns", "{}"));
                // Saves the original layout back, so the admin's column settings are unchanged for
                // later runs.
                PageMethod(site, "SaveUserProjectColumns", "{\"columns\":" + Regex.Match(columns, "\\[.*\\]").Value + "}");
            }
        }

        private static void ServiceAction(SiteClient site, int projectId, string button, string service = "Tax Compliance")
        {
            site.Get("/Project/UserProjects.aspx");
            // Fills the hidden fields that the list's script sets for a row before an action
            // button is pressed: service name, service row id and project id.
            Post(site, button, new Dictionary<string, string>
                { { "hiddenCommandArgument", service }, { "hdnId", ServiceId(projectId, service).ToString() }, { "hdnProjectId", projectId.ToString() } });
        }

        private static string Status(int projectId, string service = "Tax Compliance") =>
            (string)Scalar("SELECT Status FROM Zalrevia_ProjectService WHERE ProjectID = @p AND TaskCategory = @c", "@p", projectId, "@c", service);

        [Fact]
        public void SubstantiallyCompletedMailsTheAccountants()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                DateTime before = DbNow();
                ServiceAction(site, id, "btn_substantially");
                Assert.Contains("substantially completed successfully", site.Html);
                Assert.Equal("Substantially Completed", Status(id));
                // A notice to the accountants' address must have been queued after the action.
                Assert.True(Mails("alan.accountant@contoso-staff.example", before) > 0);
            }
        }

        [Fact]
        public void CompletedMailsTheAdminsAndOpensProjectFeedback()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                DateTime before = DbNow();
                ServiceAction(site, id, "btn_approved");
                // Marking the service completed redirects to the project feedback page.
                Assert.Contains("/Project/ProjectFeedback", site.Url);
                Assert.Equal("Completed", Status(id));
                Assert.True(Mails(SiteClient.AdminEmail, before) > 0);
            }
        }

        [Fact]
        public void PauseSuspendAndReactivateAService()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                // Each action reloads the list and must leave the service in the matching status.
                ServiceAction(site, id, "btn_Pause");
                Assert.Equal("Paused", Status(id));
                ServiceAction(site, id, "btn_Suspend");
                Assert.Equal("Suspended", Status(id));
                ServiceAction(site, id, "btn_Active");
                Assert.Equal("Active", Status(id));
            }
        }

        [Fact]
        public void BulkChangeOfLeadAndCoLead()
        {
            using (var site = Admin())
            {
                int a = NewProject(site), b = NewProject(site);
                site.Get("/Project/UserProjects.aspx");
                // Without hfSelectedIds, the bulk update must be refused.
                Post(site, "btnBulkUpdate", new Dictionary<string, string> { { "ddlProjectLead", "6" } });
                Assert.Contains("Please select at least one project.", site.Html);
                // hfSelectedIds takes project ids separated by commas, as the list's selection
                // script would set it.
                Post(site, "btnBulkUpdate", new Dictionary<string, string>
                    { { "hfSelectedIds", a + "," + b }, { "ddlProjectLead", "6" }, { "txtLeadDeadline", "01/10/2027" }, { "ddlProjectCoLead", "5" }, { "txtcoLeadDeadline", "01/12/2027" } });
                // Both projects must have the new lead, co-lead and lead deadline; the co-lead
                // deadline is not checked.
                Assert.Equal(2, Count("SELECT COUNT(*) FROM Zalrevia_ProjectMaster WHERE Project_id IN (@a, @b) AND ProjectLeadID = 6 AND ProjectCoLeadID = 5 AND LeadDeadline = '2027-01-10'", "@a", a, "@b", b));
            }
        }

        [Fact]
        public void BulkTierUsersAndDeadlines()
        {
            using (var site = Admin())
            {
                int a = NewProject(site), b = NewProject(site);
                site.Get("/Project/UserProjects.aspx");
                Post(site, "btnTierUpdate", new Dictionary<string, string>
                    { { "hfSelectedIds", a + "," + b }, { "ddlTier1User", "3" }, { "txtTier1Deadline", "01/05/2027" }, { "ddlTier2User", "5" }, { "txtTier2Deadline", "01/06/2027" } });
                Assert.Contains("Tier updated successfully.", site.Html);
                // Two projects times two tiers gives four matching tier rows.
                Assert.Equal(4, Count("SELECT COUNT(*) FROM Zalrevia_ProjectTier WHERE ProjectID IN (@a, @b) AND ((TierLevel = 'Tier 1' AND UserId = 3) OR (TierLevel = 'Tier 2' AND UserId = 5))", "@a", a, "@b", b));
            }
        }

        [Fact]
        public void BulkAssignOneTaskMailsTheAssignee()
        {
            using (var site = Admin())
            {
                int a = NewProject(site), b = NewProject(site);
                site.Get("/Project/UserProjects.aspx");
                // The selected projects and the single service, reused for each bind of the bulk
                // task list.
                var pick = new Dictionary<string, string> { { "hfSelectedIds", a + "," + b }, { "hfSelectedServiceSingle", "Tax Compliance" } };
                // Posting BindBulkTaskDropdown as the event target fills the task list for that
                // service.
                Post(site, null, pick, "BindBulkTaskDropdown");
                Assert.Contains(">Review and sign-off</option>", site.Html);
                // With the single-service field blank, the assignment must be refused.
                Post(site, "btnAssignBulkTask", new Dictionary<string, string> { { "hfSelectedIds", a + "," + b }, { "hfSelectedServiceSingle", "" }, { "ddlNewTask", "1003" }, { "ddlTaskUser", "3" }, { "ddlTaskDeadline", "01/20/2027" } });
                Assert.Contains("Please select records from only ONE service.", site.Html);
                DateTime before = DbNow();
                // Binds again before the real assignment. The next post supplies only the task,
                // user and deadline, so the project and service selection must come back in the
                // fields of the page this bind returns.
                Post(site, null, pick, "BindBulkTaskDropdown");
                Post(site, "btnAssignBulkTask", new Dictionary<string, string> { { "ddlNewTask", "1003" }, { "ddlTaskUser", "3" }, { "ddlTaskDeadline", "01/20/2027" } });
                // One assignment of task 1003 to user 3 per selected project.
                Assert.Equal(2, Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ProjectID IN (@a, @b) AND TaskID = 1003 AND UserID = 3", "@a", a, "@b", b));
                Assert.True(Mails("uma.user@contoso-staff.example", before) > 0);
            }
        }

        // ---------------------------------------------------------------- tiers and task rows

        [Fact]
        public void TierPageSavesTasksUsersAndDeadlines()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                // Opens the tier page for the project's Tax Compliance row, with the service name
                // already URL-encoded.
                site.Get("/Project/Tier.aspx?projectid=" + id + "&service=Tax%20Compliance&ServiceId=" + ServiceId(id));
                Post(site, "btnAddTier");
                // Adds one tier and saves task 1002 in it for user 5, with a deadline.
                Post(site, "btnSave", new Dictionary<string, string>
                    { { "lstTask", "1002" }, { "ddlUser", "5" }, { "txtDeadline", "01/25/2027" } });
                Assert.Contains("/Project/UserProjects", site.Url);
                // Exactly one such assignment must be stored, labelled Tier 1.
                Assert.Equal(1, Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ProjectID = @p AND TaskID = 1002 AND UserID = 5 AND TierLevel = 'Tier 1'", "@p", id));
            }
        }

        [Fact]
        public void ManageTierAddsATaskRowAndMailsTheAssignee()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                site.Get(ManageTierUrl(id));
                Assert.Contains("2025 Tax", site.Html);
                DateTime before = DbNow();
                long task = NewTask(site, id, userId: "2");
                Assert.Contains("Task saved successfully", site.Html);
                // The new assignment ID must appear as a value in the rendered rows.
                Assert.Contains("value=\"" + task + "\"", site.Html);
                Assert.True(Mails("mary.manager@contoso-staff.example", before) > 0);
            }
        }

        [Fact]
        public void ManageTierChangesAssigneeAndDeadlineInline()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id);
                // The row's naming prefix comes from its hidden task-id field.
                string row = Item(site, "hdnTaskID", task.ToString());
                // Edit switches the row to its editable template; the update post then fills that
                // template's list and date box.
                Post(site, null, null, row + "$btnEdit");
                Post(site, null, new Dictionary<string, string> { { row + "$ddlUser", "6" }, { row + "$txtDeadline", "02/10/2027" } }, row + "$btnUpdate");
                Assert.Equal(1, Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ID = @t AND UserID = 6 AND Deadline = '2027-02-10'", "@t", task));
            }
        }

        private static void Recurring(SiteClient site, string primaryId, string button, Dictionary<string, string> fields)
        {
            // An empty primary id makes a new recurring row; an assignment id makes that existing
            // row recurring or acts on it.
            fields["hdnTaskPrimaryId"] = primaryId;
            // The recurring submit control is posted as an event target under its full name, not
            // as a pressed button.
            if (button == "btnRecurringSubmit")
                Post(site, null, fields, "ctl00$MainContent$btnRecurringSubmit");
            else
                Post(site, button, fields);
        }

        [Fact]
        public void DeletingAPlainRowWorksButAStartedRecurrenceIsRefused()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long plain = NewTask(site, id);
                // Deletes the plain row through the delete control of the row holding its ID.
                Post(site, null, null, Item(site, "hdnTaskID", plain.ToString()) + "$btnDelete");
                Assert.Contains("Task deleted successfully.", site.Html);
                Assert.Equal(0, Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ID = @t", "@t", plain));

                // A new recurring row, started two months ago
                site.Get(ManageTierUrl(id));
                Post(site, "btnAddNewRow");
                // A monthly recurrence on day 5, starting two months ago and ending in three
                // months, so some occurrences lie in the past.
                Recurring(site, "", "btnRecurringSubmit", new Dictionary<string, string>
                {
                    { "hdnTaskId", "1002" }, { "hdnTaskText", "Prepare state income tax returns" }, { "hdnUserId", "3" }, { "hdnDeadline", "02/05/2027" },
                    { "txtDayMonthly", "5" }, { "startDate", DateTime.Today.AddMonths(-2).ToString("MM/dd/yyyy") }, { "endDate", DateTime.Today.AddMonths(3).ToString("MM/dd/yyyy") }
                });
                Assert.Contains("Recurring task saved successfully", site.Html);
                // The recurring parent is the project's one row with IsRecurring set; its
                // generated occurrences carry IsRecurring 0.
                long parent = Convert.ToInt64(Scalar("SELECT ID FROM Zalrevia_TaskAssignment WHERE ProjectID = @p AND IsRecurring = 1", "@p", id));
                Assert.True(Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ProjectID = @p AND TaskID = 1002 AND IsRecurring = 0", "@p", id) >= 2);
                Post(site, null, null, Item(site, "hdnTaskID", parent.ToString()) + "$btnDelete");
                // Deleting a parent whose occurrences have already begun must be refused.
                Assert.Contains("Cannot delete: Some recurring tasks have already started.", site.Html);
            }
        }

        [Fact]
        public void AnExistingRowMadeRecurringChangedThenDeleted()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id);
                // Starts in two months, so no occurrence has begun, which lets the delete below
                // remove the recurrence entirely.
                string start = DateTime.Today.AddMonths(2).ToString("MM/dd/yyyy"), end = DateTime.Today.AddYears(2).ToString("MM/dd/yyyy");
                Recurring(site, task.ToString(), "btnRecurringSubmit", new Dictionary<string, string>
                    { { "rec", "rdoYearly" }, { "txtDayYearly", "15" }, { "startDate", start }, { "endDate", end } });
                Assert.Equal("Yearly", Scalar("SELECT RecurrenceType FROM Zalrevia_TaskAssignment WHERE ID = @t AND IsRecurring = 1", "@t", task));

                // Button2 saves the edit dialog, whose fields end in 2, switching the recurrence
                // to quarterly on day 10.
                Recurring(site, task.ToString(), "Button2", new Dictionary<string, string>
                    { { "rec2", "rdoQuarterly2" }, { "txtDayQuarterly2", "10" }, { "startDate2", start }, { "endDate2", end } });
                Assert.Contains("Recurring task update successfully", site.Html);
                Assert.Equal("Quarterly", Scalar("SELECT RecurrenceType FROM Zalrevia_TaskAssignment WHERE ID = @t", "@t", task));

                Recurring(site, task.ToString(), "btnDeleteRecurringYes", new Dictionary<string, string>());
                Assert.Contains("Recurring task deleted successfully.", site.Html);
                // No row with this id may remain marked recurring.
                Assert.Equal(0, Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ID = @t AND IsRecurring = 1", "@t", task));
            }
        }

        [Fact]
        public void AStartedRecurrenceIsStoppedNotDeleted()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id);
                // Monthly on day 1 from two months ago, so occurrences have begun; the delete then
                // only stops the recurrence.
                Recurring(site, task.ToString(), "btnRecurringSubmit", new Dictionary<string, string>
                    { { "txtDayMonthly", "1" }, { "startDate", DateTime.Today.AddMonths(-2).ToString("MM/dd/yyyy") }, { "endDate", DateTime.Today.AddMonths(2).ToString("MM/dd/yyyy") } });
                Recurring(site, task.ToString(), "btnDeleteRecurringYes", new Dictionary<string, string>());
                Assert.Contains("Recurring stopped. Existing tasks remain unchanged.", site.Html);
                // Occurrences of task 1001 other than the original row must still exist.
                Assert.True(Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ProjectID = @p AND TaskID = 1001 AND ID <> @t", "@p", id, "@t", task) > 0);
            }
        }

        // ---------------------------------------------------------------- task lists

        [Fact]
        public void TaskDetailFiltersByProjectAndClient()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id);
                site.Get("/TaskDetail.aspx");
                // Applies the filter with btn_submit as the event target, for project name 2 and
                // client 2.
                Post(site, null, new Dictionary<string, string> { { "ddProjectName", "2" }, { "ddlClient", "2" } }, "ctl00$MainContent$btn_submit");
                Assert.Contains("Prepare federal income tax return", site.Html);
                Assert.DoesNotContain(">Test Client<", site.Html);
                // Switching to client 1 must drop the entity cell that belongs to client 2.
                Post(site, null, new Dictionary<string, string> { { "ddProjectName", "2" }, { "ddlClient", "1" } }, "ctl00$MainContent$btn_submit");
                Assert.DoesNotContain("Bluebird Holdings LLC</td>", site.Html);
                Assert.True(task > 0);
            }
        }

        [Fact]
        public void MyTasksListsTheSignedInUsersTasks()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id, userId: "3");
                using (var uma = new SiteClient())
                {
                    uma.SignIn("uma.user@contoso-staff.example");
                    // User 3, the assignee, must see a link to the task's note page.
                    Assert.Contains("AddTaskNote.aspx?TaskID=" + task + "'", uma.Get("/Task/AssignedTasks.aspx"));
                }
                // The admin's own list must not show that link, since the task is assigned to user
                // 3.
                Assert.DoesNotContain("AddTaskNote.aspx?TaskID=" + task + "'", site.Get("/Task/AssignedTasks.aspx"));
            }
        }

        [Fact]
        public void TeamTasksReassignThenRevertWithMails()
        {
            using (var site = Admin())
            {
                // The project lead is user 1 rather than NewProject's default of user 2.
                int id = NewProject(site, lead: "1");
                long task = NewTask(site, id, userId: "3");
                site.Get("/Task/TeamTasks.aspx");
                Assert.Contains("data-id='" + task + "'", site.Html);

                DateTime before = DbNow();
                // Reassigns the task to user 4 with a new deadline; the new assignee must receive
                // a notice.
                Post(site, "btnBulkUpdate", new Dictionary<string, string> { { "hfSelectedIds", task.ToString() }, { "ddlAsignFromUser", "4" }, { "txtassigneeDeadline", "03/03/2027" } });
                Assert.Contains("Assignee updated successfully.", site.Html);
                Assert.Equal(1, Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ID = @t AND UserID = 4 AND Deadline = '2027-03-03'", "@t", task));
                Assert.True(Mails("hana.hr@contoso-staff.example", before) > 0);

                before = DbNow();
                // Reverting through the BulkRevertTask event target must give the task back to
                // user 3 and notify that user.
                Post(site, null, new Dictionary<string, string> { { "hfSelectedIds", task.ToString() } }, "BulkRevertTask");
                Assert.Contains("Tasks reverted successfully.", site.Html);
                Assert.Equal(1, Count("SELECT COUNT(*) FROM Zalrevia_TaskAssignment WHERE ID = @t AND UserID = 3", "@t", task));
                Assert.True(Mails("uma.user@contoso-staff.example", before) > 0);
            }
        }

        [Fact]
        public void TaskMonitorShowsAllTasks()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id, userId: "6");
                // The monitor must show the admin a task that is assigned to user 6.
                Assert.Contains("AddTaskNote.aspx?TaskID=" + task + "'", site.Get("/Task/TaskMonitor.aspx"));
            }
        }

        // ---------------------------------------------------------------- one task

        [Fact]
        public void TaskDetailsClientPopupAndStatusUpdateMailsLead()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id);
                site.Get("/Task/AddTaskNote.aspx?TaskID=" + task);
                Assert.Contains("Prepare federal income tax return", site.Html);
                // The client label is posted as an event target, which must bring up the client's
                // contact address.
                Post(site, null, null, "ctl00$MainContent$lblClient");
                Assert.Contains("mia.lopez@bluebird.example", site.Html);

                DateTime before = DbNow();
                // Saves both statuses and both notes. The assertion reads the stored internal
                // status and external note together, and the lead, user 2, must receive a notice.
                Post(site, "btnSaveAction", new Dictionary<string, string>
                    { { "ddlExternalstatus", "2" }, { "ddlInternalstatus", "2" }, { "txtExternalNote", "Waiting on the K-1" }, { "txtInternalNote", "Draft started" } });
                Assert.Contains("Task updated successfully!", site.Html);
                Assert.Equal("In Progress", Scalar("SELECT InternalStatus FROM Zalrevia_TaskAssignment WHERE ID = @t AND ExternalStatusNote = 'Waiting on the K-1'", "@t", task));
                Assert.True(Mails("mary.manager@contoso-staff.example", before) > 0);
            }
        }

        [Fact]
        public void CommentsAreAddedEditedAndDeletedOnlyByTheirAuthor()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id);
                site.Get("/Task/AddTaskNote.aspx?TaskID=" + task);
                // Posts the editor text as a new comment, then refreshes the comment list so the
                // comment shows.
                Post(site, "submitBtn", new Dictionary<string, string> { { "editor", "First comment" } });
                Post(site, "btnRefreshComments");
                Assert.Contains("First comment", site.Html);
                long comment = Convert.ToInt64(Scalar("SELECT MAX(CommentID) FROM Zalrevia_TaskComment WHERE TaskID = @t", "@t", task));

                // The author edits through the page's web method; the reply must report success
                // and the row must hold the new text.
                Assert.Contains("\"success\":true", PageMethod(site, "EditComment", "{\"commentId\":" + comment + ",\"commentText\":\"Edited\"}"));
                Assert.Equal("Edited", Scalar("SELECT TaskComment FROM Zalrevia_TaskComment WHERE CommentID = @c", "@c", comment));
                using (var uma = new SiteClient())
                {
                    uma.SignIn("uma.user@contoso-staff.example");
                    uma.Get("/Task/AddTaskNote.aspx?TaskID=" + task);
                    // Another signed-in user may neither edit nor delete the admin's comment.
                    Assert.Contains("You can only edit your own comment.", PageMethod(uma, "EditComment", "{\"commentId\":" + comment + ",\"commentText\":\"x\"}"));
                    Assert.Contains("\"success\":false", PageMethod(uma, "DeleteComment", "{\"commentId\":" + comment + "}"));
                }
                // The author's delete must succeed and remove the row.
                Assert.Contains("\"success\":true", PageMethod(site, "DeleteComment", "{\"commentId\":" + comment + "}"));
                Assert.Equal(0, Count("SELECT COUNT(*) FROM Zalrevia_TaskComment WHERE CommentID = @c", "@c", comment));
            }
        }

        [Fact]
        public void SubtasksAreAddedEditedUpdatedCommentedAndDeleted()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id, userId: "6");
                DateTime before = DbNow();
                site.Get("/Task/AddTaskNote.aspx?TaskID=" + task);
                // The add panel must be shown before its add button is posted.
                Post(site, "btnShowAddSubTaskPanel");
                Post(site, "btnAddSubTask", new Dictionary<string, string> { { "txtSubTaskDescription", "Collect K-1s" } });
                // The task's highest subtask id is the subtask just added.
                long sub = Convert.ToInt64(Scalar("SELECT MAX(SubTaskID) FROM Zalrevia_SubTask WHERE TaskID = @t", "@t", task));
                // The task's assignee, user 6, must receive a notice.
                Assert.True(Mails("iqbal.isb@contoso-staff.example", before) > 0);

                // Edit loads the subtask into the same panel, and the same add button saves the
                // changed text.
                Post(site, "btnEditSubTask");
                Post(site, "btnAddSubTask", new Dictionary<string, string> { { "txtSubTaskDescription", "Collect all K-1s" } });
                Assert.Contains("Collect all K-1s", site.Html);
                // A subtask added after an edit is a new one, not the edited one again.
                Post(site, "btnShowAddSubTaskPanel");
                Post(site, "btnAddSubTask", new Dictionary<string, string> { { "txtSubTaskDescription", "Send the organizer" } });
                Assert.Equal(2, Count("SELECT COUNT(*) FROM Zalrevia_SubTask WHERE TaskID = @t", "@t", task));
                Assert.Contains("Collect all K-1s", site.Html);

                // The subtask's own page
                site.Get("/Task/AddSubTaskNote.aspx?TaskID=" + task + "&SubTaskID=" + sub);
                // On the subtask's own page, internal status 5 and a note are saved; the stored
                // status must read Completed.
                Post(site, "btnSaveAction", new Dictionary<string, string> { { "ddlInternalstatus", "5" }, { "txtInternalNote", "All received" } });
                Assert.Equal("Completed", Scalar("SELECT InternalStatus FROM Zalrevia_SubTask WHERE SubTaskID = @s AND InternalStatusNote = 'All received'", "@s", sub));
                Post(site, "submitBtn", new Dictionary<string, string> { { "editor", "Subtask comment" } });
                Assert.Contains("Subtask comment", site.Html);
                // Leads back to the parent task's page, from which the delete below is posted.
                Post(site, "btnTaskNote");
                Assert.Contains("/Task/AddTaskNote", site.Url);

                // Deleting from the parent task's page must remove the subtask row.
                Post(site, "btnDeleteSubTask");
                Assert.Equal(0, Count("SELECT COUNT(*) FROM Zalrevia_SubTask WHERE SubTaskID = @s", "@s", sub));
            }
        }

        [Fact]
        public void ATaskIsRatedOnce()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id);
                site.Get("/Task/TaskFeedback.aspx?TaskID=" + task + "&Success=1");
                // The first rating saves three scores and a note.
                Post(site, "btnSubmit", new Dictionary<string, string> { { "ddlRating1", "4" }, { "ddlRating2", "5" }, { "ddlRating3", "3" }, { "txtNote", "Good work" } });
                Assert.Contains("Feedback submitted successfully!", site.Html);
                site.Get("/Task/TaskFeedback.aspx?TaskID=" + task + "&Success=1");
                Assert.Contains("Good work", site.Html);
                // A second submission must be refused and must leave the first score, 4, in place.
                Post(site, "btnSubmit", new Dictionary<string, string> { { "ddlRating1", "1" } });
                Assert.Contains("Feedback already exist for this task.", site.Html);
                Assert.Equal(4, Convert.ToInt32(Scalar("SELECT Q1_Rating FROM Zalrevia_TaskFeedback WHERE TaskID = @t", "@t", task)));
                // a visitor without a session is sent to login, and the redirect's body holds no feedback
                var redirect = VisitorGet("/Task/TaskFeedback?TaskID=" + task + "&Success=1");
                Assert.Contains("/Login", redirect.Item1);
                Assert.DoesNotContain("Good work", redirect.Item2);
            }
        }

        // ---------------------------------------------------------------- reports and feedback

        [Fact]
        public void TaskReportFiltersAndExportsToExcel()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                long task = NewTask(site, id, deadline: DateTime.Today.ToString("MM/dd/yyyy"));
                site.Get("/Task/TaskReports.aspx");
                Assert.Contains("window.taskReportCharts", site.Html);
                // The task id must appear as a whole table cell.
                Assert.Contains(">" + task + "</td>", site.Html);
                // Filters by client 2 and two statuses; the line break makes Post send the status
                // list twice, once per status.
                Post(site, "btnApplyFilters", new Dictionary<string, string> { { "ddlClientFilter", "2" }, { "ddlStatusFilter", "Open\nPending" } });
                Assert.Contains(">" + task + "</td>", site.Html);
                // Filtering to Completed alone must hide the new task, which is not completed.
                Post(site, "btnApplyFilters", new Dictionary<string, string> { { "ddlStatusFilter", "Completed" } });
                Assert.DoesNotContain(">" + task + "</td>", site.Html);

                site.Get("/Task/TaskReports.aspx");
                // The export goes through the server button, with the format set in its hidden
                // field.
                Post(site, "btnExportServer", new Dictionary<string, string> { { "hfExportFormat", "excel" } });
                // The spreadsheet file is a zip archive; the check names the worksheet part it
                // must contain.
                AssertWholeFile(site.Bytes, "xl/worksheets/sheet1.xml");
            }
        }

        [Fact]
        public void ProjectFeedbackIsSavedAndShown()
        {
            using (var site = Admin())
            {
                int id = NewProject(site);
                NewTask(site, id, userId: "3");
                int service = ServiceId(id);
                site.Get("/Project/ProjectFeedback.aspx?projectServiceId=" + service + "&Success=1&ProjectId=" + id + "&TaskCategory=Tax%20Compliance");
                Assert.Contains("Uma User", site.Html);
                var ratings = new Dictionary<string, string>();
                // Every employee rating list on the page gets value 6, and the stored rows must
                // then read Fully Satisfactory.
                foreach (Match m in Regex.Matches(site.Html, "name=\"([^\"]+ddlEmployeeRating)\""))
                    ratings[m.Groups[1].Value] = "6";
                Post(site, "btnSubmit", ratings);
                Assert.Contains("Feedback submitted successfully", site.Html);
                // One stored rating per list, all for user 3, the project's only assignee.
                Assert.Equal(ratings.Count, Count("SELECT COUNT(*) FROM Zalrevia_ProjectFeedback WHERE ProjectId = @p AND UserID = 3 AND RatingText = 'Fully Satisfactory'", "@p", id));

                site.Get("/Project/ViewProjectFeedback.aspx?projectServiceId=" + service + "&ProjectId=" + id + "&TaskCategory=Tax%20Compliance");
                Assert.Contains("Fully Satisfactory", site.Html);
            }
        }

        [Fact]
        public void RoleFeedbackFormsAndChecklistsOpen()
        {
            using (var site = Admin())
            {
                // Each role's feedback form must open and show its Feedback: label.
                foreach (string page in new[] { "AdminCorp", "SeniorTaxAssociate", "SeniorTaxManager", "TaxAssistant", "TaxDirector", "TaxManager" })
                {
                    site.Get("/ProjectFeedback" + page + ".aspx");
                    Assert.Contains("Feedback:", site.Html);
                }
                Assert.Contains("Checklist", site.Get("/Services/CheckList.aspx"));
                Assert.Contains("Service Checklist", site.Get("/Services/ServiceCheckList.aspx"));
            }
        }
    }
}
