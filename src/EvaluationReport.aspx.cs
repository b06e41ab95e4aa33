/*
 * Shows an admin list of employee evaluations in a repeater, filtered by a selected employee and
 * optional start and end dates. Page_Load fills the employee dropdown on the first request only,
 * then rebinds the repeater on every request from the current control values. The first table of
 * the fetched DataSet is bound, and any failure is logged and reported with a toastr error. The
 * three protected helpers each take one row's data item and check which columns exist before
 * reading, so they work with differing result shapes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;


namespace ElreDor
{
    public class EvaluationReport : System.Web.UI.Page
    {

        FillControls _FillControls = new FillControls();
        EvaluationUser _EvaluationClass = new EvaluationUser();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        private const string ContactsSessionKey = "Contacts";

        protected Label lblProjectLead;
        protected DropDownList ddlEmployee;
        protected Label lblStart;
        protected TextBox txtStartDate;
        protected Label lblEnd;
        protected TextBox txtEndDate;
        protected Repeater Repeater1;

        protected void Page_Load(object sender, EventArgs e)
        {
            PageLoaderHelper.ShowPageLoader(this);
            // Binding happens on every request, so postbacks pick up the current filters.
            if (!IsPostBack)
            {
                // Filling the dropdown before BindRepeater gives BindRepeater a SelectedValue to
                // read on the very first request.
                FirstPos();
            }
            BindRepeater();
        }

        private void BindRepeater()
        {
            try
            {
                string projectLead = ddlEmployee.SelectedValue;
                // An empty box means no bound (null). DateTime.Parse uses the current culture, and
                // text it cannot parse throws into the catch below, so nothing is bound and the
                // error toast appears instead.
                DateTime? startDate = string.IsNullOrEmpty(txtStartDate.Text)
                    ? (DateTime?)null
                    : DateTime.Parse(txtStartDate.Text);

                DateTime? endDate = string.IsNullOrEmpty(txtEndDate.Text)
                    ? (DateTime?)null
                    : DateTime.Parse(txtEndDate.Text);

                DataSet ds = _EvaluationClass.GetEmployeeEvaluationsForAdmin(projectLead, startDate, endDate);

                // Any tables after the first are ignored.
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);
                PageLoaderHelper.HidePageLoader(this);

            }
            catch (Exception ex)
            {
                // The toast shows only a fixed generic message, while the exception itself goes to
                // the error log. The final true argument makes ScriptManager wrap the snippet in
                // script tags.
                _ErrorLog.InsertErrorlog(ex);
                string errorMessage = "Something went wrong. Please try again.";
                string script = "toastr.error('" + errorMessage + "');";
                ScriptManager.RegisterStartupScript(this, GetType(), "showErrorMessage", script, true);
            }

        }
        private void FirstPos()
        {
            FillProjectLead();
        }
        private void FillProjectLead()
        {
            // The first table of the users DataSet supplies the Name text and Id value columns for
            // the dropdown.
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
            _FillControls.FillDropDownList(ddlEmployee, dt, "Name", "Id", "Select", "0", "0");
        }



        /// <summary>
        /// ReviewYear is checked first, then RP, then ReviewPeriod. The first column that exists
        /// decides the result even when its value is empty: an empty ReviewYear returns "" without
        /// falling back to RP. DBNull converts to "", so null cells also yield an empty string.
        /// </summary>
        protected string GetReviewPeriod(object dataItem)
        {
            var drv = dataItem as DataRowView;
            if (drv?.DataView?.Table == null) return string.Empty;

            // Preferred: build from ReviewYear when available
            if (drv.DataView.Table.Columns.Contains("ReviewYear"))
            {
                string year = Convert.ToString(drv["ReviewYear"], CultureInfo.InvariantCulture) ?? string.Empty;
                return string.IsNullOrWhiteSpace(year) ? string.Empty : year + " (Mid + Year-End)";
            }

            if (drv.DataView.Table.Columns.Contains("RP"))
                return Convert.ToString(drv["RP"], CultureInfo.InvariantCulture) ?? string.Empty;
            if (drv.DataView.Table.Columns.Contains("ReviewPeriod"))
                return Convert.ToString(drv["ReviewPeriod"], CultureInfo.InvariantCulture) ?? string.Empty;

            return string.Empty;
        }

        /// <summary>
        /// Returns HTML built from the row's evaluator data. Values are HTML-encoded before "&lt;br
        /// /&gt;" is added, and each comma then becomes a line break. For example, a Mid value of
        /// "A, B" with no Year-End value gives "Mid: A&lt;br /&gt; B". HtmlEncode leaves commas
        /// unchanged, so the comma replacement still finds them after encoding.
        /// </summary>
        protected string GetEvaluatorDetailsHtml(object dataItem)
        {
            var drv = dataItem as DataRowView;
            if (drv?.DataView?.Table == null)
                return string.Empty;

            // Step-wise evaluator details (Mid / Year-End)
            string midEvaluatorDetails = string.Empty;
            string yearEndEvaluatorDetails = string.Empty;
            if (drv.DataView.Table.Columns.Contains("MidEvaluatorDetails"))
                midEvaluatorDetails = Convert.ToString(drv["MidEvaluatorDetails"], CultureInfo.InvariantCulture) ?? string.Empty;
            if (drv.DataView.Table.Columns.Contains("YearEndEvaluatorDetails"))
                yearEndEvaluatorDetails = Convert.ToString(drv["YearEndEvaluatorDetails"], CultureInfo.InvariantCulture) ?? string.Empty;

            // Prefer step-wise details (Mid + Year-End) when available so the UI can
            // show separate lines for each evaluation step.
            if (!string.IsNullOrWhiteSpace(midEvaluatorDetails) || !string.IsNullOrWhiteSpace(yearEndEvaluatorDetails))
            {
                string midPart = string.IsNullOrWhiteSpace(midEvaluatorDetails) ? "" : "Mid: " + HttpUtility.HtmlEncode(midEvaluatorDetails);
                string yePart = string.IsNullOrWhiteSpace(yearEndEvaluatorDetails) ? "" : "Year-End: " + HttpUtility.HtmlEncode(yearEndEvaluatorDetails);

                // Dropping empty parts prevents a leading or trailing "<br />" when only one step
                // has details.
                string merged = string.Join("<br />",
                    new[] { midPart, yePart }.Where(s => !string.IsNullOrWhiteSpace(s)));

                return merged.Replace(",", "<br />");
            }

            // Fallback when only combined evaluator details are provided.
            string evaluatorDetails = string.Empty;
            // Used only when both step-wise values are blank. The first listed column that exists
            // wins, even if its value is empty.
            if (drv.DataView.Table.Columns.Contains("EvaluatorDetails"))
                evaluatorDetails = Convert.ToString(drv["EvaluatorDetails"], CultureInfo.InvariantCulture) ?? string.Empty;
            else if (drv.DataView.Table.Columns.Contains("Evaluator"))
                evaluatorDetails = Convert.ToString(drv["Evaluator"], CultureInfo.InvariantCulture) ?? string.Empty;
            else if (drv.DataView.Table.Columns.Contains("Evaluators"))
                evaluatorDetails = Convert.ToString(drv["Evaluators"], CultureInfo.InvariantCulture) ?? string.Empty;
            else if (drv.DataView.Table.Columns.Contains("EvaluatorName"))
                evaluatorDetails = Convert.ToString(drv["EvaluatorName"], CultureInfo.InvariantCulture) ?? string.Empty;

            return HttpUtility.HtmlEncode(evaluatorDetails ?? string.Empty).Replace(",", "<br />");
        }

        /// <summary>
        /// Selects which evaluation id a row points to. With YearEndEmployeeStatus "submitted"
        /// (matched ignoring case), Mid id 7 and Year-End id 12, it returns "12". With status
        /// "Draft", it returns "7". With status "Draft", Mid id 0 and Year-End id 12, it returns
        /// "12". It falls back to EvaluationID, and then to "0".
        /// </summary>
        protected string GetPrimaryEvaluationId(object dataItem)
        {
            var drv = dataItem as DataRowView;
            if (drv?.DataView?.Table == null)
                return "0";

            long midEvaluationId = 0;
            long yearEndEvaluationId = 0;
            // A failed TryParse, such as on a DBNull cell that converts to "", leaves the id at 0,
            // so that step counts as absent.
            if (drv.DataView.Table.Columns.Contains("YearEndEvaluationID"))
                long.TryParse(Convert.ToString(drv["YearEndEvaluationID"], CultureInfo.InvariantCulture), out yearEndEvaluationId);
            if (drv.DataView.Table.Columns.Contains("MidEvaluationID"))
                long.TryParse(Convert.ToString(drv["MidEvaluationID"], CultureInfo.InvariantCulture), out midEvaluationId);

            string yearEndEmployeeStatus = string.Empty;
            if (drv.DataView.Table.Columns.Contains("YearEndEmployeeStatus"))
                yearEndEmployeeStatus = Convert.ToString(drv["YearEndEmployeeStatus"], CultureInfo.InvariantCulture) ?? string.Empty;

            bool isYearEndSubmitted = string.Equals(yearEndEmployeeStatus, "Submitted", StringComparison.OrdinalIgnoreCase);
            if (isYearEndSubmitted && yearEndEvaluationId > 0)
                return yearEndEvaluationId.ToString(CultureInfo.InvariantCulture);

            if (midEvaluationId > 0)
                return midEvaluationId.ToString(CultureInfo.InvariantCulture);
            if (yearEndEvaluationId > 0)
                return yearEndEvaluationId.ToString(CultureInfo.InvariantCulture);

            if (drv.DataView.Table.Columns.Contains("EvaluationID"))
            {
                long evaluationId;
                // TryParse sets evaluationId to 0 on failure, so an unparseable value falls
                // through to "0".
                long.TryParse(Convert.ToString(drv["EvaluationID"], CultureInfo.InvariantCulture), out evaluationId);
                if (evaluationId > 0)
                    return evaluationId.ToString(CultureInfo.InvariantCulture);
            }

            return "0";
        }
    }
}
