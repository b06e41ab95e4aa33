/*
 * Shows evaluation rows in Repeater1 by binding a fixed list of five DummyData records that are
 * built in memory, with no store or query behind them. Page_Load calls BindRepeater on every
 * request, both on the first load and on postback, so the repeater is rebuilt each time. After a
 * successful bind, the page loader is hidden through PageLoaderHelper. If anything throws, a
 * toastr error script is registered instead and the loader call is skipped.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Evalutions
{
    public partial class EvalustionsDetail : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            BindRepeater();
        }

        private void BindRepeater()
        {
            try
            {
                // Each record carries an employee code, a category and a question, plus four
                // ratings: the employee's and the evaluator's, at mid-year and at year end.
                List<DummyData> dummyData = new List<DummyData>
                {
                    new DummyData { ID = 1, IDEmployee = "E001", Category = "Category1", Question = "Question1", EmployeeRatingMidYear = 3, EvaluatorRatingMidYear = 4, EmployeeRatingYearEnd = 5, EvaluatorRatingYearEnd = 4 },
                    new DummyData { ID = 2, IDEmployee = "E002", Category = "Category2", Question = "Question2", EmployeeRatingMidYear = 2, EvaluatorRatingMidYear = 3, EmployeeRatingYearEnd = 4, EvaluatorRatingYearEnd = 3 },
                    new DummyData { ID = 3, IDEmployee = "E003", Category = "Category3", Question = "Question3", EmployeeRatingMidYear = 4, EvaluatorRatingMidYear = 4, EmployeeRatingYearEnd = 5, EvaluatorRatingYearEnd = 5 },
                    new DummyData { ID = 4, IDEmployee = "E004", Category = "Category4", Question = "Question4", EmployeeRatingMidYear = 3, EvaluatorRatingMidYear = 2, EmployeeRatingYearEnd = 4, EvaluatorRatingYearEnd = 3 },
                    new DummyData { ID = 5, IDEmployee = "E005", Category = "Category5", Question = "Question5", EmployeeRatingMidYear = 5, EvaluatorRatingMidYear = 5, EmployeeRatingYearEnd = 5, EvaluatorRatingYearEnd = 5 }
                };

                Repeater1.DataSource = dummyData;
                Repeater1.DataBind();
                // Reached only when binding succeeded, because the catch block below does not call
                // it.
                PageLoaderHelper.HidePageLoader(this);

            }
            catch (Exception exception)
            {
                string errorMessage = "Something went wrong. Please try again.";
                string script = $"toastr.error('{errorMessage}');";
                // Because the script key is fixed as "showErrorMessage", only one such toast is
                // registered per page request.
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }
        }

        /// <summary>
        /// Row shape for the repeater, whose property names are the names the repeater's data
        /// binding sees.
        /// </summary>
        public class DummyData
        {
            public int ID { get; set; }
            public string IDEmployee { get; set; }
            public string Category { get; set; }
            public string Question { get; set; }
            public int EmployeeRatingMidYear { get; set; }
            public int EvaluatorRatingMidYear { get; set; }
            public int EmployeeRatingYearEnd { get; set; }
            public int EvaluatorRatingYearEnd { get; set; }
        }
    }
}
