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
        public void SignInThroughTheMailedLinkReachesTheDashboard()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                Assert.Contains("/Dashboard/", site.Url);
                Assert.Contains("Site Admin", site.Html);
            }
        }
    }
}
