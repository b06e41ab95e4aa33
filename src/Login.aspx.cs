/*
 * Runs the sign-in page. On first load it picks the login or reset panel from the query string and
 * tries an automatic sign-in from a remember-me cookie. Postbacks from the login and
 * forgot-password buttons verify the Turnstile CAPTCHA, check the account and then redirect.
 * Failed logins go through a per-day counter that locks the account at the third failure and
 * emails admins. Valid credentials don't fill the session user here; they trigger a secure-login
 * email and a redirect to a notification page, while the cookie path builds the session user
 * directly and goes to the dashboard.
 */
using ElreDor.Classes;
using System;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public partial class Login : System.Web.UI.Page
    {
        /// <summary>
        /// Helper instances are created with each page object, so every request gets its own set;
        /// all database calls in this page go through _UserClass.
        /// </summary>
        private FillControls _FillControls = new FillControls();
        private UserClass _UserClass = new UserClass();
        private ErrorLog _ErrorLog = new ErrorLog();
        private Common _CommonClass = new Common();
        private SendMail _SendMail = new SendMail();

        // Cloudflare Turnstile verification
        private readonly CloudflareTurnstileService _turnstileService = new CloudflareTurnstileService();

        // Returns whether Turnstile is currently enabled via Web.config
        private bool TurnstileEnabled => Convert.ToBoolean(ConfigurationManager.AppSettings["CloudflareTurnstileEnabled"] ?? "true");


        // Connection string to your database
        private static string connectionString = DbConfig.GetConnectionString();
        /// <summary>
        /// Runs on every request, including postbacks, so the Turnstile bypass script below is
        /// re-registered after each round trip.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // ── Turnstile OFF: bypass CAPTCHA and auto-fill tokens on first load ──
            if (!TurnstileEnabled)
            {
                // Hides both CAPTCHA containers and writes a placeholder into both hidden token
                // fields; ClientID is used because ASP.NET may render the controls under different
                // element ids.
                string bypassScript = @"window.turnstileBypass=true;
                    document.getElementById('captchaDivLogin').style.display='none';
                    document.getElementById('captchaDivReset').style.display='none';
                    var hf1=document.getElementById('" + hfLoginCaptchaToken.ClientID + @"');
                    var hf2=document.getElementById('" + hfResetCaptchaToken.ClientID + @"');
                    if(hf1) hf1.value='bypass';
                    if(hf2) hf2.value='bypass';";
                // The fixed key "BypassTurnstile" makes the script register once per request even
                // if this line ran twice.
                ScriptManager.RegisterStartupScript(this, GetType(), "BypassTurnstile", bypassScript, true);
            }

            // Mode selection and auto-login happen only on the first GET; on postbacks panel
            // visibility comes back from view state.
            if (!IsPostBack)
            {
                string mode = Request.QueryString["mode"];

                // The comparison ignores case, so ?mode=RESET also shows the reset panel; any
                // other value, or none, shows the login panel.
                if (!string.IsNullOrEmpty(mode) && mode.Equals("reset", StringComparison.OrdinalIgnoreCase))
                {
                    // Storing the mode in a hidden field lets it travel with the form on later
                    // postbacks.
                    hfLoginMode.Value = "reset";
                    pnlLogin.Visible = false;
                    pnlResetPassword.Visible = true;
                }
                else
                {
                    hfLoginMode.Value = "login";

                    // Check if Remember Me cookie exists
                    var cookie = Request.Cookies["BribeTro_Remember"];
                    // A present cookie only attempts auto-login; every failure inside returns
                    // silently and the normal login form is shown.
                    if (cookie != null)
                    {
                        AutoLoginFromCookie(cookie.Value);
                    }
                }
            }
        }

        // AutoLogin from remember-me token
        private void AutoLoginFromCookie(string token)
        {
            // The raw cookie value is used as the lookup key for the stored remember-me token.
            DataTable tokenData = _UserClass.GetRememberMeToken(token);
            // An unknown token ends auto-login without touching the cookie.
            if (tokenData.Rows.Count == 0) return;

            // The stored ExpiryTime is compared with UtcNow, so it must be stored in UTC; once
            // past it, the visitor has to sign in normally.
            if (DateTime.UtcNow > Convert.ToDateTime(tokenData.Rows[0]["ExpiryTime"])) return;

            string username = tokenData.Rows[0]["Username"].ToString();
            // User details are loaded by username alone, because the token row stands in for the
            // password here.
            var detailsDt = _UserClass.LogSecureUser(username);

            if (detailsDt.Rows.Count == 0) return;

            // Populate Session object        
            if (detailsDt.Rows.Count > 0 && Convert.ToBoolean(detailsDt.Rows[0]["RetParam"]))
            {
                // Dates are formatted as MM/dd/yyyy and database nulls become empty strings.
                // HasSecurityAnswer and HasSalt fall back to false when their column is absent or
                // null. HasSalt is read from the column "HasHasPassword".
                SessionState._User = new Classes.User
                {
                    UserId = Convert.ToInt64(detailsDt.Rows[0]["UserId"]),
                    UserName = Convert.ToString(detailsDt.Rows[0]["UserName"]),
                    Email = Convert.ToString(detailsDt.Rows[0]["Email"]),
                    role = Convert.ToString(detailsDt.Rows[0]["role"]),
                    Position = Convert.ToString(detailsDt.Rows[0]["JobTitle"]),
                    ManagerId = Convert.ToString(detailsDt.Rows[0]["ManagerId"]),
                    Manager = Convert.ToString(detailsDt.Rows[0]["Manager"]),
                    Preferred_name = Convert.ToString(detailsDt.Rows[0]["Preferred_name"]),
                    HiringDate = detailsDt.Rows[0]["HiringDate"] != DBNull.Value ? Convert.ToDateTime(detailsDt.Rows[0]["HiringDate"].ToString()).ToString("MM/dd/yyyy") : string.Empty,
                    lastPromotionDate = detailsDt.Rows[0]["lastPromotionDate"] != DBNull.Value
                        ? Convert.ToDateTime(detailsDt.Rows[0]["lastPromotionDate"].ToString()).ToString("MM/dd/yyyy")
                        : string.Empty,
                    Location = Convert.ToString(detailsDt.Rows[0]["Location"]),
                    Exception = Convert.ToBoolean(detailsDt.Rows[0]["Exception"]),
                    HasSecurityAnswer = detailsDt.Columns.Contains("HasSecurityAnswer")
                        && detailsDt.Rows[0]["HasSecurityAnswer"] != DBNull.Value
                        ? Convert.ToBoolean(detailsDt.Rows[0]["HasSecurityAnswer"])
                        : false,
                    HasSalt = detailsDt.Columns.Contains("HasHasPassword")
                        && detailsDt.Rows[0]["HasHasPassword"] != DBNull.Value
                        ? Convert.ToBoolean(detailsDt.Rows[0]["HasHasPassword"])
                        : false

                };
            }
            else
            {
                // When RetParam is false, no session user is built and the visitor stays on the
                // login page.
                return;
            }
            // The plain Session["UserName"] entry mirrors the session user's name for code that
            // reads the session directly.
            Session["UserName"] = SessionState._User.UserName;

            #region Set Availability to "Available" when Autologin

            // Marking the user available happens only on this cookie path; btnLogin_Click does not
            // do it.
            EmployeeAvailabilityClass _cls_Availability = new EmployeeAvailabilityClass();

            // Check if record already exists for today
            bool recordExists = _cls_Availability.CheckIfAvailable(SessionState._User.UserId, DateTime.Now.Date);

            // If no record exists, save new "Available" status
            if (!recordExists)
            {
                // The preceding check for today's date means at most one "Available" record is
                // written per day, however often the cookie logs in.
                _cls_Availability.SaveAvailability(SessionState._User.UserId, "Available", "", "");
            }

            #endregion

            // An Admin is demoted to Manager for this session, and Session["OriginalRole"] keeps
            // the real role. Both branches go to the same dashboard. Redirect(url, false) does not
            // abort the thread, and nothing follows it in this method.
            if (SessionState._User.role == "Admin")
            {
                // keep the real role for switching back
                Session["OriginalRole"] = "Admin";

                // downgrade role for this session
                SessionState._User.role = "Manager";

                // Manager/Admin always lands on Dashboard
                Response.Redirect("~/Dashboard/UserDashboard.aspx", false);
            }
            else
            {
                // Normal Employee → Dashboard
                Response.Redirect("~/Dashboard/UserDashboard.aspx", false);
            }


        }
        /// <summary>
        /// The order is Turnstile check, lock check, identifier check, password-required check,
        /// authentication, failed-attempt handling, role gate and then secure-link email. A lock or
        /// unknown identifier stops the flow before any password is checked.
        /// </summary>
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            try
            {
                // ── Verify Turnstile token before any early-return ───────────────
                if (TurnstileEnabled)
                {
                    // With Turnstile disabled this block is skipped, so the placeholder values in
                    // the hidden fields are never verified.
                    string submittedToken = Request.Form["cf-turnstile-response"];
                    var verifyResult = _turnstileService.Verify(submittedToken, GetClientIp());
                    if (!verifyResult.IsValid)
                    {
                        GenericHelper.ShowToastrMessage(this, verifyResult.ErrorMessage ?? "Please complete the CAPTCHA verification.", "error");
                        // Turnstile tokens are single-use, so the widget is reset after a failed
                        // check, letting the visitor solve it again before retrying.
                        ResetTurnstile();
                        return;
                    }
                }

                // ---- credentials ----
                string userNameOrEmail = txtUsername.Text.Trim();
                // The password is trimmed like the username, so leading and trailing spaces are
                // never part of what LoginMe receives.
                string password = txtPassword.Text.Trim();
                bool rememberMe = chkRememberMe.Checked; // Check "Remember Me" status

                // ---- lock state from DB ----
                UserLoginLockInfo lockInfo = GetUserLoginLockInfo(userNameOrEmail);

                // ---- LOCKED: block regardless of password ----
                if (lockInfo.Exists && lockInfo.IsLocked)
                {
                    // A locked account is rejected even if the password is correct, and no attempt
                    // is counted.
                    GenericHelper.ShowToastrMessage(this, "Your account is locked. Please contact the administrator.", "error");
                    return;
                }

                // ---- duplicate username/email check ----
                var dt = _UserClass.UserEmailcheck(userNameOrEmail);
                // A row with IsUser of 0 is treated as an unknown identifier. This returns before
                // HandleFailedLogin, so unknown identifiers never add to a lock counter.
                if (dt.Rows.Count > 0 && Convert.ToInt16(dt.Rows[0]["IsUser"]) == 0)
                {
                    string msg1 = "The email you entered is incorrect." + "Please try again.";
                    GenericHelper.ShowToastrMessage(this, msg1, "error");
                    txtUsername.Text = "";
                    return;
                }

                // ---- password-required check ----
                var userRow = _UserClass.CheckUserLastLoginStatus(userNameOrEmail);
                // PasswordRequired arrives as text and is parsed by Convert.ToBoolean. If it is
                // true and the password is empty, the password field is revealed and the method
                // returns without authenticating.
                if (userRow.Rows.Count > 0 && Convert.ToBoolean(userRow.Rows[0]["PasswordRequired"].ToString()) && password == "")
                {
                    div_pwd.Visible = true;
                    return;
                }

                // ---- authenticate ----
                var detailsDt = _UserClass.LoginMe(userNameOrEmail, password);



                // ---- FAILED AUTH: wrong password ----
                if (detailsDt != null && detailsDt.Rows.Count > 0)
                {
                    // The null-conditional guards against a null cell; a DBNull converts to an
                    // empty string.
                    string retMessage = detailsDt.Rows[0]["RetMessage"]?.ToString();

                    // Only this exact message counts as a failed attempt; any other message
                    // continues to the role and RetParam checks below.
                    if (retMessage == "Invalid username or password")
                    {
                        // Handle the counter, lock if ≥ 3, and send email
                        bool isNowLocked = HandleFailedLogin(userNameOrEmail, lockInfo);

                        // When the account has just been locked, HandleFailedLogin has already
                        // shown the lock message, so the generic credential error is shown only
                        // below the threshold.
                        if (!isNowLocked)
                        {
                            // Under the lock threshold — show standard credential error
                            string msg2 = "The email you entered is incorrect." + "Please try again.";
                            GenericHelper.ShowToastrMessage(this, msg2, "error");
                        }
                        txtUsername.Text = "";
                        return;
                    }
                }

                // ---------------------------------------------------------------------------------------
                // SUCCESS PATH
                // ---------------------------------------------------------------------------------------

                // ---- Role gate ----
                if (detailsDt.Rows.Count > 0)
                {
                    // The role gate runs on whatever row LoginMe returned, before RetParam is
                    // examined.
                    string role = detailsDt.Rows[0]["role"].ToString();
                    if (string.IsNullOrEmpty(role))
                    {
                        // The counter is reset here because the credentials got past the
                        // invalid-password check, even though sign-in is refused.
                        ResetFailedLoginState(userNameOrEmail);

                        string msg = "Your registration is in process. The admin will assign you a role or grant permissions. " +
                                     "Once approved, we will notify you. Thank you for your patience.";
                        GenericHelper.ShowToastrMessage(this, msg, "error");
                        return;
                    }
                    if (role.Equals("Removed", StringComparison.OrdinalIgnoreCase))
                    {
                        // As with pending registration, a removed account clears its failure count
                        // before being refused.
                        ResetFailedLoginState(userNameOrEmail);

                        string msg = "Your account has been removed. Please contact the administrator for further assistance.";
                        GenericHelper.ShowToastrMessage(this, msg, "error");
                        // This branch also resets the Turnstile widget, so the visitor can retry
                        // without reloading.
                        ScriptManager.RegisterStartupScript(this, GetType(), "ResetCaptcha",
                            @"if(typeof turnstile !== 'undefined'){ turnstile.reset(); }", true);
                        return;
                    }
                }


                // Reaching here with RetParam true means the credentials were accepted; with
                // RetParam false the method ends with no message.
                if (detailsDt.Rows.Count > 0 && Convert.ToBoolean(detailsDt.Rows[0]["RetParam"]))
                {
                    // Credentials valid — reset the failed-login counter.
                    ResetFailedLoginState(userNameOrEmail);

                    string Username = Convert.ToString(detailsDt.Rows[0]["UserName"]);

                    // ALWAYS ask for email 2FA
                    _UserClass.SendSecureLoginEmail(Username, Convert.ToString(detailsDt.Rows[0]["Email"]), rememberMe);
                    // The session id is regenerated after the secure-login email is queued and
                    // before the redirect, so the next request runs under a new session id.
                    GenericHelper.RegenerateSessionId();

                    // redirect to "check your email" page
                    Response.Redirect("/SecureLinkNotification.aspx", false);
                    // After Redirect(url, false), CompleteRequest skips the rest of the pipeline;
                    // rendering of the page still runs.
                    this.Context.ApplicationInstance.CompleteRequest();
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception, including database conversion errors, is logged and only a
                // generic message reaches the visitor.
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                GenericHelper.ShowToastrMessage(this, msg, "error");
            }
        }

        // ────────────────────────────────────────────────────────────────
        // Lock-state helpers
        // ────────────────────────────────────────────────────────────────

        /// <summary>
        /// Plain container for the login state of the user found by the
        /// identifier the visitor typed (email or username).
        /// </summary>
        private sealed class UserLoginLockInfo
        {
            public bool Exists { get; set; }
            public long UserId { get; set; }
            public bool IsLocked { get; set; }
            public int FailedCount { get; set; }
            /// <summary>
            /// Null when the user has no recorded failure; HandleFailedLogin then starts counting
            /// at 1.
            /// </summary>
            public DateTime? FailedOnDate { get; set; }
        }

        /// <summary>
        /// Reads the lock state for the identifier; a null/empty result returns
        /// Exists=false so the caller falls through to normal flow.
        /// </summary>
        private UserLoginLockInfo GetUserLoginLockInfo(string userNameOrEmail)
        {
            // Only the first returned row is read; further rows are ignored.
            DataTable dt = _UserClass.GetUserLoginLockInfo(userNameOrEmail);

            // A null or empty result gives Exists=false, which makes HandleFailedLogin a no-op and
            // skips the lock check.
            if (dt == null || dt.Rows.Count == 0)
                return new UserLoginLockInfo { Exists = false };

            DataRow row = dt.Rows[0];
            return new UserLoginLockInfo
            {
                Exists = true,
                UserId = Convert.ToInt64(row["user_id"]),
                IsLocked = Convert.ToBoolean(row["AccountLocked"]),
                FailedCount = Convert.ToInt32(row["LoginFailedCount"]),
                FailedOnDate = row["LoginFailedOnDate"] == DBNull.Value
                    ? (DateTime?)null
                    : Convert.ToDateTime(row["LoginFailedOnDate"])
            };
        }

        /// <summary>
        /// Increments the day-scoped counter, locks at the 3rd attempt,
        /// and emails admins on the lock transition.
        /// </summary>
        private bool HandleFailedLogin(string userNameOrEmail, UserLoginLockInfo lockInfo)
        {
            // Identifiers with no lock record never build up a count.
            if (!lockInfo.Exists)
                return false;

            // DateTime.Today uses the server's local date, so the daily reset follows server
            // midnight.
            DateTime today = DateTime.Today;

            // A failure on a new calendar day restarts the ladder; same day increments.
            int newCount = (lockInfo.FailedOnDate.HasValue &&
                            lockInfo.FailedOnDate.Value.Date == today)
                ? lockInfo.FailedCount + 1
                : 1;

            // Example: a stored count of 2 dated today becomes 3 and locks; a stored count of 2
            // dated yesterday becomes 1 and does not lock.
            bool lockNow = newCount >= 3;

            // Persist count (and lock flag at the 3rd attempt).
            _UserClass.FailedLoginAttempt(lockInfo.UserId, newCount, lockNow);

            if (lockNow)
            {
                // Notify the user and all admins that the account is now locked.
                GenericHelper.ShowToastrMessage(this,
                    "Your account has been locked after 3 failed login attempts. Please contact the administrator.",
                    "error");

                try
                {
                    // Admin addresses are looked up only when a lock actually occurs.
                    var adminEmails = _UserClass.GetAdminEmails();
                    // The count passed here is the new count, so the email reports the attempt
                    // that caused the lock.
                    _SendMail.SendAccountLockedNotification(
                        userNameOrEmail, newCount, adminEmails,
                        Server.MapPath("~/Template/"));
                }
                catch (Exception eEmail)
                {
                    // Never let a mail failure hide the lock state from the user.
                    _ErrorLog.InsertErrorlog(eEmail);
                }
            }

            // The caller uses this to decide whether the generic credential error is still needed.
            return lockNow;
        }

        /// <summary>
        /// Resets the failed-login state for the user.
        /// </summary>
        private void ResetFailedLoginState(string userNameOrEmail)
        {
            // Called on every refusal that follows a valid-password result, and on success.
            _UserClass.ResetLoginFailureState(userNameOrEmail);
        }

        private void ResetTurnstile()
        {
            // The typeof guard keeps the script from failing when the Turnstile library has not
            // loaded.
            ScriptManager.RegisterStartupScript(this, GetType(), "resetTurnstile",
                @"if(typeof turnstile !== 'undefined'){ turnstile.reset(); }", true);
        }

        /// <summary>
        /// Retrieves the real client IP — respects Cloudflare's CF-Connecting-IP header
        /// so server-side verification uses the originating IP, not Cloudflare's edge IP.
        /// </summary>
        private string GetClientIp()
        {
            // CF-Connecting-IP may be absent when requests don't pass through Cloudflare.
            string clientIp = Request.Headers["CF-Connecting-IP"];
            if (!string.IsNullOrWhiteSpace(clientIp))
                return clientIp.Split(',')[0].Trim();
            // Without the header, the direct connection address is used.
            return Request.UserHostAddress;
        }

        /// <summary>
        /// Follows the same Turnstile and identifier checks as btnLogin_Click, then hands off to
        /// ResetPassword.aspx instead of signing in. Failed attempts are not counted on this path.
        /// </summary>
        protected void changeforgetPass_Click(object sender, EventArgs e)
        {
            try
            {
                // Verify Turnstile — same pattern as btnLogin_Click
                if (TurnstileEnabled)
                {
                    string submittedToken = Request.Form["cf-turnstile-response"];
                    var verifyResult = _turnstileService.Verify(submittedToken, GetClientIp());
                    if (!verifyResult.IsValid)
                    {
                        GenericHelper.ShowToastrMessage(this, verifyResult.ErrorMessage ?? "Please complete the CAPTCHA verification.", "error");
                        ResetTurnstile();
                        return;
                    }
                }

                // Read from the correct textbox depending on which panel is visible
                string userNameOrEmail = pnlResetPassword.Visible ? txtResetEmail.Text.Trim() : txtUsername.Text.Trim();
                // New username/email validation
                var dt = _UserClass.UserEmailcheck(userNameOrEmail);
                // The textbox that gets cleared matches the one the identifier was read from.
                if (dt.Rows.Count > 0 && Convert.ToInt16(dt.Rows[0]["IsUser"]) == 0)
                {
                    GenericHelper.ShowToastrMessage(this, "The email you entered is incorrect." + "Please try again.", "error");
                    if (pnlResetPassword.Visible) txtResetEmail.Text = "";
                    else txtUsername.Text = "";
                    return;
                }

                // With an empty password, RetParam true is taken as confirmation that the
                // identifier belongs to a resettable account.
                var detailsDt = _UserClass.LoginMe(userNameOrEmail, "");

                if (detailsDt.Rows.Count > 0 && Convert.ToBoolean(detailsDt.Rows[0]["RetParam"]))
                {
                    // Email is valid — store in session and go straight to OTP page
                    Session["ResetEmail"] = userNameOrEmail;
                    // Session["ResetEmail"] is set just before this redirect, and the verify mode
                    // of ResetPassword.aspx relies on it.
                    Response.Redirect("~/ResetPassword.aspx?mode=verify", false);
                    this.Context.ApplicationInstance.CompleteRequest();
                    return;
                }
                else
                {
                    // The same wording as the unknown-identifier message, so both refusals look
                    // alike to the visitor.
                    GenericHelper.ShowToastrMessage(this, "The email you entered is incorrect." + "Please try again.", "error");
                    return;
                }
            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string msg = "Something went wrong. Please try again.";
                GenericHelper.ShowToastrMessage(this, msg, "error");
            }
        }
    }
}
