/*
 * Handles self-registration. An optional Cloudflare Turnstile check comes first, then a fixed
 * chain of email, username and password checks, each of which stops with an error toast. If every
 * check passes, the user is inserted, mailed, admins are notified, and the browser is redirected
 * to a success page. The TurnstileEnabled setting drives both Page_Load, which hides the widget
 * and pre-fills the token field when the setting is off, and btnRegister_Click, which then skips
 * server-side verification. Any exception in the chain is logged and shown as a generic toast.
 */
using ElreDor.Classes;
using System;
using System.Text.RegularExpressions;
using System.Web.UI;

namespace ElreDor
{
    public partial class Register : System.Web.UI.Page
    {
        readonly UserClass _userClass = new UserClass();
        readonly ErrorLog _errorLog = new ErrorLog();
        SendMail _SendMail = new SendMail();

        protected void Page_Load(object sender, EventArgs e)
        {
            // When verification is off, the client script marks the captcha as done, so
            // client-side validation does not block submission on an empty token.
            if (!TurnstileEnabled)
            {
                // Help validation and UI treat captcha as already verified
                var js = @"window.turnstileBypass=true;
                    document.getElementById('captchaDivRegister').style.display='none';
                    var hf=document.getElementById('" + hfCaptchaToken.ClientID + @"');
                    if(hf) hf.value='bypass';";
                // Registered on every load, postbacks included, so the widget stays hidden after a
                // failed submit.
                ScriptManager.RegisterStartupScript(this, GetType(), "BypassTurnstile", js, true);
            }
        }

        protected void loginButtonButton_Click(object sender, EventArgs e)
        {
            Response.Redirect("Login.aspx");
        }
        protected void btnRegister_Click(object sender, EventArgs e)
        {
            try
            {
                // CAPTCHA verification
                if (TurnstileEnabled)
                {
                    // The browser widget writes its token into this hidden field before submit.
                    string token = hfCaptchaToken.Value;
                    var turnstile = new CloudflareTurnstileService();
                    // The client IP is sent with the token for verification.
                    string clientIp = GetClientIp();
                    var captchaResult = turnstile.Verify(token, clientIp);
                    if (!captchaResult.IsValid)
                    {
                        GenericHelper.ShowToastrMessage(this, "Please complete the CAPTCHA verification.", "error");
                        // Resets the widget so the user can solve a new challenge before
                        // resubmitting.
                        ResetTurnstile();
                        return;
                    }
                }

                // The email is read from the UserName control and the username from FirstName.
                // Only trailing spaces are trimmed from the username.
                var email = UserName.Text.Trim();
                var username = FirstName.Text.TrimEnd();

              //check if email exists in emp master
                if (!_userClass.CheckEmailEmployeeExists(email))
                {
                    ShowToaster("The email address does not exist in our records. Please contact HR for assistance.");
                    return;
                }
                // Validate email existence
                if (_userClass.IsEmailExists(email))
                {
                    ShowToaster("Email already exists: " + email);
                    return;
                }
                if (!IsEmailValid(email))
                {
                    ShowToaster("Invalid email domain. Use @contoso-staff.example or @contoso-partners.example.");
                    return;
                }
                // Validate username existence
                if (_userClass.IsUsernameExists(username))
                {
                    ShowToaster("Username already exists: " + username);
                    return;
                }

                // Validate password strength
                if (!IsValidPassword(Password.Text))
                {
                    ShowToaster("Password must be at least 8 characters, contain an uppercase letter, a number, and a special character.");
                    return;
                }
                // Confirm password
                if (Password.Text != ConfirmPassword.Text)
                {
                    ShowToaster("Passwords do not match.");
                    return;
                }
                // All checks passed, register user
                _userClass.InsertUser(username, email, Password.Text);
                // Send acknowledgement mail
                _SendMail.RegistrationAcknowledgementMail(
                    username,
                    email,
                    "Action Required: Your Registration confirmation with Contoso Intralink",
                    Server.MapPath("~/Template/"),
                    "Registration Acknowledgement"
                );
                // Admins are notified after the registrant's mail. If either mail throws, the user
                // row already exists, and the catch shows the generic error.
                var adminEmails = _userClass.GetAdminEmails();
                var updatedBy = username;
                _SendMail.NotifyAdminsOnUserRegistration(
                updatedBy,
                adminEmails,
                Server.MapPath("~/Template/")
                );
                Response.Redirect("/RegistrationSuccess.aspx");
            }
            catch (Exception ex)
            {
                _errorLog.InsertErrorlog(ex);
                ShowToaster("Something went wrong.");
            }
        }

        private bool IsEmailValid(string email)
        {
            // EndsWith is case-sensitive here, so a domain typed in uppercase is rejected.
            return email.EndsWith("@contoso-staff.example") || email.EndsWith("@contoso-partners.example");
        }

        private bool IsValidPassword(string plainText)
        {
            // Min 8 chars, at least one uppercase, one digit, one special character
            return Regex.IsMatch(plainText, @"^(?=.*[0-9])(?=.*[A-Z])(?=.*[\W_]).{8,}$");
        }
        private void ShowToaster(string message)
        {
            GenericHelper.ShowToastrMessage(this, message, "error");
        }

        // ---------- Cloudflare Turnstile helpers ----------
        private bool TurnstileEnabled
        {
            
            // A missing setting defaults to enabled. Any value other than true or false
            // (case-insensitive) makes Convert.ToBoolean throw. The setting is read on every
            // access.
            get { return Convert.ToBoolean(System.Configuration.ConfigurationManager.AppSettings["CloudflareTurnstileEnabled"] ?? "true"); }
        }
        private void ResetTurnstile()
        {
            // The typeof check and the empty catch keep the script from failing when the widget
            // script has not loaded.
            ScriptManager.RegisterStartupScript(this, GetType(), "ResetTurnstile", "if(typeof turnstile !== 'undefined'){ try{ turnstile.reset(); }catch(e){} }", true);
        }
        private string GetClientIp()
        {
            // The forwarded header is preferred, with REMOTE_ADDR as the fallback.
            var ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrWhiteSpace(ip))
            {
                ip = Request.ServerVariables["REMOTE_ADDR"];
            }
            if (!string.IsNullOrWhiteSpace(ip) && ip.Contains(","))
            {
                // A forwarded list such as "client, proxy1" yields "client", its first entry.
                ip = ip.Split(',')[0].Trim();
            }
            return ip;
        }
    }
}
