using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace ElreDor.Tests
{
    /// <summary>
    /// The client and entity pages through the running site (signed in through the mailed link), and the
    /// rules their procedures keep, checked on the running SQL Server stand-in against the seed rows of
    /// db/20-clients.sql.
    /// </summary>
    public class ClientsTests
    {
        private const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=ElreDor;User ID=elredor;Password=elredor;Encrypt=False";

        private static DataSet Run(string procedure, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure })
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                var data = new DataSet();
                new SqlDataAdapter(command).Fill(data);
                return data;
            }
        }


        private static object Scalar(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>A number no earlier run has used (tax numbers, names).</summary>
        private static string Unique() => (DateTime.UtcNow.Ticks / 10000 % 1000000000).ToString("D9");

        private static HttpClient Http(SiteClient site) =>
            (HttpClient)typeof(SiteClient).GetField("http", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(site);

        /// <summary>Calls a page method as the page script does and returns the JSON answer.</summary>
        private static string PageMethod(SiteClient site, string page, string method, string json = "{}")
        {
            var response = Http(site).PostAsync(page + "/" + method, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The value of the option with the given text in the select whose name ends with the id.</summary>
        private static string Option(string html, string selectId, string text)
        {
            var select = Regex.Match(html, "<select[^>]*name=\"[^\"]*" + Regex.Escape(selectId) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            var option = Regex.Match(select.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"[^>]*>\\s*" + Regex.Escape(text) + "\\s*</option>");
            Assert.True(option.Success, "no option " + text + " in " + selectId);
            return HttpUtility.HtmlDecode(option.Groups[1].Value);
        }

        /// <summary>Posts the page's form back with files, as a click on an upload button does.</summary>
        private static string PostFiles(SiteClient site, string button, string fileField, params Tuple<string, byte[]>[] files)
        {
            var fields = (Dictionary<string, string>)typeof(SiteClient).GetMethod("FormFields", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { site.Html });
            var isSubmit = typeof(SiteClient).GetMethod("IsSubmit", BindingFlags.NonPublic | BindingFlags.Instance);
            var content = new MultipartFormDataContent();
            foreach (var field in fields.Where(f => !(bool)isSubmit.Invoke(site, new object[] { f.Key })))
                content.Add(new StringContent(field.Value), field.Key);
            content.Add(new StringContent(button), site.FindName(button));
            foreach (var file in files)
                content.Add(new ByteArrayContent(file.Item2), site.FindName(fileField), file.Item1);
            var action = Regex.Match(site.Html, "<form[^>]*action=\"([^\"]*)\"");
            var response = Http(site).PostAsync(new Uri(new Uri(site.Url), HttpUtility.HtmlDecode(action.Groups[1].Value)), content).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>An Excel sheet (through the site's EPPlus) with the given header row and rows.</summary>
        private static byte[] Sheet(string[] header, params string[][] rows)
        {
            var epplus = Assembly.LoadFrom(Path.Combine(SiteClient.RepoRoot(), "src", "bin", "EPPlus.dll"));
            var packageType = epplus.GetType("OfficeOpenXml.ExcelPackage");
            using (var package = (IDisposable)Activator.CreateInstance(packageType))
            {
                object workbook = packageType.GetProperty("Workbook").GetValue(package);
                object sheets = workbook.GetType().GetProperty("Worksheets").GetValue(workbook);
                object sheet = sheets.GetType().GetMethod("Add", new[] { typeof(string) }).Invoke(sheets, new object[] { "Clients" });
                object cells = sheet.GetType().GetProperty("Cells").GetValue(sheet);
                var item = cells.GetType().GetProperty("Item", new[] { typeof(int), typeof(int) });
                var all = new[] { header }.Concat(rows).ToArray();
                for (int r = 0; r < all.Length; r++)
                    for (int c = 0; c < all[r].Length; c++)
                    {
                        object cell = item.GetValue(cells, new object[] { r + 1, c + 1 });
                        cell.GetType().GetProperty("Value").SetValue(cell, all[r][c]);
                    }
                return (byte[])packageType.GetMethod("GetAsByteArray", Type.EmptyTypes).Invoke(package, null);
            }
        }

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

        [Fact]
        public void EntityPageDrillsIntoSubEntities()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.Get("/Entity.aspx?clientid=2");
                Assert.Contains("Bluebird Properties LP", html);
                var select = Regex.Match(html, "__doPostBack\\(&#39;([^&]*lnkSelect)&#39;|__doPostBack\\('([^']*lnkSelect)'");
                Assert.True(select.Success, "no entity link");
                string target = select.Groups[1].Success && select.Groups[1].Value != "" ? select.Groups[1].Value : select.Groups[2].Value;
                html = site.PostBack(null, null, target);
                Assert.Contains("Bluebird Oakland Unit 4 LLC", html);
            }
        }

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

        private static string[] ImportRow(params string[] headerValues)
        {
            var row = new string[ImportHeader.Length];
            for (int i = 0; i < headerValues.Length; i += 2)
                row[Array.IndexOf(ImportHeader, headerValues[i])] = headerValues[i + 1];
            return row;
        }

        private static SiteClient SignedIn(string page)
        {
            var site = new SiteClient();
            site.SignIn();
            site.Get(page);
            return site;
        }

        [Fact]
        public void DeletingAClientSoftDeletesItAndItsEntities()
        {
            string u = Unique();
            int clientId = Convert.ToInt32(Scalar("INSERT INTO Zalrevia_Client (Type, FirstName, LastName, Number) VALUES ('Individual', 'Dora', @n, @n); SELECT CAST(SCOPE_IDENTITY() AS INT)", "@n", u));
            Scalar("INSERT INTO Zalrevia_Entity (ClientID, Type, BusinessName) VALUES (@c, 'Entity', @n)", "@c", clientId, "@n", "Dora Holdings " + u);
            using (var site = SignedIn("/Client.aspx"))
            {
                Assert.Contains("Dora " + u, site.Html);
                string html = site.PostBack("btnConfirmDelete", new Dictionary<string, string> { { "hfSelectedID", clientId.ToString() } });
                Assert.DoesNotContain("Dora " + u, html);
                Assert.Equal(2, Convert.ToInt32(Scalar("SELECT (SELECT COUNT(*) FROM Zalrevia_Client WHERE ClientID = @c AND IsDeleted = 1) + (SELECT COUNT(*) FROM Zalrevia_Entity WHERE ClientID = @c AND IsDeleted = 1)", "@c", clientId)));
            }
        }

        [Fact]
        public void BulkImportAddsTheClientWithContactAndProjectServices()
        {
            string u = Unique(), name = "Import Works " + u;
            byte[] sheet = Sheet(ImportHeader, ImportRow("SrNo", "1", "Record Type", "Entity", "Client", name, "Business Name", name, "Number", "77-" + u,
                "Primary Contact Name", "Ivy " + u, "Country of Citizenship", "USA", "Permanent address is the same", "Yes", "Location", "Chicago",
                "Lead", "Mary Manager", "Deadline", "03/15/2027", "Tax Compliance", "Yes", "Bookkeeping", "Yes", "Tier1", "Uma User"));
            using (var site = SignedIn("/Client.aspx"))
            {
                string html = PostFiles(site, "btnUpload", "fileUpload", Tuple.Create("clients.xlsx", sheet));
                Assert.Contains("The client has been added successfully.", html);
                Assert.Contains(name, html);
            }
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_ClientContact c JOIN Zalrevia_Entity e ON e.EntityID = c.EntityID WHERE e.Number = @n AND c.Name = @p", "@n", "77-" + u, "@p", "Ivy " + u)));
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_ProjectService s JOIN Zalrevia_ProjectMaster p ON p.Project_id = s.ProjectID WHERE p.Entity = @n", "@n", name)));
        }

        [Fact]
        public void BulkImportRefusesAChildOfAnUnknownParent()
        {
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
            Func<string, string, string, string[]> person = (first, last, number) =>
                header.Select(h => h == "Record Type" ? "Individual" : h == "First Name" ? first : h == "Last Name" ? last : h == "Number" ? number
                    : h == "Country of Citizenship" ? "USA" : h == "Permanent address is the same" ? "Yes" : "").ToArray();
            byte[] sheet = Sheet(header, person("Olga", u, "9" + u), person("Copy", u, "123-45-6789"));
            using (var site = SignedIn("/Client.aspx"))
            {
                site.PostBack(null, null, "ctl00$lnkAdminConsole");
                site.Get("/Clients.aspx");
                string html = PostFiles(site, "btnUpload", "fileUpload", Tuple.Create("older.xlsx", sheet));
                Assert.Contains("with Tax Number (123-45-6789) already exists in the system", html);
            }
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Client WHERE Number = @n AND FirstName = 'Olga'", "@n", "9" + u)));
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM Zalrevia_Client WHERE LastName = @n AND FirstName = 'Copy'", "@n", u)));
        }

        [Fact]
        public void ExportGivesAnExcelFileOfTheClients()
        {
            using (var site = SignedIn("/Client.aspx"))
            {
                string file = site.PostBack(null, null, "ctl00$MainContent$lnkExportExcel");
                Assert.StartsWith("PK", file);
                Assert.Contains("xl/worksheets/sheet1.xml", file);
            }
        }

        [Fact]
        public void TaxNumberCheckAnswersOneRowEitherWay()
        {
            var known = Run("CheckTaxNumberExists", "@Number", "123-45-6789").Tables[0];
            var unknown = Run("CheckTaxNumberExists", "@Number", "000-00-0000").Tables[0];
            Assert.True(Convert.ToBoolean(known.Rows[0]["Exists"].ToString()));
            Assert.False(Convert.ToBoolean(unknown.Rows[0]["Exists"].ToString()));
        }

        [Fact]
        public void UnknownImportParentGivesClientZero()
        {
            var row = Run("GetParentClientInfo", "@ParentName", "No Such Parent Ltd").Tables[0].Rows[0];
            Assert.Equal(0, Convert.ToInt32(row["ClientID"]));
            Assert.Equal(0, Convert.ToInt32(row["ParentEntityID"]));
        }

        [Fact]
        public void StateFormDatesFollowTheTaxYearEnd()
        {
            var june = Run("GetStateWiseTaxForm", "@StateName", "California", "@TaxYearMonth", "6").Tables[0];
            var row = june.Select("FormName = 'Form 100'")[0];
            Assert.Equal("04/15/2025", row["DueDates"].ToString());
            Assert.Equal("10/15/2025", row["NewDueDates"].ToString());
        }

        [Fact]
        public void DuplicateStateFormIsReported()
        {
            var result = Run("CheckDuplicateTaxForm", "@StateName", "California", "@FormType", "Income Tax", "@FormName", "Form 100",
                "@DueDate", "2025-04-15", "@ExtendedDueDate", "2025-10-15", "@ExtendedMonth", 6).Tables[0];
            Assert.Equal(1, Convert.ToInt32(result.Rows[0]["IsDuplicate"]));
        }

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
