/*
 * Runs a page with two password flows, chosen by the "mode" query value. With mode=verify, the
 * user held in Session["ResetEmail"] answers two randomly chosen security questions; a correct
 * pair emails a sign-in link built from a token returned by the InsertSecureToken procedure, and a
 * wrong pair loads a different pair. In any other mode, the signed-in user from Session["email"]
 * sets a new password that must match a complexity pattern, equal its confirmation and differ from
 * the stored salted SHA-512 hash. Both flows run in HiddenButton_Click after an optional Turnstile
 * CAPTCHA check, and Session["ResetPasswordLastQuestionPair"] carries the issued question pair
 * between requests.
 */
using ElreDor.Classes;
using System;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Web.UI;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using System.Web;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls;

namespace ElreDor
{
    public class ResetPassword : System.Web.UI.Page
    {
        private readonly UserClass _userClass = new UserClass();
        private readonly ErrorLog _errorLog = new ErrorLog();
        private Classes.SendMail _SendMail = new Classes.SendMail();
        /// <summary>
        /// Static, so it is read once for the page type and shared by every request.
        /// </summary>
        private static string connectionString = DbConfig.GetConnectionString();

        protected TextBox UserName;
        protected Panel pnlPasswordFields;
        protected TextBox Password;
        protected TextBox ConfirmPassword;
        protected Panel pnlSecurityQuestions;
        protected HiddenField hfQuestionId1;
        protected HiddenField hfQuestionId2;
        protected HiddenField hfQuestionId3;
        protected Label lblQ1;
        protected TextBox txtAnswer1;
        protected Label lblQ2;
        protected TextBox txtAnswer2;
        protected Label lblQ3;
        protected TextBox txtAnswer3;
        protected HiddenField hfCaptchaToken;
        protected Button HiddenButton;

        protected void Page_Load(object sender, EventArgs e)
        {
            // With Turnstile turned off, the widget is hidden and the hidden token field gets a
            // non-empty value; HiddenButton_Click then skips verification because it checks the
            // same setting.
            if (!TurnstileEnabled)
            {
                string bypassScript = @"window.turnstileBypass=true;
                    document.getElementById('captchaDivResetPw').style.display='none';
                    var hf=document.getElementById('" + hfCaptchaToken.ClientID + @"');
                    if(hf) hf.value='bypass';";
                ScriptManager.RegisterStartupScript(this, this.GetType(), "BypassTurnstile", bypassScript, true);
            }
            // Runs only on the first GET. On a postback, the panels and hidden question ids keep
            // their view state, and HiddenButton_Click reads them from there.
            if (!IsPostBack)
            {
                string mode = Request.QueryString["mode"];

                if (mode == "verify")
                {
                    if (Session["ResetEmail"] == null)
                    {
                        Response.Redirect("~/Login.aspx");
                        return;
                    }

                    UserName.Text = Session["ResetEmail"].ToString();
                    UserName.ReadOnly = true;

                    pnlPasswordFields.Visible = false;
                    pnlSecurityQuestions.Visible = true;

                    // Picks the first pair and stores its key in session; the answer postback must
                    // send those same ids back.
                    LoadRandomSecurityQuestions(UserName.Text.Trim());
                }
                else
                {
                    if (Session["email"] == null)
                    {
                        Response.Redirect("~/Login.aspx");
                        return;
                    }

                    UserName.Text = Session["email"].ToString();
                    UserName.ReadOnly = true;

                    pnlPasswordFields.Visible = true;
                    pnlSecurityQuestions.Visible = false;
                }
            }
        }

        private bool IsValidPassword(string plainText)
        {
            // Needs at least one digit, one uppercase letter and one non-word character or
            // underscore, with 8 or more characters in total. "Passw0rd" fails because it has no
            // special character, while "Passw0rd!" passes.
            var rule = new Regex(@"^(?=.*[0-9])(?=.*[A-Z])(?=.*[\W_]).{8,}$");
            return rule.IsMatch(plainText);
        }

        private void ShowToaster(string message)
        {
            GenericHelper.ShowToastrMessage(this, message, "error");

        }

