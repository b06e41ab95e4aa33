/*
 * Wraps the stored procedures for two parallel document sets, official (admin) documents and
 * marketing files, each with list, insert, delete, lookup by id list, relocate, copy and
 * folder-prefix rename calls. Every public method only names a procedure and supplies a delegate
 * that adds its parameters. The three private runners, FillTable, Execute and Scalar, build the
 * connection and command, apply the delegate and run it; on any exception they write to the error
 * log and rethrow. Id-list lookups send the ids as one comma-joined string and map the rows
 * through ToRecords into AdminDocumentRecord objects, which both document sets share.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    /// <summary>
    /// Data access for the official documents (Zalrevia_AdminDocuments) and the marketing files
    /// (Zalrevia_MarketingDocuments) through their stored procedures.
    /// </summary>
    public class AdminDocumentClass : ErrorLog
    {
        /// <summary>
        /// Static, so the connection string is read once when the type is first used and then
        /// shared by all instances, while each call still opens its own connection.
        /// </summary>
        private static string connectionString = DbConfig.GetConnectionString();

        public DataTable GetOfficialDocuments(string folderName)
        {
            // A null or empty folder name is sent as DBNull rather than as a string; any other
            // value is passed unchanged.
            return FillTable("GetOfficialDocuments", cmd => cmd.Parameters.AddWithValue("@FolderName", string.IsNullOrEmpty(folderName) ? (object)DBNull.Value : folderName));
        }

        public DataTable GetAdminDocuments()
        {
            return FillTable("GetAdminDocuments", null);
        }

        public void InsertAdminDocument(string fileName, string filePath, string uploadedBy, bool isCompliance, bool isEmployment, bool isMailingLabels, bool isNoticeTemplates, bool isOfficeTraining)
        {
            Execute("InsertAdminDocument", cmd =>
            {
                cmd.Parameters.AddWithValue("@FileName", fileName);
                cmd.Parameters.AddWithValue("@FilePath", filePath);
                // Only uploadedBy is turned into DBNull when null; the file name and path are
                // passed as given, and all five flags are always sent.
                cmd.Parameters.AddWithValue("@UploadedBy", (object)uploadedBy ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@IsCompliance", isCompliance);
                cmd.Parameters.AddWithValue("@IsEmployment", isEmployment);
                cmd.Parameters.AddWithValue("@IsMailingLabels", isMailingLabels);
                cmd.Parameters.AddWithValue("@IsNoticeTemplates", isNoticeTemplates);
                cmd.Parameters.AddWithValue("@IsOfficeTraining", isOfficeTraining);
            });
        }

        public List<AdminDocumentRecord> GetAdminDocumentsByIds(List<int> documentIds)
        {
            // The ids go as one comma-separated string, so 3, 7 and 12 become "3,7,12". A null
            // list makes string.Join throw before FillTable is entered, so that error is not
            // logged.
            return ToRecords(FillTable("GetAdminDocumentsByIds", cmd => cmd.Parameters.AddWithValue("@DocumentIds", string.Join(",", documentIds))));
        }

        public void DeleteAdminDocument(int documentId)
        {
            Execute("DeleteAdminDocument", cmd => cmd.Parameters.AddWithValue("@DocumentID", documentId));
        }

        public void UpdateAdminDocumentLocation(int documentId, string fileName, string filePath)
        {
            Execute("UpdateAdminDocumentLocation", cmd =>
            {
                cmd.Parameters.AddWithValue("@DocumentID", documentId);
                cmd.Parameters.AddWithValue("@FileName", fileName);
                cmd.Parameters.AddWithValue("@FilePath", filePath);
            });
        }

        /// <summary>
        /// Takes the same parameters as UpdateAdminDocumentLocation, except that the id names the
        /// source row rather than the row to change.
        /// </summary>
        public void InsertAdminDocumentCopyFromExisting(int sourceDocumentId, string fileName, string filePath)
        {
            Execute("InsertAdminDocumentCopyFromExisting", cmd =>
            {
                cmd.Parameters.AddWithValue("@SourceDocumentID", sourceDocumentId);
                cmd.Parameters.AddWithValue("@FileName", fileName);
                cmd.Parameters.AddWithValue("@FilePath", filePath);
            });
        }

        /// <summary>
        /// Scalar returns the first value the procedure gives back as an int, so a result of 4
        /// comes back as 4, and no row or a null comes back as 0.
        /// </summary>
        public int RenameOfficialDocumentFolderPaths(string oldPrefix, string newPrefix)
        {
            return Scalar("RenameOfficialDocumentFolderPaths", cmd =>
            {
                cmd.Parameters.AddWithValue("@OldPrefix", oldPrefix);
                cmd.Parameters.AddWithValue("@NewPrefix", newPrefix);
            });
        }

        public DataTable GetMarketingDocuments()
        {
            return FillTable("GetMarketingDocuments", null);
        }

        /// <summary>
        /// Mirrors InsertAdminDocument for marketing files, with an optional image resolution and
        /// nine category flags instead of five.
        /// </summary>
        public void InsertMarketingDocument(string fileName, string filePath, string imageResolution, string uploadedBy, bool isLogos, bool isPhotos, bool isAssets, bool isBrandGuide, bool isContent, bool isLogoPackage, bool isPhotography, bool isPresentations, bool isSocialMediaAssets)
        {
            Execute("InsertMarketingDocument", cmd =>
            {
                cmd.Parameters.AddWithValue("@FileName", fileName);
                cmd.Parameters.AddWithValue("@FilePath", filePath);
                // imageResolution and uploadedBy are the only values mapped to DBNull when null.
                cmd.Parameters.AddWithValue("@ImageResolution", (object)imageResolution ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@UploadedBy", (object)uploadedBy ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@IsLogos", isLogos);
                cmd.Parameters.AddWithValue("@IsPhotos", isPhotos);
                cmd.Parameters.AddWithValue("@IsAssets", isAssets);
                cmd.Parameters.AddWithValue("@IsBrandGuide", isBrandGuide);
                cmd.Parameters.AddWithValue("@IsContent", isContent);
                cmd.Parameters.AddWithValue("@IsLogoPackage", isLogoPackage);
                cmd.Parameters.AddWithValue("@IsPhotography", isPhotography);
                cmd.Parameters.AddWithValue("@IsPresentations", isPresentations);
                cmd.Parameters.AddWithValue("@IsSocialMediaAssets", isSocialMediaAssets);
            });
        }

        public void DeleteMarketinDocument(int documentId)
        {
            Execute("DeleteMarketingDocument", cmd => cmd.Parameters.AddWithValue("@DocumentID", documentId));
        }

        public List<AdminDocumentRecord> GetMarketingDocumentsByIds(List<int> documentIds)
        {
            // Uses the same comma-joined id string and the same ToRecords mapping as
            // GetAdminDocumentsByIds, so this procedure's rows must carry the same six column
            // names.
            return ToRecords(FillTable("GetMarketingDocumentsByIds", cmd => cmd.Parameters.AddWithValue("@DocumentIds", string.Join(",", documentIds))));
        }

        public void UpdateMarketingDocumentLocation(int documentId, string fileName, string filePath)
        {
            Execute("UpdateMarketingDocumentLocation", cmd =>
            {
                cmd.Parameters.AddWithValue("@DocumentID", documentId);
                cmd.Parameters.AddWithValue("@FileName", fileName);
                cmd.Parameters.AddWithValue("@FilePath", filePath);
            });
        }

        public void InsertMarketingDocumentCopyFromExisting(int sourceDocumentId, string fileName, string filePath)
        {
            Execute("InsertMarketingDocumentCopyFromExisting", cmd =>
            {
                cmd.Parameters.AddWithValue("@SourceDocumentID", sourceDocumentId);
                cmd.Parameters.AddWithValue("@FileName", fileName);
                cmd.Parameters.AddWithValue("@FilePath", filePath);
            });
        }

        public int RenameMarketingDocumentFolderPaths(string oldPrefix, string newPrefix)
        {
            return Scalar("RenameMarketingDocumentFolderPaths", cmd =>
            {
                cmd.Parameters.AddWithValue("@OldPrefix", oldPrefix);
                cmd.Parameters.AddWithValue("@NewPrefix", newPrefix);
            });
        }

        /// <summary>
        /// Runs a query procedure and returns every row of its first result set in a new DataTable;
        /// an empty result gives an empty table, not null. The connection is never opened here,
        /// because SqlDataAdapter.Fill opens a closed connection itself and closes it again when
        /// done.
        /// </summary>
        private DataTable FillTable(string procedure, Action<SqlCommand> addParameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(procedure, connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    // The null-conditional call lets callers with no parameters pass null. Execute
                    // and Scalar invoke the delegate directly, so they need a non-null one.
                    addParameters?.Invoke(command);
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        DataTable table = new DataTable();
                        adapter.Fill(table);
                        return table;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged first, and then the bare throw rethrows the same
                // exception with its original stack trace, so the caller still sees the failure.
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Runs a procedure that returns no rows and discards the affected-row count, so callers
        /// learn of a failure only through an exception.
        /// </summary>
        private void Execute(string procedure, Action<SqlCommand> addParameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(procedure, connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    addParameters(command);
                    connection.Open();
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads only the first column of the first row the procedure returns.
        /// </summary>
        private int Scalar(string procedure, Action<SqlCommand> addParameters)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(connectionString))
                using (SqlCommand command = new SqlCommand(procedure, connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    addParameters(command);
                    connection.Open();
                    object result = command.ExecuteScalar();
                    // No row gives null and a SQL NULL gives DBNull, and both map to 0. Any other
                    // value goes through Convert.ToInt32, so a bigint or decimal 12 becomes 12,
                    // while a non-numeric value throws and is logged and rethrown.
                    return result == null || result == DBNull.Value ? 0 : Convert.ToInt32(result);
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Maps rows in table order. DocumentID must be non-null, since Convert.ToInt32 throws on
        /// DBNull; null text columns become empty strings, while a null date or uploader id stays
        /// null. A missing column name throws, and because this runs after FillTable's try block,
        /// such errors are not logged.
        /// </summary>
        private static List<AdminDocumentRecord> ToRecords(DataTable table)
        {
            List<AdminDocumentRecord> records = new List<AdminDocumentRecord>();
            foreach (DataRow row in table.Rows)
            {
                records.Add(new AdminDocumentRecord
                {
                    DocumentID = Convert.ToInt32(row["DocumentID"]),
                    FileName = row["FileName"] == DBNull.Value ? string.Empty : row["FileName"].ToString(),
                    FilePath = row["FilePath"] == DBNull.Value ? string.Empty : row["FilePath"].ToString(),
                    UploadedBy = row["UploadedBy"] == DBNull.Value ? string.Empty : row["UploadedBy"].ToString(),
                    UploadedDate = row["UploadedDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(row["UploadedDate"]),
                    UploadedById = row["UploadedBy_Id"] == DBNull.Value ? (int?)null : Convert.ToInt32(row["UploadedBy_Id"])
                });
            }
            return records;
        }
    }
}
