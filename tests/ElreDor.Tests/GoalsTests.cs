/*
 * Drives the goal pages end to end through a SiteClient opened as the employee, the evaluator or
 * HR, and checks each outcome by counting rows in the goal tables and the mail queue with Scalar.
 * The constructor wipes the employee's goal evaluations, goals and evaluator links, so every test
 * starts with no goal set. Sharing an xUnit collection keeps these tests from running in parallel
 * with the other evaluation tests on the same data. Helpers read control names and __doPostBack
 * targets out of the returned HTML, fill the goal fields and post back, so a set can be walked
 * from draft through submission, approval or rejection to mid-year ratings.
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
    /// <summary>
    /// The goal pages (goal sets, submission, approval, self and evaluator ratings, lists) through the running
    /// site, with the database checked on the SQL Server stand-in. Iqbal Islamabad is the employee, the site
    /// admin (signed in as a manager) his evaluator, Hana HR the HR user; Iqbal's goals are removed before
    /// each test.
    /// </summary>
    [Collection("Evaluation area")]
    public class GoalsTests : IClassFixture<EvaluationPeople>
    {
        private const string EmployeeEmail = "iqbal.isb@contoso-staff.example";
        /// <summary>
        /// Must match UserId=6 in the Approval URL, because the evaluator's page and the count
        /// queries address the same rows.
        /// </summary>
        private const int EmployeeId = 6;
        /// <summary>
        /// Read once per run and used as GoalYear in page URLs and as the year chosen on the older
        /// goals page.
        /// </summary>
        private static readonly int Year = DateTime.Now.Year;
        /// <summary>
        /// The value text drops the three-letter prefix, so goal 3's first field gets "SmartGoal of
        /// goal 3", which the approval test looks for.
        /// </summary>
        private static readonly string[] GoalFields = { "txtSmartGoal", "txtImportance", "txtActions", "txtTimeline", "txtMeasurement", "txtResources" };
        private readonly EvaluationPeople people;

        public GoalsTests(EvaluationPeople people)
        {
            this.people = people;
            // Evaluation rows go first because their subquery finds goals through
            // dbo.EmployeeGoals, which would already be empty if the goal rows were deleted before
            // them.
            Scalar(@"DELETE FROM dbo.EmployeeGoalEvaluation WHERE EmployeeGoalId IN (SELECT EmployeeGoalId FROM dbo.EmployeeGoals WHERE UserId = @u);
                     DELETE FROM dbo.EmployeeGoals WHERE UserId = @u;
                     DELETE FROM dbo.EmployeeGoalEvaluator WHERE UserId = @u;", "@u", EmployeeId);
        }

        /// <summary>Iqbal's goal rows: masters (no evaluator) or the evaluator's copies, with the given status.</summary>
        private static int Goals(bool copies, string status = null) => Convert.ToInt32(Scalar(
            "SELECT COUNT(*) FROM dbo.EmployeeGoals WHERE UserId = @u AND " + (copies ? "ManagerId = 1" : "ManagerId IS NULL") +
            " AND (@s IS NULL OR ApprovalStatus = @s)", "@u", EmployeeId, "@s", status));

        /// <summary>
        /// Counts queued mails with this exact recipient and subject. Tests compare counts taken
        /// before and after an action, so rows left by earlier runs don't matter.
        /// </summary>
        private static int Mails(string to, string subject) => Convert.ToInt32(Scalar(
            "SELECT COUNT(*) FROM dbo.ZALREVIA_EmailNotificationQueue WHERE ToEmail = @t AND EmailSubject = @s", "@t", to, "@s", subject));

        /// <summary>
        /// Matches only names ending in "$" plus the id, so it finds controls inside naming
        /// containers but not top-level ones such as ddlManager. It decodes entities and drops
        /// repeats while keeping page order, so index g is the g-th goal and Count is the number of
        /// goals shown.
        /// </summary>
        private static List<string> Names(string html, string id) =>
            Regex.Matches(html, "name=\"([^\"]*\\$" + Regex.Escape(id) + ")\"").Cast<Match>()
                .Select(m => HttpUtility.HtmlDecode(m.Groups[1].Value)).Distinct().ToList();

        /// <summary>
        /// Accepts the target quoted with &amp;#39; (as rendered in attributes) or with plain
        /// quotes, plus any container prefix, and returns whichever group matched. If neither
        /// matches, every group fails and First throws.
        /// </summary>
        private static string PostBackTarget(string html, string id) =>
            Regex.Match(html, "__doPostBack\\(&#39;([^&]*" + Regex.Escape(id) + ")&#39;|__doPostBack\\('([^']*" + Regex.Escape(id) + ")'")
                .Groups.Cast<Group>().Skip(1).First(g => g.Success).Value;

        /// <summary>The goal fields of the first goals of the page filled in.</summary>
        private static Dictionary<string, string> GoalValues(string html, int goals)
        {
            // Keyed by full control name, so a caller can overwrite one field afterwards, as the
            // resubmission test does.
            var values = new Dictionary<string, string>();
            // Every goal gets success factor "1". Indexing by g throws if the page shows fewer
            // goals than requested.
            var factors = Names(html, "ddlSuccessFactor");
            for (int g = 0; g < goals; g++)
            {
                values[factors[g]] = "1";
                foreach (var field in GoalFields)
                    values[Names(html, field)[g]] = field.Substring(3) + " of goal " + (g + 1);
            }
            return values;
        }

        /// <summary>Iqbal fills a new goal set for the site admin and clicks the button.</summary>
        private SiteClient NewGoalSet(int goals, string button)
        {
            var site = people.Open(EmployeeEmail, "/Evaluation/AddUpdateEmployeeGoals.aspx?New=1");
            var values = GoalValues(site.Html, goals);
            // Both the dropdown and the hidden field carry evaluator id 1, the ManagerId that
            // Goals(true) counts as copies.
            values["ddlManager"] = "1";
            values["hfSelectedManagerIds"] = "1";
            site.PostBack(button, values);
            return site;
        }

        /// <summary>
        /// {0} takes the year. The list tests reuse this text to find the link, swapping
        /// From=Detail for From=Manage on the HR list.
        /// </summary>
        private const string Approval = "/Evaluation/EmployeeGoalsApproval.aspx?UserId=6&GoalYear={0}&GoalNo=1&ManagerId=1&UserName=Iqbal+Islamabad&From=Detail";

        private SiteClient OpenApproval() => people.Open(EvaluationPeople.EvaluatorEmail, string.Format(Approval, Year));

        [Fact]
        public void NewGoalSetOpensWithThreeGoals()
        {
            var site = people.Open(EmployeeEmail, "/Evaluation/AddUpdateEmployeeGoals.aspx?New=1");
            // A new set starts with three goals, names the evaluator and has no update button.
            Assert.Equal(3, Names(site.Html, "txtSmartGoal").Count);
            Assert.Contains("Site Admin", site.Html);
            Assert.DoesNotContain("btnUpdate", site.Html);
        }

        [Fact]
        public void SavingAGoalSetKeepsItAsDraftWithEvaluatorCopies()
        {
            NewGoalSet(2, "btnSave");
            // Saving writes both the master rows and the evaluator's copies, all still in Save
            // status.
            Assert.Equal(2, Goals(false, "Save"));
            Assert.Equal(2, Goals(true, "Save"));
        }

        [Fact]
        public void SubmitWithFewerThanThreeGoalsStaysADraft()
        {
            var site = NewGoalSet(2, "btnSubmit");
            // The page refuses a two-goal submission with a message, and no copy becomes Pending.
            Assert.Contains("at least 3 goals", site.Html);
            Assert.Equal(0, Goals(true, "Pending"));
        }

        [Fact]
        public void SubmittingThreeGoalsSendsThemToTheEvaluator()
        {
            int before = Mails(EvaluationPeople.EvaluatorEmail, "Goal submitted by Iqbal Islamabad");
            NewGoalSet(3, "btnSubmit");
            // The three evaluator copies become Pending, and one mail is queued for the evaluator.
            Assert.Equal(3, Goals(true, "Pending"));
            Assert.Equal(before + 1, Mails(EvaluationPeople.EvaluatorEmail, "Goal submitted by Iqbal Islamabad"));
        }

        [Fact]
        public void AGoalTabCanBeAddedAndAFourthGoalDeleted()
        {
            NewGoalSet(3, "btnSave");
            // Reopens the saved draft by year, set number and Save status.
            var site = people.Open(EmployeeEmail, "/Evaluation/AddUpdateEmployeeGoals.aspx?GoalYear=" + Year + "&GoalNo=1&Status=Save");
            // No button and no field values are posted; only the add-goal link's postback target
            // is sent.
            site.PostBack(null, null, PostBackTarget(site.Html, "btnAddGoal"));
            Assert.Equal(4, Names(site.Html, "txtSmartGoal").Count);

            var values = GoalValues(site.Html, 4);
            values["hfActiveGoal"] = "4";
            site.PostBack("btnSave", values);
            // Four master rows show the added goal was saved. Which goal the delete link below
            // removes is not asserted, only that one is gone.
            Assert.Equal(4, Goals(false));
            site = people.Open(EmployeeEmail, "/Evaluation/AddUpdateEmployeeGoals.aspx?GoalYear=" + Year + "&GoalNo=1&Status=Save");
            site.PostBack(null, null, PostBackTarget(site.Html, "btnDeleteGoal"));
            Assert.Equal(3, Goals(false));
        }

        [Fact]
        public void AddGoalAddsOneTabPerClickOnANewSet()
        {
            var site = people.Open(EmployeeEmail, "/Evaluation/AddUpdateEmployeeGoals.aspx?New=1");
            site.PostBack(null, null, PostBackTarget(site.Html, "btnAddGoal"));
            Assert.Equal(4, Names(site.Html, "txtSmartGoal").Count);
            site.PostBack(null, null, PostBackTarget(site.Html, "btnAddGoal"));
            Assert.Equal(5, Names(site.Html, "txtSmartGoal").Count);

            // The older goals page keeps the new set's empty first goal.
            site = people.Open(EmployeeEmail, "/Evaluation/EmployeeGoals.aspx");
            // The year dropdown is posted with itself as the target, selecting the current year on
            // the older page.
            site.PostBack(null, new Dictionary<string, string> { { "ddlReviewYear", Year.ToString() } }, "ddlReviewYear");
            site.PostBack(null, null, PostBackTarget(site.Html, "btnAddGoal"));
            Assert.Equal(2, Names(site.Html, "txtSmartGoal").Count);
        }

        [Fact]
        public void ListsShowTheSubmittedSet()
        {
            NewGoalSet(3, "btnSubmit");
            string review = string.Format(Approval, Year);
            // The prefix is cut because list links are relative, and the HTML is decoded so &amp;
            // in hrefs compares equal.
            Assert.Contains(review.Substring("/Evaluation/".Length), HttpUtility.HtmlDecode(people.Open(EvaluationPeople.EvaluatorEmail, "/Evaluation/EmployeeGoalsDetail.aspx").Html));
            Assert.Contains(review.Substring("/Evaluation/".Length).Replace("From=Detail", "From=Manage"), HttpUtility.HtmlDecode(people.Open(EvaluationPeople.HrEmail, "/Evaluation/ManageTeamGoal.aspx").Html));
            // The employee's two list pages link to the set with its Pending status.
            Assert.Contains("GoalYear=" + Year + "&GoalNo=1&Status=Pending", HttpUtility.HtmlDecode(people.Open(EmployeeEmail, "/Evaluation/IndividualGoallist.aspx").Html));
            Assert.Contains("GoalYear=" + Year + "&GoalNo=1&Status=Pending", HttpUtility.HtmlDecode(people.Open(EmployeeEmail, "/Evaluation/IndividualGoal.aspx").Html));
        }

        [Fact]
        public void EvaluatorApprovesAllGoals()
        {
            NewGoalSet(3, "btnSubmit");
            var site = OpenApproval();
            // The evaluator page shows the text GoalValues filled in, down to the third goal.
            Assert.Contains("SmartGoal of goal 3", site.Html);
            int before = Mails(EmployeeEmail, "Goal Submission Approved");
            site.PostBack("btnApprove");
            Assert.Equal(3, Goals(true, "Approved"));
            Assert.Equal(before + 1, Mails(EmployeeEmail, "Goal Submission Approved"));
        }

        [Fact]
        public void RejectingNeedsACommentAndMailsTheEmployee()
        {
            NewGoalSet(3, "btnSubmit");
            var site = OpenApproval();
            // A comment of only a space must not reject anything.
            site.PostBack("btnConfirmReject", new Dictionary<string, string> { { "txtRejectionComment", " " } });
            Assert.Equal(0, Goals(true, "Rejected"));

            int before = Mails(EmployeeEmail, "Goal Submission Rejected");
            // The page is opened again so the second attempt starts from a fresh form.
            site = OpenApproval();
            site.PostBack("btnConfirmReject", new Dictionary<string, string> { { "txtRejectionComment", "Make goal 2 measurable" } });
            Assert.Equal(3, Goals(true, "Rejected"));
            // Exactly three rows carry the comment, whatever their ManagerId.
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM dbo.EmployeeGoals WHERE UserId = @u AND RejectionComment = 'Make goal 2 measurable'", "@u", EmployeeId)));
            Assert.Equal(before + 1, Mails(EmployeeEmail, "Goal Submission Rejected"));
        }

        [Fact]
        public void ARejectedSetIsUpdatedAndResubmitted()
        {
            NewGoalSet(3, "btnSubmit");
            OpenApproval().PostBack("btnConfirmReject", new Dictionary<string, string> { { "txtRejectionComment", "Too vague" } });
            var list = people.Open(EmployeeEmail, "/Evaluation/IndividualGoallist.aspx");
            // The edit link is taken from the employee's list by its Rejected status and must name
            // evaluator 1.
            string link = Regex.Match(HttpUtility.HtmlDecode(list.Html), "AddUpdateEmployeeGoals\\.aspx\\?[^\"]*Status=Rejected[^\"]*").Value;
            Assert.Contains("ManagerId=1", link);

            var site = people.Open(EmployeeEmail, "/Evaluation/" + link);
            var values = GoalValues(site.Html, 3);
            // Index 1 is the second goal's measurement field, overriding the text GoalValues gave
            // it.
            values[Names(site.Html, "txtMeasurement")[1]] = "Two returns a week";
            site.PostBack("btnUpdate", values);
            Assert.Equal(3, Goals(true, "Pending"));
            // Resubmitting clears the rejection comment from every row, and the edited text lands
            // on exactly one evaluator copy.
            Assert.Equal(0, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM dbo.EmployeeGoals WHERE UserId = @u AND RejectionComment IS NOT NULL", "@u", EmployeeId)));
            Assert.Equal(1, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM dbo.EmployeeGoals WHERE UserId = @u AND ManagerId = 1 AND Measurement = 'Two returns a week'", "@u", EmployeeId)));
        }

        [Fact]
        public void EvaluatorApprovesOrRejectsASingleGoal()
        {
            NewGoalSet(3, "btnSubmit");
            var site = OpenApproval();
            // ctl00 and ctl01 are the first two repeater items. Only the third goal is left
            // Pending.
            site.PostBack(null, null, PostBackTarget(site.Html, "rptGoals$ctl00$btnApproveGoal"));
            site.PostBack(null, null, PostBackTarget(site.Html, "rptGoals$ctl01$btnRejectGoal"));
            Assert.Equal(1, Goals(true, "Approved"));
            Assert.Equal(1, Goals(true, "Rejected"));
            Assert.Equal(1, Goals(true, "Pending"));
        }

        /// <summary>An approved set that Iqbal has rated himself for the mid-year.</summary>
        private void SelfRatedMidYear()
        {
            NewGoalSet(3, "btnSubmit");
            OpenApproval().PostBack("btnApprove");
            // The approved set is opened by its Pending link. The self-rating fields are then read
            // from the HTML returned after the btnSelectManager postback.
            var site = people.Open(EmployeeEmail, "/Evaluation/AddUpdateEmployeeGoals.aspx?GoalYear=" + Year + "&GoalNo=1&Status=Pending");
            site.PostBack(null, null, PostBackTarget(site.Html, "btnSelectManager"));
            var values = new Dictionary<string, string>();
            // Every goal gets self rating 3 and the same comment, which the mid-year test checks
            // on all three rows.
            foreach (var name in Names(site.Html, "ddlSelfMidYearRating")) values[name] = "3";
            foreach (var name in Names(site.Html, "txtSelfMidYearComment")) values[name] = "On plan";
            site.PostBack("btnSubmitSelfMidYear", values);
        }

        [Fact]
        public void EmployeeSubmitsTheMidYearSelfRating()
        {
            SelfRatedMidYear();
            // The self-rating moves the three evaluator copies to MidYearPending.
            Assert.Equal(3, Goals(true, "MidYearPending"));
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM dbo.EmployeeGoals WHERE UserId = @u AND SelfMidYearRatingId = 3 AND SelfMidYearComment = 'On plan'", "@u", EmployeeId)));
        }

        [Fact]
        public void EvaluatorSubmitsTheMidYearRatings()
        {
            SelfRatedMidYear();
            var site = OpenApproval();
            var values = new Dictionary<string, string>();
            // The evaluator rates every goal 4 with one reflection text. The submission moves the
            // copies to MidYearApproved.
            foreach (var name in Names(site.Html, "ddlMidYearRating")) values[name] = "4";
            foreach (var name in Names(site.Html, "txtMidReflection")) values[name] = "Good progress";
            site.PostBack("btnSubmitEvaluation", values);
            Assert.Equal(3, Goals(true, "MidYearApproved"));
            Assert.Equal(3, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM dbo.EmployeeGoals WHERE UserId = @u AND EvaluatorMidYearRatingId = 4 AND EvaluatorMidYearComment = 'Good progress'", "@u", EmployeeId)));

            var ratings = people.Open(EmployeeEmail, "/Evaluation/UserGoals.aspx");
            // The employee's ratings page names the evaluator and shows the label Exceeded.
            Assert.Contains("Evaluator: Site Admin", ratings.Html);
            Assert.Contains("Exceeded", ratings.Html);
        }

        [Fact]
        public void OlderGoalsPageSubmitsAGoalSet()
        {
            var site = people.Open(EmployeeEmail, "/Evaluation/EmployeeGoals.aspx");
            // The older page opens with a single goal field.
            Assert.Single(Names(site.Html, "txtSmartGoal"));
            site.PostBack(null, new Dictionary<string, string> { { "ddlReviewYear", Year.ToString() } }, "ddlReviewYear");
            // The first goal's values are posted with the add-goal click, which saves it as a
            // master row, as the delete test counts.
            site.PostBack(null, GoalValues(site.Html, 1), PostBackTarget(site.Html, "btnAddGoal"));
            Assert.Equal(2, Names(site.Html, "txtSmartGoal").Count);

            int before = Mails(EvaluationPeople.EvaluatorEmail, "Goal submitted by Iqbal Islamabad");
            var values = GoalValues(site.Html, 2);
            values["ddlManager"] = "1";
            site.PostBack("btnSubmit", values);
            // This page leaves master rows Pending instead of making evaluator copies. It links
            // the evaluator through dbo.EmployeeGoalEvaluation rows, one per goal.
            Assert.Equal(2, Goals(false, "Pending"));
            Assert.Equal(2, Convert.ToInt32(Scalar("SELECT COUNT(*) FROM dbo.EmployeeGoalEvaluation e JOIN dbo.EmployeeGoals g ON g.EmployeeGoalId = e.EmployeeGoalId WHERE g.UserId = @u AND e.ManagerId = 1", "@u", EmployeeId)));
            Assert.Equal(before + 1, Mails(EvaluationPeople.EvaluatorEmail, "Goal submitted by Iqbal Islamabad"));
        }

        [Fact]
        public void OlderGoalsPageDeletesAGoal()
        {
            var site = people.Open(EmployeeEmail, "/Evaluation/EmployeeGoals.aspx");
            site.PostBack(null, new Dictionary<string, string> { { "ddlReviewYear", Year.ToString() } }, "ddlReviewYear");
            site.PostBack(null, GoalValues(site.Html, 1), PostBackTarget(site.Html, "btnAddGoal"));
            Assert.Equal(2, Goals(false));
            // ctl01 is the second goal. Deleting it leaves one master row and one field on the
            // page.
            site.PostBack(null, null, PostBackTarget(site.Html, "rptGoals$ctl01$btnDeleteGoal"));
            Assert.Equal(1, Goals(false));
            Assert.Single(Names(site.Html, "txtSmartGoal"));
        }
    }
}