        protected void HiddenButton_Click(object sender, EventArgs e)
        {
            string token = hfCaptchaToken.Value;
            if (TurnstileEnabled)
            {
                CloudflareTurnstileService turnstileService = new CloudflareTurnstileService();
                string clientIp = GetClientIp();
                var turnstileResult = turnstileService.Verify(token, clientIp);
                bool isCaptchaValid = turnstileResult.IsValid;
                if (!isCaptchaValid)
                {
                    GenericHelper.ShowToastrMessage(this, "Please complete the CAPTCHA verification.", "error");
                    ResetTurnstile();
                    return;
                }
            }
            string mode = Request.QueryString["mode"];
            // Uses the same session key per mode as Page_Load, so an expired session goes back to
            // login in either flow.
            object sessionEmail = mode == "verify" ? Session["ResetEmail"] : Session["email"];
            if (sessionEmail == null)
            {
                Response.Redirect("~/Login.aspx");
                return;
            }
            string email = sessionEmail.ToString().Trim();

            if (mode == "verify")
            {
                bool retryWithNewQuestions = true;
                string issuedPair = Convert.ToString(Session["ResetPasswordLastQuestionPair"]);
                // The conditions short-circuit. The issued pair must exist, and the posted hidden
                // ids must form the same key in either order. Only then are the ids converted and
                // the answers checked against the database, so tampered or stale ids never reach
                // that call.
                bool isMatch = !string.IsNullOrEmpty(issuedPair) &&
                    string.Equals(issuedPair, BuildPairKey(hfQuestionId1.Value, hfQuestionId2.Value), StringComparison.OrdinalIgnoreCase) &&
                    _userClass.VerifyUserSecurityAnswersTwo(
                    email,
                    Convert.ToInt32(hfQuestionId1.Value),
                    txtAnswer1.Text.Trim(),
                    Convert.ToInt32(hfQuestionId2.Value),
                    txtAnswer2.Text.Trim()
                );

                if (!isMatch)
                {
                    if (retryWithNewQuestions)
                    {
                        // Loads a pair that avoids the ids just answered and the last issued pair,
                        // clears the answers, and resets the widget so a fresh token is produced
                        // for the next attempt.
                        LoadRandomSecurityQuestions(email, hfQuestionId1.Value, hfQuestionId2.Value);
                        txtAnswer1.Text = string.Empty;
                        txtAnswer2.Text = string.Empty;
                        ResetTurnstile();
                    }

                    GenericHelper.ShowToastrMessage(this, "The answers to your security questions do not match our records. Please try again.", "error");
                    return;
                }

                SendSecurePasswordEmail(email);

                // Redirect with false, followed by CompleteRequest, ends the request without
                // aborting the thread.
                Response.Redirect("~/SecureLinkNotification.aspx", false);
                Context.ApplicationInstance.CompleteRequest();
                return;
            }

            if (!IsValidPassword(Password.Text))
            {
                ShowToaster("Password must be at least 8 characters, contain an uppercase letter, a number, and a special character.");
                return;
            }

            if (Password.Text != ConfirmPassword.Text)
            {
                ShowToaster("Passwords do not match.");
                return;
            }

            // The new password is hashed with the user's stored salt and compared
            // case-insensitively with the stored hex hash; a match means it is unchanged and is
            // rejected. If no user row comes back, this check is skipped and the update still
            // runs.
            DataTable dtUser = _userClass.LogSecureUser(email);
            if (dtUser != null && dtUser.Rows.Count > 0)
            {
                string existingHash = Convert.ToString(dtUser.Rows[0]["Password"]);
                string salt = Convert.ToString(dtUser.Rows[0]["Salt"]);
                string newPasswordHash = HashPasswordSha512Hex(Password.Text, salt);
                if (!string.IsNullOrWhiteSpace(existingHash) &&
                    string.Equals(existingHash, newPasswordHash, StringComparison.OrdinalIgnoreCase))
                {
                    ShowToaster("New password must be different from your current password.");
                    return;
                }
            }

            _userClass.UpdatePassword(email, Password.Text);
            // Clearing the session email means a later postback on this page redirects to login.
            // The script sends the browser to login after 2.5 seconds so the success toast can be
            // seen.
            Session.Remove("email");
            GenericHelper.ShowToastrMessage(this, "Password updated successfully.", "success");


            ScriptManager.RegisterStartupScript(
    this, GetType(), "RedirectToLogin",
    @"
    setTimeout(function () {
        showLoader();
        window.location.href='Login.aspx';
    },2500);",
    true
);
        }


