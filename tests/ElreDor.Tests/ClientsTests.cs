/*
 * Exercises the client, entity, import, document, state-form and e-file status pages of the
 * running site and the procedures behind them. Most tests seed their own rows with direct SQL,
 * give them a number from Unique so that names and tax numbers do not collide with rows from other
 * runs, drive the pages through a signed-in SiteClient, and then check both the returned HTML and
 * the rows the page wrote. The private helpers build what a browser would send: multipart posts
 * with files, JSON calls to page methods, EPPlus sheets for the imports, and option values read
 * out of the page's select lists. Tests that only check procedures call them directly through Run,
 * with no page involved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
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
    /// The client and entity pages through the running site (signed in through the mailed link), and the
    /// rules their procedures keep, checked on the running SQL Server stand-in against the seed rows of
    /// db/20-clients.sql.
    /// </summary>
    public class ClientsTests
    {

        /// <summary>
        /// Calls a stored procedure and returns every result set it produces as one table each
        /// (Table, Table1, ...). nameValues alternates parameter name and value, so its length must
        /// be even; an odd count makes the last index read past the end of the array. A null value
        /// is sent as DBNull.
        /// </summary>
        private static DataSet Run(string procedure, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure })
            {
                // Example: ("@Number", "123") gives one parameter; ("@A", null) sends @A as
                // DBNull.Value.
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                var data = new DataSet();
                // Fill opens the closed connection itself and closes it again, so no Open call is
                // needed here.
                new SqlDataAdapter(command).Fill(data);
                return data;
            }
        }

        /// <summary>A number no earlier run has used (tax numbers, names).</summary>
        private static string Unique() => (DateTime.UtcNow.Ticks / 10000 % 1000000000).ToString("D9");

        /// <summary>Calls a page method as the page script does and returns the JSON answer.</summary>
        private static string PageMethod(SiteClient site, string page, string method, string json = "{}")
        {
            // ASP.NET page methods take a JSON POST to Page.aspx/Method. The answer comes back
            // wrapped as {"d": ...}, which is why later asserts look for "d":true or "d":false.
            // .Result blocks until the response and its body have arrived.
            var response = Http(site).PostAsync(page + "/" + method, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The value of the option with the given text in the select whose name ends with the id.</summary>
        private static string Option(string html, string selectId, string text)
        {
            // Finds the select whose name attribute ends with selectId, for example a name such as
            // ctl00$MainContent$ddlIndustry for "ddlIndustry". Singleline lets (.*?) span lines,
            // and because it is lazy it stops at the first </select>, so only that one list's
            // options are searched. If no select matches, Groups[1] is empty and the option match
            // below fails with the assertion message.
            var select = Regex.Match(html, "<select[^>]*name=\"[^\"]*" + Regex.Escape(selectId) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            // The option text may have whitespace around it but must otherwise equal text exactly;
            // the value attribute is what the server expects in the post, since the lists' values
            // need not be their visible text.
            var option = Regex.Match(select.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"[^>]*>\\s*" + Regex.Escape(text) + "\\s*</option>");
            Assert.True(option.Success, "no option " + text + " in " + selectId);
            return HttpUtility.HtmlDecode(option.Groups[1].Value);
        }

        /// <summary>Posts the page's form back with files, as a click on an upload button does.</summary>
        private static string PostFiles(SiteClient site, string button, string fileField, params Tuple<string, byte[]>[] files)
        {
            // The fields are read from the page currently held in site.Html, so the form is posted
            // with its view state and the other values exactly as the last response left them.
            var fields = SiteClient.FormFields(site.Html);
            var content = new MultipartFormDataContent();
            string fileName = site.FindName(fileField);
            // The file input is left out here because the files are added under its name below,
            // and the other submit buttons are left out so that only the clicked button is present
            // in the post, which is how the server tells which button was pressed.
            foreach (var field in fields.Where(f => f.Key != fileName && !site.IsSubmit(f.Key)))
                content.Add(new StringContent(field.Value), field.Key);
            content.Add(new StringContent(button), site.FindName(button));
            foreach (var file in files)
                content.Add(new ByteArrayContent(file.Item2), site.FindName(fileField), file.Item1);
            var action = Regex.Match(site.Html, "<form[^>]*action=\"([^\"]*)\"");
            // The form's action is HTML-encoded in the page and may be relative, so it is decoded
            // and resolved against the page's own URL.
            var response = Http(site).PostAsync(new Uri(new Uri(site.Url), HttpUtility.HtmlDecode(action.Groups[1].Value)), content).Result;
            // Storing the answer in site.Html lets the next PostBack or PostFiles continue from
            // the page that this post returned.
            site.Html = response.Content.ReadAsStringAsync().Result;
            return site.Html;
        }

        /// <summary>An Excel sheet (through EPPlus, as the site reads it) with the given header row and rows.</summary>
        private static byte[] Sheet(string[] header, params string[][] rows)
        {
            // The same library the site uses to read uploads builds the workbook, so the test file
            // has the layout the site expects.
            using (var package = new OfficeOpenXml.ExcelPackage())
            {
                var sheet = package.Workbook.Worksheets.Add("Clients");
                // The header becomes row 1 and the data rows follow; EPPlus cells are 1-based,
                // hence r + 1 and c + 1. A null entry leaves its cell empty.
                var all = new[] { header }.Concat(rows).ToArray();
                for (int r = 0; r < all.Length; r++)
                    for (int c = 0; c < all[r].Length; c++)
                        sheet.Cells[r + 1, c + 1].Value = all[r][c];
                return package.GetAsByteArray();
            }
        }

        /// <summary>
        /// Checks that the signed-in client list shows a seeded client and links each client to its
        /// entity page.
        /// </summary>
        [Fact]
        public void ClientListShowsTheClients()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.Get("/Client.aspx");
                Assert.Contains("Bluebird Holdings LLC", html);
                Assert.Contains("Entity.aspx?clientid=", html);
            }
        }

        /// <summary>
        /// Opens a client's entities and follows the first select link to reach the next level
        /// down.
        /// </summary>
        [Fact]
        public void EntityPageDrillsIntoSubEntities()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.Get("/Entity.aspx?clientid=2");
                Assert.Contains("Bluebird Properties LP", html);
                // The postback script can appear with its quotes HTML-encoded as &#39; or as plain
                // quotes, so the pattern has one branch for each and each branch captures the
                // control name ending in lnkSelect.
                var select = Regex.Match(html, "__doPostBack\\(&#39;([^&]*lnkSelect)&#39;|__doPostBack\\('([^']*lnkSelect)'");
                Assert.True(select.Success, "no entity link");
                // Only the branch that matched has a value, so the name is taken from group 1 when
                // that matched and from group 2 otherwise.
                string target = select.Groups[1].Success && select.Groups[1].Value != "" ? select.Groups[1].Value : select.Groups[2].Value;
                html = site.PostBack(null, null, target);
                Assert.Contains("Bluebird Oakland Unit 4 LLC", html);
            }
        }

        /// <summary>
        /// Checks that the state tax form list shows a seeded form and links to its edit page by
        /// StateFormID.
        /// </summary>
        [Fact]
        public void StateTaxFormListShowsTheForms()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.Get("/GlobalTaxForms.aspx");
                Assert.Contains("Form 100S", html);
                Assert.Contains("TaxForm.aspx?StateFormID=", html);
            }
        }

        /// <summary>
        /// Column titles of the current import sheet, in sheet order. ImportRow looks titles up by
        /// exact match, so a key passed to it must copy a title character for character, including
        /// the double spaces in the Permanent titles.
        /// </summary>
        private static readonly string[] ImportHeader =
        {
            "SrNo", "Record Type", "Client", "Client TAG", "Parent Name", "Business Name", "Individual Name",
            "Primary Contact Name", "Primary Contact (Phone)", "Primary Contact (Email)", "Secondary Contact Name", "Secondary Contact (Phone)", "Secondary Contact (Email)",
            "Company NickName", "Industry", "Country of Citizenship", "State of Headquarter", "Lifecycle Stage", "Signed Date", "Type of TaxNumber", "Number", "Type Of Entity", "Tax Year End",
            "Business Phone Number", "Phone", "Date of Birth", "Email", "Notes", "Mailing Country", "Mailing Address 1", "Mailing Address 2", "Mailing City", "Mailing State",
            "Mailing Province", "Mailing Zip Code", "Mailing Postal Code", "Permanent address is the same", "Permanent  Country", "Permanent  Address 1", "Permanent  Address 2", "Permanent  City",
            "Permanent  State", "Permanent  Province", "Permanent  Zip Code", "Permanent  Postal Code", "Location", "Lead", "Deadline", "Co-Lead", "ColeadDeadline", "Tier1", "Tier2", "Tier3",
            "Federal Tax", "Tax Compliance", "Advisory Services", "Bookkeeping", "Administrative Tasks (NonChg)", "Client Name Timesheet"
        };

        /// <summary>
        /// Builds one sheet row as long as ImportHeader from title/value pairs, leaving every other
        /// cell null. Example: ImportRow("SrNo", "1", "Number", "77-5") puts "1" at index 0 and
        /// "77-5" at the index of "Number". A title not in ImportHeader makes IndexOf return -1 and
        /// the assignment throw IndexOutOfRangeException.
        /// </summary>
        private static string[] ImportRow(params string[] headerValues)
        {
            var row = new string[ImportHeader.Length];
            for (int i = 0; i < headerValues.Length; i += 2)
                row[Array.IndexOf(ImportHeader, headerValues[i])] = headerValues[i + 1];
            return row;
        }

        /// <summary>
        /// Returns a signed-in client that has already loaded the page, so the caller can read
        /// site.Html at once. The caller owns the client and disposes it, which every test here
        /// does with using.
        /// </summary>
        private static SiteClient SignedIn(string page)
        {
            var site = new SiteClient();
            site.SignIn();
            site.Get(page);
            return site;
        }

        /// <summary>
        /// Deleting from the client list must mark the client and its entity as deleted rather than
        /// remove them and must take the client off the list.
        /// </summary>
        [Fact]
        public void DeletingAClientSoftDeletesItAndItsEntities()
        {
            string u = Unique();
            // LastName and Number both take the unique value, so the list shows the client as
            // "Dora " followed by that number and the test can find it.
            int clientId = Convert.ToInt32(Scalar("INSERT INTO Zalrevia_Client (Type, FirstName, LastName, Number) VALUES ('Individual', 'Dora', @n, @n); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@n", u));
            Scalar("INSERT INTO Zalrevia_Entity (ClientID, Type, BusinessName) VALUES (@c, 'Entity', @n)", "@c", clientId, "@n", "Dora Holdings " + u);
            using (var site = SignedIn("/Client.aspx"))
            {
                Assert.Contains("Dora " + u, site.Html);
                string html = site.PostBack("btnConfirmDelete", new Dictionary<string, string> { { "hfSelectedID", clientId.ToString() } });
                Assert.DoesNotContain("Dora " + u, html);
                // The sum counts the client row and the entity row that carry IsDeleted = 1, so 2
                // means both were marked.
                Assert.Equal(2, Convert.ToInt32(Scalar("SELECT (SELECT COUNT(*) FROM Zalrevia_Client WHERE ClientID = @c AND IsDeleted = 1) + (SELECT COUNT(*) FROM Zalrevia_Entity WHERE ClientID = @c AND IsDeleted = 1)", "@c", clientId)));
            }
        }

        /// <summary>
        /// Imports one entity row and checks the page message, the saved primary contact and the
        /// project services.
        /// </summary>
        [Fact]
        public void BulkImportAddsTheClientWithContactAndProjectServices()
        {
            string u = Unique(), name = "Import Works " + u;
            // Two service columns, Tax Compliance and Bookkeeping, say Yes, which is why the last
            // assert expects exactly 2 service rows for the project of this entity.
            byte[] sheet = Sheet(ImportHeader, ImportRow("SrNo", "1", "Record Type", "Entity", "Client", name, "Business Name", name, "Number", "77-" + u,
                "Primary Contact Name", "Ivy " + u, "Country of Citizenship", "USA", "Permanent address is the same", "Yes", "Location", "Chicago",
                "Lead", "Mary Manager", "Deadline", "03/15/2027", "Tax Compliance", "Yes", "Bookkeeping", "Yes", "Tier1", "Uma User"));
            using (var site = SignedIn("/Client.aspx"))
            {
                string html = PostFiles(site, "btnUpload", "fileUpload", Tuple.Create("clients.xlsx", sheet));
                Assert.Contains("The client has been added successfully.", html);
                Assert.Contains(name, html);
            }
            // Joins contact to entity through EntityID so the count only covers the contact of the
            // entity with this run's tax number.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_ClientContact c JOIN Zalrevia_Entity e ON e.EntityID = c.EntityID WHERE e.Number = @n AND c.Name = @p", "@n", "77-" + u, "@p", "Ivy " + u)));
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_ProjectService s JOIN Zalrevia_ProjectMaster p ON p.Project_id = s.ProjectID WHERE p.Entity = @n", "@n", name)));
        }

        [Fact]
        public void BulkImportReadsASheetWithoutATagColumnAndKeepsEachRowsCountry()
        {
            string u = Unique();
            int tag = Array.IndexOf(ImportHeader, "Client TAG");
            Func<string, string, string, string[]> entity = (name, number, country) => ImportRow("SrNo", "1", "Record Type", "Entity", "Client", name, "Business Name", name,
                "Number", number, "Country of Citizenship", country, "Permanent address is the same", "No").Where((v, i) => i != tag).ToArray();
            // The second row names a country that is not in the country list.
            byte[] sheet = Sheet(ImportHeader.Where((h, i) => i != tag).ToArray(), entity("Tagless A " + u, "61-" + u, "USA"), entity("Tagless B " + u, "62-" + u, "Atlantis"));
            using (var site = SignedIn("/Client.aspx"))
                Assert.Contains("The client has been added successfully.", PostFiles(site, "btnUpload", "fileUpload", Tuple.Create("tagless.xlsx", sheet)));
            // An unknown country must leave CountryCode empty on its own row rather than reuse the
            // code found for the earlier row.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Entity WHERE Number = @n AND ISNULL(CountryCode, '') = ''", "@n", "62-" + u)));
        }

        [Fact]
        public void BulkImportRefusesAChildOfAnUnknownParent()
        {
            // A child row whose Parent Name matches no saved client must be refused and must write
            // no entity.
            string u = Unique();
            byte[] sheet = Sheet(ImportHeader, ImportRow("SrNo", "1", "Record Type", "Entity", "Client", "Orphan Co " + u, "Parent Name", "No Parent " + u,
                "Business Name", "Orphan Sub " + u, "Number", "88-" + u, "Permanent address is the same", "No"));
            using (var site = SignedIn("/Client.aspx"))
            {
                string html = PostFiles(site, "btnUpload", "fileUpload", Tuple.Create("orphan.xlsx", sheet));
                Assert.Contains("No Parent " + u + "&#39; does not exist in the system", HttpUtility.HtmlDecode(html).Replace("'", "&#39;").Replace("\\u0027", "&#39;"));
            }
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Entity WHERE Number = @n", "@n", "88-" + u)));
        }

        /// <summary>
        /// The older import page reads a different column layout: separate First Name and Last Name
        /// columns, no SrNo or Client columns, and a Co-Lead Deadline title.
        /// </summary>
        [Fact]
        public void OlderImportAddsNewClientsAndRefusesKnownTaxNumbers()
        {
            string u = Unique();
            string[] header = { "Record Type", "Parent Name", "Business Name", "First Name", "Last Name", "Client TAG", "Company NickName", "Industry", "Country of Citizenship",
                "State of Headquarter", "Lifecycle Stage", "Signed Date", "Type of TaxNumber", "Number", "Type Of Entity", "Tax Year End", "Business Phone Number", "Phone",
                "Date of Birth", "Email", "Notes", "Mailing Country", "Mailing Address 1", "Mailing Address 2", "Mailing City", "Mailing State", "Mailing Province",
                "Mailing Zip Code", "Mailing Postal Code", "Permanent address is the same", "Permanent  Country", "Permanent  Address 1", "Permanent  Address 2",
                "Permanent  City", "Permanent  State", "Permanent  Province", "Permanent  Zip Code", "Permanent  Postal Code", "Location", "Lead", "Deadline", "Co-Lead",
                "Co-Lead Deadline", "Tier1", "Tier2", "Tier3", "Federal Tax", "Tax Compliance", "Advisory Services", "Bookkeeping", "Administrative Tasks (NonChg)" };
            // Builds an individual row: each column gets the value for its title, and every title
            // not listed gets an empty string.
            Func<string, string, string, string[]> person = (first, last, number) =>
                header.Select(h => h == "Record Type" ? "Individual" : h == "First Name" ? first : h == "Last Name" ? last : h == "Number" ? number
                    : h == "Country of Citizenship" ? "USA" : h == "Permanent address is the same" ? "Yes" : "").ToArray();
            // a namesake from a country the list lacks, and a child of a client saved before
            var twin = person("Olga", u, "8" + u);
            twin[Array.IndexOf(header, "Country of Citizenship")] = "Atlantis";
            var child = person("Kid", u, "7" + u);
            child[Array.IndexOf(header, "Parent Name")] = "Bluebird Holdings LLC";
            // Four rows: a new person, a person whose tax number is already seeded, a namesake of
            // the first with an unknown country, and a child of a client seeded before. The
            // asserts below expect the first, third and fourth saved and only the second refused.
            byte[] sheet = Sheet(header, person("Olga", u, "9" + u), person("Copy", u, "123-45-6789"), twin, child);
            using (var site = SignedIn("/Client.aspx"))
            {
                // The older import page is reached after the admin console link has been followed
                // in the same session.
                site.PostBack(null, null, "ctl00$lnkAdminConsole");
                site.Get("/Clients.aspx");
                string html = PostFiles(site, "btnUpload", "fileUpload", Tuple.Create("older.xlsx", sheet));
                Assert.Contains("with Tax Number (123-45-6789) already exists in the system", html);
                Assert.Contains("9" + u, html);
            }
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Client WHERE Number = @n AND FirstName = 'Olga'", "@n", "9" + u)));
            // The namesake is saved with its own tax number, and its unknown country leaves
            // CountryCode empty.
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Client WHERE Number = @n AND FirstName = 'Olga' AND ISNULL(CountryCode, '') = ''", "@n", "8" + u)));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Entity WHERE Number = @n AND FirstName = 'Kid'", "@n", "7" + u)));
            // No row may exist for the refused person.
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Client WHERE LastName = @n AND FirstName = 'Copy'", "@n", u)));
        }

        /// <summary>
        /// The export is asked for ten times in one session, each time after loading the list
        /// afresh, so that every download is checked and not just the first.
        /// </summary>
        [Fact]
        public void ExportGivesAnExcelFileOfTheClients()
        {
            using (var site = SignedIn("/Client.aspx"))
                for (int i = 0; i < 10; i++)
                {
                    site.Get("/Client.aspx");
                    site.PostBack(null, null, "ctl00$MainContent$lnkExportExcel");
                    AssertWholeFile(site.Bytes, "xl/worksheets/sheet1.xml");
                }
        }

        /// <summary>A project with one service of the given status; returns (project id, service id).</summary>
        private static Tuple<int, int> Service(string client, string status, string federalReturn = null)
        {
            // Seeds a project with fixed lead id 2 and co-lead id 5 and the given optional federal
            // return, then one Tax Compliance service in the given status. The tuple is (project
            // id, service id), which MarkService sends as hdnProjectId and hdnId.
            int project = Convert.ToInt32(Scalar("INSERT INTO Zalrevia_ProjectMaster (ProjectName, Client, Entity, ProjectLeadID, ProjectLead, ProjectCoLeadID, ProjectCoLead, FederalTaxReturn, DueDate) " +
                "VALUES ('2025 Tax', @c, 'Self', 2, 'Mary Manager', 5, 'Alan Accountant', @f, '2027-04-15'); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@c", client, "@f", federalReturn));
            int service = Convert.ToInt32(Scalar("INSERT INTO Zalrevia_ProjectService (ProjectID, TaskCategory, DeadlineDate, Status) VALUES (@p, 'Tax Compliance', '2027-04-15', @s); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@p", project, "@s", status));
            return Tuple.Create(project, service);
        }

        private static int NewClient(string u)
        {
            // Seeds a top-level client with a full mailing address;
            // SameAddressAsParentCopiesTheParentsAddress expects this street line to be copied
            // into the new entity's form.
            return Convert.ToInt32(Scalar("INSERT INTO Zalrevia_Client (Type, BusinessName, Number, MailingCountry, MailingAddress1, MailingCity, MailingState, MailingZip) " +
                "VALUES ('Entity', @n, @t, 'USA', @a, 'Austin', 'TX', '73301'); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@n", "Parent Co " + u, "@t", "40-" + u, "@a", u + " Congress Ave"));
        }

        private static int NewEntity(int clientId, string u, int? parent = null)
        {
            // Without a parent the entity is named "Unit " plus the number and has a tax number
            // starting 41-; with a parent the name gets " Sub" and the tax number starts 42-.
            // Since both names start with "Unit " plus the number, one DoesNotContain covers both.
            return Convert.ToInt32(Scalar("INSERT INTO Zalrevia_Entity (ParentEntityID, ClientID, Type, BusinessName, CompanyNickName, Industry, CCountry, State, LifecycleStage, TypeofTaxNumber, Number, " +
                "TypeOfEntity, TaxYearEnd, SignedDate, CountryCode, BusinessPhoneNumber, DifficultyType, MailingCountry, MailingAddress1, MailingCity, MailingState, MailingZip) " +
                "VALUES (@p, @c, 'Entity', @n, 'Nick', 'Technology', 'USA', 'TX', 'Client', 'E', @t, 'C Corporation', '12/31', '2026-01-05', '1', '5125550100', 'Low', 'USA', '1 Main St', 'Austin', 'TX', '73301'); " +
                "SELECT CAST(SCOPE_IDENTITY() AS INT)", "@p", parent, "@c", clientId, "@n", "Unit " + u + (parent == null ? "" : " Sub"), "@t", (parent == null ? "41-" : "42-") + u));
        }

        /// <summary>The entity form's first page, filled as a person fills it.</summary>
        private static Dictionary<string, string> EntityDetails(string html, string name, string u) => new Dictionary<string, string>
        {
            { "txtBusinessName", name }, { "txtCompanyName", "Nick " + u }, { "ddlIndustry", Option(html, "ddlIndustry", "Technology") },
            { "ddlLifecycleStage", Option(html, "ddlLifecycleStage", "Client") }, { "ddLevel", "Low" }, { "ddlEntityType", Option(html, "ddlEntityType", "C Corporation") },
            { "txtSignedDate", "01/05/2026" }, { "txtYearEnd", "12/31" }, { "txtEINNumber", "43-" + u }, { "txtBusinessPhone", "5125550100" }
        };

        /// <summary>
        /// The tree of clients comes from a page method: a null parentNodeKey gives the roots, and
        /// a root's id gives its children. The same calls without a session must return no client
        /// data.
        /// </summary>
        [Fact]
        public void ClientTreeListsClientsAndTheirEntities()
        {
            using (var site = SignedIn("/ClientDetail.aspx"))
            {
                // Regex.Unescape turns the JSON's escape sequences back into characters, so the
                // names can be matched as plain text.
                string roots = Regex.Unescape(PageMethod(site, "/ClientDetail.aspx", "GetClientEntityTreeJson", "{\"parentNodeKey\":null,\"showAssignedOnly\":false}"));
                // Pulls the tree id of the seeded root client; the assertion message shows the
                // start of the answer if it is missing.
                var bluebird = Regex.Match(roots, "\"id\":\"([^\"]+)\",\"text\":\"Bluebird Holdings LLC\"");
                Assert.True(bluebird.Success, roots.Substring(0, Math.Min(400, roots.Length)));
                string children = Regex.Unescape(PageMethod(site, "/ClientDetail.aspx", "GetClientEntityTreeJson", "{\"parentNodeKey\":\"" + bluebird.Groups[1].Value + "\",\"showAssignedOnly\":false}"));
                Assert.Contains("Bluebird Properties LP", children);
            }
            // A client that never signed in must get no client names from either page method.
            using (var visitor = new SiteClient())
            {
                Assert.DoesNotContain("Bluebird", PageMethod(visitor, "/ClientDetail.aspx", "GetClientEntityTreeJson", "{\"parentNodeKey\":null,\"showAssignedOnly\":false}"));
                Assert.DoesNotContain("Mia Lopez", PageMethod(visitor, "/ClientDetail.aspx", "GetProjectAccordionHtml", "{\"id\":2}"));
            }
            // a client's page opened without a session redirects to login, and the redirect's body holds none of the client
            var redirect = VisitorGet("/AddClientIndividual?clientid=1");
            // The redirect must point to the login page, and its body must hold nothing of the
            // client's record.
            Assert.Contains("/Login", redirect.Item1);
            Assert.DoesNotContain("Carter", redirect.Item2);
        }

        /// <summary>
        /// The accordion method for client 2 must return its contact and the project HTML field.
        /// </summary>
        [Fact]
        public void DetailPanelShowsContactsAndProjects()
        {
            using (var site = SignedIn("/ClientDetail.aspx"))
            {
                string json = Regex.Unescape(PageMethod(site, "/ClientDetail.aspx", "GetProjectAccordionHtml", "{\"id\":2}"));
                Assert.Contains("Mia Lopez", json);
                Assert.Contains("ProjectHtml", json);
            }
        }

        /// <summary>
        /// The same details are saved twice in two fresh forms; the second save must be refused for
        /// the tax number, and only one undeleted row may carry it.
        /// </summary>
        [Fact]
        public void AddingAnIndividualClientSavesItAndRefusesItsTaxNumberTwice()
        {
            string u = Unique();
            var details = new Dictionary<string, string> { { "txtFirstName", "Ada" }, { "txtLastName", u }, { "txtTaxNumber", "7" + u }, { "txtEmail", "ada" + u + "@example.com" } };
            using (var site = SignedIn("/AddClientIndividual.aspx"))
            {
                site.PostBack("btnNext1", details);
                Assert.Contains("Client added successfully.", site.PostBack("btnSave"));
                site.Get("/AddClientIndividual.aspx");
                site.PostBack("btnNext1", details);
                Assert.Contains("7" + u + " already exists in the system.", site.PostBack("btnSave"));
            }
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Client WHERE Number = @n AND IsDeleted = 0", "@n", "7" + u)));
        }

        /// <summary>
        /// Opens a seeded client by clientid, checks the first name is shown in its input, changes
        /// only the first name and saves.
        /// </summary>
        [Fact]
        public void EditingAnIndividualClientSavesTheChange()
        {
            string u = Unique();
            int id = Convert.ToInt32(Scalar("INSERT INTO Zalrevia_Client (Type, FirstName, LastName, Number, TypeofTaxNumber) VALUES ('Individual', 'Ben', @n, @n, 'S'); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@n", u));
            using (var site = SignedIn("/AddClientIndividual.aspx?clientid=" + id))
            {
                Assert.Contains("value=\"Ben\"", site.Html);
                site.PostBack("btnNext1", new Dictionary<string, string> { { "txtFirstName", "Benjamin" } });
                Assert.Contains("Client information updated successfully.", site.PostBack("btnSave"));
            }
            Assert.Equal("Benjamin", Scalar("SELECT FirstName FROM Zalrevia_Client WHERE ClientID = @c", "@c", id));
        }

        /// <summary>
        /// The portal dialog's hidden fields are posted as the page script would set them, and the
        /// portal must be in the database right after this one postback, before the client itself
        /// is saved again.
        /// </summary>
        [Fact]
        public void PortalSavedOnAClientIsStoredAtOnce()
        {
            string u = Unique();
            int id = Convert.ToInt32(Scalar("INSERT INTO Zalrevia_Client (Type, FirstName, LastName, Number) VALUES ('Individual', 'Cleo', @n, @n); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@n", u));
            using (var site = SignedIn("/AddClientIndividual.aspx?clientid=" + id))
            {
                string html = site.PostBack("btnSavePortalDetail", new Dictionary<string, string> { { "hdnEditPortalIndex", "-1" }, { "hdnMdlPortalID", "0" },
                    { "hdnMdlPortalName", "EFTPS" }, { "hdnMdlPortalUserName", "cleo" + u }, { "hdnMdlPortalPassword", "pw" + u }, { "hdnMdlPortalLink", "https://www.eftps.gov/" }, { "hdnMdlPortalIsActive", "1" } });
                Assert.Contains("Portal saved.", html);
                Assert.Contains("cleo" + u, html);
            }
            Assert.Equal("pw" + u, Scalar("SELECT Password FROM Zalrevia_PortalDetails WHERE ClientID = @c AND UserName = @n", "@c", id, "@n", "cleo" + u));
        }

        /// <summary>
        /// Uploads two files on the client form's document step, deletes one and checks both the
        /// page and the folder src/ClientDocs.
        /// </summary>
        [Fact]
        public void ClientDocumentsAreUploadedAndDeleted()
        {
            string u = Unique(), first = "letter-" + u + ".pdf", second = "w2-" + u + ".pdf";
            string folder = Path.Combine(SiteClient.RepoRoot(), "src", "ClientDocs");
            using (var site = SignedIn("/AddClientIndividual.aspx"))
            {
                site.PostBack("btnPrevious1");
                string html = PostFiles(site, "btnFileUpload", "FileUpload1", Tuple.Create(first, Encoding.ASCII.GetBytes("%PDF-1.4 a")), Tuple.Create(second, Encoding.ASCII.GetBytes("%PDF-1.4 b")));
                Assert.Contains(first, html);
                Assert.Contains(second, html);
                // The upload must have written the file to the folder the site serves documents
                // from.
                Assert.True(File.Exists(Path.Combine(folder, second)));
                html = site.PostBack("btnDelete");
                Assert.DoesNotContain(first, html);
                Assert.Contains(second, html);
                // The test removes the remaining file itself so the folder does not keep files
                // from earlier runs.
                Assert.False(File.Exists(Path.Combine(folder, first)));
                File.Delete(Path.Combine(folder, second));
            }
        }

        // Delete is a partial postback; its answer redraws the list without the deleted file.
        [Fact]
        public void DeletingAClientDocumentRedrawsTheListOnScreen()
        {
            string u = Unique(), first = "letter-" + u + ".pdf", second = "w2-" + u + ".pdf";
            using (var site = SignedIn("/AddClientIndividual.aspx"))
            {
                site.PostBack("btnPrevious1");
                PostFiles(site, "btnFileUpload", "FileUpload1", Tuple.Create(first, Encoding.ASCII.GetBytes("%PDF-1.4 a")), Tuple.Create(second, Encoding.ASCII.GetBytes("%PDF-1.4 b")));
                // partial: true sends the delete as an asynchronous postback, so the answer is the
                // partial-page delta rather than a whole page.
                string delta = site.PostBack("btnDelete", partial: true);
                Assert.DoesNotContain(first, delta);
                Assert.Contains(second, delta);
                File.Delete(Path.Combine(SiteClient.RepoRoot(), "src", "ClientDocs", second));
            }
        }

        /// <summary>
        /// Signs in through the mailed link, then checks that the password check returns false for
        /// a wrong password and true for the right one, on two different pages.
        /// </summary>
        [Fact]
        public void SecretsAreShownOnlyForTheRightPassword()
        {
            // Mary Manager's seeded password (db/10-shell.sql).
            const string email = "mary.manager@contoso-staff.example", password = "Welcome#2024";
            using (var site = new SiteClient())
            {
                DateTime asked = DateTime.UtcNow;
                site.Get("/Login.aspx");
                // The first post carries only the user name and the second adds the password; the
                // mail is awaited only after both, using the time taken before them as its lower
                // bound.
                site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", email } });
                site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", email }, { "txtPassword", password } });
                // Undoes quoted-printable encoding in the mail: "=\r\n" soft line breaks are
                // joined and "=3D" becomes "=", so the link and its token come out whole.
                string mail = SiteClient.WaitForMail(email, asked).Replace("=\r\n", "").Replace("=3D", "=");
                // Only the path and query of the mailed link are followed, so the request goes to
                // the site this client already talks to.
                site.Get(new Uri(Regex.Match(mail, "https?://[^\"'<> ]*SecureLogin\\.aspx\\?token=[0-9a-fA-F]+").Value).PathAndQuery);
                Assert.Contains("\"d\":false", PageMethod(site, "/AddClientIndividual.aspx", "VerifyUserPassword", "{\"password\":\"wrong\"}"));
                Assert.Contains("\"d\":true", PageMethod(site, "/EntitySubEntity.aspx", "VerifyUserPassword", "{\"password\":\"" + password + "\"}"));
            }
        }

        /// <summary>
        /// The portal picker's page method must list the seeded portal together with its link.
        /// </summary>
        [Fact]
        public void PortalPickerListsTheKnownPortals()
        {
            using (var site = SignedIn("/AddClientIndividual.aspx"))
            {
                string json = PageMethod(site, "/AddClientIndividual.aspx", "GetPortalNames");
                Assert.Contains("\"Name\":\"EFTPS\"", json);
                Assert.Contains("https://www.eftps.gov/", json);
            }
        }

        /// <summary>
        /// The calling-code lookup must answer with the id of the country the code belongs to; 44
        /// is the United Kingdom's calling code, and its id is read from the country table rather
        /// than fixed.
        /// </summary>
        [Fact]
        public void CallingCodeFindsItsCountry()
        {
            using (var site = SignedIn("/AddClientIndividual.aspx"))
            {
                int uk = Convert.ToInt32(Scalar("SELECT Id FROM ZALREVIA_Country WHERE Name = 'United Kingdom'"));
                Assert.Contains("\"d\":\"" + uk + "\"", PageMethod(site, "/AddClientIndividual.aspx", "GetCountryCode", "{\"callingCode\":\"44\"}"));
                Assert.Contains("United Kingdom", PageMethod(site, "/EntitySubEntity.aspx", "GetCountries"));
            }
        }

        /// <summary>
        /// Deleting an entity from the entity list must also mark its sub-entity as deleted.
        /// </summary>
        [Fact]
        public void DeletingAnEntitySoftDeletesItsSubEntities()
        {
            string u = Unique();
            int client = NewClient(u), entity = NewEntity(client, u);
            int sub = NewEntity(client, u, entity);
            using (var site = SignedIn("/Entity.aspx?clientid=" + client))
            {
                Assert.Contains("Unit " + u, site.Html);
                string html = site.PostBack("btnConfirmDelete", new Dictionary<string, string> { { "hfSelectedID", entity.ToString() } });
                Assert.DoesNotContain("Unit " + u, html);
            }
            // 2 means both the entity and its sub-entity carry IsDeleted = 1.
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Entity WHERE EntityID IN (@a, @b) AND IsDeleted = 1", "@a", entity, "@b", sub)));
        }

        /// <summary>
        /// Opens the only entity of a new client, then adds a new entity with a contact and a
        /// mailing address, and checks that it was saved under the opened entity.
        /// </summary>
        [Fact]
        public void AddingASubEntitySavesItUnderTheOpenedLevel()
        {
            string u = Unique();
            int client = NewClient(u), parent = NewEntity(client, u);
            using (var site = SignedIn("/Entity.aspx?clientid=" + client))
            {
                // The client has one entity, so the first select link on the page is the one for
                // the parent created above.
                site.PostBack(null, null, Regex.Match(site.Html, "__doPostBack\\((?:&#39;|')([^&']*lnkSelect)").Groups[1].Value);
                site.Get("/EntitySubEntity.aspx");
                var details = EntityDetails(site.Html, "Added Sub " + u, u);
                // The form is filled step by step: entity details, then the contact fields, then
                // the address step and its save.
                site.PostBack("btnAddContact", details);
                details = new Dictionary<string, string> { { "txtContactName", "Gus " + u }, { "txtContactPhone", "5125550111" } };
                site.PostBack("btnNext2", details);
                site.PostBack("Button5");
                string html = site.PostBack("btnSave", new Dictionary<string, string> { { "ddlMailingCountry", Option(site.Html, "ddlMailingCountry", "USA") },
                    { "txtMailingAddress1", "9 Lake Rd" }, { "txtMailingCity", "Austin" }, { "ddlMailingState", Option(site.Html, "ddlMailingState", "TX") }, { "cbSameAsMailing", "on" } });
                Assert.Contains("Entity added successfully.", html);
            }
            // The new entity's ParentEntityID must be the entity opened before the form was
            // loaded.
            Assert.Equal(parent, Convert.ToInt32(Scalar("SELECT ParentEntityID FROM Zalrevia_Entity WHERE BusinessName = @n", "@n", "Added Sub " + u)));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_ClientContact c JOIN Zalrevia_Entity e ON e.EntityID = c.EntityID WHERE e.BusinessName = @n AND c.Name = @g", "@n", "Added Sub " + u, "@g", "Gus " + u)));
        }

        /// <summary>
        /// Saving an edited entity must keep a state form that was stored before, not add it again
        /// or drop it.
        /// </summary>
        [Fact]
        public void EditingAnEntitySavesTheChange()
        {
            string u = Unique();
            int client = NewClient(u), entity = NewEntity(client, u);
            // one of California's three forms was kept when the entity was saved before
            Scalar("INSERT INTO Zalrevia_StateTaxDetail (ClientID, EntityID, State, FormType, FormName, DueDate, ExtendedMonth, ExtensionDueDate) VALUES (0, @e, 'California', 'Income Tax', 'Form 100S', '2025-03-15', '6', '2025-03-17')", "@e", entity);
            using (var site = SignedIn("/Entity.aspx?clientid=" + client))
            {
                site.Get("/EntitySubEntity.aspx?entityid=" + entity);
                site.PostBack("btnNext2", new Dictionary<string, string> { { "txtCompanyName", "Renamed " + u } });
                site.PostBack("Button5");
                Assert.Contains("Entity information updated successfully.", site.PostBack("btnSave"));
            }
            Assert.Equal("Renamed " + u, Scalar("SELECT CompanyNickName FROM Zalrevia_Entity WHERE EntityID = @e", "@e", entity));
            // Example: one row named Form 100S gives "1" + " " + "Form 100S" = "1 Form 100S"; a
            // duplicate would give a count of 2 and no row would give a null.
            Assert.Equal("1 Form 100S", Scalar("SELECT CAST(COUNT(*) AS NVARCHAR(10)) + ' ' + MAX(FormName) FROM Zalrevia_StateTaxDetail WHERE EntityID = @e", "@e", entity));
        }

        /// <summary>
        /// The bank dialog's hidden fields are posted as the page script sets them; the account
        /// must be stored by this postback alone.
        /// </summary>
        [Fact]
        public void BankAccountSavedOnAnEntityIsStoredAtOnce()
        {
            string u = Unique();
            int client = NewClient(u), entity = NewEntity(client, u);
            using (var site = SignedIn("/Entity.aspx?clientid=" + client))
            {
                site.Get("/EntitySubEntity.aspx?entityid=" + entity);
                string html = site.PostBack("btnSaveBankDetail", new Dictionary<string, string> { { "hdnEditBankIndex", "-1" }, { "hdnMdlBankID", "0" }, { "hdnMdlBankName", "Bank " + u },
                    { "hdnMdlAccountNumber", u }, { "hdnMdlCountry", "USA" }, { "hdnMdlAccountType", "Savings" }, { "hdnMdlBankIsActive", "1" } });
                Assert.Contains("Bank account saved.", html);
            }
            Assert.Equal(u, Scalar("SELECT AccountNumber FROM Zalrevia_BankDetails WHERE EntityID = @e AND BankName = @b", "@e", entity, "@b", "Bank " + u));
        }

        [Fact]
        public void PortalSavedOnAnEntityIsStoredAtOnce()
        {
            string u = Unique();
            int client = NewClient(u), entity = NewEntity(client, u);
            using (var site = SignedIn("/Entity.aspx?clientid=" + client))
            {
                site.Get("/EntitySubEntity.aspx?entityid=" + entity);
                string html = site.PostBack("btnSavePortalDetail", new Dictionary<string, string> { { "hdnEditPortalIndex", "-1" }, { "hdnMdlPortalID", "0" },
                    { "hdnMdlPortalName", "IRS e-Services" }, { "hdnMdlPortalUserName", "unit" + u }, { "hdnMdlPortalPassword", "pw" }, { "hdnMdlPortalIsActive", "1" } });
                Assert.Contains("Portal saved.", html);
            }
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_PortalDetails WHERE EntityID = @e AND UserName = @n", "@e", entity, "@n", "unit" + u)));
        }

        /// <summary>
        /// Choosing a state in the state form list posts back and must list that state's forms. The
        /// expected date is two days after a due date that falls on a Saturday, that is, the
        /// following Monday.
        /// </summary>
        [Fact]
        public void PickedStateListsItsFormsWithWeekendDueDatesMoved()
        {
            string u = Unique();
            int client = NewClient(u);
            using (var site = SignedIn("/Entity.aspx?clientid=" + client))
            {
                site.Get("/EntitySubEntity.aspx");
                site.PostBack("btnNext2", EntityDetails(site.Html, "State Forms " + u, u));
                site.PostBack("btnAddState");
                string html = site.PostBack(null, new Dictionary<string, string> { { "ddlStateForm", Option(site.Html, "ddlStateForm", "California") } }, site.FindName("ddlStateForm"));
                Assert.Contains("Form 100S", html);
                Assert.Contains("3/17/2025", html);
            }
        }

        /// <summary>
        /// Ticking the same-as-parent box posts back and must fill the address with the street line
        /// NewClient stored for the parent.
        /// </summary>
        [Fact]
        public void SameAddressAsParentCopiesTheParentsAddress()
        {
            string u = Unique();
            int client = NewClient(u);
            using (var site = SignedIn("/Entity.aspx?clientid=" + client))
            {
                site.Get("/EntitySubEntity.aspx");
                site.PostBack("btnNext2", EntityDetails(site.Html, "Copy Address " + u, u));
                site.PostBack("Button5");
                string html = site.PostBack(null, new Dictionary<string, string> { { "Chk_sameParent", "on" } }, site.FindName("Chk_sameParent"));
                Assert.Contains("value=\"" + u + " Congress Ave\"", html);
            }
        }

        /// <summary>
        /// Adds a date row to the new state form, fills that first row's fields by their full
        /// control names and saves.
        /// </summary>
        [Fact]
        public void AddingAStateTaxFormSavesIt()
        {
            string u = Unique();
            using (var site = SignedIn("/TaxForm.aspx"))
            {
                var form = new Dictionary<string, string> { { "ddlStateHQ", Option(site.Html, "ddlStateHQ", "Texas") }, { "ddlEntityType", Option(site.Html, "ddlEntityType", "C Corporation") },
                    { "ddlFormType", Option(site.Html, "ddlFormType", "Franchise Tax") }, { "txtFormName", "Form " + u } };
                site.PostBack("btnAddContact", form);
                // The repeater's first item has the ctl00 index, so these keys are the full posted
                // names of that item's inputs.
                form["ctl00$MainContent$rptDateDetail$ctl00$txtDueDate"] = "2026-05-15";
                form["ctl00$MainContent$rptDateDetail$ctl00$txtExtendedDueDate"] = "2026-11-16";
                form["ctl00$MainContent$rptDateDetail$ctl00$txtExtendedMonth"] = "6";
                Assert.Contains("Saved successfully!", site.PostBack("btnSave", form));
            }
            Assert.Equal("2026-05-15", Scalar("SELECT DueDate FROM Zalrevia_StateTaxForm WHERE FormName = @n", "@n", "Form " + u));
        }

        /// <summary>
        /// Updating only the description must leave the stored due date, extended date and extended
        /// month as they were.
        /// </summary>
        [Fact]
        public void EditingAStateTaxFormKeepsItsDatesAndSavesTheChange()
        {
            string u = Unique();
            int id = Convert.ToInt32(Scalar("INSERT INTO Zalrevia_StateTaxForm (StateName, EntityType, FormType, FormName, Description, DueDate, ExtendedDueDate, ExtendedMonth) " +
                "VALUES ('Texas', 'C Corporation', 'Franchise Tax', @n, 'old', '2026-05-15', '2026-11-16', 6); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@n", "Form " + u));
            using (var site = SignedIn("/TaxForm.aspx?StateFormID=" + id))
            {
                Assert.Contains("Saved successfully!", site.PostBack("btnUpdate", new Dictionary<string, string> { { "txtDescription", "new " + u } }));
            }
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_StateTaxForm WHERE StateFormID = @i AND Description = @d AND DueDate = '2026-05-15' AND ExtendedMonth = 6", "@i", id, "@d", "new " + u)));
        }

        /// <summary>
        /// Only projects with a federal return value are expected in this list, so the seeded
        /// project is given one.
        /// </summary>
        [Fact]
        public void FederalReturnsListTheProjectsWithAFederalReturn()
        {
            string u = Unique();
            Service("Federal Client " + u, "Active", "1120");
            using (var site = SignedIn("/FedralTaxRetruns.aspx"))
                Assert.Contains("Federal Client " + u, site.Html);
        }

        /// <summary>
        /// The default list shows the Active service; choosing Paused must show the paused one and
        /// hide the active one.
        /// </summary>
        [Fact]
        public void ReadyForEfileFiltersByStatus()
        {
            string u = Unique();
            Service("Paused Client " + u, "Paused");
            Service("Active Client " + u, "Active");
            using (var site = SignedIn("/Project/ReadyforEfile.aspx"))
            {
                Assert.Contains("Active Client " + u, site.Html);
                string html = site.PostBack(null, new Dictionary<string, string> { { "ddlProject", "Paused" } }, site.FindName("ddlProject"));
                Assert.Contains("Paused Client " + u, html);
                Assert.DoesNotContain("Active Client " + u, html);
            }
        }

        /// <summary>
        /// Loads the status page in a fresh session and posts the status button with the service
        /// and project ids in hidden fields. The given dictionary is changed in place.
        /// </summary>
        private static string MarkService(string button, Tuple<int, int> service, Dictionary<string, string> fields)
        {
            using (var site = SignedIn("/Project/ReadyforEfile.aspx"))
            {
                fields["hiddenCommandArgument"] = "Tax Compliance";
                fields["hdnId"] = service.Item2.ToString();
                fields["hdnProjectId"] = service.Item1.ToString();
                return site.PostBack(button, fields);
            }
        }

        /// <summary>
        /// Counts queued mails with the given subject whose body contains the client name; the
        /// unique number in each name keeps counts from other runs out.
        /// </summary>
        private static int QueuedMails(string subject, string client) =>
            Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_EmailNotificationQueue WHERE EmailSubject = @s AND EmailBody LIKE @c", "@s", subject, "@c", "%" + client + "%"));

        /// <summary>
        /// Active moves to Waiting for Payment, and one notification is queued.
        /// </summary>
        [Fact]
        public void WaitingForPaymentIsMarkedAndAdminsMailed()
        {
            string client = "Pay Client " + Unique();
            var service = Service(client, "Active");
            Assert.Contains("Status marked successfully.", MarkService("btn_approved", service, new Dictionary<string, string>()));
            Assert.Equal("Waiting for Payment", Scalar("SELECT Status FROM Zalrevia_ProjectService WHERE Id = @i", "@i", service.Item2));
            Assert.Equal(1, QueuedMails("Project Waiting For Payment Notification", client));
        }

        /// <summary>
        /// Waiting for Payment moves to Invoice Delivered with the invoice number stored, and one
        /// notification is queued.
        /// </summary>
        [Fact]
        public void InvoiceDeliveredIsMarkedWithItsInvoiceAndAdminsMailed()
        {
            string client = "Invoice Client " + Unique();
            var service = Service(client, "Waiting for Payment");
            Assert.Contains("Status marked successfully.", MarkService("btn_InvoiceDelivered", service, new Dictionary<string, string> { { "txtInvoiceno", "INV-7" }, { "txtReceivingDate", "12/01/2026" } }));
            Assert.Equal("INV-7", Scalar("SELECT InvoiceNumber FROM Zalrevia_ProjectService WHERE Id = @i AND Status = 'Invoice Delivered'", "@i", service.Item2));
            Assert.Equal(1, QueuedMails("Project Invoice Delivered Notification", client));
        }

        /// <summary>
        /// Invoice Delivered moves to Ready to e-file. Two mails are expected because Service sets
        /// both a lead (id 2) and a co-lead (id 5).
        /// </summary>
        [Fact]
        public void ReadyToEfileIsMarkedAndLeadsMailed()
        {
            string client = "Efile Client " + Unique();
            var service = Service(client, "Invoice Delivered");
            Assert.Contains("Status marked successfully.", MarkService("btnEfile", service, new Dictionary<string, string> { { "txtInvoiceno2", "INV-8" },
                { "txtInvoiceDeliverDate", "12/01/2026" }, { "hdnInvoiceDeliverDate", "12/01/2026" }, { "txtReceivingDate2", "12/05/2026" } }));
            Assert.Equal("Ready to e-file", Scalar("SELECT Status FROM Zalrevia_ProjectService WHERE Id = @i", "@i", service.Item2));
            Assert.Equal(2, QueuedMails("Project Ready for e-file", client)); // the lead and the co-lead
        }

        /// <summary>
        /// The check must answer with one row whether or not the number is known. Exists goes
        /// through ToString and ToBoolean, so a bit or a True/False text passes, while a text such
        /// as "1" would make ToBoolean throw FormatException.
        /// </summary>
        [Fact]
        public void TaxNumberCheckAnswersOneRowEitherWay()
        {
            var known = Run("CheckTaxNumberExists", "@Number", "123-45-6789").Tables[0];
            var unknown = Run("CheckTaxNumberExists", "@Number", "000-00-0000").Tables[0];
            Assert.True(Convert.ToBoolean(known.Rows[0]["Exists"].ToString()));
            Assert.False(Convert.ToBoolean(unknown.Rows[0]["Exists"].ToString()));
        }

        /// <summary>
        /// An unknown parent must still give one row, with 0 for both ids, not an empty result.
        /// </summary>
        [Fact]
        public void UnknownImportParentGivesClientZero()
        {
            var row = Run("GetParentClientInfo", "@ParentName", "No Such Parent Ltd").Tables[0].Rows[0];
            Assert.Equal(0, Convert.ToInt32(row["ClientID"]));
            Assert.Equal(0, Convert.ToInt32(row["ParentEntityID"]));
        }

        /// <summary>
        /// With the tax year ending in month 6, the due date of Form 100 and the extended date six
        /// months after it are expected as MM/dd/yyyy text.
        /// </summary>
        [Fact]
        public void StateFormDatesFollowTheTaxYearEnd()
        {
            var june = Run("GetStateWiseTaxForm", "@StateName", "California", "@TaxYearMonth", "6").Tables[0];
            // DataTable.Select picks the row by form name, since the table holds every form of the
            // state.
            var row = june.Select("FormName = 'Form 100'")[0];
            Assert.Equal("04/15/2025", row["DueDates"].ToString());
            Assert.Equal("10/15/2025", row["NewDueDates"].ToString());
        }

        /// <summary>
        /// A form with the same state, type, name and dates as a seeded one must be flagged with
        /// IsDuplicate = 1.
        /// </summary>
        [Fact]
        public void DuplicateStateFormIsReported()
        {
            var result = Run("CheckDuplicateTaxForm", "@StateName", "California", "@FormType", "Income Tax", "@FormName", "Form 100",
                "@DueDate", "2025-04-15", "@ExtendedDueDate", "2025-10-15", "@ExtendedMonth", 6).Tables[0];
            Assert.Equal(1, Convert.ToInt32(result.Rows[0]["IsDuplicate"]));
        }

        /// <summary>
        /// The function is called through a plain SELECT; a Saturday must move two days forward to
        /// the following Monday.
        /// </summary>
        [Fact]
        public void NextWorkingDaySkipsTheWeekend()
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand("SELECT dbo.GetNextWorkingDay(@InputDate)", connection))
            {
                command.Parameters.AddWithValue("@InputDate", new DateTime(2025, 4, 12));
                connection.Open();
                Assert.Equal(new DateTime(2025, 4, 14), Convert.ToDateTime(command.ExecuteScalar()));
            }
        }
    }
}
