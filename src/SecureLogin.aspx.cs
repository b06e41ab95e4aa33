/*
 * Logs a user in from an emailed link. Page_Load reads the token from the query string. A token
 * carrying the "?Reset" marker goes through ValidateTokenPassword, which puts the email and name
 * in session and sends the user to ResetPassword.aspx. Any other token goes through ValidateToken,
 * which builds the session user, records availability, may issue a remember-me cookie and
 * redirects to the dashboard. Both paths reject a token that is unknown, already used or past its
 * UTC expiry, mark it used, then require LogSecureUser to return RetParam true.
 */
using ElreDor.Classes;
using System;
using System.Data;
using System.Linq;
using System.Net.Mail;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ElreDor
{
    #region SecureLogin
    /// <summary>
    /// Secure Login
    /// </summary>
    public partial class SecureLogin : System.Web.UI.Page
    {
        #region protected variables
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.HiddenField hfFingerprint;

        #endregion protected variables

        #region Classes
        UserClass _UserClass = new UserClass();
        ErrorLog _ErrorLog = new ErrorLog();

        #endregion Classes

        #region Page Load

        #region Page_Load
        protected void Page_Load(object sender, EventArgs e)
        {
            // The query value is HTML-decoded before any check; a missing or empty parameter ends
            // processing with a plain-text message written into the response.
            string token = HttpUtility.HtmlDecode(Request.QueryString["token"]);

            if (string.IsNullOrEmpty(token))
            {
                Response.Write("Invalid token.");
                return;
            }

            // The marker travels inside the token value itself: for "?token=abc?Reset" the query
            // value is "abc?Reset", so the reset path is taken.
            if (token.Contains("?Reset"))
            {
                ValidateTokenPassword(token);
            }

            else
            {
                ValidateToken(token);
            }

        }
        #endregion Page_Load

        #endregion Page Load

        #region Direct Login by Email Link
        #region ValidateTokenPassword
        private void ValidateTokenPassword(string token)
        {
            try
            {

                string email = "";

                // Every occurrence of the marker is removed and the rest decoded again, so
                // "abc?Reset" is looked up as "abc".
                string tokens = HttpUtility.HtmlDecode(token.Replace("?Reset", ""));
                DataTable tokenData = _UserClass.GetResetTokenDetails(tokens);


                // No matching row means the token is not known to the store.
                if (tokenData.Rows.Count == 0)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('" + ("Invalid or expired token.") + "');", true);
                    return;
                }


                string username = tokenData.Rows[0]["Username"].ToString();
                // The expiry is compared with DateTime.UtcNow below, so the stored value is
                // treated as UTC; a DBNull here makes Convert throw, and the catch reports a
                // generic error.
                DateTime expiry = Convert.ToDateTime(tokenData.Rows[0]["ExpiryTime"]);
                bool isUsed = Convert.ToBoolean(tokenData.Rows[0]["IsUsed"]);

                // The used check runs before the expiry check, so a token that is both used and
                // expired reports "already used".
                if (isUsed)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('" + ("This link has already been used.") + "');", true);
                    return;
                }

                if (DateTime.UtcNow > expiry)
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", "toastr.error('" + ("This link has expired.") + "');", true);
                    return;
                }
                // The token is marked used before the user lookup, so a second click hits the
                // already-used branch even when LogSecureUser fails below.
                _UserClass.MarkTokenUsed(tokens);
                DataTable dt = _UserClass.LogSecureUser(username);

                // The first row must carry RetParam true; an empty result or a false flag is
                // reported to the user as an invalid token.
                if (dt.Rows.Count > 0 && Convert.ToBoolean(dt.Rows[0]["RetParam"]))
                {
                    email = Convert.ToString(dt.Rows[0]["Email"]);
                    // The name from the login result replaces the one read from the token row.
                    username = Convert.ToString(dt.Rows[0]["UserName"]);
                }
                else
                {
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", " toastr.error('Invalid or expired token.');", true);
                    return;
                }


                // Only these two session values are set on this path; no SessionState._User is
                // created here.
                Session["email"] = email;
                Session["UserFName"] = username;

                // Passing false and then calling CompleteRequest ends the request without the
                // ThreadAbortException that Redirect(url) alone raises, so the redirect never
                // lands in the catch block.
                Response.Redirect("~/ResetPassword.aspx", false);

                HttpContext.Current.ApplicationInstance.CompleteRequest();

            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                GenericHelper.ShowToastrMessage(this, "Something went wrong. Please try again.", "error");
            }


        }
        #endregion ValidateTokenPassword

        #region ValidateToken
        private void ValidateToken(string token)
        {
            try
            {
                string clientIp = GenericHelper.GetClientIpAddress();
                string userAgent = HttpContext.Current.Request.UserAgent;
                string fingerprint = clientIp + "|" + ElreDor.Classes.GenericHelper.GetIPAddress() + "|" + userAgent;

                // The decoded token is looked up as it is, with no marker stripping, unlike the
                // reset path.
                DataTable tokenData = _UserClass.GetSecureTokenDetails(HttpUtility.HtmlDecode(token));
                if (tokenData.Rows.Count > 0)
                {
                    string username = tokenData.Rows[0]["Username"].ToString();
                    DateTime expiry = Convert.ToDateTime(tokenData.Rows[0]["ExpiryTime"]);
                    bool isUsed = Convert.ToBoolean(tokenData.Rows[0]["IsUsed"]);
                    // RememberMe comes from the token row, so the choice stored with the link
                    // decides whether a cookie is issued.
                    bool rememberMe = Convert.ToBoolean(tokenData.Rows[0]["RememberMe"]);
                    if (isUsed)
                    {
                        string message = "This link has already been used.";
                        string script = " toastr.error('" + message + "');";

                        ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                        return;
                    }

                    if (DateTime.UtcNow > expiry)
                    {
                        string message = "This link has expired.";
                        string script = " toastr.error('" + message + "');";
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);

                        return;
                    }
                    // As on the reset path, the token is consumed before LogSecureUser is asked to
                    // confirm the user.
                    _UserClass.MarkTokenUsed(token);
                    DataTable dt = _UserClass.LogSecureUser(username);

                    if (dt.Rows.Count > 0 && Convert.ToBoolean(dt.Rows[0]["RetParam"]))
                    {
                        // The session user is built only from the first row of the login result.
                        // Dates become "MM/dd/yyyy" strings, or empty on DBNull. The two optional
                        // flags default to false when their column is absent or null, and HasSalt
                        // is filled from the HasHasPassword column.
                        SessionState._User = new ElreDor.Classes.User
                        {
                            UserId = Convert.ToInt64(dt.Rows[0]["UserId"]),
                            UserName = Convert.ToString(dt.Rows[0]["UserName"]),
                            Email = Convert.ToString(dt.Rows[0]["Email"]),
                            role = Convert.ToString(dt.Rows[0]["role"]),
                            Position = Convert.ToString(dt.Rows[0]["JobTitle"]),
                            ManagerId = Convert.ToString(dt.Rows[0]["ManagerId"]),
                            Manager = Convert.ToString(dt.Rows[0]["Manager"]),
                            Preferred_name = Convert.ToString(dt.Rows[0]["Preferred_name"]),
                            HiringDate = dt.Rows[0]["HiringDate"] != DBNull.Value ? Convert.ToDateTime(dt.Rows[0]["HiringDate"].ToString()).ToString("MM/dd/yyyy") : string.Empty,
                            lastPromotionDate = dt.Rows[0]["lastPromotionDate"] != DBNull.Value ? Convert.ToDateTime(dt.Rows[0]["lastPromotionDate"].ToString()).ToString("MM/dd/yyyy") : string.Empty,
                            Location = Convert.ToString(dt.Rows[0]["Location"]),
                            Exception = Convert.ToBoolean(dt.Rows[0]["Exception"]),
                            HasSecurityAnswer = dt.Columns.Contains("HasSecurityAnswer") && dt.Rows[0]["HasSecurityAnswer"] != DBNull.Value ? Convert.ToBoolean(dt.Rows[0]["HasSecurityAnswer"]) : false,
                            HasSalt = dt.Columns.Contains("HasHasPassword") && dt.Rows[0]["HasHasPassword"] != DBNull.Value ? Convert.ToBoolean(dt.Rows[0]["HasHasPassword"]) : false
                        };
                    }
                    else
                    {
                        ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", " toastr.error('Invalid or expired token.');", true);
                        return;
                    }
                    // Check if user has availability set for today
                    EmployeeAvailabilityClass availabilityClass = new EmployeeAvailabilityClass();
                    // The server's local date is used here, not UTC, so "today" follows the server
                    // clock.
                    bool isAvailableToday = availabilityClass.CheckIfAvailable(ElreDor.Classes.SessionState._User.UserId, DateTime.Now.Date);

                    if (rememberMe && ElreDor.Classes.SessionState._User != null)
                    {
                        // The new remember-me token is tied to the user's email and stored in an
                        // HttpOnly cookie lasting two hours; Secure is set only when this request
                        // arrived over HTTPS.
                        string token_new = _UserClass.CreateRememberMeToken(ElreDor.Classes.SessionState._User.Email);
                        HttpCookie cookie = new HttpCookie("BribeTro_Remember");
                        cookie.Value = token_new;
                        cookie.Expires = DateTime.UtcNow.AddHours(2);
                        cookie.HttpOnly = true;
                        cookie.Secure = Request.IsSecureConnection;
                        Response.Cookies.Add(cookie);
                    }
                    // If no status set for today, set to Available automatically
                    if (!isAvailableToday)
                    {
                        // When no status is recorded for today, the user is marked "Available"
                        // with the other two text values empty.
                        availabilityClass.SaveAvailability(
                            ElreDor.Classes.SessionState._User.UserId,
                            "Available",
                            "",
                            ""
                        );
                    }

                    // Admins reach the same dashboard, but their session role is switched to
                    // "Manager" and "Admin" is kept in Session["OriginalRole"].
                    if (ElreDor.Classes.SessionState._User.role == "Admin")
                    {
                        Session["OriginalRole"] = "Admin";
                        ElreDor.Classes.SessionState._User.role = "Manager";
                        // The false argument prevents a thread abort, so the catch block is not
                        // entered by this redirect.
                        Response.Redirect("~/Dashboard/UserDashboard.aspx", false);
                    }
                    else
                    {
                        Response.Redirect("~/Dashboard/UserDashboard.aspx", false);
                    }
                }
                else
                {
                    // Reached when the token lookup returns no rows.
                    string message = "Invalid or expired token.";
                    string script = " toastr.error('" + message + "');";
                    ScriptManager.RegisterStartupScript(this, this.GetType(), "showErrorMessage", script, true);
                }



            }
            catch (Exception ex)
            {
                _ErrorLog.InsertErrorlog(ex);
                string message = "Something went wrong. Please try again.";
                GenericHelper.ShowToastrMessage(this, message, "error");
            }
        }
        #endregion ValidateToken
        #region connection Sting
        /// <summary>
        /// Static, so it is read once when the type is first used and shared by every request in
        /// the application domain.
        /// </summary>
        private static string connectionString = DbConfig.GetConnectionString();
        #endregion connection Sting
        #endregion Direct Login by Email Link
    }
    #endregion SecureLogin
}
