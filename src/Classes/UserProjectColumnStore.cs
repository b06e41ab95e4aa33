/*
 * Keeps each user's grid column layout (order, visibility, width) in a database table and merges
 * it with a catalog of column definitions supplied by the caller. GetOrCreateLayout creates the
 * table if needed, then either seeds defaults for a user with no rows or appends catalog columns
 * the user lacks. It then re-reads the rows and copies catalog titles onto them. SaveLayout
 * upserts the caller's states in one transaction. Every transactional write rolls back, logs
 * through InsertErrorlog and rethrows on failure, and each method opens its own connection, so
 * calls share nothing but the connection string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    public class UserProjectColumnStore : ErrorLog
    {
        private readonly string _connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Idempotent: the table is created only when no table of that name exists, so this runs
        /// safely at the start of both public entry points. The primary key on (UserId, ColumnKey)
        /// lets a user hold each column key only once.
        /// </summary>
        public void EnsureTables()
        {
            const string sql = @"
IF NOT EXISTS (SELECT 1 FROM sys.tables WHERE name = 'ZALREVIA_UserProjects_ColumnLayout')
BEGIN
    CREATE TABLE dbo.ZALREVIA_UserProjects_ColumnLayout
    (
        UserId INT NOT NULL,
        ColumnKey NVARCHAR(100) NOT NULL,
        SortOrder INT NOT NULL,
        IsVisible BIT NOT NULL,
        WidthPx INT NULL,
        UpdatedOn DATETIME NOT NULL CONSTRAINT DF_ZALREVIA_UserProjects_ColumnLayout_UpdatedOn DEFAULT (GETDATE()),
        CONSTRAINT PK_ZALREVIA_UserProjects_ColumnLayout PRIMARY KEY (UserId, ColumnKey)
    );
END";

            using (SqlConnection conn = new SqlConnection(_connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The catalog must not be null, since the title lookup is built from it even when the seed
        /// steps are skipped, and duplicate catalog keys make ToDictionary throw. The layout is
        /// always re-read after seeding or appending, so the result reflects what is actually
        /// stored.
        /// </summary>
        public List<UserProjectColumnState> GetOrCreateLayout(int userId, List<UserProjectColumnDefinition> catalog)
        {
            EnsureTables();

            List<UserProjectColumnState> state = GetLayout(userId);
            if (state.Count == 0)
            {
                InsertDefaults(userId, catalog);
                state = GetLayout(userId);
            }
            else
            {
                EnsureCatalogItems(userId, catalog, state);
                state = GetLayout(userId);
            }

            // This lookup uses the default case-sensitive comparer, while EnsureCatalogItems
            // matches keys case-insensitively. So a stored "name" next to a catalog "Name" gets no
            // new row and also no title. Rows whose key is not in the catalog keep a null Title.
            Dictionary<string, string> titleLookup = catalog.ToDictionary(item => item.Key, item => item.Title);
            foreach (UserProjectColumnState item in state)
            {
                if (titleLookup.TryGetValue(item.Key, out string title))
                {
                    item.Title = title;
                }
            }

            return state.OrderBy(item => item.SortOrder).ToList();
        }

        /// <summary>
        /// A null layout returns before touching the database. Each item is updated if its row
        /// exists and inserted otherwise. Rows for keys absent from the layout stay as they were,
        /// and Title is never stored. One failing item rolls back all of them.
        /// </summary>
        public void SaveLayout(int userId, List<UserProjectColumnState> layout)
        {
            if (layout == null)
            {
                return;
            }

            EnsureTables();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (UserProjectColumnState item in layout)
                        {
                            using (SqlCommand cmd = new SqlCommand(@"
IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_UserProjects_ColumnLayout WHERE UserId = @UserId AND ColumnKey = @ColumnKey)
BEGIN
    UPDATE dbo.ZALREVIA_UserProjects_ColumnLayout
    SET SortOrder = @SortOrder,
        IsVisible = @IsVisible,
        WidthPx = @WidthPx,
        UpdatedOn = GETDATE()
    WHERE UserId = @UserId AND ColumnKey = @ColumnKey;
END
ELSE
BEGIN
    INSERT INTO dbo.ZALREVIA_UserProjects_ColumnLayout (UserId, ColumnKey, SortOrder, IsVisible, WidthPx)
    VALUES (@UserId, @ColumnKey, @SortOrder, @IsVisible, @WidthPx);
END", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@UserId", userId);
                                // A null key is stored as an empty string, which then occupies
                                // that user's single empty-key row.
                                cmd.Parameters.AddWithValue("@ColumnKey", item.Key ?? string.Empty);
                                cmd.Parameters.AddWithValue("@SortOrder", item.SortOrder);
                                cmd.Parameters.AddWithValue("@IsVisible", item.IsVisible);
                                // Casting the nullable to object gives null when it has no value,
                                // and the ?? turns that into DB NULL for the nullable column.
                                cmd.Parameters.AddWithValue("@WidthPx", (object)item.WidthPx ?? DBNull.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        InsertErrorlog(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads one user's rows ordered by SortOrder. Title is left null here and filled in by
        /// GetOrCreateLayout.
        /// </summary>
        private List<UserProjectColumnState> GetLayout(int userId)
        {
            List<UserProjectColumnState> list = new List<UserProjectColumnState>();

            using (SqlConnection conn = new SqlConnection(_connectionString))
            using (SqlCommand cmd = new SqlCommand(@"
SELECT ColumnKey, SortOrder, IsVisible, WidthPx
FROM dbo.ZALREVIA_UserProjects_ColumnLayout
WHERE UserId = @UserId
ORDER BY SortOrder;", conn))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                conn.Open();

                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        list.Add(new UserProjectColumnState
                        {
                            Key = reader["ColumnKey"].ToString(),
                            SortOrder = Convert.ToInt32(reader["SortOrder"]),
                            IsVisible = Convert.ToBoolean(reader["IsVisible"]),
                            WidthPx = reader["WidthPx"] == DBNull.Value ? (int?)null : Convert.ToInt32(reader["WidthPx"])
                        });
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// Seeds a first-time user from the catalog in DefaultOrder sequence, storing each
        /// DefaultOrder unchanged as SortOrder, so gaps or ties in the catalog carry over. A null
        /// or empty catalog inserts nothing.
        /// </summary>
        private void InsertDefaults(int userId, List<UserProjectColumnDefinition> catalog)
        {
            if (catalog == null || catalog.Count == 0)
            {
                return;
            }

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (UserProjectColumnDefinition item in catalog.OrderBy(c => c.DefaultOrder))
                        {
                            using (SqlCommand cmd = new SqlCommand(@"
INSERT INTO dbo.ZALREVIA_UserProjects_ColumnLayout (UserId, ColumnKey, SortOrder, IsVisible, WidthPx)
VALUES (@UserId, @ColumnKey, @SortOrder, @IsVisible, @WidthPx);", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@UserId", userId);
                                cmd.Parameters.AddWithValue("@ColumnKey", item.Key);
                                cmd.Parameters.AddWithValue("@SortOrder", item.DefaultOrder);
                                cmd.Parameters.AddWithValue("@IsVisible", item.DefaultVisible);
                                cmd.Parameters.AddWithValue("@WidthPx", (object)item.DefaultWidthPx ?? DBNull.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        InsertErrorlog(ex);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Appends the catalog columns the user has no row for, matching keys case-insensitively.
        /// They are numbered in catalog order, starting after the highest stored SortOrder. For
        /// example, stored orders 1, 2 and 5 with two missing columns give those columns 6 and 7.
        /// </summary>
        private void EnsureCatalogItems(int userId, List<UserProjectColumnDefinition> catalog, List<UserProjectColumnState> existing)
        {
            if (catalog == null || catalog.Count == 0)
            {
                return;
            }

            HashSet<string> existingKeys = new HashSet<string>(existing.Select(item => item.Key), StringComparer.OrdinalIgnoreCase);
            List<UserProjectColumnDefinition> missingItems = catalog.Where(item => !existingKeys.Contains(item.Key)).ToList();

            if (missingItems.Count == 0)
            {
                return;
            }

            // The empty case starts at 1. GetOrCreateLayout only calls this when at least one row
            // exists, so there the maximum is always used.
            int nextSort = existing.Count == 0 ? 1 : existing.Max(item => item.SortOrder) + 1;

            using (SqlConnection conn = new SqlConnection(_connectionString))
            {
                conn.Open();

                using (SqlTransaction tran = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (UserProjectColumnDefinition item in missingItems)
                        {
                            using (SqlCommand cmd = new SqlCommand(@"
INSERT INTO dbo.ZALREVIA_UserProjects_ColumnLayout (UserId, ColumnKey, SortOrder, IsVisible, WidthPx)
VALUES (@UserId, @ColumnKey, @SortOrder, @IsVisible, @WidthPx);", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@UserId", userId);
                                cmd.Parameters.AddWithValue("@ColumnKey", item.Key);
                                cmd.Parameters.AddWithValue("@SortOrder", nextSort++);
                                cmd.Parameters.AddWithValue("@IsVisible", item.DefaultVisible);
                                cmd.Parameters.AddWithValue("@WidthPx", (object)item.DefaultWidthPx ?? DBNull.Value);
                                cmd.ExecuteNonQuery();
                            }
                        }

                        tran.Commit();
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        InsertErrorlog(ex);
                        throw;
                    }
                }
            }
        }
    }

    /// <summary>
    /// A caller-supplied column definition: Key identifies the column, Title is copied onto states
    /// at read time, and the Default values seed new rows.
    /// </summary>
    public class UserProjectColumnDefinition
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public int DefaultOrder { get; set; }
        public bool DefaultVisible { get; set; }
        public int? DefaultWidthPx { get; set; }
    }

    /// <summary>
    /// One stored column setting for a user; every field except Title maps to a table column.
    /// </summary>
    public class UserProjectColumnState
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public int SortOrder { get; set; }
        public bool IsVisible { get; set; }
        public int? WidthPx { get; set; }
    }
    /// <summary>
    /// Plain data holder for a document record, with a nullable uploader id and upload date and one
    /// flag per document category.
    /// </summary>
    public class AdminDocumentRecord
    {
        public int DocumentID { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string UploadedBy { get; set; }
        public DateTime? UploadedDate { get; set; }

        public int? UploadedById { get; set; }

        public bool IsOfficialDocument { get; set; }
        public bool IsTrainingMaterial { get; set; }
        public bool IsCompliance { get; set; }
        public bool IsEmployment { get; set; }
        public bool IsMailingLabels { get; set; }
        public bool IsNoticeTemplates { get; set; }
        public bool IsOfficeTraining { get; set; }
    }
}
