/*
 * Data access for user accounts, built on SQL Server stored procedures and a few inline queries.
 * It covers login checks and lockout state, security questions, one-time login and remember-me
 * tokens, account creation and passwords, recipient email lookups, firm user and employee records,
 * page and menu permissions, and favorite menus. Methods reach the database in two ways: through
 * the shared conn helper, reading its result back from conn.Data or conn.DSet, or by opening their
 * own SqlConnection. Firm user reads pass their DataSet through private merge methods that add
 * flag columns from separate queries. Methods that use SessionState or HttpContext need a live
 * request with a signed-in user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Text;
using System.Security.Cryptography;
using ElreDor.Classes;
using GlobalVars;
using System.Linq.Expressions;


namespace ElreDor.Classes
{
    /// <summary>
    /// Inherits from ErrorLog, which supplies the InsertErrorlog method that many catch blocks call
    /// before rethrowing. Every catch block here rethrows, so no method swallows an exception.
    /// </summary>
    public class UserClass : ErrorLog
    {
        /// <summary>
        /// Shared helper for methods that do not open their own connection. Each passes a command
        /// to GetDataTable or GetDataSet and then reads conn.Data or conn.DSet, so the result
        /// travels through this single instance field between those two steps.
        /// </summary>
        Connection conn = new Connection();
        /// <summary>
        /// Connection string from the global settings, used by the existence checks, password and
        /// user inserts, email lookups, credentials lookup and ReactivateUser. IsPageAccessible and
        /// the menu methods read the same global directly.
        /// </summary>
        private readonly string _connectionString = GlobalVariables.Globals.conn;
        /// <summary>
        /// Mail sender used only by SendSecureLoginEmail to deliver the login link.
        /// </summary>
        private readonly SendMail _sendMail = new SendMail();

        /// <summary>
        /// Static, so it is read from DbConfig once, when the type is initialized, and shared by
        /// every instance. The token, security question, lockout, flag-update, merge and firm-user
        /// insert methods open connections with it.
        /// </summary>
        private static string connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Returns 32 random bytes from the cryptographic generator as Base64. Each 3 bytes become
        /// 4 characters, so 30 bytes give 40 characters and the last 2 bytes give 3 more plus one
        /// '=' pad, 44 in all. The result can contain '+' and '/'.
        /// </summary>
        static string GenerateSecureToken()
        {
            using (var rng = new System.Security.Cryptography.RNGCryptoServiceProvider())
            {
                var buffer = new byte[32]; // 32 bytes = 256-bit token
                rng.GetBytes(buffer);

                return Convert.ToBase64String(buffer);
            }
        }

        /// <summary>
        /// Asks the CreateRememberMeToken procedure to issue a token for the given email or user
        /// name and returns it. The token comes from the procedure's output parameter; this method
        /// does not call GenerateSecureToken.
        /// </summary>
        public string CreateRememberMeToken(string email)
        {
            string token;

            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("CreateRememberMeToken", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@User", email);

                // Output parameters must declare their type and size up front, and 100 characters
                // bounds what the procedure can hand back here.
                var tokenParam = new SqlParameter("@Token", SqlDbType.NVarChar, 100)
                {
                    Direction = ParameterDirection.Output
                };

                cmd.Parameters.Add(tokenParam);

                con.Open();
                cmd.ExecuteNonQuery();

                // Read only after ExecuteNonQuery, because output values are filled in when the
                // call completes. A database NULL comes back as DBNull, whose ToString gives an
                // empty string.
                token = tokenParam.Value.ToString();
            }

            return token;
        }

        /// <summary>
        /// Looks up a user by user name or email through the shared helper and returns the table,
        /// which may have no rows. Exceptions propagate to the caller.
        /// </summary>
        public DataTable UserEmailcheck(string UserNameOrEmail)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("UserEmailcheck"))
                {
                    cmd.Parameters.AddWithValue("@UserNameOrEmail", UserNameOrEmail);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Sends both credentials to the LoginUser procedure and returns its table. The procedure
        /// decides whether the pair matched, and the caller reads that from the rows.
        /// </summary>
        public DataTable LoginMe(string UserNameOrEmail, string Password)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("LoginUser"))
                {
                    cmd.Parameters.AddWithValue("@UserNameOrEmail", UserNameOrEmail);
                    // A null password is sent as an empty string, so the procedure always gets a
                    // string value rather than a null parameter.
                    cmd.Parameters.AddWithValue("@Password", Password ?? "");
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public DataTable CheckUserLastLoginStatus(string Email)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("CheckUserLastLoginStatus"))
                {
                    cmd.Parameters.AddWithValue("@Email_id", Email);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }



        /// <summary>
        /// Maps the flag to the environment name 'Local' or 'Live' and asks for that project's base
        /// URL. It returns the WebsiteURL column of the first row of the first table, or an empty
        /// string when nothing comes back.
        /// </summary>
        public string GetWebsiteURL(bool isLocal, string projectName)
        {
            try
            {

                using (SqlCommand cmd = new SqlCommand("GetWebsiteURL"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EnvironmentType", isLocal ? "Local" : "Live");
                    cmd.Parameters.AddWithValue("@Project", projectName);
                    conn.GetDataSet(cmd);

                    // Both checks are needed because the procedure may return no result set or an
                    // empty one, and indexing Tables[0] or Rows[0] would throw in either case.
                    if (conn.DSet.Tables.Count > 0 && conn.DSet.Tables[0].Rows.Count > 0)
                    {
                        return conn.DSet.Tables[0].Rows[0]["WebsiteURL"].ToString();
                    }

                    return string.Empty;
                }
            }

            catch (Exception ex)
            {
                // The error is logged, then a bare throw rethrows it, so the caller sees the
                // original exception with its stack trace.
                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Passes a user name or email to LogSecureUser through the shared helper and returns the
        /// table as received.
        /// </summary>
        public DataTable LogSecureUser(string UserNameOrEmail)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("LogSecureUser"))
                {
                    cmd.Parameters.AddWithValue("@UserNameOrEmail", UserNameOrEmail);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Takes no parameters and returns the full security question list from the shared helper.
        /// </summary>
        public DataTable GetSecurityQuestions()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetSecurityQuestions"))
                {
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Opens its own connection instead of using the shared helper. SqlDataAdapter.Fill opens a
        /// closed connection and closes it again afterwards, which is why there is no explicit Open
        /// call.
        /// </summary>
        public DataTable GetUserSecurityQuestions(string usernameOrEmail)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("dbo.GetUserSecurityQuestionsForReset", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserNameOrEmail", usernameOrEmail);

                DataTable dt = new DataTable();

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }

                return dt;
            }
        }

        /// <summary>
        /// Same fill pattern as GetUserSecurityQuestions, but keyed on the numeric user id.
        /// </summary>
        public DataTable GetUserSecurityQuestionsByUserId(long userId)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_User_GetSecurityQuestionsByUserId", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserId", userId);

                DataTable dt = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    da.Fill(dt);
                }

                return dt;
            }
        }
        /// <summary>
        /// Checks three question-and-answer pairs in one procedure call. It returns true only when
        /// the first row's IsValid equals 1, so an empty result, a 0 or any other number gives
        /// false.
        /// </summary>
        public bool VerifyUserSecurityAnswers(string UserNameOrEmail,int QuestionId1,string Answer1,int QuestionId2,string Answer2,int QuestionId3,string Answer3)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("VerifyUserSecurityAnswers"))
                {
                    cmd.Parameters.AddWithValue("@UserNameOrEmail", UserNameOrEmail);

                    cmd.Parameters.AddWithValue("@QuestionId1", QuestionId1);
                    cmd.Parameters.AddWithValue("@Answer1", Answer1);

                    cmd.Parameters.AddWithValue("@QuestionId2", QuestionId2);
                    cmd.Parameters.AddWithValue("@Answer2", Answer2);

                    cmd.Parameters.AddWithValue("@QuestionId3", QuestionId3);
                    cmd.Parameters.AddWithValue("@Answer3", Answer3);

                    conn.GetDataTable(cmd);

                    // With no rows there is no IsValid value to read, so the method falls through
                    // to false instead of indexing Rows[0].
                    if (conn.Data.Rows.Count > 0)
                        return Convert.ToInt32(conn.Data.Rows[0]["IsValid"]) == 1;

                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


       /// <summary>
       /// Two-answer variant with its own connection; the local conn hides the shared field for the
       /// whole method. Convert.ToBoolean turns the first column of the first row into the answer:
       /// a bit 1 gives true, 0 gives false, and a null scalar from an empty result also gives
       /// false.
       /// </summary>
       public bool VerifyUserSecurityAnswersTwo(string userNameOrEmail,int questionId1,string answer1,int questionId2,string answer2)
        {
            using (SqlConnection conn = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("VerifyUserSecurityAnswersTwo", conn))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@UserNameOrEmail", userNameOrEmail);
                cmd.Parameters.AddWithValue("@QuestionId1", questionId1);
                cmd.Parameters.AddWithValue("@Answer1", answer1);
                cmd.Parameters.AddWithValue("@QuestionId2", questionId2);
                cmd.Parameters.AddWithValue("@Answer2", answer2);

                conn.Open();
                return Convert.ToBoolean(cmd.ExecuteScalar());
            }
        }


        /// <summary>
        /// Returns the lock information the procedure yields for a user name or email, through the
        /// shared helper.
        /// </summary>
        public DataTable GetUserLoginLockInfo(string UserNameOrEmail)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetUserLoginLockInfo"))
                {
                    cmd.Parameters.AddWithValue("@UserNameOrEmail", UserNameOrEmail);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves one question-and-answer pair for a user. The procedure chooses between insert and
        /// update, and the answer is sent exactly as received.
        /// </summary>
        public void UpsertUserSecurityQuestionAnswer(
    long userId,
    int securityQuestionId,
    string securityAnswer)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("UpsertUserSecurityQuestionAnswer"))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@SecurityQuestionId", securityQuestionId);
                    cmd.Parameters.AddWithValue("@SecurityAnswer", securityAnswer);

                    // GetDataTable serves only to run the command; the table it produces is not
                    // read.
                    conn.GetDataTable(cmd);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Records a failed login using the count and lock decision the caller has already worked
        /// out. This method does no counting of its own, so the caller must keep failedCount and
        /// shouldLock consistent.
        /// </summary>
        public void FailedLoginAttempt(long userId, int failedCount, bool shouldLock)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("FailedLoginAttempt"))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@FailedCount", failedCount);
                    cmd.Parameters.AddWithValue("@ShouldLock", shouldLock);

                    conn.GetDataTable(cmd);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        public void ResetLoginFailureState(string userNameOrEmail)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("ResetLoginFailureState"))
                {
                    cmd.Parameters.AddWithValue("@UserNameOrEmail", userNameOrEmail);
                    cmd.Parameters.AddWithValue("@LockAccount", false);

                    conn.GetDataTable(cmd);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// Runs the reset for one user id and returns whatever table the procedure produces.
        /// </summary>
        public DataTable ResetUserSecurityStateForSecureLogin(long userId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("ResetUserSecurityStateForSecureLogin"))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Issues a one-time login token and emails a link that carries it. The steps must stay in
        /// this order: the token comes from InsertSecureToken, is URL-encoded, is appended to the
        /// site's base URL, and only then is mailed. The method reads HttpContext.Current and
        /// SessionState, so it works only inside a web request.
        /// </summary>
        public void SendSecureLoginEmail(string displayName,string email,bool rememberMe)
        {
            string ip = GenericHelper.GetClientIpAddress();
            string browser = System.Web.HttpContext.Current.Request.UserAgent;
            // Records the request origin as three fields joined by '|': the address from
            // GetClientIpAddress, the address from GetIPAddress, then the user agent. For values
            // a, b and c the stored text is 'a|b|c'; a char added to a string concatenates.
            string LoginUserQuery = ip + '|' + GenericHelper.GetIPAddress() + '|' + browser;
            string token;

            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("InsertSecureToken", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Username", email);
                // The 15-minute lifetime and the rememberMe choice go to the procedure along with
                // the token request.
                cmd.Parameters.AddWithValue("@ExpiryMinutes", 15);
                cmd.Parameters.AddWithValue("@LoginUserQuery", LoginUserQuery);
                cmd.Parameters.AddWithValue("@RememberMe", rememberMe);

                con.Open();
                // The first column of the procedure's result is taken as the token. The
                // null-conditional operator keeps a missing result from throwing on this line.
                token = cmd.ExecuteScalar()?.ToString();
            }

            // Encoding keeps characters such as '+', '/' and '=' intact inside the query string.
            string encodedToken = HttpUtility.UrlEncode(token);
            string currentUrl = SessionState.WebsiteURL;
            // Removing a trailing '/' keeps the joined URL from containing '//SecureLogin.aspx'
            // when WebsiteURL is stored with a trailing slash.
            currentUrl = currentUrl.TrimEnd('/');
            string secureLoginUrl = currentUrl + "/SecureLogin.aspx?token=" + encodedToken;

            /* Send Email */
            _sendMail.SendLoginSecureLinkMail(
                displayName,
                secureLoginUrl,
                email,
                HttpContext.Current.Server.MapPath("~/Template/")
            );
        }

        /// <summary>
        /// Returns whatever rows the procedure holds for a remember-me token, which may be none, so
        /// callers should check Rows.Count before reading.
        /// </summary>
        public DataTable GetRememberMeToken(string token)
        {
            using (var con = new SqlConnection(connectionString))
            using (var cmd = new SqlCommand("sp_Login_GetRememberMeToken", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Token", token);

                DataTable dt = new DataTable();
                using (var da = new SqlDataAdapter(cmd))
                    da.Fill(dt);

                return dt;
            }
        }


        /// <summary>
        /// Looks up reset-token details by token text, using its own connection, which Fill opens
        /// and closes.
        /// </summary>
        public DataTable GetResetTokenDetails(string token)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Login_GetResetTokenDetails", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Token", token);

                DataTable dt = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    da.Fill(dt);

                return dt;
            }
        }

        /// <summary>
        /// Looks up secure-login token details by token text, with the same fill pattern as the
        /// other token lookups.
        /// </summary>
        public DataTable GetSecureTokenDetails(string token)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Login_GetSecureTokenDetails", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Token", token);

                DataTable dt = new DataTable();
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                    da.Fill(dt);

                return dt;
            }
        }


        /// <summary>
        /// Runs sp_Login_MarkTokenUsed for the given token and returns nothing, so the caller
        /// cannot tell from here whether any row matched.
        /// </summary>
        public void MarkTokenUsed(string token)
        {
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_Login_MarkTokenUsed", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Token", token);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Returns true when the count from CheckEmailExists is above zero. The (int) cast unboxes
        /// the scalar, so the procedure's first column must be an SQL int, and a null result throws
        /// instead of giving false.
        /// </summary>
        public bool IsEmailExists(string email)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("CheckEmailExists", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Email_id", email);

                    int count = (int)cmd.ExecuteScalar();
                    return count > 0;
                }
            }
        }


        /// <summary>
        /// Same int-count rule as IsEmailExists, applied to user names.
        /// </summary>
        public bool IsUsernameExists(string username)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("CheckUsernameExists", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserName", username);

                    int count = (int)cmd.ExecuteScalar();
                    return count > 0;
                }
            }
        }

        public void UpdatePassword(string email, string password)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("UpdateUserPassword", con)) 
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User", email);
                    cmd.Parameters.AddWithValue("@Password", password);
                    cmd.ExecuteNonQuery();

                }
            }
        }


        public void InsertUser(string fullName, string email, string plainPassword)
        {
            using (var con = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand("InsertUser", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserName", fullName);
                cmd.Parameters.AddWithValue("@Email_id", email);
                cmd.Parameters.AddWithValue("@Role", "User");
                cmd.Parameters.AddWithValue("@Password", plainPassword); 

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Collects Email_id from every row, in reader order. Unlike GetAllRecipientEmails, it
        /// keeps duplicates and blanks, and a database NULL becomes an empty string.
        /// </summary>
        public List<string> GetAccountantEmails()
        {
            List<string> emails = new List<string>();

            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("GetAccountantEmails", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            emails.Add(reader["Email_id"].ToString());
                        }
                    }
                }
            }

            return emails;
        }


        /// <summary>
        /// Builds one de-duplicated list of admin addresses plus the current user's managers. Both
        /// procedures run one after the other on a single open connection. Each reader is disposed
        /// before the next command runs, because a connection allows only one open reader unless
        /// multiple active result sets are enabled.
        /// </summary>
        public List<string> GetAllRecipientEmails()
        {
            // The set ignores case, so an address returned by both queries with different
            // capitalization is kept once.
            HashSet<string> emails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();

                using (var cmd = new SqlCommand("GetAdminEmails", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // AddEmailSafely drops null and blank values and trims the rest before
                            // adding.
                            AddEmailSafely(emails, reader["Email_id"]);
                        }
                    }
                }

                using (var cmd = new SqlCommand("GetManagerEmailByUserId", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // Takes the user id from SessionState._User, so the current session must hold
                    // a user.
                    cmd.Parameters.AddWithValue("@UserId", SessionState._User.UserId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            AddEmailSafely(emails, reader["Email_id"]);
                        }
                    }
                }
            }

            // ToList copies the set. The order comes from the HashSet, so admins are not
            // guaranteed to come first.
            return emails.ToList();
        }




        /// <summary>
        /// Same merge as GetAllRecipientEmails, but the second query returns evaluator and manager
        /// addresses for the current user and the given GoalYear.
        /// </summary>
        public List<string> GetAllEvaluatorMangerRecipientEmails(int GoalYear)
        {
            HashSet<string> emails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();

                using (var cmd = new SqlCommand("GetAdminEmails", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            AddEmailSafely(emails, reader["Email_id"]);
                        }
                    }
                }

                using (var cmd = new SqlCommand("GetEvaluatorMangerEmailByUserId", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", SessionState._User.UserId);
                    cmd.Parameters.AddWithValue("@GoalYear", GoalYear);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            AddEmailSafely(emails, reader["Email_id"]);
                        }
                    }
                }
            }

            return emails.ToList();
        }

        /// <summary>
        /// Shared filter for the two merging methods. It skips null and DBNull, trims the text and
        /// skips blanks; the set's case-insensitive comparer then drops repeats, so adding ' ab '
        /// after 'AB' changes nothing.
        /// </summary>
        private static void AddEmailSafely(HashSet<string> emails, object dbValue)
        {
            if (dbValue == null || dbValue == DBNull.Value)
                return;

            string email = dbValue.ToString().Trim();

            if (!string.IsNullOrWhiteSpace(email))
                emails.Add(email);
        }




        /// <summary>
        /// Plain admin list with no trimming or duplicate removal; a NULL Email_id becomes an empty
        /// string.
        /// </summary>
        public List<string> GetAdminEmails()
        {
            List<string> emails = new List<string>();

            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("GetAdminEmails", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            emails.Add(reader["Email_id"].ToString());
                        }
                    }
                }
            }

            return emails;
        }


        /// <summary>
        /// Returns the managers of the user in SessionState._User. Parameters are added before
        /// CommandType is set, which makes no difference because both are used only when
        /// ExecuteReader runs.
        /// </summary>
        public List<string> GetManagerEmailByUserId()
        {
            List<string> emails = new List<string>();

            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("GetManagerEmailByUserId", con))
                {
                    cmd.Parameters.AddWithValue("@UserId", SessionState._User.UserId);
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            emails.Add(reader["Email_id"].ToString());
                        }
                    }
                }
            }

            return emails;
        }




        public List<string> GetUserEmailsById(string UserId)
        {
            List<string> emails = new List<string>();

            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("GetUserEmailsById", con))
                {
                    cmd.Parameters.AddWithValue("@UserIds", UserId);
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            emails.Add(reader["Email_id"].ToString());
                        }
                    }
                }
            }

            return emails;
        }



        /// <summary>
        /// Reads only the first row's Email and Password columns. With no rows, both parts come
        /// back as empty strings, so callers should test for empty text rather than null.
        /// </summary>
        public (string Email, string Password) GetEmailCredentials()
        {
            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("GetEmailCredentials", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    using (var reader = cmd.ExecuteReader())
                    {
                        // Returning from inside the using blocks still disposes the reader, the
                        // command and the connection.
                        if (reader.Read())
                        {
                            return (reader["Email"].ToString(), reader["Password"].ToString());
                        }
                    }
                }
            }

            return (string.Empty, string.Empty);
        }

        public bool ResetLoginFailureState(string userNameOrEmail, bool lockAccount)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("ResetLoginFailureState", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@UserNameOrEmail", userNameOrEmail);
                    cmd.Parameters.AddWithValue("@LockAccount", lockAccount);

                    con.Open();

                    int result = Convert.ToInt32(cmd.ExecuteScalar());

                    // return TRUE if update happened
                    return result > 0;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads firm users through the shared helper, then fills the Exception_Granted and
        /// IsEvaluator columns of the first table from separate map queries, and returns the same
        /// DataSet. The two merges are independent, and each opens its own connection.
        /// </summary>
        public DataSet GetFirmUsers()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetFirmUsers"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    conn.GetDataSet(cmd);
                    MergeExceptionGrantedColumn(conn.DSet);
                    MergeEvaluatorColumn(conn.DSet);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }



        /// <summary>
        /// Returns removed users as the procedure gives them, without the merged flag columns that
        /// GetFirmUsers adds.
        /// </summary>
        public DataSet GetRemovedUsers()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetRemovedUsers"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    conn.GetDataSet(cmd);

                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Reactivates a user, recording the acting user's id and a reason. On failure the error is
        /// logged and rethrown with its original stack.
        /// </summary>
        public void ReactivateUser(int userId, long activatedByUserId, string reason)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand("ReactivateUser", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;

                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@ActivatedByUserId", activatedByUserId);
                    cmd.Parameters.AddWithValue("@Reason", reason);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }




        /// <summary>
        /// Single-user version of GetFirmUsers. It also runs MergeStatusLastWorkingDayColumn, so
        /// the result carries Status and LastWorkingDay even when the procedure leaves them out.
        /// </summary>
        public DataSet GetFirmUsersById(int User_Id)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetFirmUsersById"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_Id", User_Id);
                    conn.GetDataSet(cmd);
                    MergeExceptionGrantedColumn(conn.DSet);
                    MergeEvaluatorColumn(conn.DSet);
                    MergeStatusLastWorkingDayColumn(conn.DSet);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Sets the exception flag for one user on its own connection; the local conn hides the
        /// shared helper field.
        /// </summary>
        public void UpdateUserExceptionGranted(int userId, bool exceptionGranted)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("sp_User_UpdateExceptionGranted", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ExceptionGranted", exceptionGranted);
                    cmd.Parameters.AddWithValue("@UserId", userId);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Sets the evaluator flag for one user, following the same pattern as
        /// UpdateUserExceptionGranted.
        /// </summary>
        public void UpdateUserEvaluator(int userId, bool evaluator)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("sp_User_UpdateEvaluatorFlag", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Evaluator", evaluator);
                    cmd.Parameters.AddWithValue("@UserId", userId);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Inline update. A false status sets Role to 'Removed' and stores the given
        /// LastWorkingDay. A true status sets Role to 'User' and clears LastWorkingDay to NULL
        /// whatever text was passed. So (5, false, some date) removes user 5 with that date, and
        /// (5, true, some date) restores user 5 with no date.
        /// </summary>
        public void UpdateUserStatusLastWorkingDay(int userId, bool status, string lastWorkingDay)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("UPDATE dbo.ZALREVIA_User SET Status = @Status, Role = CASE WHEN @Status = 0 THEN 'Removed' ELSE 'User' END, LastWorkingDay = CASE WHEN @Status = 1 THEN NULL ELSE @LastWorkingDay END WHERE user_id = @UserId", con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@Status", status);
                    // Null or blank text becomes a database NULL. Any other text is parsed by
                    // Convert.ToDateTime under the current culture, and unreadable text throws
                    // FormatException, which the catch logs and rethrows.
                    cmd.Parameters.Add("@LastWorkingDay", SqlDbType.DateTime).Value =
                        string.IsNullOrWhiteSpace(lastWorkingDay) ? (object)DBNull.Value : Convert.ToDateTime(lastWorkingDay);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Changes only LastWorkingDay and leaves Status and Role as they are, using the same
        /// blank-to-NULL and parsing rule as UpdateUserStatusLastWorkingDay.
        /// </summary>
        public void UpdateLastWorkingDay(int userId, string lastWorkingDay)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(connectionString))
                using (SqlCommand cmd = new SqlCommand("UPDATE dbo.ZALREVIA_User SET LastWorkingDay = @LastWorkingDay WHERE user_id = @UserId", con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.Add("@LastWorkingDay", SqlDbType.DateTime).Value =
                        string.IsNullOrWhiteSpace(lastWorkingDay) ? (object)DBNull.Value : Convert.ToDateTime(lastWorkingDay);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Adds Status and LastWorkingDay to the first table only when the table lacks them. It
        /// then fills just the columns it added, from one read of the whole user table.
        /// </summary>
        private void MergeStatusLastWorkingDayColumn(DataSet dataset)
        {
            if (dataset == null || dataset.Tables.Count == 0) return;

            DataTable mergedTable = dataset.Tables[0];
            bool statusAdded = false;
            bool lwdAdded = false;

            if (!mergedTable.Columns.Contains("Status"))
            {
                mergedTable.Columns.Add("Status", typeof(bool));
                statusAdded = true;
            }

            if (!mergedTable.Columns.Contains("LastWorkingDay"))
            {
                mergedTable.Columns.Add("LastWorkingDay", typeof(string));
                lwdAdded = true;
            }

            // When neither column had to be added, the procedure's own values stand and the extra
            // query is skipped.
            if (!statusAdded && !lwdAdded) return;

            var statusMap = new Dictionary<int, bool>();
            var lwdMap = new Dictionary<int, string>();
            // Reads every user's status and last working day once and keys them by id, instead of
            // querying once per row.
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("SELECT user_id, Status, LastWorkingDay FROM dbo.ZALREVIA_User", con))
            using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
            {
                DataTable userTable = new DataTable();
                adapter.Fill(userTable);

                foreach (DataRow ur in userTable.Rows)
                {
                    if (ur["user_id"] != null && ur["user_id"] != DBNull.Value)
                    {
                        int id = Convert.ToInt32(ur["user_id"]);
                        // A NULL status counts as true. The date is written month/day/year, with
                        // '/' replaced by the current culture's date separator, and a NULL date
                        // becomes an empty string.
                        statusMap[id] = ur["Status"] == DBNull.Value ? true : Convert.ToBoolean(ur["Status"]);
                        lwdMap[id] = ur["LastWorkingDay"] == DBNull.Value ? string.Empty : Convert.ToDateTime(ur["LastWorkingDay"]).ToString("MM/dd/yyyy");
                    }
                }
            }

            // Without a User_Id column the rows cannot be matched, so the added columns stay
            // DBNull.
            if (!mergedTable.Columns.Contains("User_Id")) return;

            foreach (DataRow row in mergedTable.Rows)
            {
                // A row with a NULL id gets true and an empty string, but only in the columns this
                // method added.
                if (row["User_Id"] == DBNull.Value)
                {
                    if (statusAdded) row["Status"] = true;
                    if (lwdAdded) row["LastWorkingDay"] = string.Empty;
                    continue;
                }

                int uid = Convert.ToInt32(row["User_Id"]);
                // An id missing from the user table gets false. A NULL id or a NULL stored status
                // gets true instead.
                if (statusAdded)
                    row["Status"] = statusMap.ContainsKey(uid) ? statusMap[uid] : false;
                if (lwdAdded)
                    row["LastWorkingDay"] = lwdMap.ContainsKey(uid) ? lwdMap[uid] : string.Empty;
            }
        }

        /// <summary>
        /// Makes sure the first table has an Exception_Granted column and, when a User_Id column
        /// exists, sets the flag on every row from the sp_User_GetExceptionGrantedMap map. Unlike
        /// the status merge, it overwrites values the procedure already supplied.
        /// </summary>
        private void MergeExceptionGrantedColumn(DataSet dataset)
        {
            if (dataset == null || dataset.Tables.Count == 0) return;

            DataTable mergedTable = dataset.Tables[0];
            if (!mergedTable.Columns.Contains("Exception_Granted"))
            {
                mergedTable.Columns.Add("Exception_Granted", typeof(bool));
            }

            // If the map query returns the same user_id twice, the later row replaces the earlier
            // one. A NULL flag counts as false.
            var exceptionMap = new Dictionary<int, bool>();
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_User_GetExceptionGrantedMap", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable exceptionTable = new DataTable();
                    adapter.Fill(exceptionTable);

                    foreach (DataRow exceptionRow in exceptionTable.Rows)
                    {
                        if (exceptionRow["user_id"] != DBNull.Value)
                        {
                            int userId = Convert.ToInt32(exceptionRow["user_id"]);
                            bool exceptionGranted = exceptionRow["Exception_Granted"] != DBNull.Value
                                && Convert.ToBoolean(exceptionRow["Exception_Granted"]);
                            exceptionMap[userId] = exceptionGranted;
                        }
                    }
                }
            }

            // Without User_Id the column keeps the procedure's values or, if it was just added,
            // stays DBNull.
            if (!mergedTable.Columns.Contains("User_Id"))
            {
                return;
            }

            foreach (DataRow mergedRow in mergedTable.Rows)
            {
                // NULL ids become false. Ids missing from the map also become false, so with a map
                // holding only 7 -> true, User_Id 7 gets true and 8 gets false.
                if (mergedRow["User_Id"] == DBNull.Value)
                {
                    mergedRow["Exception_Granted"] = false;
                    continue;
                }

                int userId = Convert.ToInt32(mergedRow["User_Id"]);
                bool hasException = exceptionMap.ContainsKey(userId) ? exceptionMap[userId] : false;
                mergedRow["Exception_Granted"] = hasException;
            }
        }

        /// <summary>
        /// Same steps as MergeExceptionGrantedColumn, applied to the IsEvaluator column and fed by
        /// sp_User_GetEvaluatorMap.
        /// </summary>
        private void MergeEvaluatorColumn(DataSet dataset)
        {
            if (dataset == null || dataset.Tables.Count == 0) return;

            DataTable mergedTable = dataset.Tables[0];
            if (!mergedTable.Columns.Contains("IsEvaluator"))
            {
                mergedTable.Columns.Add("IsEvaluator", typeof(bool));
            }

            var evaluatorMap = new Dictionary<int, bool>();
            using (SqlConnection con = new SqlConnection(connectionString))
            using (SqlCommand cmd = new SqlCommand("sp_User_GetEvaluatorMap", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;

                using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
                {
                    DataTable evalTable = new DataTable();
                    adapter.Fill(evalTable);

                    foreach (DataRow evalRow in evalTable.Rows)
                    {
                        if (evalRow["user_id"] != DBNull.Value)
                        {
                            int userId = Convert.ToInt32(evalRow["user_id"]);
                            // The && checks for NULL first, so Convert.ToBoolean never receives
                            // DBNull, and a NULL flag reads as false.
                            bool isEval = evalRow["IsEvaluator"] != DBNull.Value
                                && Convert.ToBoolean(evalRow["IsEvaluator"]);
                            evaluatorMap[userId] = isEval;
                        }
                    }
                }
            }

            if (!mergedTable.Columns.Contains("User_Id")) return;

            foreach (DataRow mergedRow in mergedTable.Rows)
            {
                if (mergedRow["User_Id"] == DBNull.Value)
                {
                    mergedRow["IsEvaluator"] = false;
                    continue;
                }

                int userId = Convert.ToInt32(mergedRow["User_Id"]);
                bool isEval = evaluatorMap.ContainsKey(userId) ? evaluatorMap[userId] : false;
                mergedRow["IsEvaluator"] = isEval;
            }
        }

        /// <summary>
        /// Sends the manager id text as one parameter. Null or empty text becomes a database NULL;
        /// any other text is passed as it is.
        /// </summary>
        public void SaveUserManagers(int userId, string managerIds)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("SaveUserManagers"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@ManagerIds", !string.IsNullOrEmpty(managerIds) ? (object)managerIds : DBNull.Value);

                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Updates a firm user's profile through the shared helper. A reference argument becomes
        /// DBNull only when it is null, so an empty string is written as an empty string. The
        /// optional preferredName, HiringDate and lastPromotionDate default to empty strings, not
        /// null.
        /// </summary>
        public void UpdateZALREVIA_FirmUsers(int userId, string jobTitle, string businessContact, string mobileContact, string businessAddress, string stateZip, string country, string manager, string userName, string emailId, int? managerId, int? minHrs, int? userType, string preferredName = "", string HiringDate = "", string lastPromotionDate = "")
        {

            try
            {
                using (SqlCommand cmd = new SqlCommand("UpdateZALREVIA_FirmUsers"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_Id", userId);
                    cmd.Parameters.AddWithValue("@JobTitle", (object)jobTitle ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@BusinessContact", (object)businessContact ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MobileContact", (object)mobileContact ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@BusinessAddress", (object)businessAddress ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@StateZip", (object)stateZip ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Country", (object)country ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Manager", (object)manager ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@user_name", (object)userName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Email_Id", (object)emailId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ManagerId", (object)managerId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Preferred_name", (object)preferredName ?? DBNull.Value);
                    // The two dates are sent as the raw strings, not parsed here as InsertFirmUser
                    // does.
                    cmd.Parameters.AddWithValue("@HiringDate", (object)HiringDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@lastPromotionDate", (object)lastPromotionDate ?? DBNull.Value);
                    // A null int? boxes to null, so ?? picks DBNull. Declaring the Int type keeps
                    // the parameter typed even when its value is DBNull.
                    cmd.Parameters.Add("@MinHrs", SqlDbType.Int).Value = (object)minHrs ?? DBNull.Value;
                    cmd.Parameters.Add("@UserType", SqlDbType.Int).Value = (object)userType ?? DBNull.Value;
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Inserts a firm user inside a serializable transaction and returns the new id from the
        /// procedure's first column. Role is always sent empty, and the exception and evaluator
        /// flags go in the same call, so the merges later read them back.
        /// </summary>
        public int InsertFirmUser(string fullName, string preferredName, string emailId, string jobTitle, string businessContact, string mobileContact, string businessAddress, string stateZip, string country, int? minHrs, int? userType, string hiringDate, string lastPromotionDate, bool exceptionGranted, bool isEvaluator)
        {
            try
            {
                var resolvedMinHrs = minHrs;
                // Default minimum hours: when minHrs is missing and the user type is given and not
                // 2, 8 is used. So (null, 1) gives 8, (null, 2) stays null, (null, null) stays
                // null, and (6, 1) keeps 6.
                if (!resolvedMinHrs.HasValue && userType.HasValue && userType.Value != 2)
                    resolvedMinHrs = 8;

                // The local conn hides the shared helper field; this method manages its own
                // connection and transaction.
                using (SqlConnection conn = new SqlConnection(connectionString))
                {
                    conn.Open();
                    // Serializable isolation keeps its locks until Commit. If anything throws
                    // first, disposing the uncommitted transaction rolls it back.
                    using (SqlTransaction tran = conn.BeginTransaction(IsolationLevel.Serializable))
                    using (SqlCommand cmd = new SqlCommand("sp_User_InsertFirmUser", conn, tran))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@UserName", (object)fullName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@PreferredName", (object)preferredName ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@EmailId", (object)emailId ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Role", string.Empty);
                        cmd.Parameters.AddWithValue("@JobTitle", (object)jobTitle ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@BusinessContact", (object)businessContact ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@MobileContact", (object)mobileContact ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@BusinessAddress", (object)businessAddress ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@StateZip", (object)stateZip ?? DBNull.Value);
                        cmd.Parameters.AddWithValue("@Country", (object)country ?? DBNull.Value);

                        // Blank dates become NULL; other text is parsed by Convert.ToDateTime
                        // under the current culture. A parse failure throws before the command
                        // runs, so nothing is inserted.
                        cmd.Parameters.Add("@HiringDate", SqlDbType.DateTime).Value =
                            string.IsNullOrWhiteSpace(hiringDate) ? DBNull.Value : (object)Convert.ToDateTime(hiringDate);

                        cmd.Parameters.Add("@LastPromotionDate", SqlDbType.DateTime).Value =
                            string.IsNullOrWhiteSpace(lastPromotionDate) ? DBNull.Value : (object)Convert.ToDateTime(lastPromotionDate);
                        cmd.Parameters.Add("@MinHrs", SqlDbType.Int).Value = (object)resolvedMinHrs ?? DBNull.Value;
                        cmd.Parameters.Add("@UserType", SqlDbType.Int).Value = (object)userType ?? DBNull.Value;
                        cmd.Parameters.AddWithValue("@ExceptionGranted", exceptionGranted);
                        cmd.Parameters.AddWithValue("@IsEvaluator", isEvaluator);

                        // Convert.ToInt32 turns a null scalar into 0, so if the procedure returns
                        // no id the method returns 0 after committing.
                        int newUserId = Convert.ToInt32(cmd.ExecuteScalar());
                        tran.Commit();
                        return newUserId;
                    }
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Sets a user's role through the shared helper and ignores any returned result set.
        /// </summary>
        public void UpdateUserRole(int userId, string role)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("UpdateUserRole"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@User_Id", userId);
                    cmd.Parameters.AddWithValue("@Role", role);

                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true when sp_User_IsPageAccessible gives a positive count for the page and role
        /// pair. The unboxing cast requires the count to be an SQL int.
        /// </summary>
        public bool IsPageAccessible(string pageUrl, string role)
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.Globals.conn))
            {
                con.Open();

                using (SqlCommand cmd = new SqlCommand("sp_User_IsPageAccessible", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@PageUrl", pageUrl);
                    cmd.Parameters.AddWithValue("@Role", role);

                    return (int)cmd.ExecuteScalar() > 0;
                }
            }
        }

        /// <summary>
        /// Returns the employee list as the helper's DataSet, with no merged columns.
        /// </summary>
        public DataSet GetEmployeeDetails()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmployeeDetails"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Fetches one employee by id through the shared helper and returns its DataSet unchanged.
        /// </summary>
        public DataSet GetEmployeeDetailById(int ID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEmployeeDetailById"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", ID);
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Existence check for employee records, with the same int-count rule as IsEmailExists.
        /// </summary>
        public bool CheckEmailEmployeeExists(string email)
        {
            using (var con = new SqlConnection(_connectionString))
            {
                con.Open();
                using (var cmd = new SqlCommand("CheckEmailEmployeeExists", con))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@Email_id", email);

                    int count = (int)cmd.ExecuteScalar();
                    return count > 0;
                }
            }
        }


        /// <summary>
        /// A null id is sent as DBNull, leaving the insert-or-update choice to the procedure. The
        /// start date is passed as text, not parsed.
        /// </summary>
        public void InsertOrUpdateEmployee(int? id, string name, string title, string zoomNumber, string location, string emailId, string startDate)
        {

            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertOrUpdateEmployee"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@ID", (object)id ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Name", (object)name ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Title", (object)title ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ZoomNumber", (object)zoomNumber ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Location", (object)location ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Email_id", (object)emailId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@StartDate", (object)startDate ?? DBNull.Value);
                    conn.GetDataSet(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the whole menu definition table; Fill opens and closes the connection.
        /// </summary>
        public DataTable GetSidebarMenuDefinition()
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.Globals.conn))
            using (SqlCommand cmd = new SqlCommand("GetSidebarMenuDefinition", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Returns the MenuId of each row allowed for the role, as strings in reader order. A NULL
        /// MenuId becomes an empty string.
        /// </summary>
        public List<string> GetAllowedMenus(string role)
        {
            List<string> list = new List<string>();

            using (SqlConnection con = new SqlConnection(GlobalVariables.Globals.conn))
            using (SqlCommand cmd = new SqlCommand("GetAllowedMenusByRole", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@Role", role);
                con.Open();

                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                        list.Add(dr["MenuId"].ToString());
                }
            }
            return list;
        }


        /// <summary>
        /// Returns the user's favorite menus exactly as sp_User_GetFavoriteMenus gives them.
        /// </summary>
        public DataTable GetUserFavoriteMenus(int userId)
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.Globals.conn))
            using (SqlCommand cmd = new SqlCommand("sp_User_GetFavoriteMenus", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserId", userId);

                using (SqlDataAdapter da = new SqlDataAdapter(cmd))
                {
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    return dt;
                }
            }
        }

        /// <summary>
        /// Adds one favorite with the menu id, title and URL given.
        /// </summary>
        public void AddUserFavoriteMenu(int userId, string menuId, string menuTitle, string menuUrl)
        {
            using (SqlConnection con = new SqlConnection(GlobalVariables.Globals.conn))
            using (SqlCommand cmd = new SqlCommand("sp_User_AddFavoriteMenu", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@MenuId", menuId);
                cmd.Parameters.AddWithValue("@MenuTitle", menuTitle);
                cmd.Parameters.AddWithValue("@MenuUrl", menuUrl);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Saves the order of favorites from the array: position i gets sort order i + 1. Blank ids
        /// are skipped but keep their slot, so ['a', '', 'b'] stores a = 1 and b = 3. Updates run
        /// one command at a time on a single connection with no transaction, so an error stops the
        /// loop after the earlier positions have been written.
        /// </summary>
        public void UpdateUserFavoriteMenuOrder(int userId, string[] menuIds)
        {
            // A null or empty array means there is nothing to reorder, so no connection is opened.
            if (menuIds == null || menuIds.Length == 0)
                return;

            using (SqlConnection con = new SqlConnection(GlobalVariables.Globals.conn))
            {
                con.Open();

                for (int i = 0; i < menuIds.Length; i++)
                {
                    string menuId = menuIds[i];
                    if (string.IsNullOrWhiteSpace(menuId))
                        continue;

                    using (SqlCommand cmd = new SqlCommand("sp_User_UpdateFavoriteMenuOrder", con))
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.AddWithValue("@SortOrder", i + 1);
                        cmd.Parameters.AddWithValue("@UserId", userId);
                        cmd.Parameters.AddWithValue("@MenuId", menuId);

                        cmd.ExecuteNonQuery();
                    }
                }
            }
        }        public void RemoveUserFavoriteMenu(int userId, string menuId)
        {
            // RemoveUserFavoriteMenu runs sp_User_RemoveFavoriteMenu for one user and menu id on
            // its own connection.
            using (SqlConnection con = new SqlConnection(GlobalVariables.Globals.conn))
            using (SqlCommand cmd = new SqlCommand("sp_User_RemoveFavoriteMenu", con))
            {
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@MenuId", menuId);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
