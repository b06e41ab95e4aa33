/*
 * Tests of the timesheet, approval, report and reminder pages, run over HTTP against the live site
 * and checked against its database. Each test first puts known rows in place with Scalar, then
 * signs in through SiteClient, loads a page, and posts its form back. It then asserts on the
 * answer or on the rows the site wrote. A postback needs a Get first, because PostBack rebuilds
 * its fields from the last page held in Html. The approval and export tests share one seeded
 * Pending half-month of User_Id 4, placed two months back so it stays apart from days the other
 * tests write.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;
using static ElreDor.Tests.SiteClient;

namespace ElreDor.Tests
{
    /// <summary>
    /// The timesheet jobs through their pages on the running site, signed in through the
    /// mailed link; results are read from the page and the database.
    /// </summary>
    public class TimesheetTests
    {
        /// <summary>
        /// Mail address that SignIn uses for the user whose seeded rows carry User_Id 4 and the
        /// name Hana HR.
        /// </summary>
        private const string Hana = "hana.hr@contoso-staff.example";

        /// <summary>Signs in as the admin and turns the admin console on (the admin signs in as Manager).</summary>
        internal static SiteClient Admin()
        {
            // SignIn with no argument signs in with AdminEmail and waits for the mailed link.
            var site = new SiteClient();
            site.SignIn();
            site.Get("/Timesheet/Timesheet.aspx");
            // The console link is posted only when the page lacks "Exit Admin Console", so a
            // session that already has the console on is not posted again.
            if (!site.Html.Contains("Exit Admin Console"))
                site.PostBack(null, null, LinkTarget(site, "lnkAdminConsole"));
            return site;
        }

        /// <summary>The postback target of a LinkButton (an anchor has no form name), from its __doPostBack call.</summary>
        internal static string LinkTarget(SiteClient site, string id)
        {
            // Matches both forms a __doPostBack call can take: quotes written as &#39; or as plain
            // quotes. The name must end in "$" plus the id, so "lnkAdminConsole" finds
            // "ctl00$Main$lnkAdminConsole" but not a control whose id merely ends with those
            // letters.
            var m = Regex.Match(site.Html, "__doPostBack\\(&#39;([^&']*\\$" + Regex.Escape(id) + ")&#39;|__doPostBack\\('([^']*\\$" + Regex.Escape(id) + ")'");
            Assert.True(m.Success, id + " not on the page");
            // Group 1 holds the encoded form and group 2 the plain one; only one of them matches,
            // so the empty one is passed over.
            return m.Groups[1].Success && m.Groups[1].Value.Length > 0 ? m.Groups[1].Value : m.Groups[2].Value;
        }

        /// <summary>Calls a [WebMethod] of a page as its script does (JSON in, JSON out) with the client's cookies.</summary>
        internal static string PageMethod(SiteClient site, string path, string json)
        {
            // The signed-in client carries the session cookie and resolves the relative path
            // against BaseUrl, so the method runs as the signed-in user.
            var http = Http(site);
            // The body is returned whatever the status code, so callers check its text, such as
            // "Success", and do not rely on an exception.
            var response = http.PostAsync(path, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return response.Content.ReadAsStringAsync().Result;
        }

        /// <summary>The first half-month period two months back, as the approval pages write it.</summary>
        private static Tuple<DateTime, string> OldPeriod()
        {
            // Takes the 1st of the current month and goes back two months, so any day in May gives
            // March 1. The text covers the 1st to the 15th (1st + 14 days) as
            // MM/dd/yyyy-MM/dd/yyyy. That is 21 characters, which is why callers split it with
            // Substring(0, 10) and Substring(11).
            var from = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-2);
            return Tuple.Create(from, from.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture) + "-" + from.AddDays(14).ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
        }

        /// <summary>Hana's first working days of the old period as a submitted (Pending) timesheet.</summary>
        private static Tuple<DateTime, string> SeedPendingTimesheetOfHana()
        {
            var period = OldPeriod();
            // Clears the whole 15-day window first, so a rerun or an earlier test never leaves
            // duplicate or extra rows in it.
            Scalar("DELETE FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate BETWEEN @f AND @t", "@f", period.Item1, "@t", period.Item1.AddDays(14));
            // Fifteen days, d = 0 to 14. Only weekdays get a row, each with 8 hours and Pending
            // status.
            for (int d = 0; d < 15; d++)
            {
                var day = period.Item1.AddDays(d);
                if (day.DayOfWeek == DayOfWeek.Saturday || day.DayOfWeek == DayOfWeek.Sunday) continue;
                Scalar("INSERT INTO ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], SubmittedBy) " +
                       "VALUES (4, 'Hana HR', 2, 'Project 2025', 1001, @d, 8, 'Pending', 1, '', 4)", "@d", day);
            }
            return period;
        }

        /// <summary>
        /// Joins the lowest and highest status in the window. Equal halves, such as
        /// "Pending|Pending", mean every seeded row has that one status.
        /// </summary>
        private static string StatusOfHana(DateTime from) =>
            Convert.ToString(Scalar("SELECT MIN([Status]) + '|' + MAX([Status]) FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate BETWEEN @f AND @t", "@f", from, "@t", from.AddDays(14)));

        /// <summary>
        /// The previous period ends the day before the current one starts: on a day up to the 15th
        /// that is the last day of the month before, and later in the month it is the 15th.
        /// TodayEntry should then leave exactly one day column visible.
        /// </summary>
        [Fact]
        public void TimesheetShowsTheHalfMonthAndMovesBetweenPeriods()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                site.Get("/Timesheet/Timesheet.aspx");
                Assert.Contains("Current Period", site.Html);
                Assert.Contains("id=\"TimesheetTable\"", site.Html);
                var today = DateTime.Today;
                // On the 20th, for example, the current period starts on the 16th, so previous is
                // the 15th of the same month.
                var previous = (today.Day <= 15 ? new DateTime(today.Year, today.Month, 1) : new DateTime(today.Year, today.Month, 16)).AddDays(-1);
                site.PostBack("btnPrevious");
                Assert.Contains(previous.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture), site.Html);
                site.PostBack("TodayEntry");
                // Counts day headers ("05 Mar (" style) that have a class not starting with
                // "hidden", plus those that have no class at all.
                var shownDays = Regex.Matches(site.Html, "<th[^>]*class=\"(?!hidden)[^\"]*\"[^>]*>\\d\\d [A-Z][a-z]{2} \\(").Count
                                + Regex.Matches(site.Html, "<th(?![^>]*class=)[^>]*>\\d\\d [A-Z][a-z]{2} \\(").Count;
                Assert.Equal(1, shownDays);
            }
        }

        [Fact]
        public void SavingHoursWritesTheEntryAndZeroRemovesIt()
        {
            // The 4th of the old period. It is deleted first so the save below creates a fresh row
            // and the count after the zero save can only be 0.
            var day = OldPeriod().Item1.AddDays(3);
            Scalar("DELETE FROM ZALREVIA_TimeSheet WHERE User_Id = 1 AND TimeSheetDate = @d", "@d", day);
            using (var site = new SiteClient())
            {
                site.SignIn();
                site.Get("/Timesheet/Timesheet.aspx");
                // Short ids are turned into full form names by FindName. The date goes as
                // yyyy-MM-dd.
                var entry = new Dictionary<string, string> { { "Client", "3" }, { "Task", "3001" }, { "EntryDate", day.ToString("yyyy-MM-dd") }, { "EntryValue", "2.5" } };
                site.PostBack("btnSave", entry);
                Assert.Equal(2.5m, Convert.ToDecimal(Scalar("SELECT No_Of_Hours FROM ZALREVIA_TimeSheet WHERE User_Id = 1 AND Client = 3 AND Task = 3001 AND TimeSheetDate = @d", "@d", day)));
                // A page method save with hours 0 on the same client, task and day must delete the
                // row, not store a zero.
                string saved = PageMethod(site, "/Timesheet/Timesheet.aspx/SaveHoursAjax",
                    "{\"employeeId\":\"1\",\"employeeName\":\"Site Admin\",\"client\":\"3\",\"task\":\"3001\",\"date\":\"" + day.ToString("yyyy-MM-dd") + "\",\"hours\":0,\"description\":\"\"}");
                Assert.Contains("Success", saved);
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_TimeSheet WHERE User_Id = 1 AND TimeSheetDate = @d", "@d", day)));
            }
        }

        /// <summary>
        /// The page is loaded before the Pending row exists, so its form still allows editing. All
        /// three write paths (save, delete, page method) must then be refused and leave the one row
        /// in place.
        /// </summary>
        [Fact]
        public void APeriodSubmittedMeanwhileIsNotChangedFromThePageOpenedBefore()
        {
            var today = DateTime.Today;
            // First day of the current half-month: the 1st up to the 15th, otherwise the 16th.
            var day = new DateTime(today.Year, today.Month, today.Day <= 15 ? 1 : 16);
            Scalar("DELETE FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate = @d", "@d", day);
            using (var site = new SiteClient())
            {
                site.SignIn(Hana);
                site.Get("/Timesheet/Timesheet.aspx");
                Scalar("INSERT INTO ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], SubmittedBy) " +
                       "VALUES (4, 'Hana HR', 2, 'Project 2025', 1001, @d, 8, 'Pending', 1, '', 4)", "@d", day);
                // The id of the inserted row is what the delete postback names in hfDeleteIds.
                object id = Scalar("SELECT MAX(ID) FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate = @d", "@d", day);
                site.PostBack("btnSave", new Dictionary<string, string> { { "Client", "2" }, { "Task", "1001" }, { "EntryDate", day.ToString("yyyy-MM-dd") }, { "EntryValue", "0" } });
                Assert.Contains("can no longer be modified", site.Html);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate = @d", "@d", day)));
                site.PostBack("btnDelete", new Dictionary<string, string> { { "hfDeleteIds", id.ToString() } });
                Assert.Contains("can no longer be modified", site.Html);
                string saved = PageMethod(site, "/Timesheet/Timesheet.aspx/SaveHoursAjax",
                    "{\"employeeId\":\"4\",\"employeeName\":\"Hana HR\",\"client\":\"2\",\"task\":\"1001\",\"date\":\"" + day.ToString("yyyy-MM-dd") + "\",\"hours\":0,\"description\":\"\"}");
                Assert.DoesNotContain("Success", saved);
                Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate = @d", "@d", day)));
            }
            // Removes the row so the current period is left open for other tests. If an assert
            // fails this line is skipped, but the delete at the start of the test clears it on the
            // next run.
            Scalar("DELETE FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate = @d", "@d", day);
        }

        [Fact]
        public void StopwatchSaveAddsItsHoursForTodayAndStaysOnTheTimesheet()
        {
            // Removes today's rows first, so the single stopwatch save is the only entry and its
            // hours can be compared exactly.
            Scalar("DELETE FROM ZALREVIA_TimeSheet WHERE User_Id = 1 AND TimeSheetDate = @d", "@d", DateTime.Today);
            using (var site = new SiteClient())
            {
                site.SignIn();
                site.Get("/Timesheet/Timesheet.aspx");
                // Posts with ddlClient1 as the event target, as the list's change would, so the
                // page can fill the task list for client 3 before the save.
                site.PostBack(null, new Dictionary<string, string> { { "ddlClient1", "3" } }, "ddlClient1");
                // A stopwatch value of one hour thirty minutes must be stored as 1.5 hours.
                site.PostBack("SaveRecord", new Dictionary<string, string> { { "ddlTask1", "3001" }, { "hfStopwatchValue", "01:30:00.0" } });
                Assert.Contains("id=\"TimesheetTable\"", site.Html);
                Assert.Equal(1.5m, Convert.ToDecimal(Scalar("SELECT No_Of_Hours FROM ZALREVIA_TimeSheet WHERE User_Id = 1 AND Client = 3 AND Task = 3001 AND TimeSheetDate = @d", "@d", DateTime.Today)));
            }
        }

        [Fact]
        public void SubmitRefusesAWorkingDayBelowTheMinimumHours()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                site.Get("/Timesheet/Timesheet.aspx");
                // Three steps back from the current half-month. Submitting that period must be
                // refused with the minimum-hours message.
                site.PostBack("btnPrevious");
                site.PostBack("btnPrevious");
                site.PostBack("btnPrevious");
                site.PostBack("btnSubmit");
                Assert.Contains("must be at least", site.Html);
            }
        }

        [Fact]
        public void ApproverRejectsWithAReasonThenApprovesFromTheDetailPage()
        {
            var period = SeedPendingTimesheetOfHana();
            using (var site = Admin())
            {
                site.Get("/Timesheet/TimeSheetApprovals.aspx");
                // The filter gets the period both as its list value and split into start and end
                // dates, using the fixed 10-character halves of the OldPeriod text.
                site.PostBack("btnFilter", new Dictionary<string, string> { { "ddlDateRange", period.Item2 }, { "txtStartDate", period.Item2.Substring(0, 10) }, { "txtEndDate", period.Item2.Substring(11) } });
                Assert.Contains("Hana HR", site.Html);

                DateTime asked = DateTime.UtcNow;
                // Posts the hidden button that the reject dialog uses, with the employee's id,
                // mail, name and reason in the fields the dialog fills.
                site.PostBack("btnHiddenPostback", new Dictionary<string, string> { { "IdEmployee", "4" }, { "EmailEmployee", Hana }, { "UserName", "Hana HR" }, { "Reasonreject", "Split the hours by client" } });
                // A rejection moves every row in the period to In Progress, stores the reason, and
                // queues a "Timesheet Rejected" mail to the employee.
                Assert.Equal("In Progress|In Progress", StatusOfHana(period.Item1));
                Assert.Equal("Split the hours by client", Convert.ToString(Scalar("SELECT MAX(RejectionReason) FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate BETWEEN @f AND @t", "@f", period.Item1, "@t", period.Item1.AddDays(14))));
                Assert.True(Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZALREVIA_EmailNotificationQueue WHERE ToEmail = @e AND EmailSubject = 'Timesheet Rejected'", "@e", Hana)) > 0);

                // Puts the rows back to Pending so the detail page offers approval again.
                Scalar("UPDATE ZALREVIA_TimeSheet SET [Status] = 'Pending' WHERE User_Id = 4 AND TimeSheetDate BETWEEN @f AND @t", "@f", period.Item1, "@t", period.Item1.AddDays(14));
                site.Get("/Timesheet/TimeSheetDetail.aspx?EmployeeID=4&UserName=Hana+HR&UserEmail=" + Uri.EscapeDataString(Hana) + "&DateRange=" + Uri.EscapeDataString(period.Item2) + "&Status=Pending");
                Assert.Contains("Total: 8.00 hrs", site.Html);
                // The approve control is a LinkButton, so it is posted by event target and not as
                // a submit field.
                site.PostBack(null, null, LinkTarget(site, "btnApproveTimesheet"));
                Assert.Equal("Completed|Completed", StatusOfHana(period.Item1));
            }
        }

        [Fact]
        public void RejectFromAListedRowRejectsThatRowsPeriod()
        {
            var period = SeedPendingTimesheetOfHana();
            using (var site = Admin())
            {
                site.Get("/Timesheet/TimeSheetApprovals.aspx");
                // The page encodes the quotes in the onclick, so the HTML is decoded first. The
                // two groups capture the mail and the name the row passes to openRejectModal, and
                // the fourth argument must be the seeded period.
                var link = Regex.Match(System.Net.WebUtility.HtmlDecode(site.Html), "openRejectModal\\('4','([^']*)','([^']*)','" + Regex.Escape(period.Item2) + "'\\)");
                Assert.True(link.Success, "no Reject link carrying the listed period");
                // hdnDateRange carries the listed row's period. The mail body checked below must
                // name that same period.
                site.PostBack("btnHiddenPostback", new Dictionary<string, string> { { "IdEmployee", "4" }, { "EmailEmployee", link.Groups[1].Value }, { "UserName", link.Groups[2].Value }, { "hdnDateRange", period.Item2 }, { "Reasonreject", "Wrong client" } });
                Assert.Equal("In Progress|In Progress", StatusOfHana(period.Item1));
                Assert.Equal("Wrong client", Convert.ToString(Scalar("SELECT MAX(RejectionReason) FROM ZALREVIA_TimeSheet WHERE User_Id = 4 AND TimeSheetDate BETWEEN @f AND @t", "@f", period.Item1, "@t", period.Item1.AddDays(14))));
                Assert.Contains(period.Item2, Convert.ToString(Scalar("SELECT TOP 1 EmailBody FROM ZALREVIA_EmailNotificationQueue WHERE ToEmail = @e AND EmailSubject = 'Timesheet Rejected' ORDER BY Id DESC", "@e", Hana)));
            }
        }

        [Fact]
        public void BulkApprovalNeedsATickedTimesheet()
        {
            // No row checkbox is ticked: FormFields leaves out unchecked checkboxes, so the bulk
            // approve goes without any selection.
            SeedPendingTimesheetOfHana();
            using (var site = Admin())
            {
                site.Get("/Timesheet/TimeSheetApprovals.aspx");
                site.PostBack("btn_ApproveAll");
                Assert.Contains("Please select at least one timesheet to approve", site.Html);
            }
        }

        [Fact]
        public void AccountantExportsTheOutOfScopeCsvOfAPeriod()
        {
            var period = SeedPendingTimesheetOfHana();
            using (var site = Admin())
            {
                site.Get("/Timesheet/AccountantTimesheetDetail.aspx?EmployeeID=4&UserName=Hana+HR&UserEmail=" + Uri.EscapeDataString(Hana) + "&DateRange=" + Uri.EscapeDataString(period.Item2) + "&Status=Pending");
                Assert.Contains("txtInvoicehours", site.Html);
                // Here the button's answer is the CSV itself, returned as the PostBack body in
                // place of a page.
                string csv = site.PostBack("btn_ApproveAll");
                Assert.StartsWith("Employee,Date,Client", csv);
                Assert.Contains("Hana HR,", csv);
                Assert.DoesNotContain("<html", csv);
            }
        }

        [Fact]
        public void OutOfScopeExportHoldsOnlyTheGrid()
        {
            var period = SeedPendingTimesheetOfHana();
            using (var site = Admin())
            {
                site.Get("/Timesheet/OutofScopeTime.aspx");
                // The answer must be the grid's table alone, with no surrounding page.
                string xls = site.PostBack("btn_ApproveAll", new Dictionary<string, string> { { "ddlDateRange", period.Item2 } });
                Assert.Contains("<table", xls);
                Assert.Contains("Hana HR", xls);
                Assert.DoesNotContain("<html", xls);
            }
        }

        [Fact]
        public void ReportsDashboardSumsTheFilteredHours()
        {
            var period = SeedPendingTimesheetOfHana();
            using (var site = Admin())
            {
                site.Get("/Timesheet/TimesheetReports.aspx");
                Assert.Contains("timesheetReportCharts", site.Html);
                site.PostBack("btnApplyFilters", new Dictionary<string, string> {
                    { "ddlEmployeeFilterNew", "4" }, { "ddlClientFilter", "" }, { "ddlTaskFilterNew", "" }, { "ddlLocationFilter", "" }, { "txtFromDate", period.Item1.ToString("yyyy-MM-dd") }, { "txtToDate", period.Item1.AddDays(14).ToString("yyyy-MM-dd") } });
                // Counts the weekdays among the 15 seeded days. With 11 of them, for example, the
                // expected total is 88.
                int days = Enumerable.Range(0, 15).Select(d => period.Item1.AddDays(d)).Count(d => d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday);
                // Strips ".00" before a closing tag so that a total written as ">88.00<" also
                // matches ">88<".
                Assert.Contains(">" + (days * 8) + "<", site.Html.Replace(".00<", "<"));
            }
        }

        [Fact]
        public void ReportsResetCoversEveryoneAgain()
        {
            // A 7.35-hour row for User_Id 2 today, a figure that filtering to User_Id 4 must hide
            // and the reset must show again.
            Scalar("DELETE FROM ZALREVIA_TimeSheet WHERE User_Id = 2 AND TimeSheetDate = @d", "@d", DateTime.Today);
            Scalar("INSERT INTO ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], SubmittedBy) " +
                   "VALUES (2, 'Mary Manager', 2, 'Project 2025', 1001, @d, 7.35, 'Pending', 1, '', 2)", "@d", DateTime.Today);
            using (var site = Admin())
            {
                site.Get("/Timesheet/TimesheetReports.aspx");
                site.PostBack("btnApplyFilters", new Dictionary<string, string> { { "ddlEmployeeFilterNew", "4" }, { "ddlClientFilter", "" }, { "ddlTaskFilterNew", "" }, { "ddlLocationFilter", "" } });
                Assert.DoesNotContain("7.35", site.Html);
                site.PostBack("btnResetFilters");
                Assert.Contains("7.35", site.Html);
            }
        }

        [Fact]
        public void NotSubmittedSummaryReachesTheMailWithEveryListedUser()
        {
            // About thirty users without time make the summary's list one line of over 1,000 characters.
            var names = Enumerable.Range(1, 30).Select(i => "Summary Tester " + i.ToString("00")).ToList();
            // Thirty users with no time, so the summary lists all of them in one long line.
            foreach (string name in names)
                Scalar("INSERT INTO ZALREVIA_User (user_name, Email_id, Role) VALUES (@n, @e, 'User')", "@n", name, "@e", name.Replace(' ', '.').ToLowerInvariant() + "@contoso-staff.example");
            try
            {
                using (var site = Admin())
                {
                    site.Get("/Timesheet/TimeSheetEmailReminder.aspx");
                    DateTime asked = DateTime.UtcNow;
                    site.PostBack("btnSendNotSubmittedSummary", new Dictionary<string, string> { { "txtTimesheetSummaryRecipients", "summary.reader@elredor.example" } });
                    Assert.Contains("email sent successfully", site.Html);
                    string mail = SiteClient.WaitForMail("summary.reader@elredor.example", asked);
                    foreach (string name in names)
                        Assert.Contains("<strong>" + name + "</strong>", mail);
                }
            }
            finally
            {
                // Runs even when an assert fails, so the extra users never carry over into later
                // tests.
                Scalar("DELETE FROM ZALREVIA_User WHERE user_name LIKE 'Summary Tester %'");
            }
        }

        [Fact]
        public void ReportExportsAreWholeFilesEveryTime()
        {
            // The description holds double quotes, so the CSV must escape them by doubling them
            // inside a quoted field.
            var period = SeedPendingTimesheetOfHana();
            Scalar("UPDATE ZALREVIA_TimeSheet SET [Description] = 'Met \"Acme\"' WHERE User_Id = 4 AND TimeSheetDate BETWEEN @f AND @t", "@f", period.Item1, "@t", period.Item1.AddDays(14));
            using (var site = Admin())
                for (int i = 0; i < 3; i++)
                    foreach (string format in new[] { "excel", "csv", "word" })
                    {
                        // Each export starts from a fresh Get, so every postback rebuilds its
                        // fields from a newly loaded form. The loop gives nine exports: three
                        // rounds of three formats.
                        site.Get("/Timesheet/TimesheetReports.aspx");
                        site.PostBack("btnExportServer", new Dictionary<string, string> {
                            { "hfExportFormat", format }, { "ddlEmployeeFilterNew", "4" }, { "ddlClientFilter", "" }, { "ddlTaskFilterNew", "" }, { "ddlLocationFilter", "" },
                            { "txtFromDate", period.Item1.ToString("yyyy-MM-dd") }, { "txtToDate", period.Item1.AddDays(14).ToString("yyyy-MM-dd") } });
                        // The Excel answer must open as a zip and contain the first worksheet
                        // part. The other formats are checked only for being whole files and
                        // carrying the seeded rows.
                        if (format == "excel")
                            AssertWholeFile(site.Bytes, "xl/worksheets/sheet1.xml");
                        else
                        {
                            AssertWholeFile(site.Bytes);
                            Assert.Contains("Hana HR", site.Html);
                            if (format == "csv")
                                Assert.Contains(",\"Met \"\"Acme\"\"\"", site.Html);
                        }
                    }
        }

        [Fact]
        public void QueuedTimesheetRemindersAreMailedAndMarkedSent()
        {
            // Marks the reminder rows Pending again so the send has work to do, however earlier
            // runs left them.
            Scalar("UPDATE ZalreVia_EmailQueue SET Status = 'Pending', SentOn = NULL WHERE Subject LIKE '%Timesheet Submission Reminder%'");
            using (var site = Admin())
            {
                site.Get("/Timesheet/TimeSheetEmailReminder.aspx");
                DateTime asked = DateTime.UtcNow;
                site.PostBack("btnSendEmail");
                // After the send, no reminder row may still be Pending, and a reminder mail must
                // reach the address below.
                Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM ZalreVia_EmailQueue WHERE Status = 'Pending' AND Subject LIKE '%Timesheet Submission Reminder%'")));
                Assert.Contains("Timesheet Submission Reminder", SiteClient.WaitForMail("uma.user@contoso-staff.example", asked));
            }
        }
    }
}
