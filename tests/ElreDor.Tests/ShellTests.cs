/*
 * Drives the running site the way a browser would and checks each outcome in the database or in
 * the mail folder. Pages are opened and posted back through SiteClient, page methods get JSON
 * posts, and handlers get form posts. Most sign-ins go through a one-time link found in a mail
 * file, so the helpers poll the mail folder and pull the token out of the quoted-printable text.
 * Tests that change shared rows first save or insert what they touch, then restore or delete it in
 * a finally block so later tests still start from the same accounts. The SQL ties fixed user ids
 * to the accounts: 1 for the admin, 3 for Uma, 4 for Hana and 5 for Alan.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using static ElreDor.Tests.SiteClient;

namespace ElreDor.Tests
{
    /// <summary>
    /// The shell: sign-in, reset, registration, the master page's menus, favourites, availability
    /// and bell, profile, announcements, notifications, dashboards, support tickets and quick links, one test per
    /// job, through the running site and checked in the database.
    /// </summary>
    public class ShellTests
    {
        /// <summary>
        /// Accounts the tests sign in as, by address. MaryPassword must still be that account's
        /// password, because the lock, reset and profile tests all sign in with it or compare
        /// against it.
        /// </summary>
        private const string Mary = "mary.manager@contoso-staff.example";
        private const string MaryPassword = "Welcome#2024";
        private const string Uma = "uma.user@contoso-staff.example";
        private const string Hana = "hana.hr@contoso-staff.example";
        private const string Alan = "alan.accountant@contoso-staff.example";
        private const string Iqbal = "iqbal.isb@contoso-staff.example";

        /// <summary>
        /// Scalar takes the SQL followed by parameter name and value pairs. Its result is turned
        /// into an int, so the query must return one number.
        /// </summary>
        private static int Count(string sql, params object[] nameValues) => Convert.ToInt32(Scalar(sql, nameValues));

        /// <summary>
        /// Milliseconds since year one, cut to their last nine digits and zero-padded. For example,
        /// a count of 63850000123456 gives "000123456". The value repeats only after 10^9 ms, which
        /// is about 11.6 days, but two calls in the same millisecond return the same text.
        /// </summary>
        private static string Unique() => (DateTime.UtcNow.Ticks / 10000 % 1000000000).ToString("D9");

        /// <summary>Calls a page method as the page script does and returns the JSON answer.</summary>
        private static string PageMethod(SiteClient site, string page, string method, string json = "{}")
        {
            // The body is returned whatever the status code. Callers find the ASP.NET AJAX wrapper
            // {"d":...} in it, or fail on its absence.
            var response = Http(site).PostAsync(page + "/" + method, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Post(SiteClient site, string path, params string[] nameValues)
        {
            // nameValues alternates names and values. An odd count makes nameValues[i + 1] run
            // past the end and throw.
            var fields = new List<KeyValuePair<string, string>>();
            for (int i = 0; i < nameValues.Length; i += 2)
                fields.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            return Http(site).PostAsync(path, new FormUrlEncodedContent(fields)).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The text of a mail to the address, written after the time, that contains the text (mails are not consumed).</summary>
        private static string MailWith(string to, DateTime after, string text)
        {
            // Polls once a second for up to 60 tries, about a minute, before giving up with a
            // TimeoutException.
            for (int i = 0; i < 60; i++)
            {
                // Allows a file time up to one second before `after`. The joins and the "=3D"
                // replacement undo quoted-printable soft line breaks and encoded equals signs, so
                // addresses and links can be matched as plain text. The address match ignores case
                // but the text match does not, and an empty text matches any mail to the address.
                // The files are not sorted, so when several match, the one taken follows the
                // folder's enumeration order.
                var mail = new DirectoryInfo(SiteClient.MailFolder).GetFiles("*.eml")
                    .Where(f => f.LastWriteTimeUtc >= after.AddSeconds(-1))
                    .Select(f => File.ReadAllText(f.FullName).Replace("=\r\n", "").Replace("=3D", "="))
                    .FirstOrDefault(m => m.IndexOf(to, StringComparison.OrdinalIgnoreCase) >= 0 && m.Contains(text));
                if (mail != null) return mail;
                System.Threading.Thread.Sleep(1000);
            }
            throw new TimeoutException("No mail to " + to + " with " + text);
        }

        /// <summary>Signs in a user with a password: name, then password, then the mailed link.</summary>
        private static string SignInWithPassword(SiteClient site, string email, string password, IDictionary<string, string> extra = null)
        {
            // Taken before the first request so that the mail this sign-in causes is newer than
            // the cut-off.
            DateTime asked = DateTime.UtcNow;
            site.Get("/Login.aspx");
            // The first postback carries only the name. The form asks for the password on a second
            // postback to the same button.
            site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", email } });
            var fields = new Dictionary<string, string> { { "txtUsername", email }, { "txtPassword", password } };
            // Extra fields are copied in last, so they can override the name and password as well
            // as add to them.
            if (extra != null) foreach (var pair in extra) fields[pair.Key] = pair.Value;
            site.PostBack("btnLogin", fields);
            return OpenMailedLink(site, email, asked);
        }

        private static string OpenMailedLink(SiteClient site, string email, DateTime asked)
        {
            // WaitForMail is given the moment the request was made. The same quoted-printable
            // undoing as in MailWith keeps the token in one piece.
            string mail = SiteClient.WaitForMail(email, asked).Replace("=\r\n", "").Replace("=3D", "=");
            // The token must be hex. Without a match, link.Value is "" and the Uri constructor
            // below throws.
            var link = Regex.Match(mail, "https?://[^\"'<> ]*SecureLogin\\.aspx\\?token=[0-9a-fA-F]+");
            // Only the path and query are kept, so the request goes to the client's own base
            // address whatever host the mail names.
            return site.Get(new Uri(link.Value).PathAndQuery);
        }

        /// <summary>
        /// Signs the admin in through the mailed link. Other runs sign the admin in at the same time, so the link
        /// taken is one not used yet, and the sign-in is tried again if another run took it first.
        /// </summary>
        private static string SignInAdmin(SiteClient site)
        {
            // Up to three full requests for a link. Each one waits up to 30 seconds for its mail,
            // so the method can take about a minute and a half before it throws.
            for (int attempt = 0; attempt < 3; attempt++)
            {
                DateTime asked = DateTime.UtcNow;
                site.Get("/Login.aspx");
                site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", SiteClient.AdminEmail } });
                for (int i = 0; i < 30; i++)
                {
                    // Mails are read oldest first. A token counts only when SecureTokens has a row
                    // for it with IsUsed false: a missing row gives no bool, and a used one fails
                    // !used. The query is lazy, so the database is asked once per mail, and only
                    // until FirstOrDefault finds a token.
                    var tokens = new DirectoryInfo(SiteClient.MailFolder).GetFiles("*.eml")
                        .Where(f => f.LastWriteTimeUtc >= asked.AddSeconds(-1)).OrderBy(f => f.LastWriteTimeUtc)
                        .Select(f => File.ReadAllText(f.FullName).Replace("=\r\n", "").Replace("=3D", "="))
                        .Where(m => m.Contains(SiteClient.AdminEmail))
                        .Select(m => Regex.Match(m, "SecureLogin\\.aspx\\?token=([0-9a-fA-F]+)").Groups[1].Value)
                        .Where(t => t != "" && Scalar("SELECT IsUsed FROM dbo.SecureTokens WHERE Token = @t", "@t", t) is bool used && !used);
                    string token = tokens.FirstOrDefault();
                    // A token that was free when checked can still be taken by another run before
                    // this request uses it.
                    if (token != null)
                    {
                        string html = site.Get("/SecureLogin.aspx?token=" + token);
                        // Success is judged by where the link lands. Anything other than a
                        // dashboard means the link was spent, so the inner wait stops and a fresh
                        // link is asked for.
                        if (site.Url.Contains("/Dashboard/")) return html;
                        break;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
            throw new InvalidOperationException("The admin could not sign in");
        }

        private static SiteClient AdminInConsole()
        {
            var site = new SiteClient();
            SignInAdmin(site);
            // Posts back with the master page's console link as the event target. The same
            // postback later closes the console again.
            site.PostBack(null, null, "ctl00$lnkAdminConsole");
            Assert.Contains("/Dashboard/Dashboard", site.Url);
            return site;
        }

        // The site root opens the login form.
        [Fact]
        public void TheSiteRootOpensTheLoginForm()
        {
            using (var site = new SiteClient())
                Assert.Contains("txtUsername", site.Get("/"));
        }

        // A user name reaches the mail too, with a link to the site's own address whatever name the site was opened by;
        // an unknown name is refused.
        [Fact]
        public void SigningInByUserNameMailsTheLinkToTheUsersAddress()
        {
            using (var site = new SiteClient())
            {
                DateTime asked = DateTime.UtcNow;
                // Changes the Host header this client sends. The mail below must still carry
                // BaseUrl, which shows the link is built from the site's own configured address
                // and not from the request's host.
                Http(site).DefaultRequestHeaders.Host = "localhost:8080";
                site.Get("/Login.aspx");
                site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", "Hana HR" } });
                Assert.Contains("/SecureLinkNotification", site.Url);
                // The user typed a display name, yet the mail is looked for at the account's
                // address.
                Assert.Contains(BaseUrl + "/SecureLogin.aspx?token=", SiteClient.WaitForMail(Hana, asked).Replace("=\r\n", "").Replace("=3D", "="));

                site.Get("/Login.aspx");
                // Unique() makes the name one that no account can hold. It gets the same message
                // as a wrong address.
                string html = site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", "nobody" + Unique() } });
                Assert.Contains("The email you entered is incorrect.", html);
            }
        }

        // Three wrong passwords lock the account and the admins are mailed.
        [Fact]
        public void ThreeWrongPasswordsLockTheAccountAndMailTheAdmins()
        {
            DateTime asked = DateTime.UtcNow;
            try
            {
                using (var site = new SiteClient())
                {
                    string html = "";
                    // Each round reloads the form and repeats both steps, name then password, so
                    // every wrong password counts as its own attempt.
                    for (int i = 1; i <= 3; i++)
                    {
                        site.Get("/Login.aspx");
                        site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", Mary } });
                        html = site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", Mary }, { "txtPassword", "Wrong#" + i } });
                        // Rounds 1 and 2 only warn. The lock message is checked after round 3.
                        if (i < 3) Assert.Contains("The email you entered is incorrect.", html);
                    }
                    Assert.Contains("Your account has been locked after 3 failed login attempts.", html);
                    Assert.True(Convert.ToBoolean(Scalar("SELECT AccountLocked FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", Mary)));
                    // MailWith throws if no admin mail with the locked account's subject text
                    // appears within its wait.
                    MailWith(SiteClient.AdminEmail, asked, "Account Locked - " + Mary);

                    site.Get("/Login.aspx");
                    site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", Mary } });
                    // Even the right password is refused once AccountLocked is set.
                    html = site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", Mary }, { "txtPassword", MaryPassword } });
                    Assert.Contains("Your account is locked.", html);
                }
            }
            finally
            {
                // Clears the lock, the failure count and its date so later tests can still sign in
                // with this account, whether or not the test passed.
                Scalar("UPDATE dbo.ZALREVIA_User SET AccountLocked = 0, LoginFailedCount = 0, LoginFailedOnDate = NULL WHERE Email_id = @e", "@e", Mary);
            }
        }

        // The mailed link opens a session, sets the availability and starts the admin as Manager.
        [Fact]
        public void SigningInThroughTheMailedLinkReachesTheDashboard()
        {
            using (var site = new SiteClient())
            {
                string html = SignInAdmin(site);
                Assert.Contains("/Dashboard/UserDashboard", site.Url);
                Assert.Contains("My dashboard", html);
                Assert.Contains("Site Admin", html);
                Assert.Contains("Admin Console", html);
                Assert.DoesNotContain("Exit Admin Console", html);
                // Sign-in writes an availability row for user id 1 on the same day, according to
                // the database server's date.
                Assert.True(Count("SELECT COUNT(*) FROM dbo.ZALREVIA_EmployeeAvailability WHERE UserId = 1 AND CreatedAt >= CAST(GETDATE() AS DATE)") > 0);
            }
        }

        // A used link is refused.
        [Fact]
        public void AUsedSignInLinkIsRefused()
        {
            using (var site = new SiteClient())
            {
                var asked = DateTime.UtcNow;
                site.Get("/Login.aspx");
                site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", Alan } });
                string mail = SiteClient.WaitForMail(Alan, asked);
                // Group 0 holds "SecureLogin.aspx?token=...", so prefixing "/" gives a path
                // relative to the site root.
                var token = Regex.Match(mail.Replace("=\r\n", "").Replace("=3D", "="), "SecureLogin\\.aspx\\?token=[0-9a-fA-F]+").Value;
                using (var other = new SiteClient())
                {
                    // A second client with no session opens the link. This proves the link alone
                    // signs the user in.
                    other.Get("/" + token);
                    Assert.Contains("/Dashboard/UserDashboard", other.Url);
                    // A third fresh client opens the same link after it was spent.
                    string again = new SiteClient().Get("/" + token);
                    Assert.Contains("This link has already been used.", again);
                }
            }
        }

        private static string RememberedSignIn(SiteClient site, string email, DateTime asked)
        {
            site.Get("/Login.aspx");
            // The remember-me box is ticked on the name-only postback that sends the link.
            site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", email }, { "chkRememberMe", "on" } });
            OpenMailedLink(site, email, asked);
            // The newest Remember token for the address that was created within the last two
            // minutes. The cut-off comes from the test machine's local clock, while CreatedOn is
            // written by the site. When there is no row, Convert.ToString gives an empty string,
            // not a token.
            return Convert.ToString(Scalar("SELECT TOP 1 Token FROM dbo.SecureTokens WHERE Username = @e AND TokenType = 'Remember' AND CreatedOn >= @t ORDER BY Id DESC",
                "@e", email, "@t", DateTime.Now.AddMinutes(-2)));
        }

        private static HttpClient WithRememberCookie(string token)
        {
            var cookies = new CookieContainer();
            // The client holds only this cookie and no session cookie, so any sign-in it gets can
            // come only from the token.
            cookies.Add(new Uri(SiteClient.BaseUrl), new Cookie("BribeTro_Remember", token));
            // The handler follows redirects by default, so RequestMessage.RequestUri ends up as
            // the page finally reached.
            return new HttpClient(new HttpClientHandler { CookieContainer = cookies }) { BaseAddress = new Uri(SiteClient.BaseUrl) };
        }

        // The remember-me cookie alone signs the user in on the login page.
        [Fact]
        public void TheRememberMeCookieSignsTheUserInAgain()
        {
            using (var site = new SiteClient())
            {
                string token = RememberedSignIn(site, Uma, DateTime.UtcNow);
                Assert.False(string.IsNullOrEmpty(token));
                using (var browser = WithRememberCookie(token))
                {
                    var response = browser.GetAsync("/Login.aspx").Result;
                    // Landing on the dashboard from the login page shows that the cookie alone
                    // restored the user.
                    Assert.Contains("/Dashboard/UserDashboard", response.RequestMessage.RequestUri.ToString());
                    Assert.Contains("Uma User", response.Content.ReadAsStringAsync().Result);
                }
            }
        }

        // Forgot password identifies the user by name; an empty box is refused.
        [Fact]
        public void ForgotPasswordIdentifiesTheUserAndAsksTwoQuestions()
        {
            using (var site = new SiteClient())
            {
                site.Get("/Login.aspx");
                // The forgot-password link is posted as the event target with the name box empty.
                string html = site.PostBack(null, null, "changeforgetPass");
                Assert.Contains("The email you entered is incorrect.", html);

                site.Get("/Login.aspx");
                // A display name is enough to find the account.
                html = site.PostBack(null, new Dictionary<string, string> { { "txtUsername", "Mary Manager" } }, "changeforgetPass");
                Assert.Contains("/ResetPassword", site.Url);
                Assert.Contains("mode=verify", site.Url);
                // Exactly two labels, lblQ1 and lblQ2, whose text ends in "?". The regex requires
                // the question text to come directly after the tag.
                Assert.Equal(2, Regex.Matches(html, "id=\"[^\"]*lblQ[12]\"[^>]*>[^<]+\\?<").Count);
            }
        }

        /// <summary>
        /// Answers keyed by security question id. The verify page stores the ids it asked in hidden
        /// fields, and an id missing here makes the lookup throw.
        /// </summary>
        private static readonly Dictionary<string, string> MaryAnswers = new Dictionary<string, string> { { "1", "rex" }, { "2", "boston" }, { "3", "lincoln" } };

        /// <summary>
        /// Finds the first tag whose id ends with the given id and reads its value attribute. It
        /// relies on id coming before value within the tag, and gives "" when nothing matches.
        /// </summary>
        private static string HiddenValue(string html, string id) =>
            HttpUtility.HtmlDecode(Regex.Match(html, "id=\"[^\"]*" + id + "\"[^>]*value=\"([^\"]*)\"").Groups[1].Value);

        /// <summary>From the login page to the mailed reset link, answering Mary's questions.</summary>
        private static string MaryResetLink(SiteClient site)
        {
            site.Get("/Login.aspx");
            string html = site.PostBack(null, new Dictionary<string, string> { { "txtUsername", Mary } }, "changeforgetPass");
            // The cut-off is taken after the questions page loads but before the answers go in, so
            // only mail sent in reply to the answers counts.
            DateTime asked = DateTime.UtcNow;
            // Each answer is picked by the question id that the page's hidden field holds for that
            // slot, since the questions asked can differ from visit to visit.
            site.PostBack("HiddenButton", new Dictionary<string, string> {
                { "txtAnswer1", MaryAnswers[HiddenValue(html, "hfQuestionId1")] }, { "txtAnswer2", MaryAnswers[HiddenValue(html, "hfQuestionId2")] } });
            Assert.Contains("/SecureLinkNotification", site.Url);
            string mail = MailWith(Mary, asked, "Reset");
            // Unlike the sign-in pattern, the token part stops only at quotes, angle brackets or
            // spaces, so a suffix such as "?Reset" stays in the link. HtmlDecode turns encoded
            // characters such as &amp; back into plain ones.
            return HttpUtility.HtmlDecode(Regex.Match(mail, "https?://[^\"'<> ]*SecureLogin\\.aspx\\?token=[^\"'<> ]+").Value);
        }

        // Wrong answers are refused; right answers mail the reset link.
        [Fact]
        public void RightSecurityAnswersMailTheResetLink()
        {
            using (var site = new SiteClient())
            {
                site.Get("/Login.aspx");
                site.PostBack(null, new Dictionary<string, string> { { "txtUsername", Mary } }, "changeforgetPass");
                // Both wrong answers go in one postback. Then the right ones are sent from a fresh
                // visit through MaryResetLink.
                string html = site.PostBack("HiddenButton", new Dictionary<string, string> { { "txtAnswer1", "nope" }, { "txtAnswer2", "nope" } });
                Assert.Contains("do not match our records", html);

                string link = MaryResetLink(site);
                // The mailed link ends with the reset marker, which tells it apart from a sign-in
                // link.
                Assert.EndsWith("?Reset", link);
            }
        }

        // The reset link opens the new-password form; the policy and "must differ" are checked.
        [Fact]
        public void TheResetLinkSetsANewPassword()
        {
            // The stored hash and its salt are read before the change, so the finally block can
            // put the old password back exactly.
            object password = Scalar("SELECT Password FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", Mary);
            object salt = Scalar("SELECT Salt FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", Mary);
            try
            {
                using (var site = new SiteClient())
                {
                    string html = site.Get(new Uri(MaryResetLink(site)).PathAndQuery);
                    Assert.Contains("/ResetPassword", site.Url);
                    Assert.Contains("ConfirmPassword", html);

                    // Each postback tests one rule. A short password fails the length rule before
                    // the new-password check is reached.
                    html = site.PostBack("HiddenButton", new Dictionary<string, string> { { "Password", "short" }, { "ConfirmPassword", "short" } });
                    Assert.Contains("Password must be at least 8 characters", html);
                    // The current password passes the policy but is refused for matching what is
                    // stored.
                    html = site.PostBack("HiddenButton", new Dictionary<string, string> { { "Password", MaryPassword }, { "ConfirmPassword", MaryPassword } });
                    Assert.Contains("New password must be different from your current password.", html);
                    html = site.PostBack("HiddenButton", new Dictionary<string, string> { { "Password", "Autumn#2025x" }, { "ConfirmPassword", "Autumn#2025x" } });
                    Assert.Contains("Password updated successfully.", html);
                    Assert.NotEqual(Convert.ToString(password), Convert.ToString(Scalar("SELECT Password FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", Mary)));
                }
            }
            finally
            {
                // Writing back both values restores the original password whatever the site
                // stored.
                Scalar("UPDATE dbo.ZALREVIA_User SET Password = @p, Salt = @s WHERE Email_id = @e", "@p", password, "@s", salt, "@e", Mary);
            }
        }

        // Registration of an employee-master e-mail: pending user, acknowledgement and admin mails.
        [Fact]
        public void RegisteringAnEmployeeMailsThemAndTheAdmins()
        {
            string unique = Unique();
            string email = "reg" + unique + "@contoso-staff.example";
            string name = "Reg User " + unique;
            // The employee master row is what lets registration accept this address. Unique()
            // keeps both the address and the name new.
            Scalar("INSERT INTO dbo.ZALREVIA_Employee (Name, Title, Location, Email_id, StartDate) VALUES (@n, 'Tax Associate', 'Chicago', @e, GETDATE())", "@n", name, "@e", email);
            try
            {
                using (var site = new SiteClient())
                {
                    DateTime asked = DateTime.UtcNow;
                    site.Get("/Register.aspx");
                    // An address with no employee master row is refused.
                    string html = site.PostBack("btnRegister", new Dictionary<string, string> {
                        { "UserName", "stranger" + unique + "@nowhere.example" }, { "FirstName", name }, { "Password", "Spring#2026a" }, { "ConfirmPassword", "Spring#2026a" } });
                    Assert.Contains("does not exist in our records", html);

                    site.PostBack("btnRegister", new Dictionary<string, string> {
                        { "UserName", email }, { "FirstName", name }, { "Password", "Spring#2026a" }, { "ConfirmPassword", "Spring#2026a" } });
                    Assert.Contains("/RegistrationSuccess", site.Url);
                    // ISNULL turns a missing role into "". The user exists but has no role until
                    // an admin approves.
                    Assert.Equal("", Convert.ToString(Scalar("SELECT ISNULL(Role, '') FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", email)));
                    // The empty text accepts any mail to the new address.
                    MailWith(email, asked, "");
                    MailWith(SiteClient.AdminEmail, asked, name);
                }
            }
            finally
            {
                // The user row is deleted before the employee row it was registered against.
                Scalar("DELETE FROM dbo.ZALREVIA_User WHERE Email_id = @e", "@e", email);
                Scalar("DELETE FROM dbo.ZALREVIA_Employee WHERE Email_id = @e", "@e", email);
            }
        }

        // Logging out revokes the remember-me token and ends the session.
        [Fact]
        public void LoggingOutRevokesTheRememberMeToken()
        {
            using (var site = new SiteClient())
            {
                string token = RememberedSignIn(site, Iqbal, DateTime.UtcNow);
                site.Get("/Dashboard/UserDashboard.aspx");
                // Logout is a postback on the master page's logout link.
                site.PostBack(null, null, "logoutLink");
                // The remember token is marked used rather than deleted.
                Assert.True(Convert.ToBoolean(Scalar("SELECT IsUsed FROM dbo.SecureTokens WHERE Token = @t", "@t", token)));
                site.Get("/Dashboard/UserDashboard.aspx");
                Assert.Contains("/Login", site.Url);
                // The spent token, alone in a fresh client, no longer gets past the login page.
                using (var browser = WithRememberCookie(token))
                    Assert.Contains("/Login", browser.GetAsync("/Login.aspx").Result.RequestMessage.RequestUri.ToString());
            }
        }

        // A page the role may not open signs the user out.
        [Fact]
        public void APageTheRoleMayNotOpenSignsTheUserOut()
        {
            using (var site = new SiteClient())
            {
                site.SignIn(Uma);
                // Uma's role does not list the support details page. Opening it ends on the login
                // page and clears the session, which the handler then confirms.
                site.Get("/SupportDetails.aspx");
                Assert.Contains("/Login", site.Url);
                Assert.Equal("False", site.Get("/Handler/CheckSession.ashx"));
            }
        }

        // The sidebar is built for the role.
        [Fact]
        public void TheSidebarShowsTheMenusOfTheRole()
        {
            using (var site = new SiteClient())
            {
                string html = site.SignIn(Uma);
                // Menus are found by their data-menu-id, so the test does not depend on menu
                // labels.
                Assert.Contains("data-menu-id='mnuSupport'", html);
                Assert.DoesNotContain("data-menu-id='mnuSupportAdmin'", html);
                Assert.DoesNotContain("data-menu-id='mnuAdminDashboard'", html);
            }
            using (var admin = AdminInConsole())
            {
                Assert.Contains("data-menu-id='mnuSupportAdmin'", admin.Html);
                Assert.Contains("data-menu-id='mnuAnnouncements'", admin.Html);
            }
        }

        // Favourites are added, reordered and removed through MenuFavorites.ashx and listed in the sidebar.
        [Fact]
        public void FavouriteMenusAreAddedReorderedAndRemoved()
        {
            using (var site = new SiteClient())
            {
                site.SignIn(Hana);
                Assert.Contains("\"success\":true", Post(site, "/Handler/MenuFavorites.ashx", "action", "add", "menuId", "mnuQuickLinks", "menuTitle", "Quick Links", "menuUrl", "/quicklinks.aspx"));
                Assert.Contains("\"success\":true", Post(site, "/Handler/MenuFavorites.ashx", "action", "add", "menuId", "mnuContact", "menuTitle", "Contact", "menuUrl", "/Contact.aspx"));
                // A URL that does not start with "/" is refused.
                Assert.Contains("Invalid menu URL.", Post(site, "/Handler/MenuFavorites.ashx", "action", "add", "menuId", "mnuAbout", "menuTitle", "About", "menuUrl", "About.aspx"));
                // The order is taken from a comma-separated list of menu ids.
                Post(site, "/Handler/MenuFavorites.ashx", "action", "reorder", "orderedMenuIds", "mnuContact,mnuQuickLinks");
                string html = site.Get("/Dashboard/UserDashboard.aspx");
                // IndexOf returns -1 when an item is missing, and the check also needs the contact
                // item before the quick-links item in the rendered sidebar.
                int contact = html.IndexOf("favorite-menu-item' data-menu-id='mnuContact'"), quick = html.IndexOf("favorite-menu-item' data-menu-id='mnuQuickLinks'");
                Assert.True(contact > 0 && quick > contact);

                Post(site, "/Handler/MenuFavorites.ashx", "action", "remove", "menuId", "mnuContact");
                Post(site, "/Handler/MenuFavorites.ashx", "action", "remove", "menuId", "mnuQuickLinks");
                // After both removals, the sidebar shows the empty message.
                Assert.Contains("No favorites added yet", site.Get("/Dashboard/UserDashboard.aspx"));
            }
        }

        // The admin console opens the admin dashboard and closes back to the user dashboard.
        [Fact]
        public void TheAdminConsoleOpensAndClosesTheAdminDashboard()
        {
            using (var site = AdminInConsole())
            {
                Assert.Contains("Admin dashboard", site.Html);
                Assert.Contains("Exit Admin Console", site.Html);
                // The same postback that opened the console closes it, returning to the user
                // dashboard.
                string html = site.PostBack(null, null, "ctl00$lnkAdminConsole");
                Assert.Contains("/Dashboard/UserDashboard", site.Url);
                Assert.Contains("My dashboard", html);
            }
        }

        // The user sets their own availability.
        [Fact]
        public void TheUserSetsTheirAvailability()
        {
            using (var site = new SiteClient())
            {
                site.SignIn(Alan);
                // The radio value and the two times are posted with the master page's submit
                // button as the target.
                string html = site.PostBack(null, new Dictionary<string, string> { { "Availability", "rbAvailableLater" }, { "fromTime", "13:00" }, { "toTime", "15:30" } }, "ctl00$btnSubmit");
                // The newest row for user 5 holds the status text the site stores for the later
                // option.
                Assert.Equal("Available After At", Convert.ToString(Scalar("SELECT TOP 1 AvailabilityStatus FROM dbo.ZALREVIA_EmployeeAvailability WHERE UserId = 5 ORDER BY Id DESC")));
                Assert.Contains("13:00 - 15:30", site.Get("/About.aspx"));
            }
        }

        // The header lists the team's availability.
        [Fact]
        public void TheHeaderListsTheTeamsAvailability()
        {
            using (var site = new SiteClient())
            {
                string html = site.SignIn(Hana);
                // The team list is cut out between these two markers. If either marker is missing,
                // IndexOf gives -1 and Substring throws.
                int start = html.IndexOf("userAvailabilityDiv");
                string team = html.Substring(start, html.IndexOf("bellDropdown") - start);
                Assert.Contains("Hana HR", team);
                Assert.Contains("Useravatar", team);
                Assert.Contains("id=\"ctl00_statusText\"", html);
            }
        }

        // The bell counts unread announcements; viewing them all marks them read.
        [Fact]
        public void TheBellCountsUnreadAnnouncementsUntilTheyAreViewed()
        {
            using (var site = new SiteClient())
            {
                // Clears user 3's read marks, so every announcement still running counts as
                // unread.
                Scalar("DELETE FROM dbo.AnnouncementRead WHERE UserId = 3");
                string html = site.SignIn(Uma);
                // Counts announcements whose end date is today or later. The bell badge must show
                // that same number.
                int active = Count("SELECT COUNT(*) FROM dbo.Announcement WHERE EndDate >= CAST(GETDATE() AS DATE)");
                Assert.Contains("<span class=\"badge bg-danger\">" + active + "</span>", html);

                int first = Convert.ToInt32(Scalar("SELECT TOP 1 Id FROM dbo.Announcement WHERE EndDate >= CAST(GETDATE() AS DATE) ORDER BY Id"));
                // Opening one announcement by id adds exactly one read row.
                site.Get("/Announcement/ViewAllAnnouncements.aspx?announcementId=" + first);
                Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.AnnouncementRead WHERE UserId = 3"));
                html = site.Get("/Announcement/ViewAllAnnouncements.aspx");
                Assert.Contains("Tax season deadline", html);
                // The list page was opened in the step before, so every running announcement is
                // now marked read and the badge reads 0.
                Assert.Contains("<span class=\"badge bg-danger\">0</span>", site.Get("/About.aspx"));
            }
        }

        // High-priority announcements scroll in the banner.
        [Fact]
        public void HighPriorityAnnouncementsShowInTheBanner()
        {
            using (var site = new SiteClient())
            {
                string html = site.SignIn(Iqbal);
                // Singleline lets the lazy match span line breaks. Group 1 is the banner's inner
                // text.
                string banner = Regex.Match(html, "<marquee[^>]*>(.*?)</marquee>", RegexOptions.Singleline).Groups[1].Value;
                Assert.Contains("Tax season deadline", banner);
                Assert.DoesNotContain("Welcome to ElreDor", banner);
            }
        }

        // The missing-timesheet prompt rests on the weekdays of the past week without a timesheet.
        [Fact]
        public void AUserWithoutTimesheetsHasMissingWeekdays()
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand("sp_UserDashboard_GetUsersWithoutTimesheet", connection) { CommandType = System.Data.CommandType.StoredProcedure })
            {
                // Passed as a bigint. The procedure must return exactly five dates for this id.
                command.Parameters.AddWithValue("@UserId", 987654L);
                var table = new System.Data.DataTable();
                new SqlDataAdapter(command).Fill(table);
                Assert.Equal(5, table.Rows.Count);
                // None of the five returned dates falls on a weekend.
                Assert.DoesNotContain(table.Rows.Cast<System.Data.DataRow>(), r => ((DateTime)r["MissingDate"]).DayOfWeek == DayOfWeek.Saturday || ((DateTime)r["MissingDate"]).DayOfWeek == DayOfWeek.Sunday);
            }
        }

        // The prompt opens on the dashboard but not on the timesheet and expense-claim pages themselves.
        [Fact]
        public void TheMissingTimesheetPromptStaysOffTheTimesheetPages()
        {
            using (var site = new SiteClient())
            {
                Assert.Contains("getElementById('TimeSheetModal')", site.SignIn(Iqbal));
                // The dashboard page includes the script that opens the modal, while each of these
                // three pages leaves it out.
                foreach (string page in new[] { "/Timesheet/Timesheet.aspx", "/Timesheet/ExpenseClaim.aspx", "/Timesheet/ExpenseClaimDetail.aspx" })
                    Assert.DoesNotContain("getElementById('TimeSheetModal')", site.Get(page));
            }
        }

        // A first sign-in asks for three different security questions.
        [Fact]
        public void FirstSignInSetsUpThreeDifferentSecurityQuestions()
        {
            // With no answers stored, the next sign-in counts as a first one and the setup form
            // appears.
            Scalar("DELETE FROM dbo.UserSecurityAnswer WHERE UserId = 5");
            try
            {
                using (var site = new SiteClient())
                {
                    string html = site.SignIn(Alan);
                    Assert.Equal("0", HiddenValue(html, "hfHasSecurityAnswer"));
                    // Question 1 is chosen twice, so the save is refused even though all three
                    // answers are filled in.
                    html = site.PostBack(null, new Dictionary<string, string> {
                        { "ddlSecurityQuestion1", "1" }, { "ddlSecurityQuestion2", "1" }, { "ddlSecurityQuestion3", "2" },
                        { "txtSecurityAnswer1", "blue" }, { "txtSecurityAnswer2", "rexford" }, { "txtSecurityAnswer3", "lahore" } }, "btnSaveSecurityQuestions");
                    Assert.Contains("Please choose 3 different security questions.", html);
                    html = site.PostBack(null, new Dictionary<string, string> {
                        { "ddlSecurityQuestion1", "1" }, { "ddlSecurityQuestion2", "2" }, { "ddlSecurityQuestion3", "3" },
                        { "txtSecurityAnswer1", "blue" }, { "txtSecurityAnswer2", "rexford" }, { "txtSecurityAnswer3", "lahore" } }, "btnSaveSecurityQuestions");
                    Assert.Contains("Security questions saved successfully.", html);
                    Assert.Equal(3, Count("SELECT COUNT(*) FROM dbo.UserSecurityAnswer WHERE UserId = 5"));
                    // The master page's hidden flag turns from "0" to "1" once three answers are
                    // stored.
                    Assert.Equal("1", HiddenValue(site.Get("/About.aspx"), "hfHasSecurityAnswer"));
                }
            }
            finally
            {
                Scalar("DELETE FROM dbo.UserSecurityAnswer WHERE UserId = 5");
            }
        }

        // The session check answers True while signed in, False without a session.
        [Fact]
        public void TheSessionCheckKnowsASignedInUser()
        {
            // A fresh client with no session gets "False".
            using (var anonymous = new SiteClient())
                Assert.Equal("False", anonymous.Get("/Handler/CheckSession.ashx"));
            using (var site = new SiteClient())
            {
                site.SignIn(Iqbal);
                Assert.Equal("True", site.Get("/Handler/CheckSession.ashx"));
            }
        }

        // The profile shows the user's data, checks the form and saves it.
        [Fact]
        public void TheProfileIsShownAndSaved()
        {
            object mobile = Scalar("SELECT MobileContact FROM dbo.ZALREVIA_User WHERE user_id = 4");
            try
            {
                using (var site = new SiteClient())
                {
                    site.SignIn(Hana);
                    string html = site.Get("/UserProfile/UserProfile.aspx?User_Id=4");
                    Assert.Contains("value=\"Hana HR\"", html);
                    Assert.Contains("value=\"hana.hr@contoso-staff.example\"", html);

                    // The last four digits of Unique(). For example, "000123456" gives "555-3456",
                    // so each run saves a value that differs from the last one.
                    string number = "555-" + Unique().Substring(5);
                    html = site.PostBack("btnSave", new Dictionary<string, string> { { "txtMobileContact", number } });
                    Assert.Contains("User updated successfully.", html);
                    Assert.Equal(number, Convert.ToString(Scalar("SELECT MobileContact FROM dbo.ZALREVIA_User WHERE user_id = 4")));
                    // The name is read back as well, to show that saving a single changed field
                    // left the other stored fields as they were.
                    Assert.Equal("Hana HR", Convert.ToString(Scalar("SELECT user_name FROM dbo.ZALREVIA_User WHERE user_id = 4")));
                }
            }
            finally
            {
                // Puts the original mobile number back.
                Scalar("UPDATE dbo.ZALREVIA_User SET MobileContact = @m WHERE user_id = 4", "@m", mobile);
            }
        }

        // The profile's page method checks the current password.
        [Fact]
        public void TheProfileChecksTheCurrentPassword()
        {
            using (var site = new SiteClient())
            {
                SignInWithPassword(site, Mary, MaryPassword);
                Assert.Contains("/Dashboard/UserDashboard", site.Url);
                // The JSON is built by concatenation, which works because this password contains
                // no quote or backslash.
                Assert.Contains("\"d\":true", PageMethod(site, "/UserProfile/UserProfile.aspx", "VerifyUserPassword", "{\"password\":\"" + MaryPassword + "\"}"));
                Assert.Contains("\"d\":false", PageMethod(site, "/UserProfile/UserProfile.aspx", "VerifyUserPassword", "{\"password\":\"Wrong#1\"}"));
            }
        }

        // The admin adds and edits an announcement.
        [Fact]
        public void TheAdminAddsAndEditsAnAnnouncement()
        {
            string title = "Notice " + Unique();
            try
            {
                using (var site = AdminInConsole())
                {
                    site.Get("/Announcement/Announcement.aspx");
                    string html = site.PostBack("btnSubmit", new Dictionary<string, string> {
                        { "txtTitle", title }, { "txtEndDate", "12/31/2027" }, { "txtMessage", "Parking closed." }, { "chkIsHighPriority", "on" } });
                    Assert.Contains(title, html);
                    Assert.True(Convert.ToBoolean(Scalar("SELECT IsHighPriority FROM dbo.Announcement WHERE Title = @t", "@t", title)));

                    // Finds the first lnkEdit postback after the title. The apostrophes are
                    // HTML-encoded as &#39;, and the control name is read up to the next '&'.
                    string edit = Regex.Match(html, title + ".*?__doPostBack\\(&#39;([^&]+lnkEdit)&#39;", RegexOptions.Singleline).Groups[1].Value;
                    html = site.PostBack(null, null, edit);
                    Assert.Contains("value=\"12/31/2027\"", html);
                    // The edit form is already filled in from the postback above, so only the
                    // changed message is sent.
                    site.PostBack("btnUpdate", new Dictionary<string, string> { { "txtMessage", "Parking closed all weekend." } });
                    Assert.Equal("Parking closed all weekend.", Convert.ToString(Scalar("SELECT Message FROM dbo.Announcement WHERE Title = @t", "@t", title)));
                    Assert.Contains(title, site.Get("/Notifications/Notifications.aspx"));
                }
            }
            finally
            {
                // Read marks are removed first, by the ids of the announcements that carry this
                // title, and then the announcements themselves.
                Scalar("DELETE FROM dbo.AnnouncementRead WHERE AnnouncementId IN (SELECT Id FROM dbo.Announcement WHERE Title = @t)", "@t", title);
                Scalar("DELETE FROM dbo.Announcement WHERE Title = @t", "@t", title);
            }
        }

        // Notifications: a user sees their own and the general ones, 20 a page; the admin sees all.
        [Fact]
        public void NotificationsArePagedAndPerUser()
        {
            string tag = "Note " + Unique();
            // Twenty-one rows for user 6 are one more than a page of 20, so they alone reach a
            // second page.
            for (int i = 1; i <= 21; i++)
                Scalar("INSERT INTO dbo.Notification (UserId, Notification, NotificationType, CreatedAt) VALUES (6, @n, '/Timesheet/Timesheet.aspx', GETDATE())", "@n", tag + " " + i);
            Scalar("INSERT INTO dbo.Notification (UserId, Notification, NotificationType, CreatedAt) VALUES (4, @n, '/Support.aspx', GETDATE())", "@n", tag + " private");
            try
            {
                using (var site = new SiteClient())
                {
                    site.SignIn(Iqbal);
                    string html = site.Get("/Notifications/ViewAllNotifications.aspx");
                    // The note for user 4 must stay off user 6's list, while the admin below sees
                    // it.
                    Assert.Contains("Page 1 of 2", html);
                    Assert.DoesNotContain(tag + " private", html);
                    html = site.PostBack(null, null, "btnNext");
                    Assert.Contains("Page 2 of 2", html);
                }
                using (var admin = AdminInConsole())
                    Assert.Contains(tag + " private", admin.Get("/Notifications/ViewAllNotifications.aspx"));
            }
            finally
            {
                // The tag is letters, digits and a space, so LIKE with a trailing % matches only
                // this run's rows.
                Scalar("DELETE FROM dbo.Notification WHERE Notification LIKE @n", "@n", tag + "%");
            }
        }

        // The admin dashboard shows counts, the top projects, the services chart data and announcements.
        [Fact]
        public void TheAdminDashboardShowsCountsProjectsAndAnnouncements()
        {
            EnsureAProjectWithATaskForUma();
            using (var site = AdminInConsole())
            {
                string html = site.Html;
                Assert.Matches("id=\"[^\"]*lblClientTotal\"[^>]*>\\d+<", html);
                Assert.Contains("var projectsByService", html);
                // Takes the text from the table's title to its closing tbody and needs at least
                // two row tags in it.
                Assert.True(Regex.Matches(Regex.Match(html, "Top 5 assigned projects.*?</tbody>", RegexOptions.Singleline).Value, "<tr>").Count >= 2);
                Assert.Contains("Tax season deadline", html);
            }
        }

        // In a month with no task due, the monthly task counts read 0 (this month's tasks are set aside meanwhile).
        [Fact]
        public void TheAdminDashboardCountsAMonthWithoutTasksAsZero()
        {
            // Non-recurring tasks whose deadline, or creation date when there is no deadline,
            // falls in the current calendar month.
            const string ThisMonth = "IsRecurring = 0 AND DATEDIFF(MONTH, ISNULL(Deadline, CreatedDate), GETDATE()) = 0";
            // The ids are saved before the update. Once flagged recurring, the rows no longer
            // match the filter and could not be found again.
            string ids = Scalar("SELECT STRING_AGG(CAST(ID AS NVARCHAR(20)), ',') FROM dbo.Zalrevia_TaskAssignment WHERE " + ThisMonth) as string;
            // Flagging the rows as recurring takes them out of the filter, which leaves the month
            // with no counted tasks.
            Scalar("UPDATE dbo.Zalrevia_TaskAssignment SET IsRecurring = 1 WHERE " + ThisMonth);
            try
            {
                using (var site = AdminInConsole())
                    foreach (string label in new[] { "lblMonthlyOpen", "lblMonthlyPending", "lblMonthlyInProgress", "lblMonthlyOnHold", "lblMonthlyClosed" })
                        Assert.Matches("id=\"[^\"]*" + label + "\"[^>]*>0<", site.Html);
            }
            finally
            {
                // Only the saved ids are set back, so tasks that were recurring to begin with stay
                // recurring.
                Scalar("UPDATE dbo.Zalrevia_TaskAssignment SET IsRecurring = 0 WHERE ID IN (SELECT CAST(value AS BIGINT) FROM STRING_SPLIT(@ids, ','))", "@ids", ids);
            }
        }

        // The admin dashboard's charts come from its page methods.
        [Fact]
        public void TheAdminDashboardChartsComeFromPageMethods()
        {
            EnsureAProjectWithATaskForUma();
            using (var site = AdminInConsole())
            {
                Assert.Contains("\"TimeSheetTopClients\"", PageMethod(site, "/Dashboard/Dashboard.aspx", "GetDashboardReportCharts"));
                Assert.Contains("\"OverdueCount\"", PageMethod(site, "/Dashboard/Dashboard.aspx", "GetTaskDeadlineOverview"));
                Assert.StartsWith("{\"d\":[{", PageMethod(site, "/Dashboard/Dashboard.aspx", "GetClientChartData"));
            }
        }

        // The widget layout is saved and loaded back.
        [Fact]
        public void TheAdminDashboardLayoutIsSavedAndLoaded()
        {
            using (var site = AdminInConsole())
            {
                string before = PageMethod(site, "/Dashboard/Dashboard.aspx", "GetDashboardWidgets");
                var keys = Regex.Matches(before, "\"Key\":\"([^\"]+)\"").Cast<Match>().Select(m => m.Groups[1].Value).ToList();
                Assert.Equal(15, keys.Count);
                try
                {
                    // Puts notifications at 0 and every other key at its index plus one, with
                    // expense-daily-trend hidden. For example, keys [a, notifications, b] are
                    // saved as a:1, notifications:0, b:3.
                    string widgets = string.Join(",", keys.Select((k, i) => "{\"Key\":\"" + k + "\",\"SortOrder\":" + (k == "notifications" ? 0 : i + 1) + ",\"IsVisible\":" + (k == "expense-daily-trend" ? "false" : "true") + ",\"ConfigJson\":null}"));
                    Assert.Contains("\"d\":true", PageMethod(site, "/Dashboard/Dashboard.aspx", "SaveDashboardWidgets", "{\"widgets\":[" + widgets + "]}"));
                    string after = PageMethod(site, "/Dashboard/Dashboard.aspx", "GetDashboardWidgets");
                    Assert.Matches("\"Key\":\"expense-daily-trend\"[^}]*\"IsVisible\":false", after);
                    // Strips the __type entries from the serialized widgets, so the string check
                    // can see that notifications now sorts first.
                    Assert.StartsWith("{\"d\":[{\"Key\":\"notifications\"", Regex.Replace(after, "\"__type\":\"[^\"]*\",", ""));
                }
                finally
                {
                    // The finally block saves the original order, with every widget visible.
                    string widgets = string.Join(",", keys.Select((k, i) => "{\"Key\":\"" + k + "\",\"SortOrder\":" + (i + 1) + ",\"IsVisible\":true,\"ConfigJson\":null}"));
                    PageMethod(site, "/Dashboard/Dashboard.aspx", "SaveDashboardWidgets", "{\"widgets\":[" + widgets + "]}");
                }
            }
        }

        // The user dashboard: task counts, my tasks and the charts' page methods with the session.
        [Fact]
        public void TheUserDashboardShowsTasksAndCharts()
        {
            EnsureAProjectWithATaskForUma();
            using (var site = new SiteClient())
            {
                string html = site.SignIn(Uma);
                int total = Count("SELECT COUNT(*) FROM dbo.Zalrevia_TaskAssignment WHERE UserID = 3");
                // The label must show the same total as the database holds for user 3.
                Assert.Matches("id=\"[^\"]*lblTotaltask\"[^>]*>" + total + "<", html);
                Assert.Contains("\"Category\"", PageMethod(site, "/Dashboard/UserDashboard.aspx", "GetUserDashboardDount"));
                Assert.Contains("\"TaskCount\"", PageMethod(site, "/Dashboard/UserDashboard.aspx", "GetDashboardBarData"));
            }
        }

        /// <summary>The dashboards count projects and tasks: one is made through the project pages when there is none.</summary>
        private static void EnsureAProjectWithATaskForUma()
        {
            // Returns at once when user 3 already has a task, so this only writes data when the
            // dashboards would otherwise be empty.
            if (Count("SELECT COUNT(*) FROM dbo.Zalrevia_TaskAssignment WHERE UserID = 3") > 0)
                return;
            // An admin session from ProjectsTasksTests creates a project and then a task in it.
            using (var site = ProjectsTasksTests.Admin())
                ProjectsTasksTests.NewTask(site, ProjectsTasksTests.NewProject(site));
        }

        private static string PostTicket(SiteClient site, string category, string sub, string text, string fileName, byte[] file)
        {
            site.Get("/Support.aspx");
            // Option values are found by their visible text. If the text is missing, the value is
            // "".
            string categoryValue = Regex.Match(site.Html, "<option[^>]*value=\"(\\d+)\"[^>]*>" + category + "<").Groups[1].Value;
            // The category postback fills the subcategory list, so the subcategory value can only
            // be read after it.
            site.PostBack(null, new Dictionary<string, string> { { "ddlPortal", categoryValue } }, "ddlPortal");
            string subValue = Regex.Match(site.Html, "<option[^>]*value=\"(\\d+)\"[^>]*>" + sub + "<").Groups[1].Value;
            var fields = SiteClient.FormFields(site.Html);
            // Every submit field in the form is dropped, so only the submit button set below is
            // sent.
            foreach (var name in fields.Keys.Where(k => site.IsSubmit(k)).ToList())
                fields.Remove(name);
            fields[site.FindName("ddlPortal")] = categoryValue;
            fields[site.FindName("ddlSupportType")] = subValue;
            fields[site.FindName("txtHelp")] = text;
            // This is the button the server sees as pressed.
            fields["ctl00$MainContent$btnSubmit"] = "Submit ticket";
            var content = new MultipartFormDataContent();
            foreach (var field in fields) content.Add(new StringContent(field.Value), field.Key);
            // The file needs a multipart body. It goes under the upload control's field name with
            // the given file name.
            content.Add(new ByteArrayContent(file), site.FindName("fuScreenshot"), fileName);
            var action = Regex.Match(site.Html, "<form[^>]*action=\"([^\"]*)\"");
            // The form's action is decoded and resolved against the current URL, so a relative
            // action posts back to the same page.
            return Http(site).PostAsync(new Uri(new Uri(site.Url), HttpUtility.HtmlDecode(action.Groups[1].Value)), content).Result.Content.ReadAsStringAsync().Result;
        }

        // A ticket with a screenshot is saved and the support mail goes out.
        [Fact]
        public void ASupportTicketIsSavedAndMailed()
        {
            string text = "Ticket " + Unique();
            using (var site = new SiteClient())
            {
                site.SignIn(Iqbal);
                DateTime asked = DateTime.UtcNow;
                // Four bytes are enough to be saved as the screenshot. The unique file name keeps
                // runs from overwriting each other's uploads.
                string html = PostTicket(site, "ElreDor Portal", "Timesheet", text, "shot" + Unique() + ".png", new byte[] { 0x89, 0x50, 0x4E, 0x47 });
                Assert.Contains("Your support ticket has been submitted successfully.", html);
                Assert.Equal("Requested", Convert.ToString(Scalar("SELECT Status FROM dbo.SupportRequest WHERE Description = @d", "@d", text)));
                // The stored path is app-relative and keeps the uploaded name.
                Assert.StartsWith("~/Uploads/shot", Convert.ToString(Scalar("SELECT FilePath FROM dbo.SupportRequest WHERE Description = @d", "@d", text)));
                MailWith("support@elredor.example", asked, text);
            }
        }

        // The support page lists the user's own tickets only.
        [Fact]
        public void TheSupportPageListsMyTickets()
        {
            string mine = "Mine " + Unique(), theirs = "Theirs " + Unique();
            // One row for employee 4, who is Hana, and one for employee 5.
            Scalar("INSERT INTO dbo.SupportRequest (EmployeeID, SupportCategory, SupportSubCategory, Description, Status, ActionBy, ActionTime) VALUES (4, 'Email', 'Mailbox', @d, 'Requested', 4, GETDATE())", "@d", mine);
            Scalar("INSERT INTO dbo.SupportRequest (EmployeeID, SupportCategory, SupportSubCategory, Description, Status, ActionBy, ActionTime) VALUES (5, 'Email', 'Mailbox', @d, 'Requested', 5, GETDATE())", "@d", theirs);
            try
            {
                using (var site = new SiteClient())
                {
                    site.SignIn(Hana);
                    string html = site.Get("/Support.aspx");
                    Assert.Contains(mine, html);
                    // The row inserted for employee 5 must not appear on Hana's page.
                    Assert.DoesNotContain(theirs, html);
                }
            }
            finally
            {
                Scalar("DELETE FROM dbo.SupportRequest WHERE Description IN (@a, @b)", "@a", mine, "@b", theirs);
            }
        }

        // The admin moves a ticket to In Progress, then resolves it.
        [Fact]
        public void TheAdminReviewsAndResolvesATicket()
        {
            string text = "Review " + Unique();
            Scalar("INSERT INTO dbo.SupportRequest (EmployeeID, SupportCategory, SupportSubCategory, Description, Status, ActionBy, ActionTime) VALUES (3, 'Hardware', 'Printer', @d, 'Requested', 3, GETDATE())", "@d", text);
            try
            {
                using (var site = AdminInConsole())
                {
                    string html = site.Get("/SupportDetails.aspx");
                    // Finds the lbReview postback that follows this ticket's text, the same way
                    // the announcement edit link is found.
                    string review = Regex.Match(html, text + ".*?__doPostBack\\(&#39;([^&]+lbReview)&#39;", RegexOptions.Singleline).Groups[1].Value;
                    site.PostBack(null, null, review);
                    Assert.Equal("In Progress", Convert.ToString(Scalar("SELECT Status FROM dbo.SupportRequest WHERE Description = @d", "@d", text)));

                    // Posting the tab with TabClick shows the tickets under review, where the
                    // resolve link for this ticket appears.
                    html = site.PostBack(null, new Dictionary<string, string> { { "hfActiveTab", "#Underreview" } }, "TabClick");
                    string resolve = Regex.Match(html, text + ".*?__doPostBack\\(&#39;([^&]+lbResolved)&#39;", RegexOptions.Singleline).Groups[1].Value;
                    site.PostBack(null, null, resolve);
                    Assert.Equal("Resolved", Convert.ToString(Scalar("SELECT Status FROM dbo.SupportRequest WHERE Description = @d", "@d", text)));
                }
            }
            finally
            {
                Scalar("DELETE FROM dbo.SupportRequest WHERE Description = @d", "@d", text);
            }
        }

        // The quick links page lists the links, with the user's e-mail filled in.
        [Fact]
        public void QuickLinksAreListedWithTheUsersEmail()
        {
            using (var site = new SiteClient())
            {
                site.SignIn(Hana);
                string html = site.Get("/quicklinks.aspx");
                Assert.Contains("https://www.irs.gov/", html);
                // The address appears URL-encoded in the link's query, with '@' written as %40.
                Assert.Contains("login=hana.hr%40contoso-staff.example", html);
                Assert.Contains("Help Desk", html);
            }
        }

        // The static pages open, signed in or not as each expects.
        [Fact]
        public void TheStaticPagesOpen()
        {
            using (var anonymous = new SiteClient())
            {
                Assert.Contains("Check your e-mail", anonymous.Get("/SecureLinkNotification.aspx"));
                Assert.Contains("Registration received", anonymous.Get("/RegistrationSuccess.aspx"));
                Assert.Contains("Your session has expired", anonymous.Get("/SessionExpired.aspx"));
            }
            using (var site = new SiteClient())
            {
                site.SignIn(Iqbal);
                foreach (var page in new[] { "/About.aspx", "/Contact.aspx", "/ComingSoon.aspx", "/EmergencyNumbers.aspx" })
                {
                    string html = site.Get(page);
                    // The final URL ends in the page path without .aspx.
                    Assert.EndsWith(page.Replace(".aspx", ""), site.Url);
                    Assert.Contains("Iqbal Islamabad", html);
                }
            }
        }

        // An unhandled error lands on the error page and in the error log.
        [Fact]
        public void AnUnhandledErrorLandsOnTheErrorPageAndInTheLog()
        {
            // ISNULL gives 0 for an empty log. Only rows added after this id count below.
            int before = Count("SELECT ISNULL(MAX(Id), 0) FROM dbo.ZALREVIA_ErrorLog");
            using (var anonymous = new SiteClient())
            {
                string html = anonymous.Get("/Project/Tier.aspx");
                Assert.Contains("/ErrorPage", anonymous.Url);
                Assert.Contains("Something went wrong", html);
            }
            // The logged message includes the failing URL.
            Assert.True(Count("SELECT COUNT(*) FROM dbo.ZALREVIA_ErrorLog WHERE Id > @i AND ErrorMessage LIKE '%URL: /Project/Tier%'", "@i", before) > 0);
        }

        // The shared lookups fill the profile's lists, and the master gives every page its loader.
        [Fact]
        public void SharedLookupsAndThePageLoaderServeThePages()
        {
            using (var site = new SiteClient())
            {
                site.SignIn(Alan);
                string html = site.Get("/UserProfile/UserProfile.aspx?User_Id=5");
                // Takes the location dropdown's markup, across lines, and looks for two of its
                // options.
                string locations = Regex.Match(html, "<select[^>]*ddlLocation.*?</select>", RegexOptions.Singleline).Value;
                Assert.Contains(">Chicago<", locations);
                Assert.Contains(">Lahore<", locations);
                Assert.Contains("function showPageLoader()", html);
                Assert.Contains("id=\"loader\"", html);
            }
        }
    }
}
