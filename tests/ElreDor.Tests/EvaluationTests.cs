/*
 * Drives the evaluation pages of the running site over HTTP and checks each result in the database
 * through Scalar queries. A class fixture keeps one signed-in client per email for the whole
 * class. Tests switch between the employee, the evaluator and the HR user by calling Open with an
 * email and a path. The constructor deletes the employee's evaluation rows before every test. Each
 * test then builds its state through helpers: SelfEvaluate posts the employee's form, EvaluationId
 * reads back the newest id, and Review or OlderFormReview posts the evaluator's answers for that
 * id. Field names are read from the HTML by their id suffix, so every helper loads its page before
 * it posts.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using static ElreDor.Tests.SiteClient;

namespace ElreDor.Tests
{
    /// <summary>Signed-in clients shared by the evaluation tests (signing in goes through the mailed link).</summary>
    public class EvaluationPeople : IDisposable
    {
        /// <summary>
        /// The evaluator email is the site's admin account. EmployeeId and EvaluatorId are database
        /// ids, used both in SQL filters and as posted list values.
        /// </summary>
        public const string EmployeeEmail = "alan.accountant@contoso-staff.example";
        public const string EvaluatorEmail = SiteClient.AdminEmail;
        public const string HrEmail = "hana.hr@contoso-staff.example";
        public const int EmployeeId = 5, EvaluatorId = 1;

        /// <summary>
        /// Holds one client per email, created on first use and kept until Dispose, so each
        /// person's client and sign-in are reused across the tests of the class.
        /// </summary>
        private readonly Dictionary<string, SiteClient> clients = new Dictionary<string, SiteClient>();

        /// <summary>Opens a page as the given person, signing in again when the session was lost.</summary>
        public SiteClient Open(string email, string path)
        {
            // The first use of an email creates and signs in its client; later calls reuse it.
            if (!clients.TryGetValue(email, out var site))
            {
                site = clients[email] = new SiteClient();
                site.SignIn(email);
            }
            site.Get(path);
            // Landing on a URL that contains /Login means the sign-in no longer holds. Signing in
            // again and requesting the path once more recovers from that, and there is no further
            // retry.
            if (site.Url.Contains("/Login"))
            {
                site.SignIn(email);
                site.Get(path);
            }
            return site;
        }

        public void Dispose()
        {
            // Disposes every client that Open created; xUnit calls this once after all the class's
            // tests have run.
            foreach (var site in clients.Values) site.Dispose();
        }
    }

    /// <summary>
    /// The evaluation pages (self-evaluation, evaluator's review, HR forwarding, lists) through the running
    /// site, with the database checked on the SQL Server stand-in. Alan Accountant is the employee, the site
    /// admin (signed in as a manager) his evaluator, Hana HR the HR user; Alan's evaluations are removed
    /// before each test.
    /// </summary>
    [Collection("Evaluation area")]
    public class EvaluationTests : IClassFixture<EvaluationPeople>
    {
        private const string NewSelfEvaluation = "/Evaluation/Evaluation.aspx?IsEvaluation=1";
        private readonly EvaluationPeople people;

        /// <summary>
        /// xUnit builds a new instance for each test, so this cleanup runs before every test while
        /// the fixture's clients stay shared.
        /// </summary>
        public EvaluationTests(EvaluationPeople people)
        {
            this.people = people;
            // The rows that refer to the employee's evaluations by EvaluationID are deleted first,
            // while the subqueries can still find those evaluations. Deleting from
            // Employee_Evaluation first would leave every subquery matching nothing.
            Scalar(@"DELETE FROM dbo.Evaluation_EmployeeResponse WHERE EvaluationID IN (SELECT EvaluationID FROM dbo.Employee_Evaluation WHERE Employee_Id = @e);
                     DELETE FROM dbo.Evaluation_EvaluatorResponse WHERE EvaluationID IN (SELECT EvaluationID FROM dbo.Employee_Evaluation WHERE Employee_Id = @e);
                     DELETE FROM dbo.Evaluation_Engagement WHERE EvaluationID IN (SELECT EvaluationID FROM dbo.Employee_Evaluation WHERE Employee_Id = @e);
                     DELETE FROM dbo.Evaluation_Rating WHERE EvaluationID IN (SELECT EvaluationID FROM dbo.Employee_Evaluation WHERE Employee_Id = @e);
                     DELETE FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID IN (SELECT EvaluationID FROM dbo.Employee_Evaluation WHERE Employee_Id = @e);
                     DELETE FROM dbo.Employee_Evaluation WHERE Employee_Id = @e;", "@e", EvaluationPeople.EmployeeId);
        }

        /// <summary>
        /// Turns the single value returned by Scalar into an int, for the COUNT(*) queries below.
        /// </summary>
        private static int Count(string sql, params object[] nameValues) => Convert.ToInt32(Scalar(sql, nameValues));

        /// <summary>Full form names of the page's fields whose name ends with the given id.</summary>
        private static List<string> Names(string html, string id) =>
            Regex.Matches(html, "name=\"([^\"]*\\$" + Regex.Escape(id) + ")\"").Cast<Match>()
                .Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).Distinct().ToList();

        /// <summary>The value of the option with the given text in the first drop-down of that id.</summary>
        private static string OptionValue(string html, string id, string text)
        {
            // Finds the first select whose name ends in '$' plus the id, the separator ASP.NET
            // puts between a naming container and a control id. The lazy group stops at the first
            // closing tag, so only that list's options are searched.
            var select = Regex.Match(html, "<select[^>]*name=\"[^\"]*\\$" + Regex.Escape(id) + "\"[^>]*>(.*?)</select>", RegexOptions.Singleline);
            // Returns the value of the option whose text equals the given text exactly. When the
            // list or the option is missing, the failed match gives an empty string instead of
            // throwing.
            return Regex.Match(select.Groups[1].Value, "<option[^>]*value=\"([^\"]*)\"[^>]*>" + Regex.Escape(text) + "</option>").Groups[1].Value;
        }

        /// <summary>The target of a link button's __doPostBack call.</summary>
        private static string PostBackTarget(string html, string id) =>
            Regex.Match(html, "__doPostBack\\(&#39;([^&]*" + Regex.Escape(id) + ")&#39;|__doPostBack\\('([^']*" + Regex.Escape(id) + ")'")
                .Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;

        /// <summary>
        /// Reads the newest evaluation id for the employee and period. Because the table is cleared
        /// before each test, this is the evaluation the current test made, or for Year End the one
        /// a completed review added.
        /// </summary>
        private int EvaluationId(string period = "Mid Year") =>
            Convert.ToInt32(Scalar("SELECT MAX(EvaluationID) FROM dbo.Employee_Evaluation WHERE Employee_Id = @e AND ReviewPeriod = @p",
                "@e", EvaluationPeople.EmployeeId, "@p", period));

        /// <summary>The employee fills the new self-evaluation (every question rated, evaluator chosen) and clicks the button.</summary>
        private SiteClient SelfEvaluate(string button, string rating = "Highly Successful", bool rate = true)
        {
            // Loads the new-evaluation page first, so the rating field names can be read from it
            // and the post carries its fields.
            var site = people.Open(EvaluationPeople.EmployeeEmail, NewSelfEvaluation);
            // The evaluator list is posted by its short id, with the evaluator's user id as the
            // value.
            var values = new Dictionary<string, string> { { "lstEvaluators", EvaluationPeople.EvaluatorId.ToString() } };
            // With rate false no rating values are set here; SubmitWithoutRatingsStoresNothing
            // uses this to check that nothing is saved.
            if (rate)
                foreach (var name in Names(site.Html, "ddlEmployeeRatingMidYear"))
                    values[name] = OptionValue(site.Html, "ddlEmployeeRatingMidYear", rating);
            site.PostBack(button, values);
            return site;
        }

        /// <summary>
        /// The evaluator's view of one evaluation, selected by IsManagerView=1 and the evaluator's
        /// id in the query string.
        /// </summary>
        private string ManagerView(int evaluationId) =>
            "/Evaluation/Evaluation.aspx?EvaluationID=" + evaluationId + "&IsManagerView=1&EvaluatorID=" + EvaluationPeople.EvaluatorId + "&EmployeeName=Alan+Accountant";

        /// <summary>The evaluator rates every question with a note (the first as given) and clicks Save or Submit.</summary>
        private SiteClient Review(int evaluationId, string button, string rating = "Fully Satisfactory", string firstRating = null, string firstNote = "Evaluator note")
        {
            // Opens the page as the evaluator, so the rating and note fields of every question are
            // present before their names are collected.
            var site = people.Open(EvaluationPeople.EvaluatorEmail, ManagerView(evaluationId));
            var values = new Dictionary<string, string>();
            foreach (var name in Names(site.Html, "ddlEvaluatorRatingMidYear"))
                values[name] = OptionValue(site.Html, "ddlEvaluatorRatingMidYear", rating);
            // Every note gets the fixed text whatever firstNote is; only the first note is
            // replaced below.
            foreach (var name in Names(site.Html, "txtManagerNote"))
                values[name] = "Evaluator note";
            // An optional first rating overrides the common rating for the first question only,
            // for example one Unsatisfactory and eight Fully Satisfactory.
            if (firstRating != null)
                values[Names(site.Html, "ddlEvaluatorRatingMidYear")[0]] = OptionValue(site.Html, "ddlEvaluatorRatingMidYear", firstRating);
            // The first note is always taken from firstNote, so an empty firstNote posts that
            // question with no note, which the Unsatisfactory test relies on.
            values[Names(site.Html, "txtManagerNote")[0]] = firstNote;
            site.PostBack(button, values);
            return site;
        }

        /// <summary>
        /// Expects nine rating lists, one per question, and no evaluator save button on the
        /// employee's own form.
        /// </summary>
        [Fact]
        public void NewSelfEvaluationListsEveryQuestionToRate()
        {
            var site = people.Open(EvaluationPeople.EmployeeEmail, NewSelfEvaluation);
            Assert.Contains("Self Evaluation", site.Html);
            Assert.Equal(9, Names(site.Html, "ddlEmployeeRatingMidYear").Count);
            Assert.Contains("Highly Successful", site.Html);
            Assert.DoesNotContain("btnManagerSave", site.Html);
        }

        [Fact]
        public void SavingADraftKeepsTheRatingsInProgress()
        {
            // A save keeps the evaluation In Progress and stores all nine employee responses
            // against the chosen evaluator with the posted rating.
            SelfEvaluate("btnSave");
            int id = EvaluationId();
            Assert.Equal("In Progress", Scalar("SELECT WorkflowState FROM dbo.Employee_Evaluation WHERE EvaluationID = @i", "@i", id));
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_EmployeeResponse WHERE EvaluationID = @i AND EvaluatorID = @v AND RatingText = 'Highly Successful'", "@i", id, "@v", EvaluationPeople.EvaluatorId));
        }

        [Fact]
        public void SubmittingMarksItSubmittedAndMailsTheEvaluator()
        {
            // The mail queue is not cleared between tests, so the check compares with the count
            // taken before the submit: exactly one new row for this subject.
            int before = Count("SELECT COUNT(*) FROM dbo.ZALREVIA_EmailNotificationQueue WHERE ToEmail = @t AND EmailSubject = 'Self Evaluation submitted by Alan Accountant'", "@t", EvaluationPeople.EvaluatorEmail);
            SelfEvaluate("btnSubmit");
            Assert.Equal("Submitted", Scalar("SELECT WorkflowState FROM dbo.Employee_Evaluation WHERE EvaluationID = @i", "@i", EvaluationId()));
            Assert.Equal(before + 1, Count("SELECT COUNT(*) FROM dbo.ZALREVIA_EmailNotificationQueue WHERE ToEmail = @t AND EmailSubject = 'Self Evaluation submitted by Alan Accountant'", "@t", EvaluationPeople.EvaluatorEmail));
        }

        [Fact]
        public void SubmitWithoutRatingsStoresNothing()
        {
            // Without ratings the submit is refused before anything is written, so no evaluation
            // row exists at all for the employee.
            SelfEvaluate("btnSubmit", rate: false);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM dbo.Employee_Evaluation WHERE Employee_Id = @e", "@e", EvaluationPeople.EmployeeId));
        }

        [Fact]
        public void ASecondMidYearOfTheSameYearIsRefused()
        {
            // The first save creates this year's mid-year evaluation. The second save, on a fresh
            // form, gets an already-exists message and leaves the count at one.
            SelfEvaluate("btnSave");
            var site = SelfEvaluate("btnSave");
            Assert.Contains("already exists", site.Html);
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.Employee_Evaluation WHERE Employee_Id = @e", "@e", EvaluationPeople.EmployeeId));
        }

        [Fact]
        public void EvaluatorSeesTheEmployeesRatingsAndSavesUnderReview()
        {
            SelfEvaluate("btnSubmit");
            int id = EvaluationId();
            var site = people.Open(EvaluationPeople.EvaluatorEmail, ManagerView(id));
            Assert.Contains("Team Member Evaluation", site.Html);
            // The evaluator's view shows the employee's rating preselected; the expected option
            // value is looked up by its text on the same page.
            Assert.Contains("selected=\"selected\" value=\"" + OptionValue(site.Html, "ddlEmployeeRatingMidYear", "Highly Successful") + "\"", site.Html);

            // Saving as the evaluator sets that evaluator's row to Under Review and stores nine
            // responses with the default rating and note.
            Review(id, "btnManagerSave");
            Assert.Equal("Under Review", Scalar("SELECT [Status] FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @i AND EvaluatorID = @v", "@i", id, "@v", EvaluationPeople.EvaluatorId));
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_EvaluatorResponse WHERE EvaluationID = @i AND RatingText = 'Fully Satisfactory' AND Note = 'Evaluator note'", "@i", id));
        }

        [Fact]
        public void EvaluatorSubmitCompletesCreatesTheYearEndAndMailsTheEmployee()
        {
            SelfEvaluate("btnSubmit");
            int id = EvaluationId();
            int before = Count("SELECT COUNT(*) FROM dbo.ZALREVIA_EmailNotificationQueue WHERE ToEmail = @t", "@t", EvaluationPeople.EmployeeEmail);
            // Submitting as the evaluator completes the review, adds one Year End evaluation for
            // the employee and queues exactly one mail to the employee.
            Review(id, "btnManager");
            Assert.Equal("Completed", Scalar("SELECT [Status] FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @i AND EvaluatorID = @v", "@i", id, "@v", EvaluationPeople.EvaluatorId));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.Employee_Evaluation WHERE Employee_Id = @e AND ReviewPeriod = 'Year End'", "@e", EvaluationPeople.EmployeeId));
            Assert.Equal(before + 1, Count("SELECT COUNT(*) FROM dbo.ZALREVIA_EmailNotificationQueue WHERE ToEmail = @t", "@t", EvaluationPeople.EmployeeEmail));
        }

        [Fact]
        public void EvaluatorSubmitWithAnUnratedQuestionIsRefused()
        {
            SelfEvaluate("btnSubmit");
            int id = EvaluationId();
            // Posts Please select for every question, so the review counts as unrated and must not
            // reach Completed.
            Review(id, "btnManager", rating: "Please select");
            Assert.NotEqual("Completed", Scalar("SELECT [Status] FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @i AND EvaluatorID = @v", "@i", id, "@v", EvaluationPeople.EvaluatorId));
        }

        [Fact]
        public void EvaluatorSubmitRatingUnsatisfactoryNeedsANote()
        {
            SelfEvaluate("btnSubmit");
            int id = EvaluationId();
            var site = Review(id, "btnManager", firstRating: "Unsatisfactory", firstNote: "");
            // The regex needs the rfvManagerNote span without display:none, followed by its
            // message. In that case no evaluator response may be stored and the review must not be
            // completed.
            Assert.Matches("<span[^>]*rfvManagerNote\"(?![^>]*display:none)[^>]*>Note is required.", site.Html);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM dbo.Evaluation_EvaluatorResponse WHERE EvaluationID = @i", "@i", id));
            Assert.NotEqual("Completed", Scalar("SELECT [Status] FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @i AND EvaluatorID = @v", "@i", id, "@v", EvaluationPeople.EvaluatorId));

            // The same post with a note is accepted: it completes the review and stores the
            // Unsatisfactory rating with that note.
            Review(id, "btnManager", firstRating: "Unsatisfactory", firstNote: "Needs coaching");
            Assert.Equal("Completed", Scalar("SELECT [Status] FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @i AND EvaluatorID = @v", "@i", id, "@v", EvaluationPeople.EvaluatorId));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.Evaluation_EvaluatorResponse WHERE EvaluationID = @i AND RatingText = 'Unsatisfactory' AND Note = 'Needs coaching'", "@i", id));
        }

        [Fact]
        public void EmployeeSeesTheEvaluatorsNotesOnlyOnceCompleted()
        {
            SelfEvaluate("btnSubmit");
            int id = EvaluationId();
            // The employee's own view of the evaluation, with the current year and the evaluator
            // id in the query string.
            string view = "/Evaluation/Evaluation.aspx?UserId=" + EvaluationPeople.EmployeeId + "&EvaluationID=" + id + "&EmployeeName=Alan+Accountant&Year=" + DateTime.Now.Year + "&IsEvaluation=1&EvaluatorID=" + EvaluationPeople.EvaluatorId;
            // After only a save the evaluator's note must stay hidden from the employee; after the
            // submit below it must be shown.
            Review(id, "btnManagerSave");
            Assert.DoesNotContain("Evaluator note", people.Open(EvaluationPeople.EmployeeEmail, view).Html);
            Review(id, "btnManager");
            Assert.Contains("Evaluator note", people.Open(EvaluationPeople.EmployeeEmail, view).Html);
        }

        [Fact]
        public void HrForwardsToTheLineManager()
        {
            SelfEvaluate("btnSubmit");
            int id = EvaluationId();
            // the HR view's link opened by the employee forwards nothing
            people.Open(EvaluationPeople.EmployeeEmail, "/Evaluation/Evaluation.aspx?EvaluationID=" + id + "&IsHrView=1").PostBack("btnHr");
            Assert.NotEqual("Forwarded to Line Manager", Scalar("SELECT WorkflowState FROM dbo.Employee_Evaluation WHERE EvaluationID = @i", "@i", id));
            // The same HR link, opened by the HR user, forwards the evaluation and shows the
            // success message.
            var site = people.Open(EvaluationPeople.HrEmail, "/Evaluation/Evaluation.aspx?EvaluationID=" + id + "&IsHrView=1");
            site.PostBack("btnHr");
            Assert.Contains("Successfully forwarded to line manager", site.Html);
            Assert.Equal("Forwarded to Line Manager", Scalar("SELECT WorkflowState FROM dbo.Employee_Evaluation WHERE EvaluationID = @i", "@i", id));
        }

        [Fact]
        public void TeamListsLinkTheEvaluatorToTheEvaluation()
        {
            SelfEvaluate("btnSubmit");
            // Both team lists must link to the evaluation's manager view. The HTML is decoded
            // first, since an ampersand inside an attribute may be written as &amp;.
            string link = "EvaluationID=" + EvaluationId() + "&IsManagerView=1";
            Assert.Contains(link, HttpUtility.HtmlDecode(people.Open(EvaluationPeople.EvaluatorEmail, "/Evaluation/EvaluationForm.aspx").Html));
            Assert.Contains(link, HttpUtility.HtmlDecode(people.Open(EvaluationPeople.EvaluatorEmail, "/Evaluation/ManagingTeamEvaluation.aspx").Html));
        }

        [Fact]
        public void HrListsShowTheEvaluation()
        {
            SelfEvaluate("btnSubmit");
            // Both HR lists must link to the same evaluation's HR view.
            string link = "EvaluationID=" + EvaluationId() + "&IsHrView=1";
            Assert.Contains(link, HttpUtility.HtmlDecode(people.Open(EvaluationPeople.HrEmail, "/Evaluation/EvaluationReport.aspx").Html));
            Assert.Contains(link, HttpUtility.HtmlDecode(people.Open(EvaluationPeople.HrEmail, "/Evaluation/TeamEvaluation.aspx").Html));
        }

        [Fact]
        public void MyEvaluationsListsTheDraftAndDeletesIt()
        {
            // The employee's list shows the draft. Its delete link is a __doPostBack link button,
            // so the target is read from the page and posted as the event target.
            SelfEvaluate("btnSave");
            var site = people.Open(EvaluationPeople.EmployeeEmail, "/Evaluation/EmployeeEvaluationDetail.aspx");
            Assert.Contains("Site Admin", site.Html);
            site.PostBack(null, null, PostBackTarget(site.Html, "lnkDeleteDraft"));
            Assert.Contains("Draft evaluation deleted.", site.Html);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM dbo.Employee_Evaluation WHERE Employee_Id = @e", "@e", EvaluationPeople.EmployeeId));
        }

        [Fact]
        public void AssigningAnotherEvaluatorCopiesTheEmployeesAnswers()
        {
            SelfEvaluate("btnSubmit");
            int id = EvaluationId();
            var site = people.Open(EvaluationPeople.EmployeeEmail, "/Evaluation/EmployeeEvaluationDetail.aspx");
            // The assign link opens the assignment form by postback; the second post picks user 2
            // from the list and submits.
            site.PostBack(null, null, PostBackTarget(site.Html, "lnkAssignEvaluator"));
            site.PostBack("btnAssignEvaluatorSubmit", new Dictionary<string, string> { { "lstAssignEvaluator", "2" } });
            Assert.Contains("Evaluator(s) assigned successfully.", site.Html);
            // User 2 gets one evaluator row and a copy of all nine employee responses under its
            // own id.
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @i AND EvaluatorID = 2", "@i", id));
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_EmployeeResponse WHERE EvaluationID = @i AND EvaluatorID = 2", "@i", id));
        }

        /// <summary>The older form: the employee submits (a new form lists every question), then the evaluator.</summary>
        private int OlderFormSubmitted(string button = "btnSubmit", string draft = "")
        {
            // The older form, opened for a new evaluation, or with draft appended as an
            // EvaluationID parameter to reopen a saved one.
            var site = people.Open(EvaluationPeople.EmployeeEmail, "/Evaluation/EvaluationSelf.aspx?IsEvaluation=1" + draft);
            // The review date is posted as month/day/year and the evaluator is picked by user id.
            var values = new Dictionary<string, string> { { "ddlEvaluator", EvaluationPeople.EvaluatorId.ToString() }, { "txtDateOfReview", DateTime.Now.ToString("MM/dd/yyyy") } };
            // The review period radio buttons share one group name, so Single finds exactly one
            // name; rbMidYear is the posted choice.
            values[Names(site.Html, "ReviewPeriod").Single()] = "rbMidYear";
            foreach (var name in Names(site.Html, "ddlEmployeeRatingMidYear"))
                values[name] = OptionValue(site.Html, "ddlEmployeeRatingMidYear", "Highly Successful");
            site.PostBack(button, values);
            // Returns the newest mid-year id, which for a saved draft is the draft itself.
            return EvaluationId();
        }

        private SiteClient OlderFormReview(int id, string firstRating, string firstNote)
        {
            var site = people.Open(EvaluationPeople.EvaluatorEmail, "/Evaluation/EvaluationSelf.aspx?EvaluationID=" + id + "&IsManagerView=1");
            var values = new Dictionary<string, string> { { "txtHoursWorkedMidYear", "900" }, { "txtHoursWorkedYearEnd", "900" } };
            var ratings = Names(site.Html, "ddlEvaluatorRatingMidYear");
            foreach (var name in ratings)
                values[name] = OptionValue(site.Html, "ddlEvaluatorRatingMidYear", name == ratings[0] ? firstRating : "Fully Satisfactory");
            // Only the first question's note is set; an empty string posts it blank.
            values[Names(site.Html, "txtNote")[0]] = firstNote;
            site.PostBack("btnManager", values);
            return site;
        }

        [Fact]
        public void OlderFormKeepsTheEmployeesAnswersApartFromTheEvaluators()
        {
            int id = OlderFormSubmitted();
            // The employee's nine ratings are stored with IsEmployee = 1. After the review they
            // are still there, beside nine evaluator rows with IsEmployee = 0.
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_Rating WHERE EvaluationID = @i AND IsEmployee = 1 AND EmployeeRatingText = 'Highly Successful'", "@i", id));
            OlderFormReview(id, "Fully Satisfactory", "");
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_Rating WHERE EvaluationID = @i AND IsEmployee = 1", "@i", id));
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_Rating WHERE EvaluationID = @i AND IsEmployee = 0 AND EvaluatorID = @v", "@i", id, "@v", EvaluationPeople.EvaluatorId));
        }

        [Fact]
        public void OlderFormDraftReopenedAndSubmittedIsOneEvaluation()
        {
            int draft = OlderFormSubmitted("btnSave");
            // The draft is reopened by id and submitted. Its own id must be gone while the newest
            // id is Submitted, and both can hold only if the submit stored a new row in place of
            // the draft.
            int id = OlderFormSubmitted("btnSubmit", "&EvaluationID=" + draft);
            Assert.Equal(0, Count("SELECT COUNT(*) FROM dbo.Employee_Evaluation WHERE EvaluationID = @i", "@i", draft));
            Assert.Equal(1, Count("SELECT COUNT(*) FROM dbo.Employee_Evaluation WHERE EvaluationID = @i AND WorkflowState = 'Submitted'", "@i", id));
        }

        [Fact]
        public void OlderFormStoresTheYearEndRatingsOfAYearEndReview()
        {
            var site = people.Open(EvaluationPeople.EmployeeEmail, "/Evaluation/EvaluationSelf.aspx?IsEvaluation=1");
            var values = new Dictionary<string, string> { { "ddlEvaluator", EvaluationPeople.EvaluatorId.ToString() }, { "txtDateOfReview", DateTime.Now.ToString("MM/dd/yyyy") } };
            // A year-end review posts both the mid-year and the year ratings. Only the year
            // ratings, all Highly Successful, must come back as the employee's nine stored
            // ratings.
            values[Names(site.Html, "ReviewPeriod").Single()] = "rbYearEnd";
            foreach (var name in Names(site.Html, "ddlEmployeeRatingMidYear"))
                values[name] = OptionValue(site.Html, "ddlEmployeeRatingMidYear", "Fully Satisfactory");
            foreach (var name in Names(site.Html, "ddlEmployeeRatingYear"))
                values[name] = OptionValue(site.Html, "ddlEmployeeRatingYear", "Highly Successful");
            site.PostBack("btnSubmit", values);
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_Rating WHERE EvaluationID = @i AND IsEmployee = 1 AND EmployeeRatingText = 'Highly Successful'", "@i", EvaluationId("Year End")));
        }

        [Fact]
        public void OlderFormNeedsANoteWhereTheEvaluatorRatesFarBelowTheEmployee()
        {
            int id = OlderFormSubmitted();
            var site = people.Open(EvaluationPeople.EvaluatorEmail, "/Evaluation/EvaluationSelf.aspx?EvaluationID=" + id + "&IsManagerView=1");
            string first = Names(site.Html, "ddlEvaluatorRatingMidYear")[0];
            // Changing the first evaluator rating to Unsatisfactory is posted as that list's own
            // postback. The answer must enable the rfvNote validator by script, against the
            // employee's Highly Successful.
            site.PostBack(null, new Dictionary<string, string> { { first, OptionValue(site.Html, "ddlEvaluatorRatingMidYear", "Unsatisfactory") } }, first);
            Assert.Matches("ValidatorEnable\\(document.getElementById\\('[^']*rfvNote'\\), true\\)", site.Html);

            // Without a note the review is refused and no evaluator ratings are stored; with a
            // note all nine are stored.
            OlderFormReview(id, "Unsatisfactory", "");
            Assert.Equal(0, Count("SELECT COUNT(*) FROM dbo.Evaluation_Rating WHERE EvaluationID = @i AND IsEmployee = 0", "@i", id));
            OlderFormReview(id, "Unsatisfactory", "Needs coaching");
            Assert.Equal(9, Count("SELECT COUNT(*) FROM dbo.Evaluation_Rating WHERE EvaluationID = @i AND IsEmployee = 0", "@i", id));
        }

        [Fact]
        public void OlderEvaluationPagesOpen()
        {
            // The older list and detail pages must open for the evaluator under their own paths
            // and show the expected text.
            Assert.Contains("Evaluations", people.Open(EvaluationPeople.EvaluatorEmail, "/Evalutions/Evalutions.aspx").Html);
            Assert.Contains("E005", people.Open(EvaluationPeople.EvaluatorEmail, "/Evalutions/EvalustionsDetail.aspx").Html);
        }
    }
}
