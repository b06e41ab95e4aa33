/*
 * Shows a repeater of employees who have submitted goals, limited for most users to the employees
 * they manage. Page_Load sends anyone without a session user or role to the login page, shows the
 * page loader, and on the first request runs FirstPos and then BindRepeater. BindRepeater reads
 * the user list from the shared evaluation class and narrows it by ManagerId unless the session
 * role is Admin or HR. It then binds the list and hides the loader; failures are logged and
 * reported as a toast.
 */
using System;
using System.Web.Security;
using System.Web.Services;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;
using System.Data;
using Newtonsoft.Json;
using System.Web;
using System.Web.Script.Serialization;
using Newtonsoft.Json.Linq;
using static System.Collections.Specialized.BitVector32;
using static System.Net.Mime.MediaTypeNames;
using Newtonsoft.Json.Bson;
using static iTextSharp.text.pdf.AcroFields;
using System.Net.NetworkInformation;
using System.Net.Mail;

namespace ElreDor
{
    public partial class EmployeeEvaluationDetail : System.Web.UI.Page
    {
        #region Variable(s)
        FillControls _FillControls = new FillControls();
        EvaluationUserGoal _EvaluationClass = new EvaluationUserGoal();
        ErrorLog _ErrorLog = new ErrorLog();
        Common _CommonClass = new Common();
        UserClass _UserClass = new UserClass();
        private const string ContactsSessionKey = "Contacts";

        #endregion

        #region Private Events

        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role stops the page here; Redirect with true ends the
            // response, so nothing below runs.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }
            PageLoaderHelper.ShowPageLoader(this);
            // Data is bound only on the first request, not on postbacks.
            if (!IsPostBack)
            {
                FirstPos();
                BindRepeater();
            }
        }
        #endregion

        #region Methods
        private void BindRepeater()
        {
            try
            {
                // user list of who posted their evaluations
                DataSet ds = _EvaluationClass.GetUsersWhoSubmittedGoals();
                // Start from all users (DataTable[0] = user list)
                DataTable employees = (ds != null && ds.Tables.Count > 0) ? ds.Tables[0] : null;

                // If logged-in user is not Admin/HR, only show employees assigned to this user as Manager
                try
                {
                    string role = Convert.ToString(SessionState._User.role) ?? string.Empty;
                    // The comparison ignores case, so roles such as hr or ADMIN see the full list.
                    bool isAdminOrHr = role.Equals("Admin", StringComparison.OrdinalIgnoreCase) || role.Equals("HR", StringComparison.OrdinalIgnoreCase);
                    if (!isAdminOrHr)
                    {
                        int loggedInUserId = Convert.ToInt32(SessionState._User.UserId);
                        if (employees != null && employees.Columns.Contains("ManagerId"))
                        {
                            // For user 7 the filter is ManagerId = 7, which keeps only the rows
                            // whose manager is that user.
                            DataRow[] rows = employees.Select("ManagerId = " + loggedInUserId.ToString());
                            // CopyToDataTable throws on an empty array, so an empty clone with the
                            // same columns is bound instead.
                            employees = rows.Length > 0 ? rows.CopyToDataTable() : employees.Clone();
                        }
                        else if (employees != null)
                        {
                            // Without a ManagerId column no row can be matched, so users who are
                            // not Admin or HR get an empty table with the same schema.
                            employees = employees.Clone();
                        }
                    }
                }
                catch
                {
                    // on filtering errors show no employees
                    employees = employees != null ? employees.Clone() : null;
                }

                _FillControls.FillRepeater(Repeater1, employees);
               
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('Something went wrong');", true);
            }
        }

        private void FirstPos()
        {
            FillProjectLead();
        }


        private void FillProjectLead()
        {
            DataTable dt = _CommonClass.GetUsersDDL().Tables[0];
        }
        #endregion
    }
}
