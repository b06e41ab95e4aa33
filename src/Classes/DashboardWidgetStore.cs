/*
 * Keeps each user's dashboard widget layout in a table that is created on demand and keyed by user
 * and widget key. GetOrCreateLayout is the entry point: it makes sure the table exists, seeds a
 * new user from the caller's widget catalog or appends catalog widgets the user lacks, rereads the
 * rows and fills in titles from the catalog. SaveLayout writes a changed layout back as per-widget
 * upserts in one transaction. Titles are never stored; only key, order, visibility and an optional
 * JSON config are.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace ElreDor.Classes
{
    public class DashboardWidgetStore : ErrorLog
    {
        private readonly string _connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Creates the table only when sys.tables has no table of that name, so repeated calls
        /// change nothing; it runs on every layout read and save. The primary key on (UserId,
        /// WidgetKey) allows each widget only once per user.
        /// </summary>
        public void EnsureTables()
        {
            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(@"
IF NOT EXISTS (SELECT 1 FROM sys.tables WHERE name = 'ZALREVIA_Dashboard_UserWidgets')
BEGIN
    CREATE TABLE dbo.ZALREVIA_Dashboard_UserWidgets
    (
        UserId INT NOT NULL,
        WidgetKey NVARCHAR(100) NOT NULL,
        SortOrder INT NOT NULL,
        IsVisible BIT NOT NULL,
        ConfigJson NVARCHAR(MAX) NULL,
        UpdatedOn DATETIME NOT NULL CONSTRAINT DF_ZALREVIA_Dashboard_UserWidgets_UpdatedOn DEFAULT (GETDATE()),
        CONSTRAINT PK_ZALREVIA_Dashboard_UserWidgets PRIMARY KEY (UserId, WidgetKey)
    );
END", conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The catalog must not be null, because ToDictionary runs on it unconditionally, and it
        /// must not repeat a key, or ToDictionary throws.
        /// </summary>
        public List<DashboardWidgetState> GetOrCreateLayout(int userId, List<DashboardWidgetDefinition> catalog)
        {
            EnsureTables();

            var layout = GetLayout(userId);
            // Zero rows means the user has no layout yet, so the whole catalog is inserted with
            // its default order and visibility; otherwise only missing widgets are appended.
            // Either way the layout is read again, so the returned list reflects what was written.
            if (layout.Count == 0)
            {
                InsertDefaults(userId, catalog);
                layout = GetLayout(userId);
            }
            else
            {
                EnsureCatalogItems(userId, catalog, layout);
                layout = GetLayout(userId);
            }

            // Titles come only from the catalog; a stored widget whose key is not in it, or
            // differs from a catalog key only in casing, keeps a null Title because this
            // dictionary compares case-sensitively.
            var titleMap = catalog.ToDictionary(item => item.Key, item => item.Title);
            foreach (var item in layout)
            {
                string title;
                if (titleMap.TryGetValue(item.Key, out title))
                {
                    item.Title = title;
                }
            }

            // GetLayout already sorts by SortOrder, and this stable sort keeps that order for the
            // caller.
            return layout.OrderBy(item => item.SortOrder).ToList();
        }

        /// <summary>
        /// A null layout is ignored. Rows missing from the list are left untouched, so saving a
        /// partial list never deletes widgets.
        /// </summary>
        public void SaveLayout(int userId, List<DashboardWidgetState> layout)
        {
            if (layout == null)
            {
                return;
            }

            EnsureTables();

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                // All upserts share one transaction: any failure rolls back every item, then is
                // logged and rethrown.
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in layout)
                        {
                            using (var cmd = new SqlCommand(@"
IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_Dashboard_UserWidgets WHERE UserId = @UserId AND WidgetKey = @WidgetKey)
BEGIN
    UPDATE dbo.ZALREVIA_Dashboard_UserWidgets
    SET SortOrder = @SortOrder,
        IsVisible = @IsVisible,
        ConfigJson = @ConfigJson,
        UpdatedOn = GETDATE()
    WHERE UserId = @UserId AND WidgetKey = @WidgetKey;
END
ELSE
BEGIN
    INSERT INTO dbo.ZALREVIA_Dashboard_UserWidgets (UserId, WidgetKey, SortOrder, IsVisible, ConfigJson)
    VALUES (@UserId, @WidgetKey, @SortOrder, @IsVisible, @ConfigJson);
END", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@UserId", userId);
                                // A null key is stored as an empty string and blank ConfigJson as
                                // NULL; Title is not written.
                                cmd.Parameters.AddWithValue("@WidgetKey", item.Key ?? string.Empty);
                                cmd.Parameters.AddWithValue("@SortOrder", item.SortOrder);
                                cmd.Parameters.AddWithValue("@IsVisible", item.IsVisible);
                                cmd.Parameters.AddWithValue("@ConfigJson", string.IsNullOrWhiteSpace(item.ConfigJson) ? (object)DBNull.Value : item.ConfigJson);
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
        /// Reads the rows without catching or logging errors; a NULL ConfigJson comes back as null.
        /// </summary>
        private List<DashboardWidgetState> GetLayout(int userId)
        {
            var layout = new List<DashboardWidgetState>();

            using (var conn = new SqlConnection(_connectionString))
            using (var cmd = new SqlCommand(@"
SELECT WidgetKey, SortOrder, IsVisible, ConfigJson
FROM dbo.ZALREVIA_Dashboard_UserWidgets
WHERE UserId = @UserId
ORDER BY SortOrder;", conn))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                conn.Open();

                using (var dr = cmd.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        layout.Add(new DashboardWidgetState
                        {
                            Key = dr["WidgetKey"].ToString(),
                            SortOrder = Convert.ToInt32(dr["SortOrder"]),
                            IsVisible = Convert.ToBoolean(dr["IsVisible"]),
                            ConfigJson = dr["ConfigJson"] == DBNull.Value ? null : dr["ConfigJson"].ToString()
                        });
                    }
                }
            }

            return layout;
        }

        /// <summary>
        /// Seeds a user in DefaultOrder order and stores DefaultOrder itself as SortOrder, so equal
        /// DefaultOrder values give equal SortOrder values. A null or empty catalog inserts
        /// nothing, and a repeated key violates the primary key and rolls back the whole batch.
        /// </summary>
        private void InsertDefaults(int userId, List<DashboardWidgetDefinition> catalog)
        {
            if (catalog == null || catalog.Count == 0)
            {
                return;
            }

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in catalog.OrderBy(widget => widget.DefaultOrder))
                        {
                            using (var cmd = new SqlCommand(@"
INSERT INTO dbo.ZALREVIA_Dashboard_UserWidgets (UserId, WidgetKey, SortOrder, IsVisible)
VALUES (@UserId, @WidgetKey, @SortOrder, @IsVisible);", conn, tran))
                            {
                                cmd.Parameters.AddWithValue("@UserId", userId);
                                cmd.Parameters.AddWithValue("@WidgetKey", item.Key);
                                cmd.Parameters.AddWithValue("@SortOrder", item.DefaultOrder);
                                cmd.Parameters.AddWithValue("@IsVisible", item.DefaultVisible);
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

        private void EnsureCatalogItems(int userId, List<DashboardWidgetDefinition> catalog, List<DashboardWidgetState> existing)
        {
            if (catalog == null || catalog.Count == 0)
            {
                return;
            }

            // Keys are matched case-insensitively, and a stored null key counts as an empty
            // string.
            var existingKeys = new HashSet<string>(existing.Select(item => item.Key ?? string.Empty), StringComparer.OrdinalIgnoreCase);
            // New widgets go after the current highest SortOrder, in catalog order rather than
            // DefaultOrder. Example: existing orders 0, 3 and 5 plus two missing catalog keys give
            // those two widgets orders 6 and 7.
            var nextOrder = existing.Count == 0 ? 0 : existing.Max(item => item.SortOrder);

            using (var conn = new SqlConnection(_connectionString))
            {
                conn.Open();
                using (var tran = conn.BeginTransaction())
                {
                    try
                    {
                        foreach (var item in catalog)
                        {
                            // Keys inserted in this loop are not added to existingKeys, so a key
                            // repeated in the catalog is inserted twice; the primary key rejects
                            // the second insert, and all inserts roll back.
                            if (!existingKeys.Contains(item.Key))
                            {
                                nextOrder += 1;
                                using (var cmd = new SqlCommand(@"
INSERT INTO dbo.ZALREVIA_Dashboard_UserWidgets (UserId, WidgetKey, SortOrder, IsVisible)
VALUES (@UserId, @WidgetKey, @SortOrder, @IsVisible);", conn, tran))
                                {
                                    cmd.Parameters.AddWithValue("@UserId", userId);
                                    cmd.Parameters.AddWithValue("@WidgetKey", item.Key);
                                    cmd.Parameters.AddWithValue("@SortOrder", nextOrder);
                                    cmd.Parameters.AddWithValue("@IsVisible", item.DefaultVisible);
                                    cmd.ExecuteNonQuery();
                                }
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
    /// Catalog entry supplied by the caller: Key identifies the widget in storage, Title is copied
    /// onto the state on read, and DefaultOrder and DefaultVisible seed new rows.
    /// </summary>
    public class DashboardWidgetDefinition
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public int DefaultOrder { get; set; }
        public bool DefaultVisible { get; set; }
    }

    /// <summary>
    /// One stored widget row as returned to and accepted from the caller; Title is filled from the
    /// catalog on read and ignored on save.
    /// </summary>
    public class DashboardWidgetState
    {
        public string Key { get; set; }
        public string Title { get; set; }
        public int SortOrder { get; set; }
        public bool IsVisible { get; set; }
        public string ConfigJson { get; set; }
    }
}
