/*
 * Lists firm users in a repeater and lets the page lock or unlock an account, or reset a user's
 * security access and send a login email. Page_Load runs before any button handler. It turns away
 * sessions without a role, and on postbacks it also rechecks page access. On first load it stores
 * the current user id in a hidden field and binds the list. Each handler reads its target from
 * hidden fields, calls UserClass, rebinds the repeater so it shows the new state, and reports
 * through a toastr message.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.FirmDirectory
{
    public partial class FirmDirectoryDetail : System.Web.UI.Page
    {
        FillControls _FillControls = new FillControls();
        ErrorLog _ErrorLog = new ErrorLog();
        UserClass _UserClass = new UserClass();
        protected void Page_Load(object sender, EventArgs e)
        {
            // The master page checks the page's role access on the first load only; a postback's lock or reset is checked here.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role)
                || (IsPostBack && !_UserClass.IsPageAccessible(Request.Url.AbsolutePath, SessionState._User.role)))
            {
                // Passing true ends the response here, so a rejected postback never reaches the
                // click handlers.
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // Show loader while page loads
            PageLoaderHelper.ShowPageLoader(this);

            // Binding happens only on first load; the handlers rebind after they change data.
            if (!IsPostBack)
            {
                hfUserId.Value = SessionState._User.UserId.ToString();
                BindRepeater();
            }
        }
        private void BindRepeater()
        {
            try
            {
                // Only the first table of the returned set is bound.
                DataSet ds = _UserClass.GetFirmUsers();
                _FillControls.FillRepeater(Repeater1, ds.Tables[0]);

                // Hide loader after data is bound
                PageLoaderHelper.HidePageLoader(this);
            }
            catch (Exception)
            {
                string errorMessage = "Something went wrong. Please try again.";
                // The message sits inside a single-quoted script string, so it must not contain an
                // apostrophe.
                string script = $"toastr.error('{errorMessage}');";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
            }
        }

        protected void btnToggleLock_Click(object sender, EventArgs e)
        {
            try
            {
                string userName = hfSelectedUser.Value;
                // Holds the target state: "True" locks and "False" unlocks, case-insensitively;
                // any other value, including empty, throws FormatException and lands in the catch.
                bool isLocked = Convert.ToBoolean(hfLockStatus.Value);

                _UserClass.ResetLoginFailureState(userName, isLocked);
                BindRepeater();

                GenericHelper.ShowToastrMessage(this,
                    isLocked ? "Account locked successfully." : "Account unlocked successfully.",
                    "success");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                GenericHelper.ShowToastrMessage(this,
                    "Something went wrong. Please try again.",
                    "error");
            }
        }

        protected void btnResetSecurityAccess_Click(object sender, EventArgs e)
        {
            try
            {
                long userId;
                // Parsing as long lets an id like "3000000000" be rejected with a message instead
                // of overflowing the int cast below; zero and negative ids are rejected too.
                if (!long.TryParse(hfResetUserId.Value, out userId) || userId <= 0 || userId > int.MaxValue)
                {
                    GenericHelper.ShowToastrMessage(this, "Invalid user id.", "error");
                    return;
                }

                DataSet dsUser = _UserClass.GetFirmUsersById((int)userId);
                if (dsUser == null || dsUser.Tables.Count == 0 || dsUser.Tables[0].Rows.Count == 0)
                {
                    GenericHelper.ShowToastrMessage(this, "User not found.", "error");
                    return;
                }

                DataRow row = dsUser.Tables[0].Rows[0];
                // Convert.ToString turns a DBNull email into an empty string, which falls through
                // to the user-name fallback.
                string toEmail = (Convert.ToString(row["Email_Id"]) ?? string.Empty).Trim();
                if (string.IsNullOrWhiteSpace(toEmail))
                {
                    toEmail = (Convert.ToString(row["User_Name"]) ?? string.Empty).Trim();
                }

                if (string.IsNullOrWhiteSpace(toEmail))
                {
                    GenericHelper.ShowToastrMessage(this, "User email or username is missing.", "error");
                    return;
                }

                // The result must have a UserExists column whose first-row value is true; a
                // missing column, a null value or false all count as not existing, and then no
                // email is sent.
                DataTable dtReset = _UserClass.ResetUserSecurityStateForSecureLogin(userId);
                if (dtReset == null || dtReset.Rows.Count == 0 || !dtReset.Columns.Contains("UserExists") || dtReset.Rows[0]["UserExists"] == DBNull.Value || !Convert.ToBoolean(dtReset.Rows[0]["UserExists"]))
                {
                    GenericHelper.ShowToastrMessage(this, "User does not exist.", "error");
                    return;
                }

                // Read from the row again because toEmail may hold the email column instead of the
                // name.
                string username = (Convert.ToString(row["User_Name"]) ?? string.Empty).Trim();
                _UserClass.SendSecureLoginEmail(username, toEmail, rememberMe: false);

                // Rebinding makes the list show the reset state.
                BindRepeater();
                GenericHelper.ShowToastrMessage(this, "User security access reset and login email sent successfully.", "success");
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                GenericHelper.ShowToastrMessage(this, "Something went wrong. Please try again.", "error");
            }
        }

    }
}
