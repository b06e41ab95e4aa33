using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;

// The tests share one running site and database, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ElreDor.Tests
{
    /// <summary>
    /// Drives the running site (scripts/start.sh --background) as a browser would: keeps cookies,
    /// and posts WebForms forms back with their hidden fields.
    /// </summary>
    public class SiteClient : IDisposable
    {
        public const string BaseUrl = "http://127.0.0.1:8080";
        public static readonly string MailFolder = Path.Combine(RepoRoot(), "run", "mail");

        private readonly HttpClient http;
        public string Url { get; internal set; }
        public string Html { get; internal set; }
        /// <summary>The last answer as it came (a downloaded file's bytes).</summary>
        public byte[] Bytes { get; internal set; }

        public SiteClient()
        {
            var handler = new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true };
            http = new HttpClient(handler) { BaseAddress = new Uri(BaseUrl), Timeout = TimeSpan.FromMinutes(5) };
            // A browser's own: the site runs a page's stages under Mono differently for a client it does not know.
            http.DefaultRequestHeaders.TryAddWithoutValidation("User-Agent", "Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0.0.0 Safari/537.36");
        }

        public string Get(string path)
        {
            var response = http.GetAsync(path).Result;
            Url = response.RequestMessage.RequestUri.ToString();
            Bytes = response.Content.ReadAsByteArrayAsync().Result;
            Html = response.Content.ReadAsStringAsync().Result;
            return Html;
        }

        /// <summary>
        /// Posts the page's form back, as a click on the submit control named (by its id suffix) would; partial, as the
        /// page script's partial postback of an update panel sends it (the answer is then the delta).
        /// </summary>
        public string PostBack(string button, IDictionary<string, string> values = null, string eventTarget = null, bool partial = false)
        {
            var fields = FormFields(Html);
            foreach (var name in fields.Keys.Where(k => IsSubmit(k)).ToList())
                fields.Remove(name);
            if (button != null)
            {
                string buttonName = FindName(button);
                fields[buttonName] = InputValue(buttonName) ?? button;
            }
            if (eventTarget != null)
                fields["__EVENTTARGET"] = FindName(eventTarget);
            if (values != null)
                foreach (var pair in values)
                    fields[FindName(pair.Key)] = pair.Value;
            if (partial)
            {
                fields["ctl00$ScriptManager1"] = "ctl00$ScriptManager1|" + FindName(button);
                fields["__ASYNCPOST"] = "true";
            }
            var form = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"", RegexOptions.IgnoreCase);
            string action = form.Success ? HttpUtility.HtmlDecode(form.Groups[1].Value) : Url;
            // Encoded here: Mono's FormUrlEncodedContent refuses fields over about 32k characters (large view states).
            string body = string.Join("&", fields.Select(f => HttpUtility.UrlEncode(f.Key) + "=" + HttpUtility.UrlEncode(f.Value)));
            var content = new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(new Uri(Url), action)) { Content = content };
            if (partial)
                request.Headers.Add("X-MicrosoftAjax", "Delta=true");
            var response = http.SendAsync(request).Result;
            Url = response.RequestMessage.RequestUri.ToString();
            Bytes = response.Content.ReadAsByteArrayAsync().Result;
            Html = response.Content.ReadAsStringAsync().Result;
            return Html;
        }

        /// <summary>The full form name of a control whose name ends with the given id ("btnLogin" → "ctl00$...$btnLogin").</summary>
        public string FindName(string id)
        {
            if (id.Contains("$") || id.StartsWith("__")) return id;
            var names = Regex.Matches(Html, "name=\"([^\"]+)\"|__doPostBack\\(&#39;([^&]+)&#39;|__doPostBack\\('([^']+)'").Cast<Match>()
                .Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value + m.Groups[2].Value + m.Groups[3].Value));
            return names.FirstOrDefault(n => n == id || n.EndsWith("$" + id)) ?? id;
        }

        private string InputValue(string name)
        {
            var m = Regex.Match(Html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*value=\"([^\"]*)\"");
            return m.Success ? HttpUtility.HtmlDecode(m.Groups[1].Value) : null;
        }

        internal bool IsSubmit(string name) =>
            Regex.IsMatch(Html, "<input[^>]*type=\"(submit|button|image)\"[^>]*name=\"" + Regex.Escape(name) + "\"")
            || Regex.IsMatch(Html, "<input[^>]*name=\"" + Regex.Escape(name) + "\"[^>]*type=\"(submit|button|image)\"");

        internal static Dictionary<string, string> FormFields(string html)
        {
            var fields = new Dictionary<string, string>();
            foreach (Match input in Regex.Matches(html, "<input[^>]*>", RegexOptions.IgnoreCase))
            {
                var name = Regex.Match(input.Value, "name=\"([^\"]+)\"");
                if (!name.Success) continue;
                string type = Regex.Match(input.Value, "type=\"([^\"]+)\"").Groups[1].Value.ToLowerInvariant();
                if ((type == "checkbox" || type == "radio") && !input.Value.Contains("checked")) continue;
                var value = Regex.Match(input.Value, "value=\"([^\"]*)\"");
                fields[HttpUtility.HtmlDecode(name.Groups[1].Value)] = value.Success ? HttpUtility.HtmlDecode(value.Groups[1].Value) : (type == "checkbox" || type == "radio" ? "on" : "");
            }
            foreach (Match select in Regex.Matches(html, "<select[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            {
                var selected = Regex.Match(select.Groups[2].Value, "<option[^>]*selected=\"selected\"[^>]*value=\"([^\"]*)\"");
                var first = Regex.Match(select.Groups[2].Value, "<option[^>]*value=\"([^\"]*)\"");
                var chosen = selected.Success ? selected : first;
                if (chosen.Success) fields[HttpUtility.HtmlDecode(select.Groups[1].Value)] = HttpUtility.HtmlDecode(chosen.Groups[1].Value);
            }
            foreach (Match area in Regex.Matches(html, "<textarea[^>]*name=\"([^\"]+)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                fields[HttpUtility.HtmlDecode(area.Groups[1].Value)] = HttpUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'));
            return fields;
        }

        public const string AdminEmail = "admin@elredor.example";
        public const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=ElreDor;User ID=elredor;Password=elredor;Encrypt=False";

        /// <summary>The HTTP client of a signed-in site, for page methods and file posts.</summary>
        public static HttpClient Http(SiteClient site) => site.http;

        /// <summary>A visitor's GET without a session that does not follow a redirect: the Location (or null) and the body.</summary>
        public static Tuple<string, string> VisitorGet(string path)
        {
            using (var visitor = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUrl) })
            {
                var response = visitor.GetAsync(path).Result;
                return Tuple.Create(response.Headers.Location?.ToString(), response.Content.ReadAsStringAsync().Result);
            }
        }

        /// <summary>One value read from the database the running site uses.</summary>
        public static object Scalar(string sql, params object[] nameValues)
        {
            using (var connection = new System.Data.SqlClient.SqlConnection(ConnectionString))
            using (var command = new System.Data.SqlClient.SqlCommand(sql, connection))
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteScalar();
            }
        }

        /// <summary>Signs in as a person does: the login form, then the link of the e-mailed secure login.</summary>
        public string SignIn(string email = AdminEmail)
        {
            for (int attempt = 1; ; attempt++)
            {
                DateTime asked = DateTime.UtcNow;
                Get("/Login.aspx");
                PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", email } });
                string mail = WaitForMail(email, asked, "SecureLogin.aspx?token=");
                var link = Regex.Match(Decoded(mail), "https?://[^\"'<> ]*SecureLogin\\.aspx\\?token=[0-9a-fA-F]+");
                if (!link.Success) throw new InvalidOperationException("No sign-in link in the mail");
                string html = Get(new Uri(link.Value).PathAndQuery);
                // A link that another sign-in of the same user in the same second already used is refused: ask again.
                if (!Url.Contains("Login") || attempt == 3) return html;
            }
        }

        private static readonly HashSet<string> ReadMails = new HashSet<string>();

        /// <summary>Waits for a new mail to the address in the mail stand-in's folder and returns its text.</summary>
        public static string WaitForMail(string to, DateTime after, string containing = null)
        {
            for (int i = 0; i < 60; i++)
            {
                if (Directory.Exists(MailFolder))
                {
                    lock (ReadMails)
                    {
                        // Each mail is read once, so tests signing in at the same time each get their own link.
                        var file = new DirectoryInfo(MailFolder).GetFiles("*.eml")
                            .Where(f => f.LastWriteTimeUtc >= after.AddSeconds(-1) && !ReadMails.Contains(f.FullName))
                            .OrderBy(f => f.LastWriteTimeUtc)
                            .FirstOrDefault(f => File.ReadAllText(f.FullName).IndexOf(to, StringComparison.OrdinalIgnoreCase) >= 0
                                && (containing == null || Decoded(File.ReadAllText(f.FullName)).Contains(containing)));
                        if (file != null)
                        {
                            ReadMails.Add(file.FullName);
                            return File.ReadAllText(file.FullName);
                        }
                    }
                }
                Thread.Sleep(1000);
            }
            throw new TimeoutException("No mail to " + to);
        }

        /// <summary>A mail's text with its quoted-printable soft breaks and '=' escapes undone.</summary>
        private static string Decoded(string mail) => mail.Replace("=\r\n", "").Replace("=3D", "=");

        /// <summary>
        /// Reads a downloaded file whole, as the program that opens it does: a workbook or zip through a zip reader
        /// (every part read, the parts named there), a PDF to its closing %%EOF; no file carries a page after it.
        /// </summary>
        public static void AssertWholeFile(byte[] file, params string[] zipParts)
        {
            string text = Encoding.UTF8.GetString(file);
            Xunit.Assert.DoesNotContain("<!DOCTYPE html", text, StringComparison.OrdinalIgnoreCase);
            if (zipParts.Length > 0 || text.StartsWith("PK"))
                using (var zip = new ZipArchive(new MemoryStream(file), ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries)
                        using (var part = entry.Open()) part.CopyTo(Stream.Null);
                    foreach (string name in zipParts)
                        Xunit.Assert.NotNull(zip.GetEntry(name));
                }
            if (text.StartsWith("%PDF"))
                Xunit.Assert.EndsWith("%%EOF", text.TrimEnd());
        }

        public static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "src")))
                dir = dir.Parent;
            return dir?.FullName ?? Directory.GetCurrentDirectory();
        }

        public void Dispose() => http.Dispose();
    }
}
