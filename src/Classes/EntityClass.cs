/*
 * Runs each client and entity database operation through the one Connection held by the instance:
 * clients, portal logins, contacts, bank details, state tax details, individual and business
 * entity records, lookups and soft deletes. Each method builds a SqlCommand with named parameters
 * and passes it to conn. Writes and deletes call conn.GetDataTable and then return conn.Data, and
 * reads call conn.GetDataSet and return conn.DSet, so every result is read from conn right after
 * the call that fills it. Individuals and business entities share one InsertOrUpdateEntity command
 * and differ only in the @Type value and the fields sent. Every catch block logs through the
 * inherited InsertErrorlog and rethrows, so callers still see each failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Web;

namespace ElreDor.Classes
{
    /// <summary>
    /// Inherits InsertErrorlog from ErrorLog, and every method here calls it in its catch block
    /// before rethrowing.
    /// </summary>
    public class EntityClass : ErrorLog
    {
        /// <summary>
        /// One Connection per EntityClass instance, shared by every method. Results come back
        /// through its Data and DSet members rather than as return values, so each read must follow
        /// the matching Get call on the same instance.
        /// </summary>
        readonly Connection conn = new Connection();
        /// <summary>
        /// Sends the five client fields exactly as the caller passed them, with no null or
        /// empty-string handling, and returns the table left in conn.Data.
        /// </summary>
        public DataTable InsertClient(string ClientName, string Email, string Phone, string IRSDeadLIne, string Address)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("Insert_client"))
                {
                    cmd.Parameters.AddWithValue("@ClientName", ClientName);
                    cmd.Parameters.AddWithValue("@Email", Email);
                    cmd.Parameters.AddWithValue("@Phone", Phone);
                    cmd.Parameters.AddWithValue("@IRSDeadLIne", IRSDeadLIne);
                    cmd.Parameters.AddWithValue("@Address", Address);
                    // The result of GetDataTable is not used directly; the table is taken from
                    // conn.Data on the next line, so the two lines must stay in this order.
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                // Logging comes first and the exception is then rethrown, so the caller's own
                // error handling still runs.
                InsertErrorlog(ex);
                throw ex;
            }
        }
        public DataTable InsertEntityPortalInformation(int entityID, string PortalName, string UserName, string Password, string PortalLink)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertEntityPortalInformation"))
                {
                    // Main attributes
                    cmd.Parameters.AddWithValue("@ClientID", 0);
                    cmd.Parameters.AddWithValue("@EntityID", entityID);
                    cmd.Parameters.AddWithValue("@PortalName", PortalName);
                    cmd.Parameters.AddWithValue("@UserName", UserName);
                    cmd.Parameters.AddWithValue("@Password", Password);
                    cmd.Parameters.AddWithValue("@PortalLink", PortalLink);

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
        /// Sends one PortalDetail's ID, its fields and its IsActive flag. A null string on the
        /// object is replaced with an empty string, so a missing portal name reaches the database
        /// as '' rather than NULL, unlike the entity upserts below, which send DBNull.
        /// </summary>
        public void UpsertEntityPortalDetails(PortalDetail p, int entityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("UpsertEntityPortalDetails"))
                {
                    cmd.Parameters.AddWithValue("@ID", p.ID);
                    cmd.Parameters.AddWithValue("@ClientID", 0);
                    cmd.Parameters.AddWithValue("@EntityID", entityID);
                    cmd.Parameters.AddWithValue("@PortalName", p.PortalName ?? "");
                    cmd.Parameters.AddWithValue("@UserName", p.UserName ?? "");
                    cmd.Parameters.AddWithValue("@Password", p.Password ?? "");
                    cmd.Parameters.AddWithValue("@PortalLink", p.PortalLink ?? "");
                    // IsActive is a value on the object and is sent without coalescing.
                    cmd.Parameters.AddWithValue("@IsActive", p.IsActive);

                    // Runs only for its effect: the method returns void, so conn.Data is not read
                    // and any rows the command returns are dropped.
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
        /// Takes only the entity ID and no row ID, so the command is keyed on the entity as a
        /// whole, and the table from conn.Data is returned.
        /// </summary>
        public DataTable DeleteEntityPortalDetails(int EntityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteEntityPortalDetails"))
                {
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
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
        public DataTable InsertEntityContact(int entityID, string name, string CountryCode, string phoneNumber, string email, string notes, bool isPrimary)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertEntityContact"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", 0);
                    cmd.Parameters.AddWithValue("@EntityID", entityID);
                    cmd.Parameters.AddWithValue("@Name", name);
                    cmd.Parameters.AddWithValue("@CountryCode", CountryCode);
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
        /// <summary>
        /// Keyed on entityID only, the same way as the other entity-level deletes in this class.
        /// </summary>
        public DataTable DeleteEntityContact(int entityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteEntityContact"))
                {
                    cmd.Parameters.AddWithValue("@EntityID", entityID);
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
        /// Like the other deletes, it takes only the entity ID and returns conn.Data after the
        /// call.
        /// </summary>
        public DataTable DeleteEntityBankDetails(int EntityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteEntityBankDetails"))
                {
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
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
        public DataTable InsertEntityBankDetails(Int32 entityID, string bankName, string accountHolderName, string accountNumber,
                                                 string creditDebitCardNumber, string swiftCode, string otherTransferCode,
                                                 string WireRoutingNumber, string cvv, string Other, string expirationDate,
                                                 string country, string BankUserName, string BankPassword,
                                                 string AccountType, string ACHRoutingNumber)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertEntityBankDetails"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", 0);
                    cmd.Parameters.AddWithValue("@EntityID", entityID);
                    cmd.Parameters.AddWithValue("@BankName", bankName);
                    cmd.Parameters.AddWithValue("@AccountHolderName", accountHolderName);
                    cmd.Parameters.AddWithValue("@AccountNumber", accountNumber);
                    cmd.Parameters.AddWithValue("@CreditDebitCardNumber", creditDebitCardNumber);
                    cmd.Parameters.AddWithValue("@SWIFTCode", swiftCode);
                    cmd.Parameters.AddWithValue("@OtherTransferCode", otherTransferCode);
                    // Added here between OtherTransferCode and CVV, while the upsert adds it last;
                    // because binding is by name, the position has no effect.
                    cmd.Parameters.AddWithValue("@WireRoutingNumber", WireRoutingNumber);
                    cmd.Parameters.AddWithValue("@CVV", cvv);
                    cmd.Parameters.AddWithValue("@Other", Other);
                    cmd.Parameters.AddWithValue("@ExpirationDate", expirationDate);
                    cmd.Parameters.AddWithValue("@Country", country);
                    cmd.Parameters.AddWithValue("@BankUserName", BankUserName);
                    cmd.Parameters.AddWithValue("@BankPassword", BankPassword);
                    cmd.Parameters.AddWithValue("@AccountType", AccountType);
                    cmd.Parameters.AddWithValue("@ACHRoutingNumber", ACHRoutingNumber);

                    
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
        /// Covers the same fields as InsertEntityBankDetails plus the BankDetail's ID and IsActive
        /// flag. Every string is coalesced to '', so a null on the object reaches the database as
        /// an empty string. Nothing is returned to the caller.
        /// </summary>
        public void UpsertEntityBankDetails(BankDetail b, int entityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("UpsertEntityBankDetails"))
                {
                    cmd.Parameters.AddWithValue("@ID", b.ID);
                    cmd.Parameters.AddWithValue("@ClientID", 0);
                    cmd.Parameters.AddWithValue("@EntityID", entityID);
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
                    cmd.Parameters.AddWithValue("@WireRoutingNumber", b.WireRoutingNumber ?? "");
                    cmd.Parameters.AddWithValue("@IsActive", b.IsActive);

                    // Only run for its effect; conn.Data is not read afterwards.
                    conn.GetDataTable(cmd);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        // ─── Individual ──────────────────────────────────────────────
        public DataTable InsertOrUpdateEntityIndividual(
            string entityIdString,
            Int32? ParentEntityID,
            int ClientID,
            string firstName, string lastName,
            string country, string State, string lifecycleStage,
            string signedDate, string typeOfTaxNumber, string CountryCode, string number,
            string phone, string dob, string email, string notes, string AccountNumber,
            string Locator, string mailingCountry, string mailingAddress1, string mailingAddress2,
            string mailingCity, string mailingState, string mailingProvince,
            string mailingZip, string mailingPostalcode,
            string permanentCountry, string permanentAddress1, string permanentAddress2,
            string permanentCity, string permanentState, string permanentProvince,
            string permanentZip, string permanentPostalcode, string DifficultyType = null, string Tag = null, string ClientNameTimesheet = null)
        {
            try
            {
                // Builds one InsertOrUpdateEntity call for a person: names, DOB, email, a
                // caller-chosen tax number type, the mailing and permanent addresses and three
                // optional tags. No business name, industry or K-1 deadline parameters are sent on
                // this path.
                using (var cmd = new SqlCommand("InsertOrUpdateEntity"))
                {
                    // This value is what tells the shared command that the record is an individual
                    // and not a business entity.
                    cmd.Parameters.AddWithValue("@Type", "Individual");


                    // The ID string is parsed leniently. Null, '' and any text int.TryParse
                    // rejects all leave entityId null and go out as DBNull, so 'abc' and '' are
                    // treated alike while '42' sends 42. A non-numeric ID is never reported as an
                    // error.
                    Int32? entityId = null;
                    if (!string.IsNullOrEmpty(entityIdString) && int.TryParse(entityIdString, out int parsedEntityId))
                    {
                        entityId = parsedEntityId;
                    }

                    // The cast to object lets ?? choose between a boxed int and DBNull.Value,
                    // since the two sides otherwise share no type.
                    cmd.Parameters.AddWithValue("@EntityID", (object)entityId ?? DBNull.Value);

                    // A null ParentEntityID is sent as DBNull, and a set value is sent boxed.
                    cmd.Parameters.AddWithValue("@ParentEntityID", (object)ParentEntityID ?? System.DBNull.Value);
                    cmd.Parameters.AddWithValue("@ClientID", (object)ClientID ?? System.DBNull.Value);
                    // base info
                    cmd.Parameters.AddWithValue("@FirstName", firstName ?? (object)DBNull.Value);
                    // Plain strings use ??, so only null becomes DBNull. An empty string is sent
                    // as '' and stays distinct from NULL in the database.
                    cmd.Parameters.AddWithValue("@LastName", lastName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@CCountry", country ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@State", State ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@LifecycleStage", lifecycleStage ?? (object)DBNull.Value);
                    // Dates follow a stricter rule: null and '' both become DBNull. Any other text
                    // goes through Convert.ToDateTime under the current culture, so a
                    // day-and-month string can be read differently on servers with different
                    // cultures. Text that cannot be parsed throws FormatException, which the catch
                    // block logs and rethrows.
                    cmd.Parameters.AddWithValue("@SignedDate", string.IsNullOrEmpty(signedDate)
                            ? DBNull.Value
                            : (object)Convert.ToDateTime(signedDate));
                    cmd.Parameters.AddWithValue("@TypeofTaxNumber", typeOfTaxNumber ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Number", number ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@CountryCode", CountryCode ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Phone", phone ?? (object)DBNull.Value);
                    // Same empty-to-DBNull and parse rule as @SignedDate, so a malformed birth
                    // date stops the whole call before anything is sent.
                    cmd.Parameters.AddWithValue("@DOB",string.IsNullOrEmpty(dob)? DBNull.Value: (object)Convert.ToDateTime(dob));
                    cmd.Parameters.AddWithValue("@Email", email ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Notes", notes ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@AccountNumber", AccountNumber ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Locator", Locator ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@TaxYearEnd", "12/31");   // always fixed for individuals

                    // mailing
                    cmd.Parameters.AddWithValue("@MailingCountry", mailingCountry ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress1", mailingAddress1 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress2", mailingAddress2 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingCity", mailingCity ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingState", mailingState ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingProvince", mailingProvince ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingZip", mailingZip ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingPostalcode", mailingPostalcode ?? (object)DBNull.Value);

                    // permanent
                    cmd.Parameters.AddWithValue("@PermanentCountry", permanentCountry ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress1", permanentAddress1 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress2", permanentAddress2 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentCity", permanentCity ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentState", permanentState ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentProvince", permanentProvince ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentZip", permanentZip ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentPostalcode", permanentPostalcode ?? (object)DBNull.Value);
                    // These three parameters default to null in the signature, so a caller that
                    // omits them sends DBNull for each.
                    cmd.Parameters.AddWithValue("@DifficultyType", DifficultyType ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Tag", Tag ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@ClientNameTimesheet", ClientNameTimesheet ?? (object)DBNull.Value);
                    
                    
                    
                    // The same call and return serve both inserting and updating; this method does
                    // not branch on whether entityId was set.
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
        /// Keyed on the entity ID only, matching the other entity-level deletes, and returns
        /// conn.Data.
        /// </summary>
        public DataTable DeleteEntityStateTaxDetail(int EntityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("DeleteEntityStateTaxDetail"))
                {
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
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
        public DataTable InsertStateTaxDetail(int EntityID, string state, string formType, string formName, string dueDate, string extendedMonth, string ExtensionDueDate)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertStateTaxDetail"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", 0);
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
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


        // ─── Sub-Entity ──────────────────────────────────────────────
        public DataTable InsertOrUpdateSubtEntity(
            string entityIdString,
            Int32? ParentEntityID,
            int ClientID,
            string businessName, string companyNickName,
            string country, string State, string lifecycleStage,
            string signedDate, string einNumber, string entityType, string CountryCode, string businessPhone,
            string taxYearEnd, string industry, string notes, string AccountNumber, string Locator,
            string k1Deadline, string estimatedK1Deadline,
            string mailingCountry, string mailingAddress1, string mailingAddress2,
            string mailingCity, string mailingState, string mailingProvince,
            string mailingZip, string mailingPostalcode,
            string permanentCountry, string permanentAddress1, string permanentAddress2,
            string permanentCity, string permanentState, string permanentProvince,
            string permanentZip, string permanentPostalcode, string DifficultyType = null, string Tag = null, string ClientNameTimesheet = null)
        {
            try
            {
                // Shares InsertOrUpdateEntity with the individual path but sends a business field
                // set: business name, nickname, industry, entity type, business phone, K-1
                // deadlines and a caller-supplied tax year end. It has no first name, last name,
                // DOB or email parameters.
                using (SqlCommand cmd = new SqlCommand("InsertOrUpdateEntity"))
                {
                    // Marks the record for the shared command as a business entity rather than an
                    // individual.
                    cmd.Parameters.AddWithValue("@Type", "Entity");

                    // Same lenient parsing as the individual path: null, empty or non-numeric text
                    // leaves entityId null, so it is sent as DBNull.
                    Int32? entityId = null;
                    if (!string.IsNullOrEmpty(entityIdString) && int.TryParse(entityIdString, out var parsed))
                        entityId = parsed;

                    cmd.Parameters.AddWithValue("@EntityID", (object)entityId ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ParentEntityID", (object)ParentEntityID ?? System.DBNull.Value);
                    cmd.Parameters.AddWithValue("@ClientID", (object)ClientID ?? System.DBNull.Value);
                    cmd.Parameters.AddWithValue("@BusinessName", businessName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@CompanyNickName", companyNickName ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Industry", industry ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@CCountry", country ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@State", State ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@LifecycleStage", lifecycleStage ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@TypeofTaxNumber", "E"); // always EIN for entity
                    cmd.Parameters.AddWithValue("@Number", einNumber ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@TypeOfEntity", entityType ?? (object)DBNull.Value);
                    // Both K-1 deadlines follow the date rule. Null or '' gives DBNull, and other
                    // text goes through Convert.ToDateTime, which throws on text it cannot parse.
                    cmd.Parameters.AddWithValue("@K1Deadline", string.IsNullOrEmpty(k1Deadline) ? DBNull.Value : (object)Convert.ToDateTime(k1Deadline));
                    cmd.Parameters.AddWithValue("@EstimatedK1Deadline", string.IsNullOrEmpty(estimatedK1Deadline) ? DBNull.Value : (object)Convert.ToDateTime(estimatedK1Deadline));
                    cmd.Parameters.AddWithValue("@CountryCode", CountryCode ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@BusinessPhoneNumber", businessPhone ?? (object)DBNull.Value);
                    // Passed through from the caller, while the individual path always sends a
                    // fixed value here.
                    cmd.Parameters.AddWithValue("@TaxYearEnd", taxYearEnd ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@SignedDate", string.IsNullOrEmpty(signedDate) ? DBNull.Value : (object)Convert.ToDateTime(signedDate));
                    cmd.Parameters.AddWithValue("@Notes", notes ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@AccountNumber", AccountNumber ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Locator", Locator ?? (object)DBNull.Value);

                    // The address parameters mirror the individual path one for one, each null
                    // becoming DBNull and each empty string sent as ''.
                    cmd.Parameters.AddWithValue("@MailingCountry", mailingCountry ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress1", mailingAddress1 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingAddress2", mailingAddress2 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingCity", mailingCity ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingState", mailingState ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingProvince", mailingProvince ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingZip", mailingZip ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@MailingPostalcode", mailingPostalcode ?? (object)DBNull.Value);

                    cmd.Parameters.AddWithValue("@PermanentCountry", permanentCountry ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress1", permanentAddress1 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentAddress2", permanentAddress2 ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentCity", permanentCity ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentState", permanentState ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentProvince", permanentProvince ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentZip", permanentZip ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@PermanentPostalcode", permanentPostalcode ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@DifficultyType", DifficultyType ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@Tag", Tag ?? (object)DBNull.Value);
                    cmd.Parameters.AddWithValue("@ClientNameTimesheet", ClientNameTimesheet ?? (object)DBNull.Value);
                    
                    // Returns whatever table the shared command leaves in conn.Data, just as the
                    // individual path does.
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
        /// A read, so it uses GetDataSet and returns conn.DSet, which can carry more than one
        /// table. A null parentId is sent as DBNull: GetEntities(5, null) sends ClientID 5 with a
        /// NULL parent, while GetEntities(5, 12) sends parent 12.
        /// </summary>
        public DataSet GetEntities(Int32 clientId, Int32? parentId)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEntities"))
                {
                    cmd.Parameters.AddWithValue("@ClientID", clientId);
                    cmd.Parameters.AddWithValue("@ParentEntityID", parentId.HasValue ? (object)parentId.Value : DBNull.Value);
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
        /// Single-key lookup through GetDataSet; the whole DataSet is returned and callers pick the
        /// table and columns they need.
        /// </summary>
        public DataSet GetEntityNameByID(int EntityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEntityNameByID"))
                {
                    cmd.Parameters.AddWithValue("@EntityID ", EntityID);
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
        /// Lookup by client ID that returns conn.DSet after the call, following the same read
        /// pattern as the entity lookups.
        /// </summary>
        public DataSet GetClientNameByID(int ClientID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetClientNameByID"))
                {
                    cmd.Parameters.AddWithValue("@ClientID ", ClientID);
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
        /// Reads the entity record by ID and returns the full DataSet left on conn.
        /// </summary>
        public DataSet GetEntityByID(int EntityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetEntityByID"))
                {
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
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
        /// Address lookup for one entity, returned as the DataSet left on conn after the call.
        /// </summary>
        public DataSet GetAddressEntityByID(int EntityID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetAddressEntityByID"))
                {
                    cmd.Parameters.AddWithValue("@EntityID", EntityID);
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch(Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }
        /// <summary>
        /// Address lookup keyed on the client ID rather than an entity ID, returned as conn.DSet.
        /// </summary>
        public DataSet GetAddressClientByID(int ClientID)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetAddressClientByID"))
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
        public DataTable SoftDeleteEntityAndChildren(int entityId, string deletedBy)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("SoftDeleteEntityAndChildren"))
                {
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@EntityID", entityId);
                    cmd.Parameters.AddWithValue("@DeleteBy", deletedBy);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // Rethrows the caught exception after logging, so the failure still reaches the
                // caller.
                throw;
            }
        }
        }
}
