/*
 * Sends client records, contacts, portal logins, bank details, state tax rows, tax form lookups
 * and spreadsheet imports to named stored procedures, and returns what those procedures produce.
 * Nearly every method builds a SqlCommand, adds named parameters, and passes it to the single
 * Connection field. It then returns that object's Data after GetDataTable, or its DSet after
 * GetDataSet, so each result is read from shared state right after the call that filled it.
 * GetNextWorkingDayFromDb and InsertClientsBulk skip that field and open their own SqlConnection
 * from the configured connection string. Most failures are passed to the inherited InsertErrorlog
 * and then rethrown, so callers still see the exception.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.SqlServer.Server;

namespace ElreDor.Classes
{
    /// <summary>
    /// Inherits InsertErrorlog from ErrorLog, which the catch blocks call before rethrowing. Every
    /// method on one instance works through the same conn field and reads its result from that
    /// object's Data or DSet members.
    /// </summary>
    public class ClientClass:ErrorLog
    {

        /// <summary>
        /// The one Connection object that every command-based method uses. Each call hands it a
        /// command and then reads conn.Data or conn.DSet, so the fill call must run before the
        /// read.
        /// </summary>
        Connection conn = new Connection();
        /// <summary>
        /// Read once when the instance is created. Only GetNextWorkingDayFromDb and
        /// InsertClientsBulk use it, to open connections of their own instead of going through
        /// conn.
        /// </summary>
        string connectionString = DbConfig.GetConnectionString();

        #region INSERT_CLIENT
        /// <summary>
        /// Passes the five arguments to Insert_client exactly as given. A null argument becomes a
        /// parameter whose value is null rather than DBNull, and no date text is converted here.
        /// The returned table holds whatever the procedure selects.
        /// </summary>
        public DataTable InsertClient(string ClientName, string Email, string Phone, string IRSDeadLIne,
                string Address)
        {
            try
            {
                // The command is built with only a procedure name; no connection or command type
                // is set here. It goes to conn.GetDataTable exactly as built.
                using (SqlCommand cmd = new SqlCommand("Insert_client"))
                {

                    cmd.Parameters.AddWithValue("@ClientName", ClientName);
                    cmd.Parameters.AddWithValue("@Email", Email);
                    cmd.Parameters.AddWithValue("@Phone", Phone);
                    cmd.Parameters.AddWithValue("@IRSDeadLIne", IRSDeadLIne);
                    cmd.Parameters.AddWithValue("@Address", Address);
                    conn.GetDataTable(cmd);
                    // The table is taken from conn.Data only after GetDataTable has run with this
                    // command. Keep the two lines in this order.
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded through the inherited InsertErrorlog first, so it is
                // logged even though the caller also receives it.
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds one contact for clientID. The parameters are matched by name, so the order of the
        /// AddWithValue calls does not have to follow the argument order. isPrimary is sent as a
        /// bool.
        /// </summary>
        public DataTable InsertClientContact(int clientID,string name,string CountryCode, string phoneNumber, string email, string notes, bool isPrimary)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertClientContact"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    // EntityID is always 0 for contacts added here, so the new row is tied to its
                    // owner only through ClientID.
                    cmd.Parameters.AddWithValue("@EntityID", 0);
                    cmd.Parameters.AddWithValue("@CountryCode", CountryCode);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@PhoneNumber", phoneNumber);
                    cmd.Parameters.AddWithValue("@Email", email);
                    cmd.Parameters.AddWithValue("@Notes", notes);
                    cmd.Parameters.AddWithValue("@IsPrimary", isPrimary);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }
        #endregion

        #region Delete Client Details
        /// <summary>
        /// Takes only the client ID. Nothing narrows the delete to a single contact, so its scope
        /// is whatever DeleteClientContact covers for that ClientID.
        /// </summary>
        public DataTable DeleteClientContact(int clientID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteClientContact"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Like DeleteClientContact, this takes only the client ID and passes nothing that picks
        /// out one portal row.
        /// </summary>
        public DataTable DeleteClientPortalDetails(int clientID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteClientPortalDetails"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds one portal login row. isActive defaults to true, so callers that omit it create an
        /// active entry. EntityID is fixed at 0, as in the other insert methods.
        /// </summary>
        public DataTable InsertClientPortalInformation(int clientID, string PortalName, string UserName, string Password, string PortalLink, bool isActive = true)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertClientPortalInformation"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    cmd.Parameters.AddWithValue("@EntityID", 0);
                    cmd.Parameters.AddWithValue("@PortalName", PortalName);
                    cmd.Parameters.AddWithValue("@UserName", UserName);
                    cmd.Parameters.AddWithValue("@Password", Password);
                    cmd.Parameters.AddWithValue("@PortalLink", PortalLink);
                    cmd.Parameters.AddWithValue("@IsActive", isActive);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // A bare throw rethrows the caught exception with its original stack trace after
                // it has been logged.
                throw;
            }
        }
        //this is for update client portal details
        public void UpsertClientPortalDetails(PortalDetail p, int clientID)
        {
            try
            {
                // Insert-or-update for a single PortalDetail, keyed by p.ID together with
                // clientID. Nothing is returned.
                using (SqlCommand cmd = new SqlCommand("UpsertClientPortalDetails"))
                {
                    // p is first dereferenced here. A null p therefore raises
                    // NullReferenceException, which the catch logs and rethrows.
                    cmd.Parameters.AddWithValue("@ID", p.ID);
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    cmd.Parameters.AddWithValue("@EntityID", 0);
                    // Null string fields on p are replaced with empty strings rather than DBNull,
                    // so a missing value reaches the procedure as an empty string.
                    cmd.Parameters.AddWithValue("@PortalName", p.PortalName ?? "");
                    cmd.Parameters.AddWithValue("@UserName", p.UserName ?? "");
                    cmd.Parameters.AddWithValue("@Password", p.Password ?? "");
                    cmd.Parameters.AddWithValue("@PortalLink", p.PortalLink ?? "");
                    cmd.Parameters.AddWithValue("@IsActive", p.IsActive); 
                    // The table the procedure may return is discarded because the method is void.
                    conn.GetDataTable(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes only the client ID, like the other Delete methods here, with nothing that selects
        /// a single bank row.
        /// </summary>
        public DataTable DeleteClientBankDetails(int clientID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteClientBankDetails"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }


        /// <summary>
        /// Adds one bank detail row from sixteen string arguments and a bool. Because the strings
        /// are positional and share one type, swapping two arguments at a call site compiles but
        /// stores values in the wrong columns. For example, WireRoutingNumber is the eighth
        /// argument and comes before cvv. isActive defaults to true.
        /// </summary>
        public DataTable InsertClientBankDetails(int clientID, string bankName, string accountHolderName, string accountNumber,
            string creditDebitCardNumber, string swiftCode, string otherTransferCode, string WireRoutingNumber, string cvv, string Other, string expirationDate, string country,
            string BankUserName, string BankPassword, string AccountType, string ACHRoutingNumber, bool isActive = true)
        {
            try
            {
                // Every string is sent as given, so null stays a null parameter value here, while
                // the upsert below turns null into an empty string.
                using (SqlCommand cmd = new SqlCommand("InsertClientBankDetails"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    cmd.Parameters.AddWithValue("@EntityID", 0);
                    cmd.Parameters.AddWithValue("@BankName", bankName);
                    cmd.Parameters.AddWithValue("@AccountHolderName", accountHolderName);
                    cmd.Parameters.AddWithValue("@AccountNumber", accountNumber);
                    cmd.Parameters.AddWithValue("@CreditDebitCardNumber", creditDebitCardNumber);
                    cmd.Parameters.AddWithValue("@SWIFTCode", swiftCode);
                    cmd.Parameters.AddWithValue("@OtherTransferCode", otherTransferCode);
                    cmd.Parameters.AddWithValue("@WireRoutingNumber", WireRoutingNumber);
                    cmd.Parameters.AddWithValue("@CVV", cvv);
                    cmd.Parameters.AddWithValue("@Other", Other);
                    cmd.Parameters.AddWithValue("@ExpirationDate", expirationDate);
                    cmd.Parameters.AddWithValue("@Country", country);
                    cmd.Parameters.AddWithValue("@BankUserName", BankUserName);
                    cmd.Parameters.AddWithValue("@BankPassword", BankPassword);
                    cmd.Parameters.AddWithValue("@AccountType", AccountType);
                    cmd.Parameters.AddWithValue("@ACHRoutingNumber", ACHRoutingNumber);
                    cmd.Parameters.AddWithValue("@IsActive", isActive);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        //this is for upsert Bank Details
        public void UpsertClientBankDetails(BankDetail b, int clientID)
        {
            try
            {
                // Insert-or-update for a single BankDetail, keyed by b.ID and clientID. A null b
                // throws on the next line, and that exception is logged and rethrown.
                using (SqlCommand cmd = new SqlCommand("UpsertClientBankDetails"))
                {
                    cmd.Parameters.AddWithValue("@ID", b.ID);
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    cmd.Parameters.AddWithValue("@EntityID", 0);
                    // Each null string field is sent as an empty string, the same convention
                    // UpsertClientPortalDetails uses.
                    cmd.Parameters.AddWithValue("@BankName", b.BankName ?? "");
                    cmd.Parameters.AddWithValue("@AccountHolderName", b.AccountHolderName ?? "");
                    cmd.Parameters.AddWithValue("@AccountNumber", b.AccountNumber ?? "");
                    cmd.Parameters.AddWithValue("@CreditDebitCardNumber", b.CreditDebitCardNumber ?? "");
                    cmd.Parameters.AddWithValue("@SWIFTCode", b.SWIFTCode ?? "");
                    cmd.Parameters.AddWithValue("@OtherTransferCode", b.OtherTransferCode ?? "");
                    cmd.Parameters.AddWithValue("@CVV", b.CVV ?? "");
                    cmd.Parameters.AddWithValue("@Other", b.Other ?? "");
                    cmd.Parameters.AddWithValue("@ExpirationDate", b.ExpirationDate ?? "");
                    cmd.Parameters.AddWithValue("@Country", b.Country ?? "");
                    cmd.Parameters.AddWithValue("@BankUserName", b.BankUserName ?? "");
                    cmd.Parameters.AddWithValue("@BankPassword", b.BankPassword ?? "");
                    cmd.Parameters.AddWithValue("@AccountType", b.AccountType ?? "");
                    cmd.Parameters.AddWithValue("@ACHRoutingNumber", b.ACHRoutingNumber ?? "");
                    // WireRoutingNumber is added last here but second-to-last in the insert. The
                    // parameters are named, so their position in the collection carries no
                    // meaning.
                    cmd.Parameters.AddWithValue("@WireRoutingNumber", b.WireRoutingNumber ?? "");
                    cmd.Parameters.AddWithValue("@IsActive", b.IsActive);
                    // Any table the procedure returns is ignored.
                    conn.GetDataTable(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes only the client ID and passes nothing that narrows the delete to one state, form
        /// or year.
        /// </summary>
        public DataTable DeleteStateTaxDetail(int clientID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteStateTaxDetail"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Adds one state tax row. dueDate, extendedMonth and ExtensionDueDate stay as text and are
        /// passed unconverted, unlike the date handling in InsertOrUpdateClient.
        /// </summary>
        public DataTable InsertStateTaxDetail(int clientID, string state,
            string formType, string formName, string dueDate, string extendedMonth,string ExtensionDueDate)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertStateTaxDetail"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientID);
                    cmd.Parameters.AddWithValue("@EntityID", 0);
                    cmd.Parameters.AddWithValue("@State", state);
                    cmd.Parameters.AddWithValue("@FormType", formType);
                    cmd.Parameters.AddWithValue("@FormName", formName);
                    cmd.Parameters.AddWithValue("@DueDate", dueDate);
                    cmd.Parameters.AddWithValue("@ExtendedMonth", extendedMonth);
                    cmd.Parameters.AddWithValue("@ExtensionDueDate", ExtensionDueDate);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }
        #endregion

        public DataTable InsertOrUpdateClient(string clientIdString, string firstName, string lastName, string country,
    string state, string lifecycleStage, string signedDate, string typeOfTaxNumber, string number, string CountryCode,
    string phone, string dob, string email, string notes, string AccountNumber, string Locator, string mailingCountry, 
    string mailingAddress1, string mailingAddress2, string mailingCity, string mailingState, string mailingProvince, 
    string mailingZip, string mailingPostalcode, string permanentCountry, string permanentAddress1, string permanentAddress2, 
           string permanentCity, string permanentState, string permanentProvince, string permanentZip, string permanentPostalcode,
           string DifficultyType = null, string Tag = null,string ClientNameTimesheet=null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertOrUpdateClient"))
                {
                    // Handle ClientID null for new records
                    cmd.Parameters.AddWithValue("@Type", "Individual");

                    // clientIdString "42" parses to 42. Null, an empty string, or text such as
                    // "4x" all leave clientId null, so non-numeric input is treated the same as no
                    // ID at all.
                    int? clientId = null;
                    if (!string.IsNullOrEmpty(clientIdString) && int.TryParse(clientIdString, out int parsedId))
                    {
                        clientId = parsedId;
                    }

                    // Casting to object lets the nullable int and DBNull share one ?? expression.
                    // A null clientId becomes DBNull.Value.
                    cmd.Parameters.AddWithValue("@ClientID", (object)clientId ?? DBNull.Value);
                    // (object)x ?? DBNull.Value converts only null into DBNull. An empty string
                    // from a blank field is still sent as an empty string.
                    cmd.Parameters.AddWithValue("@FirstName", (object)firstName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@LastName", (object)lastName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@CCountry", (object)country ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@State", (object)state ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@LifecycleStage", (object)lifecycleStage ?? DBNull.Value);
                    // Null or empty date text sends DBNull. Other text goes through
                    // Convert.ToDateTime using the current culture, and text that is not a date
                    // throws FormatException before the command runs, so nothing is sent to the
                    // database.
                    cmd.Parameters.AddWithValue("@SignedDate", string.IsNullOrEmpty(signedDate) ? (object)DBNull.Value : Convert.ToDateTime(signedDate));
                    cmd.Parameters.AddWithValue("@TypeofTaxNumber", (object)typeOfTaxNumber ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Number", (object)number ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@CountryCode", (object)CountryCode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Phone", (object)phone ?? DBNull.Value);
                    // DOB follows the same rule as SignedDate: empty becomes DBNull, a parseable
                    // value becomes a DateTime, and anything else aborts the call.
                    cmd.Parameters.AddWithValue("@DOB", string.IsNullOrEmpty(dob) ? (object)DBNull.Value : Convert.ToDateTime(dob));
                    cmd.Parameters.AddWithValue("@Email", (object)email ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Notes", (object)notes ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@AccountNumber", (object)AccountNumber ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Locator", (object)Locator ?? DBNull.Value);
                    // Individuals always get the literal "12/31" as TaxYearEnd, whereas the entity
                    // method passes the caller's taxYearEnd.
                    cmd.Parameters.AddWithValue("@TaxYearEnd", (object)"12/31");
                    cmd.Parameters.AddWithValue("@MailingCountry", (object)mailingCountry ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress1", (object)mailingAddress1 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress2", (object)mailingAddress2 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingCity", (object)mailingCity ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingState", (object)mailingState ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingProvince", (object)mailingProvince ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingZip", (object)mailingZip ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingPostalcode", (object)mailingPostalcode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentCountry", (object)permanentCountry ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress1", (object)permanentAddress1 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress2", (object)permanentAddress2 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentCity", (object)permanentCity ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentState", (object)permanentState ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentProvince", (object)permanentProvince ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentZip", (object)permanentZip ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentPostalcode", (object)permanentPostalcode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@DifficultyType", (object)DifficultyType ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Tag", (object)Tag ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ClientNameTimesheet", (object)ClientNameTimesheet ?? DBNull.Value);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }



        /// <summary>
        /// Deletes one client by ID. Unlike most methods above, this one sets the command type
        /// explicitly.
        /// </summary>
        public DataTable DeleteClient(string clientId)
        {
            try
            {
                if (string.IsNullOrEmpty(clientId))
                {
                    // This throw sits inside the try, so a missing ID is also passed to
                    // InsertErrorlog before it reaches the caller.
                    throw new ArgumentNullException(nameof(clientId));
                }

                using (SqlCommand cmd = new SqlCommand("DeleteClient"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    // "12" converts to 12L. Text such as "12a" throws FormatException, and a
                    // number beyond the long range throws OverflowException. Both are logged and
                    // rethrown.
                    cmd.Parameters.AddWithValue("@ClientID", Convert.ToInt64(clientId));
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Takes no input and returns the first table produced by GetClientBackupData.
        /// </summary>
        public DataTable GetClientBackupData()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetClientBackupData"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs sp_Insert_Project_Tiers with no parameters and returns its table. Errors are logged
        /// and rethrown like the other methods here.
        /// </summary>
        public DataTable Import_Project_Tiers()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("sp_Insert_Project_Tiers"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

         /// <summary>
         /// Takes no arguments and passes no parameters, so the call cannot be limited to any one
         /// client.
         /// </summary>
         public DataTable Truncate_ClientInformation()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("Truncate_ClientInformation"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        #region Entity

        public DataTable InsertOrUpdateClientEntity(string clientIdString, string businessName, string companyNickName, string country,
    string State, string lifecycleStage, string signedDate, string einNumber, string entityType, string CountryCode,
    string businessPhone, string taxYearEnd, string industry, string notes, string AccountNumber, string Locator, string k1Deadline,
    string estimatedK1Deadline, string mailingCountry, string mailingAddress1, string mailingAddress2, string mailingCity,
    string mailingState, string mailingProvince, string mailingZip, string mailingPostalcode, string permanentCountry, string permanentAddress1,
    string permanentAddress2, string permanentCity, string permanentState, string permanentProvince, string permanentZip, string permanentPostalcode,
    string entityOrigin, string engagementLetterStatus, string DifficultyType = null, string Tag = null, string ClientNameTimesheet = null)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertOrUpdateClient"))
                {
                    cmd.Parameters.AddWithValue("@Type", "Entity");

                    int? clientId = null;
                    if (!string.IsNullOrEmpty(clientIdString) && int.TryParse(clientIdString, out int parsedId))
                    {
                        clientId = parsedId;
                    }

                    cmd.Parameters.AddWithValue("@ClientID", (object)clientId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@BusinessName", (object)businessName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@CompanyNickName", (object)companyNickName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Industry", (object)industry ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@CCountry", (object)country ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@State", (object)State ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@LifecycleStage", (object)lifecycleStage ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@EntityOrigin", (object)entityOrigin ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@EngagementLetterStatus", (object)engagementLetterStatus ?? DBNull.Value);
                    // The tax number type is fixed at "E", and the caller's einNumber goes into
                    // @Number.
                    cmd.Parameters.AddWithValue("@TypeofTaxNumber", "E");
                    cmd.Parameters.AddWithValue("@Number", (object)einNumber ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@TypeOfEntity", (object)entityType ?? DBNull.Value);
                    // Both K1 dates use the same conversion as SignedDate: empty becomes DBNull,
                    // and unparseable text throws FormatException before anything is sent.
                    cmd.Parameters.AddWithValue("@K1Deadline", string.IsNullOrEmpty(k1Deadline) ? (object)DBNull.Value : Convert.ToDateTime(k1Deadline));
                    cmd.Parameters.AddWithValue("@EstimatedK1Deadline", string.IsNullOrEmpty(estimatedK1Deadline) ? (object)DBNull.Value : Convert.ToDateTime(estimatedK1Deadline));
                    cmd.Parameters.AddWithValue("@CountryCode", (object)CountryCode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@BusinessPhoneNumber", (object)businessPhone ?? DBNull.Value);
                    // Unlike the individual path, taxYearEnd comes from the caller and is sent as
                    // raw text, with null becoming DBNull.
                    cmd.Parameters.AddWithValue("@TaxYearEnd", (object)taxYearEnd ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@SignedDate", string.IsNullOrEmpty(signedDate) ? (object)DBNull.Value : Convert.ToDateTime(signedDate));
                    cmd.Parameters.AddWithValue("@Notes", (object)notes ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@AccountNumber", (object)AccountNumber ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Locator", (object)Locator ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingCountry", (object)mailingCountry ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress1", (object)mailingAddress1 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress2", (object)mailingAddress2 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingCity", (object)mailingCity ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingState", (object)mailingState ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingProvince", (object)mailingProvince ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingZip", (object)mailingZip ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingPostalcode", (object)mailingPostalcode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentCountry", (object)permanentCountry ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress1", (object)permanentAddress1 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress2", (object)permanentAddress2 ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentCity", (object)permanentCity ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentState", (object)permanentState ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentProvince", (object)permanentProvince ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentZip", (object)permanentZip ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentPostalcode", (object)permanentPostalcode ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@DifficultyType", (object)DifficultyType ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Tag", (object)Tag ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ClientNameTimesheet", (object)ClientNameTimesheet ?? DBNull.Value);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }
        #endregion

        #region Tax Forms
        /// <summary>
        /// Looks up tax forms for a state. TaxYearMonth defaults to an empty string and is sent as
        /// an empty string, not DBNull, which differs from GetTaxFormByForTypeName. This catch does
        /// not call InsertErrorlog, so failures are only rethrown.
        /// </summary>
        public DataSet GetStateWiseTaxForm(string StateName, string TaxYearMonth = "")
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetStateWiseTaxForm"))
                {

                    cmd.Parameters.AddWithValue("@StateName", StateName);
                    cmd.Parameters.AddWithValue("@TaxYearMonth", TaxYearMonth);
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks the database scalar function dbo.GetNextWorkingDay for the next working day after
        /// inputDate and returns it as text. It opens and disposes its own connection rather than
        /// using conn.
        /// </summary>
        public string GetNextWorkingDayFromDb(DateTime inputDate)
        {
            try
            {
                using (SqlConnection Cn = new SqlConnection(connectionString))
                {
                    // Uses a text command that selects the function's value, so the function's
                    // result arrives as the single column of a single row.
                    using (SqlCommand cmd = new SqlCommand("SELECT dbo.GetNextWorkingDay(@InputDate)", Cn))
                    {
                        cmd.CommandType = CommandType.Text;
                        cmd.Parameters.AddWithValue("@InputDate", inputDate);
                        Cn.Open();
                        var result = cmd.ExecuteScalar();
                        // If the function returns NULL, ExecuteScalar yields DBNull and
                        // Convert.ToDateTime throws InvalidCastException. That exception is
                        // rethrown without being logged.
                        var date = Convert.ToDateTime(result);
                        // The pattern gives month and day without leading zeros and a four-digit
                        // year. The slash in a custom format string stands for the current
                        // culture's date separator.
                        return date.ToString("M/d/yyyy");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        

        /// <summary>
        /// Calls the procedure GetTaxFormByForTypeName1, whose name differs from the method's. An
        /// empty TaxYearMonth sends DBNull, "6" sends the integer 6, and non-numeric text throws
        /// FormatException, which is rethrown without logging.
        /// </summary>
        public DataSet GetTaxFormByForTypeName(string FormType, string FormName, string StateName, string TaxYearMonth = "")
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetTaxFormByForTypeName1"))
                {
                    cmd.Parameters.AddWithValue("@FormType", FormType);
                    cmd.Parameters.AddWithValue("@FormName", FormName);
                    cmd.Parameters.AddWithValue("@StateName", StateName);
                    cmd.Parameters.AddWithValue("@TaxYearMonth", string.IsNullOrEmpty(TaxYearMonth) ? (object)DBNull.Value : Convert.ToInt32(TaxYearMonth));
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region  Client Listing

        /// <summary>
        /// Takes no parameters and returns the whole DataSet, which can carry more than one result
        /// table.
        /// </summary>
        public DataSet GetClients()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetClients"))
                {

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
        /// Takes no parameters and returns every table the ExportClient procedure selects.
        /// </summary>
        public DataSet ExportClient()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("ExportClient"))
                {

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
        /// A null UserId sends DBNull; otherwise the long value is boxed and sent as is.
        /// </summary>
        public DataSet GetAllClients(long? UserId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetAllClients"))
                {
                    cmd.Parameters.AddWithValue("@UserId", UserId ?? (object)DBNull.Value);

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
        /// Returns every table produced for the given Id. The procedure receives only this one
        /// number.
        /// </summary>
        public DataSet GetProjectDetailsForClientOrEntity(int Id)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetProjectDetailsForClientOrEntity"))
                {
                    cmd.Parameters.AddWithValue("@Id", Id);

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
        /// Returns the DataSet for the single Id passed to GetContactsById.
        /// </summary>
        public DataSet GetContactsById(int Id)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetContactsById"))
                {
                    cmd.Parameters.AddWithValue("@Id", Id);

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
        /// Calls the procedure GetClientsByID, whose name is plural, with the given ClientID.
        /// </summary>
        public DataSet GetClientByID(int ClientID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetClientsByID"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", ClientID);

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
        /// Sends the one Id to GetClientOrEntityById and returns all tables it produces.
        /// </summary>
        public DataSet GetClientOrEntityById(int Id)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetClientOrEntityById"))
                {
                    cmd.Parameters.AddWithValue("@Id", Id);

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
        /// ParentName is sent as given, so null becomes a null parameter value rather than DBNull.
        /// </summary>
        public DataSet GetParentClientInfo(string ParentName)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetParentClientInfo"))
                {
                    cmd.Parameters.AddWithValue("@ParentName", ParentName);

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
        /// Sends the tax number text to CheckTaxNumberExists and returns that procedure's DataSet
        /// unchanged, without interpreting it.
        /// </summary>
        public DataSet CheckTaxNumberExists(string Number)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("CheckTaxNumberExists"))
                {
                    cmd.Parameters.AddWithValue("@Number", Number);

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
        /// Returns the DataSet from CheckParentClientExists for the given ParentName, without
        /// reading any flag from it here.
        /// </summary>
        public DataSet CheckParentClientExists(string ParentName)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("CheckParentClientExists"))
                {
                    cmd.Parameters.AddWithValue("@ParentName", ParentName);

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
        /// Sends the client ID and the deleting user to SoftDeleteClientAndChildren. The command
        /// type is set explicitly here.
        /// </summary>
        public DataTable SoftDeleteClientAndChildren(int clientId, string deletedBy)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("SoftDeleteClientAndChildren");
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.AddWithValue("@ClientID", clientId);
                // The procedure parameter is named @DeleteBy, while the C# argument is deletedBy.
                cmd.Parameters.AddWithValue("@DeleteBy", deletedBy);
                // Execute the command
                conn.GetDataTable(cmd);
                return conn.Data;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }


        /// <summary>
        /// Looks up a user by name and returns the procedure's table. This catch rethrows without
        /// calling InsertErrorlog.
        /// </summary>
        public DataTable GetUserIdByName(string userName)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("GetUserIdByName");
                cmd.CommandType = CommandType.StoredProcedure;

                // Add the parameters to the command
                cmd.Parameters.AddWithValue("@UserName", userName);

                // Execute the command
                conn.GetDataTable(cmd);
                return conn.Data;
            }

            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// Works like GetUserIdByName but for locations, and its failures are likewise rethrown
        /// without logging.
        /// </summary>
        public DataTable GetLocationIdByName(string locationName)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("GetLocationIdByName");
                cmd.CommandType = CommandType.StoredProcedure;

                // Add the parameters to the command
                cmd.Parameters.AddWithValue("@LocationName", locationName);

                // Execute the command
                conn.GetDataTable(cmd);
                return conn.Data;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #region For Import
        /// <summary>
        /// Import overload that maps one spreadsheet-shaped DataRow onto InsertClientInformation.
        /// Every column is read by its exact header text, so a header that is missing or spelled
        /// differently makes the row indexer throw ArgumentException. That exception is logged and
        /// rethrown.
        /// </summary>
        public DataTable InsertClient(DataRow row)
        {
            try
            {
                SqlCommand cmd = new SqlCommand("InsertClientInformation");
                cmd.CommandType = CommandType.StoredProcedure;

                // Add the parameters to the command, making sure to use DBNull.Value if the value is null
                cmd.Parameters.AddWithValue("@SrNo", row["SrNo"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@RecordType", row["Record Type"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Client", row["Client"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ClientTAG", row["Client TAG"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@ParentName", row["Parent Name"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@BusinessName", row["Business Name"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@IndividualName", row["Individual Name"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PrimaryContactName", row["Primary Contact Name"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PrimaryContactPhone", row["Primary Contact (Phone)"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PrimaryContactEmail", row["Primary Contact (Email)"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@SecondaryContactName", row["Secondary Contact Name"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@SecondaryContactPhone", row["Secondary Contact (Phone)"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@SecondaryContactEmail", row["Secondary Contact (Email)"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CompanyNickName", row["Company NickName"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Industry", row["Industry"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@CountryOfCitizenship", row["Country of Citizenship"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@StateOfHeadquarter", row["State of Headquarter"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@LifecycleStage", row["Lifecycle Stage"] ?? DBNull.Value);
                // Date columns go through ParseDate. Unparseable text therefore becomes DBNull
                // instead of failing the row, unlike the Convert.ToDateTime calls in the save
                // methods.
                cmd.Parameters.AddWithValue("@SignedDate", ParseDate(row["Signed Date"]));
                cmd.Parameters.AddWithValue("@TypeOfTaxNumber", row["Type of TaxNumber"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@TaxNumber", row["Number"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@TypeOfEntity", row["Type Of Entity"] ?? DBNull.Value);
                // Tax Year End is parsed as a full date here, while the interactive save methods
                // pass it as text.
                cmd.Parameters.AddWithValue("@TaxYearEnd", ParseDate(row["Tax Year End"]));
                cmd.Parameters.AddWithValue("@BusinessPhoneNumber", row["Business Phone Number"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Phone", row["Phone"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@DateOfBirth", ParseDate(row["Date of Birth"]));
                cmd.Parameters.AddWithValue("@Email", row["Email"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Notes", row["Notes"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingCountry", row["Mailing Country"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingAddress1", row["Mailing Address 1"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingAddress2", row["Mailing Address 2"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingCity", row["Mailing City"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingState", row["Mailing State"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingProvince", row["Mailing Province"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingZipCode", row["Mailing Zip Code"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@MailingPostalCode", row["Mailing Postal Code"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentAddressIsTheSame", row["Permanent address is the same"] ?? DBNull.Value);
                // The permanent-address headers contain two spaces after "Permanent". The source
                // table must use exactly that spelling or the lookup throws.
                cmd.Parameters.AddWithValue("@PermanentCountry", row["Permanent  Country"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentAddress1", row["Permanent  Address 1"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentAddress2", row["Permanent  Address 2"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentCity", row["Permanent  City"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentState", row["Permanent  State"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentProvince", row["Permanent  Province"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentZipCode", row["Permanent  Zip Code"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@PermanentPostalCode", row["Permanent  Postal Code"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Location", row["Location"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Lead", row["Lead"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Deadline", ParseDate(row["Deadline"]));
                cmd.Parameters.AddWithValue("@CoLead", row["Co-Lead"] ?? DBNull.Value);
                // The co-lead deadline is read from a column headed "Deadline.1", separate from
                // the "Deadline" column used for the lead.
                cmd.Parameters.AddWithValue("@CoLeadDeadline", ParseDate(row["Deadline.1"]));
                cmd.Parameters.AddWithValue("@Tier1", row["Tier1"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Tier2", row["Tier2"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Tier3", row["Tier3"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@FederalTax", row["Federal Tax"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@TaxCompliance", row["Tax Compliance"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@AdvisoryServices", row["Advisory Services"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Bookkeeping", row["Bookkeeping"] ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@AdministrativeTasksNonChg", row["Administrative Tasks (NonChg)"] ?? DBNull.Value);

                // Execute the command
                conn.GetDataTable(cmd);
                return conn.Data;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex); // Log the exception
                throw ex; // Rethrow the exception to be handled elsewhere
            }
        }

        /// <summary>
        /// Turns a cell value into a DateTime or DBNull. Null and DBNull return DBNull. Otherwise
        /// the value's text is parsed with the current culture; for example, a cell holding "not a
        /// date" returns DBNull, so bad dates are silently dropped.
        /// </summary>
        private object ParseDate(object input)
        {
            if (input == null || input == DBNull.Value)
            {
                return DBNull.Value;
            }

            DateTime parsedDate;
            // Because TryParse reads ToString() output, a cell that already holds a DateTime is
            // parsed back from its own text, and the result follows the current culture.
            if (DateTime.TryParse(input.ToString(), out parsedDate))
            {
                // Convert back to an object to return DateTime or DBNull.Value
                return parsedDate;
            }

            return DBNull.Value;
        }

        /// <summary>
        /// Sends a whole DataTable in one call as a table-valued parameter. dt's columns must line
        /// up with dbo.ClientInformationType. There is no try/catch, so errors reach the caller
        /// without passing through InsertErrorlog.
        /// </summary>
        public void InsertClientsBulk(DataTable dt)
        {
            // This local conn is a SqlConnection that hides the Connection field of the same name
            // for the rest of the method.
            using (SqlConnection conn = new SqlConnection(connectionString))
            {
                using (SqlCommand cmd = new SqlCommand("InsertClientInformationBulk", conn))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    SqlParameter tvpParam = cmd.Parameters.AddWithValue("@ClientList", dt);
                    // Setting the parameter to Structured with this TypeName makes SqlClient send
                    // dt as a table-valued parameter of dbo.ClientInformationType.
                    tvpParam.SqlDbType = SqlDbType.Structured;
                    tvpParam.TypeName = "dbo.ClientInformationType";
                    conn.Open();
                    // Runs the procedure without reading any rows; the method returns nothing, and
                    // the connection is closed when the using block ends.
                    cmd.ExecuteNonQuery();
                }
            }
        }
        #endregion
        #endregion
    }
    }