        /// <summary>
        /// Fills all three question slots from the first three rows in the order they are returned.
        /// With fewer than three rows, the panel is hidden.
        /// </summary>
        private void LoadSecurityQuestions(string email)
        {
            DataTable dt = _userClass.GetUserSecurityQuestions(email);

            if (dt.Rows.Count < 3)
            {
                pnlSecurityQuestions.Visible = false;
                ShowToaster("Security questions are not configured for this user.");
                return;
            }

            hfQuestionId1.Value = dt.Rows[0]["SecurityQuestionId"].ToString();
            hfQuestionId2.Value = dt.Rows[1]["SecurityQuestionId"].ToString();
            hfQuestionId3.Value = dt.Rows[2]["SecurityQuestionId"].ToString();

            lblQ1.Text = dt.Rows[0]["Question"].ToString();
            lblQ2.Text = dt.Rows[1]["Question"].ToString();
            lblQ3.Text = dt.Rows[2]["Question"].ToString();

            pnlSecurityQuestions.Visible = true;
        }

        private void LoadRandomSecurityQuestions(string email)
        {
            LoadRandomSecurityQuestions(email, null, null);
        }

        /// <summary>
        /// Makes up to 10 attempts: each one shuffles the rows by random keys and takes the first
        /// two. A candidate is rejected if it equals the excluded pair (in either order) or the
        /// last issued pair. If every attempt fails, any random pair is used. For example, a user
        /// with exactly two questions always gets the same pair, so all 10 attempts are rejected
        /// and the fallback returns that pair.
        /// </summary>
        private void LoadRandomSecurityQuestions(string email, string excludeQuestionId1, string excludeQuestionId2)
        {
            DataTable dt = _userClass.GetUserSecurityQuestions(email);

            // At least two rows are needed because the code below reads Rows[0] and Rows[1] of the
            // chosen pair.
            if (dt.Rows.Count < 2)
            {
                pnlSecurityQuestions.Visible = false;
                ShowToaster("Security questions are not configured for this user.");
                return;
            }

            DataTable randomPair = null;
            // Read before it is overwritten at the end of this method. On a retry it usually
            // equals the pair that just failed.
            string lastPairKey = Convert.ToString(Session["ResetPasswordLastQuestionPair"]);
            var rng = new Random();
            for (int i = 0; i < 10; i++)
            {
                DataTable candidate = dt
                    .AsEnumerable()
                    .OrderBy(r => rng.Next())
                    .Take(2)
                    .CopyToDataTable();

                string candidateId1 = candidate.Rows[0]["SecurityQuestionId"].ToString();
                string candidateId2 = candidate.Rows[1]["SecurityQuestionId"].ToString();
                string candidateKey = BuildPairKey(candidateId1, candidateId2);

                bool sameAsCurrentFailedPair =
                    !string.IsNullOrWhiteSpace(excludeQuestionId1) &&
                    !string.IsNullOrWhiteSpace(excludeQuestionId2) &&
                    ((candidateId1 == excludeQuestionId1 && candidateId2 == excludeQuestionId2) ||
                     (candidateId1 == excludeQuestionId2 && candidateId2 == excludeQuestionId1));

                bool sameAsLastPair =
                    !string.IsNullOrWhiteSpace(lastPairKey) &&
                    string.Equals(candidateKey, lastPairKey, StringComparison.OrdinalIgnoreCase);

                if (!sameAsCurrentFailedPair && !sameAsLastPair)
                {
                    randomPair = candidate;
                    break;
                }
            }

            if (randomPair == null)
            {
                randomPair = dt
                    .AsEnumerable()
                    .OrderBy(r => rng.Next())
                    .Take(2)
                    .CopyToDataTable();
            }

            hfQuestionId1.Value = randomPair.Rows[0]["SecurityQuestionId"].ToString();
            hfQuestionId2.Value = randomPair.Rows[1]["SecurityQuestionId"].ToString();
            // This key is what HiddenButton_Click compares the posted ids against.
            Session["ResetPasswordLastQuestionPair"] = BuildPairKey(hfQuestionId1.Value, hfQuestionId2.Value);

            lblQ1.Text = randomPair.Rows[0]["Question"].ToString();
            lblQ2.Text = randomPair.Rows[1]["Question"].ToString();

            // The verify flow uses only two questions, so the third slot is hidden and its id is
            // set to "0".
            txtAnswer3.Visible = false;
            lblQ3.Visible = false;
            hfQuestionId3.Value = "0";
            pnlSecurityQuestions.Visible = true;
        }

