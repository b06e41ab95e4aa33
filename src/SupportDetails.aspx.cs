/*
 * Lists every support request in three tabs by status ("Requested", "In Progress" and "Resolved")
 * and lets staff move a request forward. The active tab is kept in hfActiveTab as "#Requests",
 * "#Underreview" or "#Resolved". SetData maps that value to a status, and BindRepeaterByTab loads
 * the matching rows from sp_GetSupportRequests, adds a CssClass column through StatusHelper and
 * binds that tab's repeater. Repeater commands call sp_UpdateSupportRequest to set "In Progress"
 * from the first tab and "Resolved" from the second.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;


namespace ElreDor
{
    public partial class SupportDetails : System.Web.UI.Page
    {
        protected global::System.Web.UI.HtmlControls.HtmlAnchor tabRequests;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor tabUnderreview;
        protected global::System.Web.UI.HtmlControls.HtmlAnchor tabResolved;
        protected global::System.Web.UI.WebControls.HiddenField hfActiveTab;
        protected global::System.Web.UI.WebControls.Repeater rptSupportRequests;
        protected global::System.Web.UI.WebControls.Repeater rptUnderreview;
        protected global::System.Web.UI.WebControls.Repeater rptResolved;
        #region Classes
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        TimeSheetClass timeSheetClass = new TimeSheetClass();

        #endregion Classes
        #region Connection String
        private string connectionString = DbConfig.GetConnectionString();
        #endregion Connection String
        /// <summary>
        /// The match is exact and case-sensitive, so "resolved" or null falls through to "status
        /// stat-default".
        /// </summary>
        public static class StatusHelper
        {
            public static string GetCssClass(string status)
            {
                switch (status)
                {
                    case "Requested":
                        return "status stat-warning";
                    case "Resolved":
                        return "status stat-success";
                    case "In Progress":
                        return "status stat-info";
                    default:
                        return "status stat-default";
                }
            }
        }
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // On first load the requested list is bound twice: here without CssClass, then
                // again by SetData with it, once the tab is set to "#Requests".
                LoadSupportRequests("Requested");
                hfActiveTab.Value = "#Requests";
                SetData();
            }
            else
            {
                string activeTab = hfActiveTab.Value;

                // The hidden field decides which anchor gets "active show", with an empty value
                // treated as the requests tab, so the open tab survives a postback.
                tabRequests.Attributes["class"] = (activeTab == "#Requests" || string.IsNullOrEmpty(activeTab)) ? "active show" : "";
                tabUnderreview.Attributes["class"] = (activeTab == "#Underreview") ? "active show" : "";
                tabResolved.Attributes["class"] = (activeTab == "#Resolved") ? "active show" : "";
                // postEventSourceID names the "__EVENTTARGET" form field; data is reloaded only
                // when the client posts back with the target "TabClick", and other postbacks keep
                // repeater rows from view state.
                string eventTarget = Request[postEventSourceID];
                string eventArg = Request[postEventArgumentID];

                if (eventTarget == "TabClick")
                {
                    SetData();
                }
            }

        }
        /// <summary>
        /// Always binds rptSupportRequests, whatever status is passed, and adds no CssClass column.
        /// </summary>
        private void LoadSupportRequests(string status)
        {

            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                SqlCommand cmd = new SqlCommand("sp_GetSupportRequests", conn);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Status", status);

                SqlDataAdapter da = new SqlDataAdapter(cmd);
                DataTable dt = new DataTable();
                da.Fill(dt);

                rptSupportRequests.DataSource = dt;
                rptSupportRequests.DataBind();
            }
        }

        private void SetData()
        {
            try
            {
                string Status = "";
                string tab = hfActiveTab.Value;
                // An unrecognised tab leaves Status empty, which BindRepeaterByTab treats as no
                // filter; its switch then binds no repeater.
                if (tab == "#Requests" || string.IsNullOrEmpty(tab))
                {
                    Status = "Requested";
                }
                else if (tab == "#Underreview")
                {
                    Status = "In Progress";
                }
                else if (tab == "#Resolved")
                {
                    Status = "Resolved";
                }

                BindRepeaterByTab(tab, Status);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        private void BindRepeaterByTab(string activeTab, string status = null)
        {
            try
            {
                DataTable dt = new DataTable();
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = new SqlCommand("sp_GetSupportRequests", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // With no status the @Status parameter is left out entirely, so the procedure
                    // runs with its own default for it.
                    if (!string.IsNullOrEmpty(status))
                    {
                        cmd.Parameters.AddWithValue("@Status", status);
                    }

                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    da.Fill(dt);
                }

                // Each row gets its badge class; for example, Status "In Progress" gives CssClass
                // "status stat-info". An empty result gets no extra column but is still bound, so
                // the repeater renders no rows.
                if (dt != null && dt.Rows.Count > 0)
                {
                    dt.Columns.Add("CssClass", typeof(string));
                    foreach (DataRow row in dt.Rows)
                    {
                        string rawStatus = row["Status"].ToString();
                        row["CssClass"] = StatusHelper.GetCssClass(rawStatus);
                    }
                }

                // Only the active tab's repeater is rebound; the other two keep whatever view
                // state holds.
                switch (activeTab)
                {
                    case "#Requests":
                        rptSupportRequests.DataSource = dt;
                        rptSupportRequests.DataBind();
                        break;
                    case "#Underreview":
                        rptUnderreview.DataSource = dt;
                        rptUnderreview.DataBind();
                        break;
                    case "#Resolved":
                        rptResolved.DataSource = dt;
                        rptResolved.DataBind();
                        break;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                string script = "toastr.error('" + message + "');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void lb_Review_Click(object sender, EventArgs e)
        {
        }

        protected void rptSupportRequests_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Review")
            {
                string connectionString = DbConfig.GetConnectionString();

                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = new SqlCommand("sp_UpdateSupportRequest", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    // The command argument is passed through as the request id.
                    cmd.Parameters.AddWithValue("@ID", e.CommandArgument);
                    cmd.Parameters.AddWithValue("@ActionBy", SessionState._User.UserId);
                    cmd.Parameters.AddWithValue("@Status", "In Progress");

                    conn.Open();
                    cmd.ExecuteNonQuery();

                    // Only the requested list is reloaded, through LoadSupportRequests, so the
                    // moved row leaves this tab, and the reloaded rows lack the CssClass column.
                    LoadSupportRequests("Requested");
                }
            }
        }
        protected void rptUnderreview_ItemCommand(object source, RepeaterCommandEventArgs e)
        {
            if (e.CommandName == "Resolved")
            {
                string connectionString = DbConfig.GetConnectionString();

                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    SqlCommand cmd = new SqlCommand("sp_UpdateSupportRequest", conn);
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@ID", e.CommandArgument);
                    cmd.Parameters.AddWithValue("@ActionBy", SessionState._User.UserId);
                    cmd.Parameters.AddWithValue("@Status", "Resolved");

                    conn.Open();
                    cmd.ExecuteNonQuery();

                    // Here the active tab is rebound through SetData, which adds the CssClass
                    // column.
                    SetData();
                }
            }
        }
    }
}
