using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace ElreDor.Tests
{
    public class ShellTests
    {
        [Fact]
        public void LoginPageShowsTheSignInForm()
        {
            using (var site = new SiteClient())
            {
                string html = site.Get("/Login.aspx");
                Assert.Contains("txtUsername", html);
                Assert.Contains("btnLogin", html);
                Assert.Contains("__VIEWSTATE", html);
            }
        }

        [Fact]
        public void SigningInThroughTheMailedLinkReachesTheDashboard()
        {
            using (var site = new SiteClient())
            {
                string html = site.SignIn();
                Assert.Contains("/Dashboard/UserDashboard", site.Url);
                Assert.Contains("My dashboard", html);
                Assert.Contains("Site Admin", html);
                // The sidebar is built for the role and the session is known to the session check.
                Assert.Contains("data-menu-id='mnuDashboard'", html);
                Assert.Equal("True", site.Get("/Handler/CheckSession.ashx"));
            }
        }

        [Fact]
        public void AUsedSignInLinkIsRefused()
        {
            using (var site = new SiteClient())
            {
                var asked = System.DateTime.UtcNow;
                site.Get("/Login.aspx");
                site.PostBack("btnLogin", new Dictionary<string, string> { { "txtUsername", SiteClient.AdminEmail } });
                string mail = SiteClient.WaitForMail(SiteClient.AdminEmail, asked);
                var token = Regex.Match(mail.Replace("=\r\n", "").Replace("=3D", "="), "SecureLogin\\.aspx\\?token=[0-9a-fA-F]+").Value;
                using (var other = new SiteClient())
                {
                    other.Get("/" + token);
                    Assert.Contains("/Dashboard/UserDashboard", other.Url);
                    string again = new SiteClient().Get("/" + token);
                    Assert.Contains("This link has already been used.", again);
                }
            }
        }

        [Fact]
        public void TheAdminConsoleOpensTheAdminDashboard()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.PostBack(null, null, "ctl00$lnkAdminConsole");
                Assert.Contains("/Dashboard/Dashboard", site.Url);
                Assert.Contains("Admin dashboard", html);
                Assert.Contains("Exit Admin Console", html);
            }
        }
    }
}
