/*
 * Drives the leave request, approval, holiday, availability and calendar pages of the running site
 * with SiteClient, signed in as seeded users or as the admin. Each outcome is checked twice: in
 * the returned HTML and in rows read back through Scalar. Tests set up their own state in the
 * database, for example by deleting clashing leave rows or inserting a pending request, then load
 * a page with Get before posting to it with PostBack. FreeWeekday gives each test its own working
 * day by offset, and LinkAfter turns a row's visible text into the postback target of a link in
 * that row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;
using static ElreDor.Tests.SiteClient;

namespace ElreDor.Tests
{
    /// <summary>
    /// The leave and availability jobs through their pages on the running site, signed in
    /// through the mailed link; results are read from the page and the database.
    /// </summary>
    public class LeaveTests
    {
        /// <summary>
        /// Sign-in address of the seeded user whose leave rows carry UserId 3; the queries pair
        /// this address with that id in the balance table.
        /// </summary>
        private const string Uma = "uma.user@contoso-staff.example";
        /// <summary>
        /// Sign-in address of the seeded user with UserId 6. SeedPendingLeaveOfIqbal files requests
        /// for this user, and the availability list test signs in as them.
        /// </summary>
        private const string Iqbal = "iqbal.isb@contoso-staff.example";

        /// <summary>
        /// Formats a day as two-digit month, two-digit day and four-digit year, separated by
        /// slashes; the invariant culture keeps the slash on any machine. The 5th of March gives
        /// 03/05/ and the year. Both the date boxes posted to the leave forms and the row text that
        /// LinkAfter searches for use this form.
        /// </summary>
        private static string Us(DateTime d) => d.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

        /// <summary>A weekday about six weeks ahead that is no holiday (inside the 90-day window of every check).</summary>
        private static DateTime FreeWeekday(int offset)
        {
            // Starts 40 days plus the offset ahead, so tests with different offsets usually land
            // on different days. It then steps forward one day at a time past Saturdays, Sundays
            // and any date with a row in ZALREVIA_Holidays; the CAST to date ignores a holiday's
            // time of day. If today plus 40 is a Saturday and Monday is no holiday, the result is
            // today plus 42.
            var d = DateTime.Today.AddDays(40 + offset);
            while (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday
                   || Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_Holidays WHERE CAST([Date] AS date) = @d", "@d", d.Date)) > 0)
                d = d.AddDays(1);
            return d;
        }

        /// <summary>The postback target of the LinkButton with this id in the first repeater row after the text.</summary>
        private static string LinkAfter(SiteClient site, string text, string id)
        {
            // Escapes the text so the slashes of a date match literally, then lazily skips ahead
            // to the first __doPostBack call whose target ends in $ and the id. The page renders
            // the quotes around the target as &#39;, so the capture stops at the next &. The
            // search starts where the text first appears, so the text must not occur earlier on
            // the page than the wanted row; the first matching link after it wins.
            var m = Regex.Match(site.Html, Regex.Escape(text) + "[\\s\\S]*?__doPostBack\\(&#39;([^&]*\\$" + id + ")&#39;");
            // Fails with the id and text named, instead of returning an empty target that would
            // post to nothing.
            Assert.True(m.Success, id + " after " + text + " not on the page");
            // Group 1 is the link's full name, ending for example in $lnkWithdraw; the tests pass
            // it to PostBack as the event target, with no button and no changed fields.
            return m.Groups[1].Value;
        }

        [Fact]
        public void TimeOffRequestIsSentRefusedTwiceAndWithdrawn()
        {
            var day = FreeWeekday(0);
            // Clears any leave of user 3 that spans the chosen day, left by an earlier run or
            // another test. This keeps the first valid send from being refused as a clash, and
            // lets the MAX(Id) lookup below find only the row this test creates.
            Scalar("DELETE FROM ZALREVIA_EmployeeLeaves WHERE UserId = 3 AND CAST(FromTime AS date) <= @d AND CAST(ToTime AS date) >= @d", "@d", day.Date);
            // The stored balance before any send. It fills the form's hidden balance fields, sizes
            // the oversized request, and is the value the balance must return to after the
            // withdrawal.
            decimal sickBefore = Convert.ToDecimal(Scalar("SELECT [Sick Time Off] FROM Employee_LeaveBalance WHERE UserEmail = @e", "@e", Uma));
            using (var site = new SiteClient())
            {
                site.SignIn(Uma);
                site.Get("/Timesheet/TimeOff.aspx");
                Assert.Contains("Sick Time Off", site.Html);
                // Calls the page's balance web method for user 3 and category 4, and checks only
                // that its JSON reply contains the quoted word Default.
                string balance = TimesheetTests.PageMethod(site, "/Timesheet/TimeOff.aspx/GetLeaveBalance", "{\"userId\":3,\"leaveCategoryId\":4}");
                Assert.Contains("\"Default\"", balance);

                // Takes the first ddlShowTime option whose value is a positive whole number, so an
                // option valued 0 or left empty is skipped.
                string showTime = Regex.Match(site.Html, "ddlShowTime\"[^>]*>[\\s\\S]*?<option value=\"([1-9][0-9]*)\"").Groups[1].Value;
                // Mirrors what the page's script puts in the hidden fields: 8 hours against the
                // stored balance. A balance of 40 posts 40 available and 32 new. The same
                // dictionary serves the stale-balance, valid and duplicate sends.
                var form = new Dictionary<string, string> {
                    { "ddlEmployee", "3" }, { "ddlCategory", "4" }, { "ddlShowTime", showTime }, { "txtSubject", "Dentist" },
                    { "txtStartDate", Us(day) }, { "txtEnd", Us(day) }, { "hdnTotalHours", "8" },
                    { "hdnAvailableBalance", sickBefore.ToString(CultureInfo.InvariantCulture) }, { "hdnNewBalance", (sickBefore - 8).ToString(CultureInfo.InvariantCulture) } };

                // more hours than the balance holds
                var tooMuch = new Dictionary<string, string>(form);
                // Asks for 8 hours more than the balance holds, for example 48 against 40, with a
                // negative new balance, so the hours alone must cause a refusal.
                tooMuch["hdnTotalHours"] = (sickBefore + 8).ToString(CultureInfo.InvariantCulture);
                tooMuch["hdnNewBalance"] = "-8";
                site.PostBack("btnSend", tooMuch);
                Assert.Contains("Balance is not available", site.Html);

                // the balance was used up after the form was opened: its fields still hold the balance it showed
                site.Get("/Timesheet/TimeOff.aspx");
                // Lowers the stored balance to 4 after the page has loaded, while the posted
                // hidden fields still claim the earlier balance. A refusal then shows that the
                // check reads the database, not the posted fields.
                Scalar("UPDATE Employee_LeaveBalance SET [Sick Time Off] = 4 WHERE UserEmail = @e", "@e", Uma);
                site.PostBack("btnSend", form);
                // Puts the balance back before asserting, so a failed assertion does not leave the
                // user with 4 hours for the later sends and other tests.
                Scalar("UPDATE Employee_LeaveBalance SET [Sick Time Off] = @b WHERE UserEmail = @e", "@b", sickBefore, "@e", Uma);
                Assert.Contains("Balance is not available", site.Html);

                site.Get("/Timesheet/TimeOff.aspx");
                site.PostBack("btnSend", form);
                // MAX over no rows returns NULL, read back as DBNull.Value, so the next assertion
                // fails when no pending row was stored for the day. The id is kept for the
                // withdrawal check.
                object id = Scalar("SELECT MAX(Id) FROM ZALREVIA_EmployeeLeaves WHERE UserId = 3 AND ApprovalStatus = 'Pending' AND CategoryId = 4 AND CAST(FromTime AS date) = @d", "@d", day.Date);
                Assert.NotEqual(DBNull.Value, id);

                // the same day again conflicts
                site.Get("/Timesheet/TimeOff.aspx");
                // The same form posted again for a day that now holds this user's pending request
                // must be refused with the clash message.
                site.PostBack("btnSend", form);
                Assert.Contains("already applied", site.Html);

                site.Get("/Timesheet/TimeOff.aspx");
                // Reloads the list so it shows the new request, then withdraws it through the link
                // in the first row after the day's text.
                site.PostBack(null, null, LinkAfter(site, Us(day), "lnkWithdraw"));
                Assert.Equal("Withdrawn", Scalar("SELECT ApprovalStatus FROM ZALREVIA_EmployeeLeaves WHERE Id = @id", "@id", id));
                // Withdrawing the pending request must leave the stored balance exactly where it
                // started.
                Assert.Equal(sickBefore, Convert.ToDecimal(Scalar("SELECT [Sick Time Off] FROM Employee_LeaveBalance WHERE UserEmail = @e", "@e", Uma)));
            }
        }

        private static object SeedPendingLeaveOfIqbal(DateTime day, string subject)
        {
            // Removes earlier rows of user 6 with this subject, so the MAX(Id) lookup by subject
            // returns only the row inserted now and reruns do not pile up requests.
            Scalar("DELETE FROM ZALREVIA_EmployeeLeaves WHERE UserId = 6 AND Subject = @s", "@s", subject);
            // Inserts a full-day pending request, midnight to 23:59, in category 1 with the
            // year-prefixed category name, recording 8 hours taken from 80 with 72 left. The row
            // is written directly, so no stored balance changes.
            Scalar("INSERT INTO ZALREVIA_EmployeeLeaves (UserId, FromTime, ToTime, ApprovalStatus, CategoryId, CategoryName, ShowTimeAsId, ShowTimeAsName, Subject, EmpAvailableBalance, EmpAppliedLeaves, EmpNewBalance, UserEmail, SubmittedBy) " +
                   "VALUES (6, @f, @t, 'Pending', 1, @c, 1, 'Out of office', @s, 80, 8, 72, @e, 6)",
                   "@f", day.Date, "@t", day.Date.AddHours(23).AddMinutes(59), "@c", day.Year + " Vacation (Paid Time Off)", "@s", subject, "@e", Iqbal);
            // Returns the new row's Id as the raw Scalar object; callers pass it back as a query
            // parameter or print it into expected HTML.
            return Scalar("SELECT MAX(Id) FROM ZALREVIA_EmployeeLeaves WHERE UserId = 6 AND Subject = @s", "@s", subject);
        }

        [Fact]
        public void RequestPageChecksTheBalanceAndGivesAWithdrawnRequestsHoursBackOnce()
        {
            var day = FreeWeekday(12);
            // Seeds a pending 8-hour request for user 3 directly in the table, so no balance was
            // taken for it. Its subject is the key the next query uses to find its Id.
            Scalar("INSERT INTO ZALREVIA_EmployeeLeaves (UserId, FromTime, ToTime, ApprovalStatus, CategoryId, CategoryName, ShowTimeAsId, ShowTimeAsName, Subject, EmpAvailableBalance, EmpAppliedLeaves, EmpNewBalance, UserEmail, SubmittedBy) " +
                   "VALUES (3, @f, @t, 'Pending', 1, @c, 1, 'Out of office', 'Test withdraw twice', 80, 8, 72, @e, 3)",
                   "@f", day.Date, "@t", day.Date.AddHours(23).AddMinutes(59), "@c", day.Year + " Vacation (Paid Time Off)", "@e", Uma);
            object id = Scalar("SELECT MAX(Id) FROM ZALREVIA_EmployeeLeaves WHERE UserId = 3 AND Subject = 'Test withdraw twice'");
            // Kept as text because the Vacation balance is read before and after the withdrawals
            // and then reset.
            string vacation = "SELECT Vacation FROM Employee_LeaveBalance WHERE UserEmail = @e";
            decimal before = Convert.ToDecimal(Scalar(vacation, "@e", Uma));
            using (var site = new SiteClient())
            {
                site.SignIn(Uma);
                site.Get("/Timesheet/TimeOutRequest.aspx");
                // Keeps the page as first opened, together with its withdraw target, so later
                // posts can be replayed from that state as a second browser tab would.
                string opened = site.Html, withdraw = LinkAfter(site, Us(day), "lnkWithdraw");

                // more hours than the balance, with the fields of a form opened when the balance was larger
                var tooMuch = new Dictionary<string, string> {
                    { "ddlCategory", "1" }, { "ddlShowTime", "1" }, { "txtSubject", "Trip" }, { "txtStartDate", Us(day.AddDays(1)) }, { "txtEnd", Us(day.AddDays(1)) },
                    { "hdnTotalHours", (before + 8).ToString(CultureInfo.InvariantCulture) }, { "hdnAvailableBalance", (before + 80).ToString(CultureInfo.InvariantCulture) }, { "hdnNewBalance", "72" } };
                // The fields claim a balance 80 hours larger than the stored one and ask for 8
                // hours more than is stored. The request is for the day after the seeded one, so
                // no clash applies, and the server must refuse on the stored balance.
                site.PostBack("btnSend", tooMuch);
                Assert.Contains("Balance is not available", site.Html);

                // Restores the originally opened page as the current HTML, so the withdrawal posts
                // that page's fields rather than those of the refusal page.
                site.Html = opened;
                site.PostBack(null, null, withdraw);
                Assert.Equal("Withdrawn", Scalar("SELECT ApprovalStatus FROM ZALREVIA_EmployeeLeaves WHERE Id = @id", "@id", id));
                // the same link again, from the page as it was opened (a second tab)
                site.Html = opened;
                site.PostBack(null, null, withdraw);
                // Both withdrawals were replayed from the same page, yet the balance must grow by
                // 8 hours only once: with 40 stored before, 48 passes and 56 fails.
                Assert.Equal(before + 8, Convert.ToDecimal(Scalar(vacation, "@e", Uma)));
            }
            // Runs after the site client is disposed; it puts the Vacation balance back and
            // deletes the seeded request.
            Scalar("UPDATE Employee_LeaveBalance SET Vacation = @b WHERE UserEmail = @e", "@b", before, "@e", Uma);
            Scalar("DELETE FROM ZALREVIA_EmployeeLeaves WHERE Id = @id", "@id", id);
        }

        [Fact]
        public void RequestPageTakesTheLastHoursAndRefusesADayHoldingAPartDayLeave()
        {
            // Two separate working days: one that gets a part-day leave, and one kept free for the
            // request that uses the last hours.
            DateTime day = FreeWeekday(20), next = FreeWeekday(27);
            // Clears user 3's leave on both days, so only the seeded part-day row can clash and
            // the pending count on the second day starts at zero.
            Scalar("DELETE FROM ZALREVIA_EmployeeLeaves WHERE UserId = 3 AND CAST(FromTime AS date) IN (@d, @n)", "@d", day.Date, "@n", next.Date);
            // Seeds a pending four-hour leave from 9:00 to 13:00 on the first day.
            Scalar("INSERT INTO ZALREVIA_EmployeeLeaves (UserId, FromTime, ToTime, ApprovalStatus, CategoryId, CategoryName, ShowTimeAsId, ShowTimeAsName, Subject, EmpAvailableBalance, EmpAppliedLeaves, EmpNewBalance, UserEmail, SubmittedBy) " +
                   "VALUES (3, @f, @t, 'Pending', 1, @c, 1, 'Out of office', 'Morning off', 80, 4, 76, @e, 3)",
                   "@f", day.Date.AddHours(9), "@t", day.Date.AddHours(13), "@c", day.Year + " Vacation (Paid Time Off)", "@e", Uma);
            string vacation = "SELECT Vacation FROM Employee_LeaveBalance WHERE UserEmail = @e";
            decimal before = Convert.ToDecimal(Scalar(vacation, "@e", Uma));
            // Builds a full-day form for any day: 8 hours, 8 available, 0 left, so it asks for
            // exactly the balance that is set later.
            Func<DateTime, Dictionary<string, string>> form = d => new Dictionary<string, string> {
                { "ddlCategory", "1" }, { "ddlShowTime", "1" }, { "txtSubject", "Trip" }, { "txtStartDate", Us(d) }, { "txtEnd", Us(d) },
                { "hdnTotalHours", "8" }, { "hdnAvailableBalance", "8" }, { "hdnNewBalance", "0" } };
            using (var site = new SiteClient())
            {
                site.SignIn(Uma);
                site.Get("/Timesheet/TimeOutRequest.aspx");
                // A full day on a date that already holds a part-day leave must be refused, and
                // the count confirms that no second row was stored.
                site.PostBack("btnSend", form(day));
                Assert.Contains("already applied", site.Html);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_EmployeeLeaves WHERE UserId = 3 AND CAST(FromTime AS date) = @d", "@d", day.Date)));

                // Sets the stored Vacation balance to exactly 8, the hours the form asks for. The
                // request uses the last hours, so it must not be refused, and one pending row must
                // be stored on the second day.
                Scalar("UPDATE Employee_LeaveBalance SET Vacation = 8 WHERE UserEmail = @e", "@e", Uma);
                site.Get("/Timesheet/TimeOutRequest.aspx");
                site.PostBack("btnSend", form(next));
                Assert.DoesNotContain("Balance is not available", site.Html);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_EmployeeLeaves WHERE UserId = 3 AND ApprovalStatus = 'Pending' AND CAST(FromTime AS date) = @n", "@n", next.Date)));
            }
            // Resets the balance and removes the rows of both days, including the seeded part-day
            // leave.
            Scalar("UPDATE Employee_LeaveBalance SET Vacation = @b WHERE UserEmail = @e", "@b", before, "@e", Uma);
            Scalar("DELETE FROM ZALREVIA_EmployeeLeaves WHERE UserId = 3 AND CAST(FromTime AS date) IN (@d, @n)", "@d", day.Date, "@n", next.Date);
        }

        [Fact]
        public void ApproverApprovesOneRequestAndRejectsAnother()
        {
            var day1 = FreeWeekday(2);
            var day2 = FreeWeekday(4);
            // Two requests of user 6 on different days with distinct subjects, so each can be
            // found by its text on the approver's list.
            object approveId = SeedPendingLeaveOfIqbal(day1, "Test approve");
            object rejectId = SeedPendingLeaveOfIqbal(day2, "Test reject");
            using (var site = TimesheetTests.Admin())
            {
                site.Get("/Timesheet/ManageTimeOutRequest.aspx");
                Assert.Contains("Test approve", site.Html);
                // Approves through the link in the first row after the subject text.
                site.PostBack(null, null, LinkAfter(site, "Test approve", "lnkApprove"));
                Assert.Equal("Approved", Scalar("SELECT ApprovalStatus FROM ZALREVIA_EmployeeLeaves WHERE Id = @id", "@id", approveId));
                // Approval must also write at least one timesheet row linked to the leave through
                // LeaveId.
                Assert.True(Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_TimeSheet WHERE LeaveId = @id", "@id", approveId)) > 0);

                site.Get("/Timesheet/ManageTimeOutRequest.aspx");
                // Posts the rejection the way the reject dialog's hidden postback button does,
                // with the fields it fills: request Id, employee address, name, date range and
                // reason.
                site.PostBack("btnHiddenPostback", new Dictionary<string, string> {
                    { "IdUser", rejectId.ToString() }, { "EmailEmployee", Iqbal }, { "hdnUserName", "Iqbal Islamabad" },
                    { "hdnDateRange", "From: " + Us(day2) + " To: " + Us(day2) }, { "Reasonreject", "Audit week" } });
                Assert.Equal("Rejected", Scalar("SELECT ApprovalStatus FROM ZALREVIA_EmployeeLeaves WHERE Id = @id", "@id", rejectId));
                Assert.Equal("Audit week", Scalar("SELECT RejectionReason FROM ZALREVIA_EmployeeLeaves WHERE Id = @id", "@id", rejectId));
            }
            // Deletes the timesheet rows linked to the approved leave before deleting the leave
            // rows themselves.
            Scalar("DELETE FROM ZALREVIA_TimeSheet WHERE LeaveId = @id", "@id", approveId);
            Scalar("DELETE FROM ZALREVIA_EmployeeLeaves WHERE Id IN (@a, @b)", "@a", approveId, "@b", rejectId);
        }

        [Fact]
        public void LeaveStatusBadgesAreColouredOnTheLeavePages()
        {
            // Ensures at least one pending request is listed, so a Pending badge is rendered; the
            // helper's delete by subject keeps reruns to one such row.
            SeedPendingLeaveOfIqbal(FreeWeekday(8), "Test badge");
            using (var site = TimesheetTests.Admin())
            {
                foreach (string page in new[] { "/Timesheet/TimeOff.aspx", "/Timesheet/TimeOutRequest.aspx", "/Timesheet/ManageTimeOutRequest.aspx" })
                {
                    site.Get(page);
                    // Each of the four status classes must have a CSS rule with a background
                    // colour on every one of the three pages.
                    foreach (string status in new[] { "stat-warning", "stat-danger", "stat-success", "stat-withdrawn" })
                        Assert.Matches("\\.badge\\." + status + " \\{ background: #", site.Html);
                }
                // Checks the page the loop loaded last, the approver's list, for the seeded
                // request's Pending badge with its warning class.
                Assert.Contains("badge status stat-warning'>Pending", site.Html);
            }
        }

        [Fact]
        public void EditingARequestLoadsTheHolidaysOfItsUser()
        {
            object id = SeedPendingLeaveOfIqbal(FreeWeekday(10), "Test edit holidays");
            using (var site = TimesheetTests.Admin())
            {
                site.Get("/Timesheet/ManageTimeOutRequest.aspx");
                // The request's edit button must carry its own Id and, later in the same tag, user
                // 6 as data-userid.
                Assert.Matches("data-id='" + id + "'[^>]*data-userid='6'", site.Html);
                // The page script must load holidays for the user read from that button, not for
                // the signed-in admin.
                Assert.Contains("loadHolidayDates(b.data('userid')", site.Html);
            }
        }

        [Fact]
        public void HolidayIsAddedOfferedToThePickerAndDeleted()
        {
            var day = FreeWeekday(6);
            // A random six-character suffix makes the description unique to this run, so the
            // MAX(ID) lookup and the final count touch only this holiday.
            string name = "Test holiday " + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var site = TimesheetTests.Admin())
            {
                site.Get("/Calendar/HolidayCalendar.aspx");
                // Saves a USA holiday on the chosen day; the date box takes year, month and day
                // separated by dashes.
                site.PostBack("btnSave", new Dictionary<string, string> { { "txtK1Deadline", day.ToString("yyyy-MM-dd") }, { "DropDownListCountry", "USA" }, { "txtNotes", name } });
                object id = Scalar("SELECT MAX(ID) FROM ZALREVIA_Holidays WHERE Description = @n", "@n", name);
                Assert.NotEqual(DBNull.Value, id);
                // The holiday picker's web method for user 3 must list the new date in the same
                // dashed form.
                Assert.Contains(day.ToString("yyyy-MM-dd"), TimesheetTests.PageMethod(site, "/Timesheet/ManageTimeOutRequest.aspx/GetHolidayDates", "{\"userId\":3}"));
                // Deletes through the calendar's web method, whose reply must contain true;
                // afterwards no row with the description may remain.
                Assert.Contains("true", TimesheetTests.PageMethod(site, "/Calendar/HolidayCalendar.aspx/DeleteHolidayEvent", "{\"id\":" + id + "}"));
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_Holidays WHERE Description = @n", "@n", name)));
            }
        }

        // The seeded HR user has the role the pages set and compare.
        [Fact]
        public void TheSeededHrUserAddsAndDeletesAHolidayAndIsListedWithHerRole()
        {
            string name = "HR holiday " + Guid.NewGuid().ToString("N").Substring(0, 6);
            using (var site = new SiteClient())
            {
                site.SignIn("hana.hr@contoso-staff.example");
                site.Get("/Calendar/HolidayCalendar.aspx");
                // The same save done as the HR user, on another day found by FreeWeekday.
                site.PostBack("btnSave", new Dictionary<string, string> { { "txtK1Deadline", FreeWeekday(8).ToString("yyyy-MM-dd") }, { "DropDownListCountry", "USA" }, { "txtNotes", name } });
                object id = Scalar("SELECT MAX(ID) FROM ZALREVIA_Holidays WHERE Description = @n", "@n", name);
                Assert.NotEqual(DBNull.Value, id);
                Assert.Contains("true", TimesheetTests.PageMethod(site, "/Calendar/HolidayCalendar.aspx/DeleteHolidayEvent", "{\"id\":" + id + "}"));
            }
            // Reads the admin's permissions list. The row whose input holds value 4 must be
            // followed by another input and a select whose selected option is Hr, and the pattern
            // may not leave that select while searching.
            using (var admin = TimesheetTests.Admin())
                Assert.Matches("value=\"4\"[^>]*/>\\s*<input[^>]*/>\\s*<select[^>]*>(?:(?!</select>)[\\s\\S])*selected=\"selected\" value=\"Hr\"", admin.Get("/Settings/UserPermissions.aspx"));
        }

        [Fact]
        public void LeaveBalanceTableListsEveryEmployeeByCategory()
        {
            using (var site = TimesheetTests.Admin())
            {
                // The admin's balance table must show user 3's name, the sick category and the
                // balance labels.
                site.Get("/Timesheet/LeaveBalance.aspx");
                Assert.Contains("Uma User", site.Html);
                Assert.Contains("Sick Time Off", site.Html);
                Assert.Contains("Balance:", site.Html);
            }
        }

        [Fact]
        public void OwnAvailabilityIsSavedAndShownInTheCalendars()
        {
            using (var site = new SiteClient())
            {
                site.SignIn(Uma);
                site.Get("/Timesheet/TimeOff.aspx");
                // The availability radio group is posted under its full master-page name,
                // ctl00$Availability, choosing the rbNotAvailable option.
                site.PostBack("btnSubmit", new Dictionary<string, string> { { "ctl00$Availability", "rbNotAvailable" } });
                // The newest availability row of user 3 must now read Unavailable.
                Assert.Equal("Unavailable", Scalar("SELECT TOP 1 AvailabilityStatus FROM ZALREVIA_EmployeeAvailability WHERE UserId = 3 ORDER BY Id DESC"));
                // The user calendar's web method must return that status for user 3, and the
                // status list must link to that user's calendar page.
                Assert.Contains("Unavailable", TimesheetTests.PageMethod(site, "/Calendar/UserCalendar.aspx/GetAvailabilityRecords", "{\"userId\":3}"));
                site.Get("/Timesheet/UserStatus.aspx");
                Assert.Contains("UserCalendar.aspx?Userid=3", site.Html);
                site.Get("/Calendar/UserCalendar.aspx?Userid=3");
                Assert.Contains("Uma User", site.Html);
            }
        }

        // The availability list names each user.
        [Fact]
        public void AvailabilityListShowsEachUsersName()
        {
            using (var site = new SiteClient())
            {
                site.SignIn(Iqbal);
                // Posts straight from the page that SignIn left loaded, without a Get, so that
                // page must carry the availability form.
                site.PostBack("btnSubmit", new Dictionary<string, string> { { "ctl00$Availability", "rbNotAvailable" } });
                // The status list's link for user 6 must be followed directly by the user's name.
                Assert.Contains("Userid=6'>Iqbal", site.Get("/Timesheet/UserStatus.aspx"));
            }
        }

        [Fact]
        public void TeamAndHolidayCalendarsReadTheirEvents()
        {
            using (var site = TimesheetTests.Admin())
            {
                site.Get("/Timesheet/LeaveCalendar.aspx");
                Assert.Contains("Team Leave Calendar", site.Html);
                // The holiday calendar web method takes no arguments; its reply must mention
                // Holiday.
                string holidays = TimesheetTests.PageMethod(site, "/Calendar/HolidayCalendar.aspx/GetHolidaysLeaves", "{}");
                Assert.Contains("Holiday", holidays);
                // Asks for leave events over a fixed two-month range, for no particular employees,
                // limited to the Pakistan location.
                string pakistan = TimesheetTests.PageMethod(site, "/Timesheet/LeaveCalendar.aspx/GetLeaveEvents",
                    "{\"fromDate\":\"2026-01-01\",\"toDate\":\"2026-02-28\",\"employeeIds\":[],\"locationNames\":[\"Pakistan\"]}");
                // A holiday of that location appears with the location in brackets, and no
                // USA-tagged holiday may come back.
                Assert.Contains("Kashmir Day (Pakistan)", pakistan);
                Assert.DoesNotContain("(USA)", pakistan);
            }
        }
    }
}
