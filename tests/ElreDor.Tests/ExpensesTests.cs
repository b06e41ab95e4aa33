/*
 * Runs expense claims through the running site and checks the results in the database. Where a
 * test needs claims to exist, it writes them directly through the claim stored procedures. Post
 * builds every form submission as a browser would, from the fields of the page last loaded into a
 * SiteClient, so each post needs that page loaded first. An HTML answer becomes the page for the
 * next post, and file answers are returned as bytes. Tests that act on a period get a random
 * half-month period from NewPeriod so they do not see each other's claims, then find that
 * employee's row on the approver page by user id and period text. Mail checks compare the queue
 * count before and after, since these tests never clear the queue.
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
    /// Expense claims through the running site, signed in through the mailed link: the claim form with PDF
    /// receipts, the claim list, the approver's periods, the employee period page, exports and the report.
    /// Claims the approver pages act on are put in through db/50-expenses.sql's procedures, each test in a
    /// period of its own, with their receipt files in the web root's receipt folder.
    /// </summary>
    public class ExpensesTests
    {
        /// <summary>
        /// Receipts are written under src, in the folder the site serves at /Expense Upload Files/,
        /// as the link checks in the tests show.
        /// </summary>
        private static readonly string ReceiptFolder = Path.Combine(SiteClient.RepoRoot(), "src", "Expense Upload Files");
        /// <summary>
        /// User ids of the claim owners; they appear as User_Id in the claim table and as
        /// data-userid on the approver rows.
        /// </summary>
        private const long Uma = 3, Hana = 4, Alan = 5, Mary = 2;
        /// <summary>
        /// One generator shared by NewPeriod, used under a lock because Random is not safe to call
        /// from several threads at once.
        /// </summary>
        private static readonly Random Rng = new Random();

        // ---------------------------------------------------------------- helpers

        private static DataTable Query(string sql, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(sql, connection))
            {
                // Text with no space is run as a stored procedure of that name, for example
                // UpdateExpenseClaimStatus; anything else runs as SQL.
                if (!sql.Contains(" ")) command.CommandType = CommandType.StoredProcedure;
                // nameValues alternates parameter name and value, so its count must be even; a
                // null value is sent as DBNull.
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                var data = new DataTable();
                // Fill opens and closes the connection itself. The result is always a DataTable,
                // with no rows for statements that return none.
                new SqlDataAdapter(command).Fill(data);
                return data;
            }
        }

        /// <summary>
        /// Rows[0] throws when the claim no longer exists.
        /// </summary>
        private static string Status(long claimId) =>
            Convert.ToString(Query("SELECT Status FROM dbo.ZALREVIA_Expense_Claim WHERE Id = @Id", "@Id", claimId).Rows[0][0]);

        private static int QueuedMails(string toEmail, string subject) =>
            Convert.ToInt32(Query("SELECT COUNT(*) FROM dbo.ZALREVIA_EmailNotificationQueue WHERE ToEmail = @To AND EmailSubject = @Subject",
                "@To", toEmail, "@Subject", subject).Rows[0][0]);

        /// <summary>A one-page PDF.</summary>
        private static byte[] Pdf(string text)
        {
            // Five objects in order: catalog, page tree, page, content stream and font. The stream
            // is filled in below once its length is known. Object numbers are the index plus one,
            // which the "n 0 R" references rely on.
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                null,
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            // Draws the text in 18-point Helvetica at 72,700 from the page's lower-left corner,
            // inside a PDF literal string.
            string stream = "BT /F1 18 Tf 72 700 Td (" + text + ") Tj ET";
            // /Length counts characters, which equals bytes because the whole file is encoded as
            // ASCII.
            objects[3] = "<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream";
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                // Records each object's start before appending it. With ASCII encoding the
                // builder's length is the byte offset the xref table needs.
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            // startxref must point at the xref keyword, so its offset is the length before the
            // table is written.
            int xref = pdf.Length;
            // The table covers objects 0 to 5. Entry 0 is the free-list head with generation
            // 65535, as the PDF format requires, so the size is the object count plus one, 6 here.
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            // Each entry is a ten-digit offset, generation 00000 and n for in use. The first
            // object starts right after the nine-character header line, so its entry is
            // 0000000009.
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        /// <summary>
        /// t- plus twelve hex characters of a new GUID. Every file is unique, and the period page
        /// test can find any receipt link by the t- prefix.
        /// </summary>
        private static string NewFileName() => "t-" + Guid.NewGuid().ToString("N").Substring(0, 12) + ".pdf";

        /// <summary>A claim put in as the claim form would (with its receipt files on disk); returns its id.</summary>
        private static long NewClaim(long userId, DateTime date, string amount, string status, params string[] files)
        {
            // Uses the procedure the claim form uses, with a null Id so that a new claim is made;
            // its id comes back in the output parameter.
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand("InsertOrUpdateExpenseClaim", connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddWithValue("@Id", DBNull.Value);
                command.Parameters.AddWithValue("@Description", "Travel");
                command.Parameters.AddWithValue("@Project", "Bluebird Holdings LLC");
                command.Parameters.AddWithValue("@Date", date);
                command.Parameters.AddWithValue("@Remarks", "test " + Guid.NewGuid().ToString("N"));
                // The amount is passed as the given text, for example 10.50.
                command.Parameters.AddWithValue("@TotalExpenseAmount", amount);
                command.Parameters.AddWithValue("@Status", status);
                command.Parameters.AddWithValue("@Currency", "USD");
                command.Parameters.AddWithValue("@IsExpenseByOffice", false);
                command.Parameters.AddWithValue("@User_Id", userId);
                command.Parameters.AddWithValue("@Project_id", "2");
                command.Parameters.AddWithValue("@SubmittedBy", userId);
                var id = command.Parameters.Add("@NewExpenseClaimID", SqlDbType.BigInt);
                id.Direction = ParameterDirection.Output;
                connection.Open();
                command.ExecuteNonQuery();
                long claimId = (long)id.Value;
                // The folder is created when missing. Each receipt is on disk before its row is
                // added, so a page that lists the claim links to an existing file.
                Directory.CreateDirectory(ReceiptFolder);
                foreach (string file in files)
                {
                    File.WriteAllBytes(Path.Combine(ReceiptFolder, file), Pdf("Receipt " + file));
                    using (var fileCommand = new SqlCommand("InsertOrUpdateExpenseFile", connection) { CommandType = CommandType.StoredProcedure })
                    {
                        fileCommand.Parameters.AddWithValue("@Id", DBNull.Value);
                        fileCommand.Parameters.AddWithValue("@ExpenseId", claimId);
                        fileCommand.Parameters.AddWithValue("@ExpenseFiles", file);
                        fileCommand.Parameters.Add("@NewId", SqlDbType.BigInt).Direction = ParameterDirection.Output;
                        fileCommand.ExecuteNonQuery();
                    }
                }
                return claimId;
            }
        }

        /// <summary>
        /// A half-month period of its own for a test: (a date in it, its text as the periods list writes it);
        /// a recent one is in the approver's period list (the last twelve months).
        /// </summary>
        private static Tuple<DateTime, string> NewPeriod(bool recent = false)
        {
            lock (Rng)
            {
                // A recent period lies two to ten months back, inside the approver list's twelve
                // months. Otherwise the year is random from 2015 to 2024 and this month is unused.
                var month = DateTime.Today.AddMonths(-Rng.Next(2, 11));
                var start = recent
                    ? new DateTime(month.Year, month.Month, Rng.Next(2) == 0 ? 1 : 16)
                    : new DateTime(Rng.Next(2015, 2025), Rng.Next(1, 13), Rng.Next(2) == 0 ? 1 : 16);
                // A period from the 1st ends on the 15th; one from the 16th ends on the last day
                // of the month, for example 16 March plus a month is 16 April, less 16 days gives
                // 31 March.
                var end = start.Day == 1 ? start.AddDays(14) : start.AddMonths(1).AddDays(-start.Day);
                // The date is the start plus three days, the 4th or the 19th, so a claim up to two
                // days later stays in the same period. The text is both dates as MM/dd/yyyy joined
                // by a hyphen, for example 03/16/2024-03/31/2024.
                return Tuple.Create(start.AddDays(3), start.ToString("MM/dd/yyyy") + "-" + end.ToString("MM/dd/yyyy"));
            }
        }

        private static SiteClient Admin()
        {
            var site = new SiteClient();
            // Signs in with SignIn's default account and follows the master page's lnkAdminConsole
            // link by postback before any test page is opened.
            site.SignIn();
            site.PostBack(null, null, "ctl00$lnkAdminConsole");
            return site;
        }

        /// <summary>Separates the values of a field posted more than once (a multiple list).</summary>
        private const char Many = '\u0001';

        /// <summary>Every option value of a list, to post it all selected.</summary>
        private static string AllOptions(string html, string selectId)
        {
            // Finds the list by its id attribute and collects every option value, decoded and
            // joined with Many, so Post sends one field per value.
            var select = Regex.Match(html, "<select[^>]*id=\"" + selectId + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            return string.Join(Many.ToString(), Regex.Matches(select.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"").Cast<Match>()
                .Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)));
        }

        /// <summary>
        /// Posts each report filter list with all its options selected; tests then replace the
        /// employee filter with a single user id.
        /// </summary>
        private static Dictionary<string, string> AllReportFilters(string html) => new Dictionary<string, string>
        {
            { "ddlEmployeeFilterNew", AllOptions(html, "ddlEmployeeFilterNew") }, { "ddlClientFilter", AllOptions(html, "ddlClientFilter") },
            { "ddlTaskFilterNew", AllOptions(html, "ddlTaskFilterNew") }, { "ddlLocationFilter", AllOptions(html, "ddlLocationFilter") }
        };

        /// <summary>
        /// Posts the page's form as the browser does (multipart when files are sent): every field of the form
        /// but its buttons, the values given, the clicked button or the event target. An HTML answer becomes
        /// the client's page; the answer is returned with its bytes.
        /// </summary>
        private static Tuple<HttpResponseMessage, byte[]> Post(SiteClient site, IDictionary<string, string> values, string button = null,
            string eventTarget = null, IDictionary<string, byte[]> files = null, string fileField = null)
        {
            string html = site.Html;
            // Starts from every field FormFields reads from the loaded page.
            var fields = SiteClient.FormFields(html);
            // Removes every submit, button and image input, because ASP.NET takes a posted button
            // name as the button that was clicked; only the button given below is put back.
            foreach (Match submit in Regex.Matches(html, "<input[^>]*type=\"(submit|button|image)\"[^>]*>"))
                fields.Remove(HttpUtility.HtmlDecode(Regex.Match(submit.Value, "name=\"([^\"]+)\"").Groups[1].Value));
            // Names such as btnSave go through site.FindName to get the form name the page uses,
            // and the button's value can be anything.
            if (button != null) fields[site.FindName(button)] = "x";
            // An event target stands in for a __doPostBack call, such as a link button or an
            // auto-posting list.
            if (eventTarget != null) fields["__EVENTTARGET"] = site.FindName(eventTarget);
            // Given values are applied last, so they replace any page field or target set under
            // the same name.
            if (values != null)
                foreach (var pair in values)
                    fields[site.FindName(pair.Key)] = pair.Value;
            HttpContent content;
            if (files != null)
            {
                var multipart = new MultipartFormDataContent();
                foreach (var pair in fields)
                    foreach (string value in pair.Value.Split(Many))
                        multipart.Add(new StringContent(value), pair.Key);
                foreach (var file in files)
                {
                    var part = new ByteArrayContent(file.Value);
                    // A .pdf name is sent as application/pdf and anything else as text/plain, so
                    // the .txt receipt test sends a non-PDF type.
                    part.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(file.Key.EndsWith(".pdf") ? "application/pdf" : "text/plain");
                    // Every file goes under the one file field's form name, with the dictionary
                    // key as its file name.
                    multipart.Add(part, site.FindName(fileField), file.Key);
                }
                content = multipart;
            }
            else
            {
                // Written out here: FormUrlEncodedContent refuses a view state this long under Mono.
                content = new StringContent(string.Join("&", fields.SelectMany(pair => pair.Value.Split(Many)
                    .Select(value => HttpUtility.UrlEncode(pair.Key) + "=" + HttpUtility.UrlEncode(value)))),
                    Encoding.ASCII, "application/x-www-form-urlencoded");
            }
            // Posts to the form's action, decoded and resolved against the current page URL.
            var form = Regex.Match(html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            // Http(site) comes from SiteClient; the call blocks until the whole answer is read.
            var response = Http(site).PostAsync(new Uri(new Uri(site.Url), HttpUtility.HtmlDecode(form.Groups[1].Value)), content).Result;
            byte[] bytes = response.Content.ReadAsByteArrayAsync().Result;
            // Only an HTML answer replaces the client's page and URL, taken from the request that
            // produced it. An exported file leaves the previous page in place and is returned only
            // as bytes.
            if ((response.Content.Headers.ContentType?.MediaType ?? "") == "text/html")
            {
                site.Html = Encoding.UTF8.GetString(bytes);
                site.Url = response.RequestMessage.RequestUri.ToString();
            }
            return Tuple.Create(response, bytes);
        }

        private static string OptionValue(string html, string selectId, string text)
        {
            // Same lookup as in the evaluation tests but by select id, with the value
            // HTML-decoded; a missing option gives an empty string.
            var select = Regex.Match(html, "<select[^>]*id=\"" + selectId + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            return HttpUtility.HtmlDecode(Regex.Match(select.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</option>").Groups[1].Value);
        }

        /// <summary>Fills and saves the claim form (the page is already open in the client).</summary>
        private static string SaveClaimForm(SiteClient site, string project, string type, string date, string amount, string remarks, IDictionary<string, byte[]> files)
        {
            // Project and type are posted as the values of the options with the given texts, while
            // the date goes in as typed, for example 2026-01-05.
            Post(site, new Dictionary<string, string>
            {
                { "ddlProject", OptionValue(site.Html, "ddlProject", project) },
                { "ddlExpenseType", OptionValue(site.Html, "ddlExpenseType", type) },
                { "TxtDate", date }, { "txtTotalExpenseAmount", amount }, { "TxtRemarks", remarks }, { "ddlCurrency", "USD" }
            }, "btnSave", null, files, "fileUpload");
            return site.Html;
        }

        private static DataTable ClaimsWithRemarks(string remarks) =>
            Query("SELECT Id, User_Id, Status, Currency, Remarks, TotalExpenseAmount FROM dbo.ZALREVIA_Expense_Claim WHERE Remarks = @R", "@R", remarks);

        /// <summary>The form name of the row checkbox of an employee period on the approver page.</summary>
        private static string RowCheckbox(string html, long userId, string range)
        {
            // Finds the row by data-userid and data-range, then takes the first name ending in
            // CategoryID after it, across lines, as that row's checkbox. The range must match
            // NewPeriod's text exactly.
            var row = Regex.Match(html, "data-userid=['\"]" + userId + "['\"] data-range=['\"]" + Regex.Escape(range) + "['\"].*?name=\"([^\"]*CategoryID)\"", RegexOptions.Singleline);
            Assert.True(row.Success, "no row for " + userId + " " + range);
            return HttpUtility.HtmlDecode(row.Groups[1].Value);
        }

        /// <summary>The rows of one tab (the other tabs keep their rows hidden on the page).</summary>
        private static string Pane(string html, string tab) =>
            Regex.Match(html, "data-pane=\"" + tab + "\".*?(?=class=\"exp-pane\"|$)", RegexOptions.Singleline).Value;

        /// <summary>
        /// True when any row in the given HTML has the user id and range. Tests pass one pane, so
        /// the hidden rows of other tabs do not count.
        /// </summary>
        private static bool HasRow(string html, long userId, string range) =>
            Regex.IsMatch(html, "data-userid=['\"]" + userId + "['\"] data-range=['\"]" + Regex.Escape(range) + "['\"]");

        private static string Tab(SiteClient site, string tab)
        {
            // Switching tabs is a postback with the tab's hash in hfActiveTab and TabClick as the
            // event target; the answer becomes the client's page.
            Post(site, new Dictionary<string, string> { { "hfActiveTab", tab } }, null, "TabClick");
            return site.Html;
        }

        private static byte[] Export(SiteClient site, string linkButton, params string[] checkboxes)
        {
            // Each ticked checkbox posts on, as a browser does for a checkbox with no value
            // attribute.
            var values = checkboxes.ToDictionary(c => c, c => "on");
            // Posts the export link button by its full form name and returns the file bytes.
            var answer = Post(site, values, null, "ctl00$MainContent$" + linkButton);
            return answer.Item2;
        }

        /// <summary>
        /// The employee period page takes employee, status, range and email in the query string,
        /// each value URL-encoded.
        /// </summary>
        private static string UserPeriodUrl(long userId, string name, string status, string range, string email) =>
            "/Timesheet/UserExpenseDetail.aspx?EmployeeID=" + userId + "&UserName=" + HttpUtility.UrlEncode(name) + "&Status=" + status
            + "&DateRange=" + HttpUtility.UrlEncode(range) + "&TotalExpenseClaim=1&UserEmail=" + HttpUtility.UrlEncode(email) + "&Currency=USD";

        // ---------------------------------------------------------------- claim form and list

        [Fact]
        public void AddingAClaimWithPdfReceiptsListsItWithItsReceiptLinks()
        {
            using (var site = Admin())
            {
                site.Get("/Timesheet/ExpenseClaim.aspx");
                string remarks = "Claim " + Guid.NewGuid().ToString("N");
                string first = NewFileName(), second = NewFileName();
                // Two PDF receipts go with the claim; after saving, the site moves to the claim
                // list and shows both receipt links.
                string html = SaveClaimForm(site, "Bluebird Holdings LLC", "Travel", "2026-01-05", "45.50", remarks,
                    new Dictionary<string, byte[]> { { first, Pdf("one") }, { second, Pdf("two") } });
                Assert.Contains("/Timesheet/ExpenseClaimDetail", site.Url);
                var claim = ClaimsWithRemarks(remarks);
                Assert.Equal(1, claim.Rows.Count);
                // The admin claims for itself, so the stored owner is user 1.
                Assert.Equal(1L, Convert.ToInt64(claim.Rows[0]["User_Id"]));
                Assert.Contains("/Expense Upload Files/" + first, html);
                Assert.Contains("/Expense Upload Files/" + second, html);
                Assert.True(File.Exists(Path.Combine(ReceiptFolder, first)));
            }
        }

        [Fact]
        public void AReceiptThatIsNotAPdfIsRefusedAndNoClaimIsSaved()
        {
            using (var site = Admin())
            {
                site.Get("/Timesheet/ExpenseClaim.aspx");
                string remarks = "Claim bad " + Guid.NewGuid().ToString("N");
                // A .txt receipt must be refused with a message, keep the form open and leave no
                // claim with these remarks.
                string html = SaveClaimForm(site, "Bluebird Holdings LLC", "Travel", "2026-01-06", "10", remarks,
                    new Dictionary<string, byte[]> { { "notes.txt", Encoding.ASCII.GetBytes("not a pdf") } });
                Assert.Contains("Only PDF files are allowed.", html);
                Assert.Contains("/Timesheet/ExpenseClaim", site.Url);
                Assert.Equal(0, ClaimsWithRemarks(remarks).Rows.Count);
            }
        }

        [Fact]
        public void IslamabadEmployeesGetTheOfficeProjectTypeAndCurrency()
        {
            using (var site = new SiteClient())
            {
                site.SignIn("iqbal.isb@contoso-staff.example");
                string html = site.Get("/Timesheet/ExpenseClaim.aspx");
                // For this user the project and currency lists are disabled with one preselected
                // choice, the type list has exactly two options and the mileage block is hidden.
                string project = Regex.Match(html, "<select[^>]*id=\"ddlProject\"[^>]*>.*?</select>", RegexOptions.Singleline).Value;
                Assert.Contains("aspNetDisabled", project);
                Assert.Matches("selected=\"selected\"[^>]*>BelsaFen Technologies Private Limited<", project);
                Assert.DoesNotContain("Bluebird", project);
                string types = Regex.Match(html, "<select[^>]*id=\"ddlExpenseType\"[^>]*>.*?</select>", RegexOptions.Singleline).Value;
                Assert.Equal(2, Regex.Matches(types, "<option").Count);
                Assert.Contains("value=\"32\"", types);
                string currency = Regex.Match(html, "<select[^>]*id=\"ddlCurrency\".*?</select>", RegexOptions.Singleline).Value;
                Assert.Contains("aspNetDisabled", currency);
                Assert.Matches("<option[^>]*selected=\"selected\"[^>]*>PKR<", currency);
                Assert.Matches("id=\"mileDiv\"[^>]*display:none", html);
            }
        }

        [Fact]
        public void EditingAClaimKeepsItsRemarksAndCurrency()
        {
            using (var site = Admin())
            {
                site.Get("/Timesheet/ExpenseClaim.aspx");
                string remarks = "Claim " + Guid.NewGuid().ToString("N");
                SaveClaimForm(site, "John Carter", "Meals", "2026-01-07", "20", remarks, new Dictionary<string, byte[]> { { NewFileName(), Pdf("a") } });
                long id = Convert.ToInt64(ClaimsWithRemarks(remarks).Rows[0]["Id"]);
                // The currency is changed directly in the table, so the check after the edit shows
                // whether the update keeps the stored currency.
                Query("UPDATE dbo.ZALREVIA_Expense_Claim SET Currency = 'EUR' WHERE Id = @Id", "@Id", id);
                string html = site.Get("/Timesheet/ExpenseClaim.aspx?Id=" + id);
                Assert.Contains(remarks, html);
                Assert.Contains("value=\"2026-01-07\"", html);
                // Only the amount changes; the other fields post as the edit page filled them in.
                Post(site, new Dictionary<string, string> { { "txtTotalExpenseAmount", "21.75" } }, "btnUpdate");
                Assert.Contains("/Timesheet/ExpenseClaimDetail", site.Url);
                var claim = ClaimsWithRemarks(remarks);
                // The assertion expects the amount back as the text 21.75.
                Assert.Equal("21.75", claim.Rows[0]["TotalExpenseAmount"]);
                Assert.Equal("EUR", claim.Rows[0]["Currency"]);
            }
        }

        [Fact]
        public void DeletingAReceiptRemovesItFromTheClaim()
        {
            using (var site = Admin())
            {
                string keep = NewFileName(), drop = NewFileName();
                // drop is inserted before keep, so DeleteFile$0, the grid's first row, is expected
                // to be drop.
                long id = NewClaim(1, new DateTime(2026, 1, 8), "5", "In Progress", drop, keep);
                string html = site.Get("/Timesheet/ExpenseClaim.aspx?Id=" + id);
                Assert.Contains(drop, html);
                // The delete link may be written with HTML-encoded or plain quotes; groups 1 and 2
                // match the first form, groups 3 and 4 the second.
                var delete = Regex.Match(html, "__doPostBack\\(&#39;([^&]*GridViewExpenseFiles)&#39;,&#39;(DeleteFile\\$0)&#39;\\)|__doPostBack\\('([^']*GridViewExpenseFiles)','(DeleteFile\\$0)'\\)");
                Assert.True(delete.Success, "no delete link");
                string target = delete.Groups[1].Success && delete.Groups[1].Value != "" ? delete.Groups[1].Value : delete.Groups[3].Value;
                // The argument names the command and row, as the link's __doPostBack sends it.
                Post(site, new Dictionary<string, string> { { "__EVENTARGUMENT", "DeleteFile$0" } }, null, target);
                var files = Query("SELECT ExpenseFiles FROM dbo.ZALREVIA_Expense_Files WHERE ExpenseId = @Id", "@Id", id);
                Assert.Equal(new[] { keep }, files.Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray());
                Assert.DoesNotContain(drop, site.Html);
            }
        }

        [Fact]
        public void AnAdministratorCanClaimForAnotherEmployee()
        {
            using (var site = Admin())
            {
                site.Get("/Timesheet/ExpenseClaimDetail.aspx");
                // Picking the employee on the claim list posts back; the claim form opened next
                // saves its claim for that user.
                Post(site, new Dictionary<string, string> { { "ddlEmployee", Uma.ToString() } }, null, "ddlEmployee");
                site.Get("/Timesheet/ExpenseClaim.aspx");
                string remarks = "Claim " + Guid.NewGuid().ToString("N");
                string html = SaveClaimForm(site, "John Carter", "Meals", "2026-01-09", "12", remarks, new Dictionary<string, byte[]> { { NewFileName(), Pdf("u") } });
                Assert.Equal(Uma, Convert.ToInt64(ClaimsWithRemarks(remarks).Rows[0]["User_Id"]));
            }
        }

        [Fact]
        public void DeletingAClaimRemovesItFromTheList()
        {
            using (var site = Admin())
            {
                long id = NewClaim(1, new DateTime(2026, 1, 10), "7", "In Progress", NewFileName());
                long approved = NewClaim(1, new DateTime(2026, 1, 9), "6", "Approved", NewFileName());
                string html = site.Get("/Timesheet/ExpenseClaimDetail.aspx");
                // Takes the first lnkDelete after the claim's data-id; the approved claim's row,
                // up to its closing tr, must have none.
                var delete = Regex.Match(html, "data-id=['\"]" + id + "['\"].*?__doPostBack\\((?:'|&#39;)([^'&]*lnkDelete)", RegexOptions.Singleline);
                Assert.True(delete.Success, "no delete link");
                Assert.DoesNotMatch("lnkDelete", Regex.Match(html, "data-id=['\"]" + approved + "['\"][\\s\\S]*?</tr>").Value);
                Post(site, null, null, delete.Groups[1].Value);
                Assert.Equal(0, Query("SELECT Id FROM dbo.ZALREVIA_Expense_Claim WHERE Id = @Id", "@Id", id).Rows.Count);
                Assert.DoesNotMatch("data-id=['\"]" + id + "['\"]", site.Html);
                // The approved claim is removed directly, since its row offers no delete link.
                Query("DELETE FROM dbo.ZALREVIA_Expense_Claim WHERE Id = @Id", "@Id", approved);
            }
        }

        [Fact]
        public void ApprovingAClaimQueuesTheMail()
        {
            using (var site = Admin())
            {
                long id = NewClaim(Alan, new DateTime(2026, 1, 11), "9", "Pending", NewFileName());
                int mails = QueuedMails("alan.accountant@contoso-staff.example", "Expense claim approved");
                site.Get("/Timesheet/ExpenseClaimDetail.aspx");
                // Switches the list to the claim owner first, so the claim's row and approve link
                // are on the page.
                Post(site, new Dictionary<string, string> { { "ddlEmployee", Alan.ToString() } }, null, "ddlEmployee");
                var approve = Regex.Match(site.Html, "data-id=['\"]" + id + "['\"].*?__doPostBack\\((?:'|&#39;)([^'&]*lnkApprove)", RegexOptions.Singleline);
                Assert.True(approve.Success, "no approve link");
                Post(site, null, null, approve.Groups[1].Value);
                Assert.Contains("Expense claim approved successfully", site.Html);
                Assert.Equal("Approved", Status(id));
                Assert.Equal(mails + 1, QueuedMails("alan.accountant@contoso-staff.example", "Expense claim approved"));
            }
        }

        [Fact]
        public void RejectingAClaimKeepsTheReasonAndQueuesTheMail()
        {
            using (var site = Admin())
            {
                long id = NewClaim(Alan, new DateTime(2026, 1, 12), "11", "Pending", NewFileName());
                int mails = QueuedMails("alan.accountant@contoso-staff.example", "Expense claim not approved");
                site.Get("/Timesheet/ExpenseClaimDetail.aspx");
                Post(site, new Dictionary<string, string> { { "ddlEmployee", Alan.ToString() } }, null, "ddlEmployee");
                // Posts the claim id and reason in hidden fields through the hidden postback
                // button, as the reject dialog does.
                Post(site, new Dictionary<string, string> { { "IdExpense", id.ToString() }, { "Reasonreject", "No receipt date" } }, "btnHiddenPostback");
                Assert.Contains("Expense claim rejected successfully", site.Html);
                Assert.Equal("Rejected", Status(id));
                Assert.Equal("No receipt date", Query("SELECT RejectReason FROM dbo.ZALREVIA_Expense_Claim WHERE Id = @Id", "@Id", id).Rows[0][0]);
                Assert.Equal(mails + 1, QueuedMails("alan.accountant@contoso-staff.example", "Expense claim not approved"));
            }
        }

        // ---------------------------------------------------------------- approver periods

        [Fact]
        public void ApproverTabsListEmployeePeriodsByStatus()
        {
            // Two periods for the same user, one Pending and one In Progress, so each must appear
            // only in its own tab.
            var pending = NewPeriod();
            var open = NewPeriod();
            NewClaim(Hana, pending.Item1, "10", "Pending", NewFileName());
            NewClaim(Hana, open.Item1, "10", "In Progress", NewFileName());
            using (var site = Admin())
            {
                string html = Pane(site.Get("/Timesheet/ExpenseDetails.aspx"), "#Pending");
                Assert.True(HasRow(html, Hana, pending.Item2));
                Assert.False(HasRow(html, Hana, open.Item2));
                html = Pane(Tab(site, "#Unsubmitted"), "#Unsubmitted");
                Assert.True(HasRow(html, Hana, open.Item2));
                Assert.False(HasRow(html, Hana, pending.Item2));
            }
        }

        [Fact]
        public void ApprovingTickedPeriodsApprovesTheirClaimsAndQueuesMail()
        {
            var period = NewPeriod();
            long a = NewClaim(Mary, period.Item1, "10", "Pending", NewFileName());
            long b = NewClaim(Mary, period.Item1.AddDays(1), "20", "Pending", NewFileName());
            int mails = QueuedMails("mary.manager@contoso-staff.example", "Expense claim approved");
            using (var site = Admin())
            {
                string html = site.Get("/Timesheet/ExpenseDetails.aspx");
                // Approving the ticked period moves both of its claims to Approved, yet only one
                // mail is queued for the period.
                Post(site, new Dictionary<string, string> { { RowCheckbox(html, Mary, period.Item2), "on" } }, "btn_ApproveAll");
                Assert.Contains("All selected timesheets were approved.", site.Html);
                Assert.Equal("Approved", Status(a));
                Assert.Equal("Approved", Status(b));
                Assert.Equal(mails + 1, QueuedMails("mary.manager@contoso-staff.example", "Expense claim approved"));
                // The approved period then shows in the Archive tab.
                Assert.True(HasRow(Pane(Tab(site, "#Archive"), "#Archive"), Mary, period.Item2));
            }
        }

        [Fact]
        public void MarkPendingPutsArchivedPeriodsBackInTheQueue()
        {
            var period = NewPeriod();
            long a = NewClaim(Hana, period.Item1, "10", "Approved", NewFileName());
            using (var site = Admin())
            {
                site.Get("/Timesheet/ExpenseDetails.aspx");
                // The checkbox is taken from the Archive pane; the toast reports one record for
                // the one ticked row.
                string html = Pane(Tab(site, "#Archive"), "#Archive");
                Post(site, new Dictionary<string, string> { { RowCheckbox(html, Hana, period.Item2), "on" } }, null, "ctl00$MainContent$btnMarkPending");
                Assert.Contains("toastr.success('Updated ' + 1 + ' record(s) to Pending.')", site.Html);
                Assert.Equal("Pending", Status(a));
            }
        }

        [Fact]
        public void RejectingAPeriodSendsItsClaimsBackWithTheReason()
        {
            // Uses a recent period so that its text is one of the date-range list's choices.
            var period = NewPeriod(recent: true);
            long a = NewClaim(Alan, period.Item1, "10", "Pending", NewFileName());
            int mails = QueuedMails("alan.accountant@contoso-staff.example", "Expense claim not approved");
            using (var site = Admin())
            {
                site.Get("/Timesheet/ExpenseDetails.aspx");
                // The reject dialog puts the row's period into the period list before posting.
                Post(site, new Dictionary<string, string>
                {
                    { "IdEmployee", Alan.ToString() }, { "EmailEmployee", "alan.accountant@contoso-staff.example" }, { "UserName", "Alan Accountant" },
                    { "Reasonreject", "Hotel receipt missing" }, { "ddlDateRange", period.Item2 }
                }, "btnHiddenPostback");
                Assert.Contains("Expense status updated successfully.", site.Html);
                // The rejected period's claim goes back to In Progress with the reason stored, and
                // one mail is queued.
                Assert.Equal("In Progress", Status(a));
                Assert.Equal("Hotel receipt missing", Query("SELECT RejectReason FROM dbo.ZALREVIA_Expense_Claim WHERE Id = @Id", "@Id", a).Rows[0][0]);
                Assert.Equal(mails + 1, QueuedMails("alan.accountant@contoso-staff.example", "Expense claim not approved"));
            }
        }

        [Fact]
        public void PeriodStatusChangesLeaveClaimsRejectedOneByOne()
        {
            var period = NewPeriod();
            long kept = NewClaim(Uma, period.Item1, "10", "Rejected", NewFileName());
            long moved = NewClaim(Uma, period.Item1, "10", "Pending", NewFileName());
            // Calls the status procedure directly: the Rejected claim stays Rejected while the
            // Pending one becomes Approved.
            Query("UpdateExpenseClaimStatus", "@EmployeeID", Uma.ToString(), "@DateRange", period.Item2, "@Status", "Approved", "@RejectionReason", null, "@ApproverId", 1L);
            Assert.Equal("Rejected", Status(kept));
            Assert.Equal("Approved", Status(moved));
            // A period that does not read as two dates (the list's "All") changes nothing.
            Query("UpdateExpenseClaimStatus", "@EmployeeID", Uma.ToString(), "@DateRange", "0", "@Status", "In Progress", "@RejectionReason", "x", "@ApproverId", 1L);
            Assert.Equal("Approved", Status(moved));
        }

        [Fact]
        public void ExcelExportOfTickedRowsIsAWorkbook()
        {
            var period = NewPeriod();
            NewClaim(Hana, period.Item1, "10", "Pending", NewFileName());
            using (var site = Admin())
            {
                string html = site.Get("/Timesheet/ExpenseDetails.aspx");
                // Exports one ticked row; the bytes and a worksheet entry name go to
                // AssertWholeFile.
                byte[] file = Export(site, "btnExportExcel", RowCheckbox(html, Hana, period.Item2));
                AssertWholeFile(file, "xl/worksheets/sheet1.xml");
            }
        }

        [Fact]
        public void ReceiptPdfExportMergesThePeriodsReceipts()
        {
            var period = NewPeriod();
            // Three receipts in the period (two on this claim, one on the next), each a one-page
            // PDF.
            NewClaim(Mary, period.Item1, "10", "Pending", NewFileName(), NewFileName());
            NewClaim(Mary, period.Item1.AddDays(2), "10", "Pending", NewFileName());
            using (var site = Admin())
            {
                string html = site.Get("/Timesheet/ExpenseDetails.aspx");
                byte[] file = Export(site, "btnExportPdf", RowCheckbox(html, Mary, period.Item2));
                string text = Encoding.ASCII.GetString(file);
                Assert.StartsWith("%PDF", text);
                AssertWholeFile(file);
                // Three page objects are expected; requiring a character other than s after Page
                // skips the /Pages tree object.
                Assert.Equal(3, Regex.Matches(text, "/Type\\s*/Page[^s]").Count);
            }
        }

        [Fact]
        public void ZipBundleHoldsTheSheetTheMergedPdfAndTheReceipts()
        {
            var period = NewPeriod();
            string receipt = NewFileName();
            NewClaim(Alan, period.Item1, "10", "Pending", receipt);
            using (var site = Admin())
            {
                string html = site.Get("/Timesheet/ExpenseDetails.aspx");
                // The bundle must hold the receipt under AllFiles, a workbook, and a PDF in a
                // folder named after the employee.
                byte[] file = Export(site, "btnExportZip", RowCheckbox(html, Alan, period.Item2));
                AssertWholeFile(file, "AllFiles/" + receipt);
                // The entry names stand in the archive's headers as plain text.
                string names = Encoding.ASCII.GetString(file);
                Assert.Matches("[^/]*\\.xlsx", names);
                Assert.Matches("Alan Accountant/Alan Accountant [^/]*\\.pdf", names);
                Assert.Contains("AllFiles/" + receipt, names);
            }
        }

        // ---------------------------------------------------------------- one employee period

        [Fact]
        public void EmployeePeriodPageGroupsTheClaimsByDay()
        {
            var period = NewPeriod();
            // Two claims on the first day, 10.50 and 4.50, total 15.00; the next day's single
            // claim totals 3.
            NewClaim(Uma, period.Item1, "10.50", "Pending", NewFileName());
            NewClaim(Uma, period.Item1, "4.50", "Pending", NewFileName());
            NewClaim(Uma, period.Item1.AddDays(1), "3", "Pending", NewFileName());
            using (var site = Admin())
            {
                string html = site.Get(UserPeriodUrl(Uma, "Uma User", "Pending", period.Item2, "uma.user@contoso-staff.example"));
                // The day heading uses en-US short form, for example Mon, Mar 04.
                Assert.Contains(period.Item1.ToString("ddd, MMM dd", System.Globalization.CultureInfo.GetCultureInfo("en-US")), html);
                Assert.Contains("Total: 15.00", html);
                Assert.Contains("Total: 3", html);
                Assert.Contains("/Expense Upload Files/t-", html);
            }
        }

        [Fact]
        public void ApprovingFromTheEmployeePeriodPage()
        {
            var period = NewPeriod();
            long a = NewClaim(Hana, period.Item1, "10", "Pending", NewFileName());
            using (var site = Admin())
            {
                site.Get(UserPeriodUrl(Hana, "Hana HR", "Pending", period.Item2, "hana.hr@contoso-staff.example"));
                // The approve button is posted by its full name with no fields changed.
                Post(site, null, null, "ctl00$MainContent$btnApproveTimesheet");
                Assert.Contains("Expense status updated successfully.", site.Html);
                Assert.Equal("Approved", Status(a));
            }
        }

        [Fact]
        public void RejectingFromTheEmployeePeriodPage()
        {
            var period = NewPeriod();
            long a = NewClaim(Hana, period.Item1, "10", "Pending", NewFileName());
            using (var site = Admin())
            {
                site.Get(UserPeriodUrl(Hana, "Hana HR", "Pending", period.Item2, "hana.hr@contoso-staff.example"));
                Post(site, new Dictionary<string, string> { { "Reasonreject", "Wrong project" } }, "btnHiddenPostback");
                Assert.Contains("Expense status updated successfully.", site.Html);
                // Rejecting from this page sends the claim back to In Progress.
                Assert.Equal("In Progress", Status(a));
            }
        }

        [Fact]
        public void EmployeePeriodExportsExcelPdfAndZip()
        {
            var period = NewPeriod();
            long a = NewClaim(Alan, period.Item1, "10", "Pending", NewFileName());
            long b = NewClaim(Alan, period.Item1.AddDays(1), "12", "Pending", NewFileName());
            using (var site = Admin())
            {
                string url = UserPeriodUrl(Alan, "Alan Accountant", "Pending", period.Item2, "alan.accountant@contoso-staff.example");
                site.Get(url);
                // Only the first claim's id is posted as selected for the Excel export.
                byte[] excel = Post(site, new Dictionary<string, string> { { "hfSelectedExpenseIds", a.ToString() } }, null, "ctl00$MainContent$btnExportExcel").Item2;
                AssertWholeFile(excel, "xl/worksheets/sheet1.xml");
                // Each export starts from a fresh load of the period page.
                site.Get(url);
                byte[] pdf = Post(site, null, null, "ctl00$MainContent$btnExportPdf").Item2;
                Assert.StartsWith("%PDF", Encoding.ASCII.GetString(pdf));
                AssertWholeFile(pdf);
                // With no ids selected, the PDF covers both claims' receipts at one page each,
                // giving two pages.
                Assert.Equal(2, Regex.Matches(Encoding.ASCII.GetString(pdf), "/Type\\s*/Page[^s]").Count);
                site.Get(url);
                byte[] zip = Post(site, null, null, "ctl00$MainContent$btnExportZip").Item2;
                AssertWholeFile(zip);
                Assert.Contains(".xlsx", Encoding.ASCII.GetString(zip));
            }
        }

        // ---------------------------------------------------------------- report

        [Fact]
        public void ExpenseReportShowsTheFilteredClaimsAndChartData()
        {
            // The amount 77.70 shows in the unfiltered report, but not once the employee filter is
            // set to another user.
            long id = NewClaim(Mary, DateTime.Today, "77.70", "Pending", NewFileName());
            using (var site = Admin())
            {
                string html = site.Get("/Timesheet/ExpenseReports.aspx");
                Assert.Contains("window.expenseReportCharts = {\"StatusBreakdown\":[", html);
                Assert.Contains("77.70", html);
                var filters = AllReportFilters(html);
                filters["ddlEmployeeFilterNew"] = Hana.ToString();
                Post(site, filters, "btnApplyFilters");
                Assert.DoesNotContain("77.70", site.Html);
            }
        }

        [Fact]
        public void ExpenseReportResetCoversEveryoneAgain()
        {
            NewClaim(Mary, DateTime.Today, "55.50", "Pending", NewFileName());
            NewClaim(Hana, DateTime.Today, "1.10", "Pending", NewFileName());
            using (var site = Admin())
            {
                var filters = AllReportFilters(site.Get("/Timesheet/ExpenseReports.aspx"));
                filters["ddlEmployeeFilterNew"] = Hana.ToString();
                Post(site, filters, "btnApplyFilters");
                Assert.DoesNotContain("55.50", site.Html);
                // Reset is posted with the same narrowed filters and still brings the other user's
                // 55.50 back.
                Post(site, filters, "btnResetFilters");
                Assert.Contains("55.50", site.Html);
            }
        }

        [Fact]
        public void ExpenseReportExportsExcelCsvAndWord()
        {
            long id = NewClaim(Mary, DateTime.Today, "66.60", "Pending", NewFileName());
            // Embedded double quotes force the CSV export to quote the field and double each inner
            // quote, giving ,"Taxi ""airport""".
            Query("UPDATE dbo.ZALREVIA_Expense_Claim SET [Description] = 'Taxi \"airport\"' WHERE Id = @Id", "@Id", id);
            using (var site = Admin())
            {
                // Each export reloads the report, posts every filter with the chosen
                // hfExportFormat and returns the file bytes.
                Func<string, byte[]> export = format =>
                {
                    var filters = AllReportFilters(site.Get("/Timesheet/ExpenseReports.aspx"));
                    filters["hfExportFormat"] = format;
                    return Post(site, filters, "btnExportServer").Item2;
                };
                AssertWholeFile(export("excel"), "xl/worksheets/sheet1.xml");
                string csv = Encoding.UTF8.GetString(export("csv"));
                Assert.StartsWith("ID,Expense By,EmployeeName", csv);
                Assert.Contains("66.60", csv);
                Assert.Contains(",\"Taxi \"\"airport\"\"\"", csv);
                // The CSV and Word answers must carry no page markup.
                Assert.DoesNotContain("<html", csv);
                string word = Encoding.UTF8.GetString(export("word"));
                Assert.Contains("<table", word);
                Assert.DoesNotContain("<html", word);
            }
        }

        [Fact]
        public void AReceiptLinkOpensThePdf()
        {
            string file = NewFileName();
            NewClaim(1, new DateTime(2026, 1, 13), "3", "In Progress", file);
            using (var site = Admin())
            {
                string html = site.Get("/Timesheet/ExpenseClaimDetail.aspx");
                Assert.Contains("/Expense Upload Files/" + file, html);
                // The receipt URL itself must answer with the PDF, which Get returns as text.
                Assert.StartsWith("%PDF", site.Get("/Expense Upload Files/" + file));
            }
        }
    }
}
