/*
 * Reads and writes per-user approval email delivery settings for the Timesheet and Expenses
 * modules, and uses them to narrow a recipient list down to the people who want an immediate
 * email. Every database call opens its own connection from DbConfig. Any exception is passed to
 * the inherited InsertErrorlog and rethrown unchanged. Module and delivery-mode strings are mapped
 * onto the public constants before they reach the database, so written values stay within two
 * modules and two modes.
 */
using ElreDor.Classes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    public class ApprovalEmailPreferenceStore : ErrorLog
    {
        /// <summary>
        /// These four constants are the only values written for module and delivery mode; the
        /// normalizers below fold any other input onto them.
        /// </summary>
        public const string ModuleTimesheet = "Timesheet";
        public const string ModuleExpenses = "Expenses";
        public const string DeliveryModeIndividual = "Individual";
        public const string DeliveryModeDigest = "Digest";

        private readonly string _connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Fill opens and closes the connection itself, so no Open call is needed here; the table
        /// holds whatever columns the stored procedure returns.
        /// </summary>
        public DataTable GetPreferencesByUserId(int userId)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand("GetApprovalEmailPreferencesByUserId", conn))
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
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Each preference is a separate stored-procedure call on one open connection with no
        /// transaction, so if a later call fails the earlier rows stay saved. A null sequence or a
        /// null element throws inside the try and is logged and rethrown.
        /// </summary>
        public void SavePreferences(int userId, IEnumerable<PreferenceInput> preferences, int updatedBy)
        {
            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                {
                    conn.Open();

                    foreach (PreferenceInput preference in preferences)
                    {
                        using (SqlCommand cmd = new SqlCommand("SaveApprovalEmailPreference", conn))
                        {
                            cmd.CommandType = CommandType.StoredProcedure;
                            cmd.Parameters.AddWithValue("@UserId", userId);
                            // A null or unknown module becomes Timesheet, and anything but Digest
                            // becomes Individual, so unexpected input is saved as a default rather
                            // than rejected.
                            cmd.Parameters.AddWithValue("@ModuleName", NormalizeModule(preference.ModuleName));
                            cmd.Parameters.AddWithValue("@DeliveryMode", NormalizeDeliveryMode(preference.DeliveryMode));
                            cmd.Parameters.AddWithValue("@UpdatedBy", updatedBy);
                            cmd.ExecuteNonQuery();
                        }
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
        /// Returns the addresses that should get an immediate email for the module. Users with no
        /// preference row count as Individual, Digest users are dropped, and addresses that match
        /// no ZALREVIA_User row are dropped too. Null or blank input returns an empty list without a
        /// query.
        /// </summary>
        public List<string> FilterRecipientsForImmediateEmail(string moduleName, IEnumerable<string> emailAddresses)
        {
            List<string> distinctEmails = (emailAddresses ?? Enumerable.Empty<string>())
                .Where(email => !string.IsNullOrWhiteSpace(email))
                .Select(email => email.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            if (distinctEmails.Count == 0)
            {
                return new List<string>();
            }

            try
            {
                using (SqlConnection conn = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;

                    List<string> parameterNames = new List<string>();
                    // Each address gets its own numbered parameter (@Email0, @Email1, ...) so the
                    // IN list stays parameterized; the list length is therefore bounded by SQL
                    // Server's limit of 2100 parameters per command.
                    for (int i = 0; i < distinctEmails.Count; i++)
                    {
                        string parameterName = "@Email" + i;
                        parameterNames.Add(parameterName);
                        cmd.Parameters.AddWithValue(parameterName, distinctEmails[i]);
                    }

                    cmd.Parameters.AddWithValue("@ModuleName", NormalizeModule(moduleName));
                    // The LEFT JOIN keeps users with no preference row for this module; their
                    // DeliveryMode is NULL, ISNULL turns it into Individual, and they pass the
                    // filter just like users who chose Individual.
                    cmd.CommandText = @"
SELECT u.Email_id
FROM dbo.ZALREVIA_User u
LEFT JOIN dbo.ZALREVIA_ApprovalEmailPreference pref
    ON pref.UserId = u.User_Id
   AND pref.ModuleName = @ModuleName
WHERE u.Email_id IN (" + string.Join(", ", parameterNames) + @")
  AND ISNULL(pref.DeliveryMode, @DefaultDeliveryMode) = @DefaultDeliveryMode;";
                    // Adding this after CommandText is set still works, because parameters are
                    // bound only when the command executes.
                    cmd.Parameters.AddWithValue("@DefaultDeliveryMode", DeliveryModeIndividual);

                    conn.Open();
                    List<string> allowedEmails = new List<string>();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            // Values come back as stored in ZALREVIA_User, so their casing may differ
                            // from the caller's input.
                            allowedEmails.Add(Convert.ToString(dr["Email_id"]).Trim());
                        }
                    }

                    return allowedEmails;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Only a case-insensitive match on Expenses yields Expenses; null, blank or any other text
        /// yields Timesheet.
        /// </summary>
        private static string NormalizeModule(string moduleName)
        {
            return string.Equals(moduleName, ModuleExpenses, StringComparison.OrdinalIgnoreCase)
                ? ModuleExpenses
                : ModuleTimesheet;
        }

        /// <summary>
        /// Only Digest, in any casing, is kept as Digest; everything else, null included, becomes
        /// Individual.
        /// </summary>
        private static string NormalizeDeliveryMode(string deliveryMode)
        {
            if (string.Equals(deliveryMode, DeliveryModeDigest, StringComparison.OrdinalIgnoreCase))
            {
                return DeliveryModeDigest;
            }

            return DeliveryModeIndividual;
        }

        /// <summary>
        /// Carries one raw module/mode pair for SavePreferences, which normalizes both values
        /// before saving.
        /// </summary>
        public sealed class PreferenceInput
        {
            public string ModuleName { get; set; }
            public string DeliveryMode { get; set; }
        }
    }
}
