/*
 * Creates or edits a firm-directory employee record. On the first load it fills the job-title and
 * location drop-downs from Common lookups, then loads the employee named by the User_Id query
 * value and preselects the items whose text matches the stored title and location. Saving reads
 * the same query value, which is null when absent, and passes the form's text values to
 * InsertOrUpdateEmployee. It then registers a script that shows a toast and returns to the list
 * page after two seconds. Errors are logged and shown as a generic toast.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor.FirmDirectory
{
    public partial class UserEntry : System.Web.UI.Page
    {
        /// <summary>
        /// Helper that binds the lookup tables into the job-title and location drop-downs.
        /// </summary>
        FillControls _FillControls = new FillControls();
        private ErrorLog _ErrorLog = new ErrorLog();
        private UserClass _UserClass = new UserClass();
        private Common _CommonClass = new Common();
        protected void Page_Load(object sender, EventArgs e)
        {
            // A missing user or an empty role sends the request to the login page before any data
            // is loaded.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            try
            {
                // This runs only on the first request. On postback, view state keeps the lists and
                // the user's edits, and reloading here would overwrite those edits before
                // btnSave_Click reads them.
                if (!IsPostBack)
                {
                    // Order matters: both lists must hold their items before GetFirmUsers selects
                    // entries by text.
                    FirstPos();
                    GetFirmUsers();
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);

                string errorScript = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(
                       this,
                       this.GetType(),
                       "showErrorMessage",
                       errorScript,
                       true
                   );
            }
        }
        private void FirstPos()
        { 
            FillPosition();
            FillLocation();
        }
        private void FillLocation()
        {
            DataTable dt = _CommonClass.GetLocation().Tables[0];
            _FillControls.FillDropDownList(ddlLocation, dt, "Name", "Id", "Select", "0", "0");

        }

        private void FillCountry()
        {
            DataTable dt = _CommonClass.GetCountry().Tables[0];
        }
        private void FillPosition()
        {
            DataTable dt = _CommonClass.GetPosition().Tables[0];
            _FillControls.FillDropDownList(ddlJobTitle, dt, "Name", "Id", "Select", "0", "0");

        }
        private void GetFirmUsers()
        {

            // Convert.ToInt32 turns a missing value into 0, so the page queries id 0. Non-numeric
            // text throws, and the catch in Page_Load handles it.
            int id = Convert.ToInt32(Request.QueryString["User_Id"]);
            DataSet ds = _UserClass.GetEmployeeDetailById(id);
            // When no row comes back, every field keeps its empty default.
            if (ds != null && ds.Tables[0].Rows.Count > 0)
            {
                DataRow dr = ds.Tables[0].Rows[0];
                txtFullName.Text = dr["Name"].ToString();
                txtEmail.Text = dr["Email_Id"].ToString();
                txtBusinessContact.Text = dr["ZoomNumber"].ToString();
                // The start date goes through a string round trip and comes out as a two-digit
                // month, a two-digit day and a four-digit year. A null start date leaves the box
                // empty.
                txtFullTimeHireDate.Text = dr["StartDate"] != DBNull.Value
                 ? Convert.ToDateTime(dr["StartDate"].ToString()).ToString("MM/dd/yyyy")
                 : string.Empty;
                string locationText = dr["Location"].ToString();
                if (!string.IsNullOrEmpty(locationText))
                {
                    // Matching is by exact display text. If the stored location is not in the
                    // list, the drop-down keeps its default selection.
                    ListItem li = ddlLocation.Items.FindByText(locationText);
                    if (li != null)
                    {
                        // ClearSelection comes first because a DropDownList throws when more than
                        // one item is marked selected.
                        ddlLocation.ClearSelection();
                        li.Selected = true;
                    }
                }

                string jobTitleText = dr["Title"].ToString();
                if (!string.IsNullOrEmpty(jobTitleText))
                {
                    ListItem li = ddlJobTitle.Items.FindByText(jobTitleText);
                    if (li != null)
                    {
                        ddlJobTitle.ClearSelection();
                        li.Selected = true;
                    }
                }

            }

        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // Stays null when User_Id is absent or empty, and that null is what reaches
                // InsertOrUpdateEmployee.
                int? userid = null;

                if (!string.IsNullOrEmpty(Request.QueryString["User_Id"]))
                {
                    userid = Convert.ToInt32(Request.QueryString["User_Id"]);
                }
 
                // The display text of each selected item is saved, not its value, which matches
                // how GetFirmUsers finds items by text on the next load.
                string jobTitle = ddlJobTitle.SelectedItem.Text;
                string businessContact = txtBusinessContact.Text;
                string location = ddlLocation.SelectedItem.Text;
                string Name = txtFullName.Text;
                string Email = txtEmail.Text;
                // The hire date is passed as raw text, in whatever format the box holds.
                string HireDate = txtFullTimeHireDate.Text;
                UserClass userclass = new UserClass();
                userclass.InsertOrUpdateEmployee(userid, Name, jobTitle, businessContact, location, Email, HireDate);

                string successMessage = "User saved successfully.";
                // The return to the list page happens in the browser after a two-second delay, so
                // the success toast is visible first.
                string successmse = @"
            hidePageLoader(); 
            toastr.success('" + successMessage + @"');
            setTimeout(function() {
                window.location.href = '/FirmDirectory/UserEntryDetail.aspx ';
            }, 2000);";

                ScriptManager.RegisterStartupScript(
           this,
           this.GetType(),
           "showSuccessMessage",
           successmse,
           true
       );

            }
            catch (Exception ex)
            {
                // The exception is logged before the generic toast, so the details are kept even
                // though the user sees none.
                _ErrorLog.InsertErrorlog(ex);

                string errorScript = "toastr.error('" + "Something went wrong. Please try again." + "');";
                ScriptManager.RegisterStartupScript(
                       this,
                       this.GetType(),
                       "showErrorMessage",
                       errorScript,
                       true
                   );
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // The relative URL resolves against the current folder, so it reaches the
            // UserEntryDetail page beside this one.
            Response.Redirect("UserEntryDetail.aspx");
        }
    }
}