        /// <summary>
        /// Builds a key that ignores order: blank ids are dropped, the rest are trimmed, sorted by
        /// ordinal ignore-case and joined with "|". ("7","12") and ("12","7") both give "12|7",
        /// because the ids sort as strings. If either id is blank, the result is empty, which the
        /// verify check treats as no match.
        /// </summary>
        private string BuildPairKey(string questionId1, string questionId2)
        {
            var sortedIds = new[] { questionId1, questionId2 }
                .Where(id => !string.IsNullOrWhiteSpace(id))
                .Select(id => id.Trim())
                .OrderBy(id => id, StringComparer.OrdinalIgnoreCase)
                .ToArray();

            return sortedIds.Length == 2 ? string.Join("|", sortedIds) : string.Empty;
        }




        /// <summary>
        /// If a user row exists, the stored username and email replace the input; otherwise the
        /// input is used for both. The token expires after 15 minutes and is stored with both IP
        /// helper values and the user agent, joined by "|".
        /// </summary>
        public void SendSecurePasswordEmail(string email)
        {
            string username = email;
            DataTable dt = _userClass.LogSecureUser(email);
            if (dt != null && dt.Rows.Count > 0)
            {
                string storedUserName = Convert.ToString(dt.Rows[0]["UserName"]);
                username = storedUserName;
                email = Convert.ToString(dt.Rows[0]["Email"]);
            }
            string ipAddress = Classes.GenericHelper.GetClientIpAddress();
            string userAgent = HttpContext.Current.Request.UserAgent;
            string loginUserQuery = ipAddress + "|" + Classes.GenericHelper.GetIPAddress() + "|" + userAgent;


            string token;
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("InsertSecureToken", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                // The email, not the username, is passed as @Username.
                cmd.Parameters.AddWithValue("@Username", email);
                cmd.Parameters.AddWithValue("@ExpiryMinutes", 15);
                cmd.Parameters.AddWithValue("@LoginUserQuery", loginUserQuery);
                cmd.Parameters.AddWithValue("@RememberMe", false);

                conn.Open();
                // The procedure returns the token as its scalar result; a null result leaves the
                // token null.
                token = cmd.ExecuteScalar()?.ToString();
            }

            string encodedToken = HttpUtility.UrlEncode(token);

            string baseUrl = SessionState.WebsiteURL.TrimEnd('/');
            string loginLink = baseUrl + "/SecureLogin.aspx?token=" + encodedToken + "?Reset";
            _SendMail.SendLoginSecureLinkMailPassword(username, loginLink, email, Server.MapPath("~/Template/"));
        }

        /// <summary>
        /// Hashes the UTF-16 (Encoding.Unicode) bytes of password plus salt with SHA-512 and
        /// returns the 64-byte digest as 128 uppercase hex characters, with the dashes from
        /// BitConverter removed. A null password or salt is treated as empty.
        /// </summary>
        private string HashPasswordSha512Hex(string password, string salt)
        {
            using (SHA512 sha512 = SHA512.Create())
            {
                string text = password ?? string.Empty;
                string saltText = salt ?? string.Empty;
                byte[] bytes = Encoding.Unicode.GetBytes(text + saltText);
                byte[] hash = sha512.ComputeHash(bytes);
                return BitConverter.ToString(hash).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// A missing setting defaults to true. A value that is not "true" or "false" makes
        /// Convert.ToBoolean throw a FormatException.
        /// </summary>
        private bool TurnstileEnabled
        {
            get
            {
                return Convert.ToBoolean(ConfigurationManager.AppSettings["CloudflareTurnstileEnabled"] ?? "true");
            }
        }

        /// <summary>
        /// The type check and try/catch keep the script from failing when the Turnstile script is
        /// not loaded.
        /// </summary>
        private void ResetTurnstile()
        {
            ScriptManager.RegisterStartupScript(this, GetType(), "ResetTurnstile",
                "if(typeof turnstile !== 'undefined'){ try{ turnstile.reset(); }catch(e){} }", true);
        }

        /// <summary>
        /// Prefers the X-Forwarded-For header and falls back to REMOTE_ADDR. If the value is a
        /// comma-separated list, only the first entry is kept, so "a, b" becomes "a".
        /// </summary>
        private string GetClientIp()
        {
            string ip = Request.ServerVariables["HTTP_X_FORWARDED_FOR"];
            if (string.IsNullOrWhiteSpace(ip))
            {
                ip = Request.ServerVariables["REMOTE_ADDR"];
            }

            if (!string.IsNullOrWhiteSpace(ip) && ip.Contains(","))
            {
                ip = ip.Split(',')[0].Trim();
            }

            return ip;
        }
    }
}
