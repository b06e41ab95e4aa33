/*
 * Shows the signed-in user's goal ratings as three nested repeaters: years, then managers within
 * each year, then goal rows for each year and manager pair. BindRatings runs only on the first
 * request, saves the first result table in ViewState and binds the distinct years; each rptYears
 * item then binds its managers, and each manager item binds its goal rows. Both ItemDataBound
 * handlers read the table back from ViewState, so nothing below the year level binds unless
 * BindRatings has stored it.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.Evaluation
{
    public class UserGoals : Page
    {
        private EvaluationUser _EvaluationClass = new EvaluationUser();
        private ErrorLog _ErrorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                BindRatings();
            }
        }

        private void BindRatings()
        {
            try
            {
                int EmployeeID = Convert.ToInt32(SessionState._User.UserId);
                DataSet ds = _EvaluationClass.GetEmployeeGoalRatingsForUser(EmployeeID);

                // An empty result leaves rptYears unbound, so the page renders no ratings.
                if (ds == null || ds.Tables.Count == 0) return;

                DataTable dt = ds.Tables[0];
                ViewState["RatingsTable"] = dt; // save to ViewState

                // Distinct GoalYear values, newest first: rows with years 3, 5, 5 yield 5 then 3.
                var years = dt.AsEnumerable()
                    .GroupBy(r => r.Field<int>("GoalYear"))
                    .Select(g => new { GoalYear = g.Key })
                    .OrderByDescending(x => x.GoalYear) // latest first
                    .ToList();

                rptYears.DataSource = years;
                rptYears.DataBind();
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
            }
        }

        protected void rptYears_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            // Without the saved table there is nothing to filter, so the nested repeaters stay
            // empty.
            if (ViewState["RatingsTable"] == null) return;

            // Header, footer and separator items carry no data item and hold no rptManagers.
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataTable dt = (DataTable)ViewState["RatingsTable"];
                int year = Convert.ToInt32(DataBinder.Eval(e.Item.DataItem, "GoalYear"));

                // Managers appear in the order of their first row for that year.
                var managers = dt.AsEnumerable()
                    .Where(r => r.Field<int>("GoalYear") == year)
                    .GroupBy(r => r.Field<string>("ManagerName"))
                    .Select(g => new { ManagerName = g.Key })
                    .ToList();

                Repeater rptManagers = (Repeater)e.Item.FindControl("rptManagers");
                rptManagers.DataSource = managers;
                rptManagers.DataBind();
            }
        }

        protected void rptManagers_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (ViewState["RatingsTable"] == null) return;

            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                DataTable dt = (DataTable)ViewState["RatingsTable"];
                string manager = DataBinder.Eval(e.Item.DataItem, "ManagerName").ToString();

                // find parent repeater's current year
                Repeater rptManagers = (Repeater)sender;
                // The nested repeater's naming container is the year item still being bound, so
                // its DataItem is available here.
                RepeaterItem yearItem = (RepeaterItem)rptManagers.NamingContainer;
                int year = Convert.ToInt32(DataBinder.Eval(yearItem.DataItem, "GoalYear"));

                var goals = dt.AsEnumerable()
                    .Where(r => r.Field<int>("GoalYear") == year && r.Field<string>("ManagerName") == manager);

                // CopyToDataTable throws on an empty sequence, so a manager with no matching rows
                // leaves rptGoals unbound.
                if (goals.Any())
                {
                    Repeater rptGoals = (Repeater)e.Item.FindControl("rptGoals");
                    rptGoals.DataSource = goals.CopyToDataTable();
                    rptGoals.DataBind();
                }
            }
        }

        protected System.Web.UI.WebControls.Repeater rptYears;
    }
}
