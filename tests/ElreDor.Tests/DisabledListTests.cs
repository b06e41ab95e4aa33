using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xunit;

namespace ElreDor.Tests
{
    /// <summary>A drop-down list the code disables is disabled in the page and keeps its value when a post changes it.</summary>
    public class DisabledListTests
    {
        [Fact]
        public void UsersTimesheetEmployeeListIsDisabledAndStaysOnTheUser()
        {
            using (var site = new SiteClient())
            {
                site.SignIn("uma.user@contoso-staff.example");
                site.Get("/Timesheet/Timesheet.aspx");
                Assert.Matches("<select disabled=\"disabled\"[^>]*ddlEmployee", site.Html);
                // A post that picks Iqbal (user 6) in the list, as a changed list would post it.
                site.PostBack(null, new Dictionary<string, string> { { "ddlEmployee", "6" } }, "ddlEmployee");
                var list = Regex.Match(site.Html, "<select[^>]*ddlEmployee.*?</select>", RegexOptions.Singleline).Value;
                Assert.Contains("selected=\"selected\" value=\"3\"", list);
            }
        }
    }
}
