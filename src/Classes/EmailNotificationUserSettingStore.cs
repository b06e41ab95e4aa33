/*
 * Reads and saves each user's email notification preferences in
 * dbo.ZALREVIA_EmailNotificationSetting, then brings that user's pending rows in
 * dbo.ZALREVIA_EmailNotificationQueue into line with the saved setting. Each public write runs a
 * MERGE upsert keyed on UserId and NotificationTypeId, then calls SyncPendingQueueRows, which
 * either re-reads the setting through GetQueueSyncSetting or takes the values just written.
 * Because the settings table may lack DeliveryMode, ScheduledTime, ScheduledDate, ScheduledDay or
 * DigestDayOfWeek, the SQL is built from INFORMATION_SCHEMA checks. Two of these checks are cached
 * in static fields shared by every instance. The static Format methods turn a stored mode, time
 * and day into the label shown for each row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web;

namespace ElreDor.Classes
{
    /// <summary>
    /// Failures that are not column-related SqlExceptions are passed to InsertErrorlog, inherited
    /// from ErrorLog, and then rethrown. Some SqlExceptions that name a setting column are
    /// swallowed instead, so a write can end without error and without saving anything.
    /// </summary>
    public class EmailNotificationUserSettingStore : ErrorLog
    {
        /// <summary>
        /// One notification type the role may receive, joined with the user's own setting, as
        /// produced by GetForUser.
        /// </summary>
        public sealed class EmailNotificationRow
        {
            public long NotificationTypeId { get; set; }
            public string NotificationKey { get; set; }
            public string CategoryName { get; set; }
            public string Description { get; set; }
            public bool IsActive { get; set; }
            public int? SortOrder { get; set; }
            /// <summary>
            /// True when the user has no setting row, because the query defaults a missing
            /// IsEnabled to 1.
            /// </summary>
            public bool IsEnabledForUser { get; set; }
            public string DeliveryMode { get; set; }
            public string ScheduledTime { get; set; }
            public string ScheduledDate { get; set; }
            /// <summary>
            /// Read from DigestDayOfWeek when that column exists; 1 to 7 is Monday to Sunday in
            /// FormatDayDisplay, and any other value shows as no day.
            /// </summary>
            public int? ScheduledDay { get; set; }
            /// <summary>
            /// Built from DeliveryMode, ScheduledTime and ScheduledDay by
            /// FormatDeliveryModeDisplay, so it always agrees with those three properties.
            /// </summary>
            public string DeliveryModeDisplay { get; set; }
        }

        /// <summary>
        /// Each method opens and disposes its own connection from this string; no connection is
        /// kept between calls.
        /// </summary>
        private readonly string _connectionString = DbConfig.GetConnectionString();
        /// <summary>
        /// Null until the first check, then holds the result for the life of the process across all
        /// instances. Once it is false, from a failed lookup or from a caught DeliveryMode error,
        /// only a restart checks again.
        /// </summary>
        private static bool? _hasDeliveryModeColumn;
        /// <summary>
        /// Cached result of HasQueueColumn("DigestDayOfWeek") for the queue table, shared the same
        /// way; other queue columns are not cached.
        /// </summary>
        private static bool? _hasQueueDigestDayOfWeekColumn;

        /// <summary>
        /// The setting values that SyncPendingQueueRows copies onto queued rows: null time and day
        /// mean none is set.
        /// </summary>
        private sealed class QueueSyncSetting
        {
            public bool IsEnabled { get; set; }
            public string DeliveryMode { get; set; }
            public TimeSpan? ScheduledTime { get; set; }
            public int? DigestDayOfWeek { get; set; }
        }

        /// <summary>
        /// Returns every active type the role is allowed, whether or not the user has a setting
        /// row. Types with no row come back enabled with Immediate delivery. A DeliveryMode
        /// SqlException clears the cached flag and runs the method again, so the second pass uses
        /// the query without setting columns.
        /// </summary>
        public List<EmailNotificationRow> GetForUser(long userId, string roleName)
        {
            try
            {
                bool hasDeliveryModeColumn = HasDeliveryModeColumn();
                // HasColumn is not cached, so each call here costs its own INFORMATION_SCHEMA
                // query, four per GetForUser run.
                bool hasScheduledTimeColumn = HasColumn("ScheduledTime");
                bool hasScheduledDateColumn = HasColumn("ScheduledDate");
                bool hasScheduledDayColumn = HasColumn("ScheduledDay");
                bool hasDigestDayOfWeekColumn = HasColumn("DigestDayOfWeek");
                // The query text depends on which setting columns exist. ScheduledDay is read from
                // DigestDayOfWeek when that column exists, otherwise from ScheduledDay. With no
                // setting row, the defaults are enabled and Immediate. Style 23 gives the date as
                // yyyy-mm-dd.
                string sql = hasDeliveryModeColumn ? @"
SELECT
    t.NotificationTypeId,
    t.NotificationKey,
    t.CategoryName,
    t.Description,
    t.IsActive,
    t.SortOrder,
    IsEnabledForUser = ISNULL(s.IsEnabled, 1),
    DeliveryMode = ISNULL(s.DeliveryMode, 'Immediate')" +
                    (hasScheduledTimeColumn ? @",
    ScheduledTime = ISNULL(CONVERT(NVARCHAR(10), s.ScheduledTime), '')" : @",
    ScheduledTime = ''") +
                    (hasScheduledDateColumn ? @",
    ScheduledDate = ISNULL(CONVERT(NVARCHAR(10), s.ScheduledDate, 23), '')" : @",
    ScheduledDate = ''") + @"
" + (hasDigestDayOfWeekColumn ? @",    ScheduledDay = s.DigestDayOfWeek" : hasScheduledDayColumn ? @",    ScheduledDay = s.ScheduledDay" : @",    ScheduledDay = NULL") + @"
FROM dbo.ZALREVIA_EmailNotificationType t
INNER JOIN dbo.ZALREVIA_EmailNotificationRoleMapping rm
    ON rm.NotificationTypeId = t.NotificationTypeId
   AND rm.RoleName = @RoleName
   AND rm.IsAllowed = 1
LEFT JOIN dbo.ZALREVIA_EmailNotificationSetting s
    ON s.NotificationTypeId = t.NotificationTypeId
   AND s.UserId = @UserId
WHERE t.IsActive = 1
ORDER BY t.CategoryName ASC;" : @"
SELECT
    t.NotificationTypeId,
    t.NotificationKey,
    t.CategoryName,
    t.Description,
    t.IsActive,
    t.SortOrder,
    IsEnabledForUser = ISNULL(s.IsEnabled, 1),
    DeliveryMode = 'Immediate',
    ScheduledTime = '',
    ScheduledDate = ''
    ,ScheduledDay = NULL
FROM dbo.ZALREVIA_EmailNotificationType t
INNER JOIN dbo.ZALREVIA_EmailNotificationRoleMapping rm
    ON rm.NotificationTypeId = t.NotificationTypeId
   AND rm.RoleName = @RoleName
   AND rm.IsAllowed = 1
LEFT JOIN dbo.ZALREVIA_EmailNotificationSetting s
    ON s.NotificationTypeId = t.NotificationTypeId
   AND s.UserId = @UserId
WHERE t.IsActive = 1
ORDER BY t.CategoryName ASC;";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    // A null role becomes an empty string, which only matches mapping rows whose
                    // RoleName is empty.
                    cmd.Parameters.AddWithValue("@RoleName", (roleName ?? string.Empty).Trim());

                    con.Open();
                    using (SqlDataReader dr = cmd.ExecuteReader())
                    {
                        List<EmailNotificationRow> rows = new List<EmailNotificationRow>();
                        while (dr.Read())
                        {
                            // The mode passed to the display formatter repeats the rule used for
                            // DeliveryMode, so the label and the raw mode always agree, even when
                            // the column is missing.
                            rows.Add(new EmailNotificationRow
                            {
                                NotificationTypeId = Convert.ToInt64(dr["NotificationTypeId"]),
                                NotificationKey = Convert.ToString(dr["NotificationKey"]),
                                CategoryName = Convert.ToString(dr["CategoryName"]),
                                Description = Convert.ToString(dr["Description"]),
                                IsActive = Convert.ToBoolean(dr["IsActive"]),
                                SortOrder = dr["SortOrder"] == DBNull.Value ? (int?)null : Convert.ToInt32(dr["SortOrder"]),
                                IsEnabledForUser = Convert.ToBoolean(dr["IsEnabledForUser"]),
                                DeliveryMode = hasDeliveryModeColumn ? Convert.ToString(dr["DeliveryMode"]) : "Immediate",
                                ScheduledTime = Convert.ToString(dr["ScheduledTime"]),
                                ScheduledDate = Convert.ToString(dr["ScheduledDate"]),
                                ScheduledDay = dr["ScheduledDay"] == DBNull.Value ? (int?)null : Convert.ToInt32(dr["ScheduledDay"]),
                                DeliveryModeDisplay = FormatDeliveryModeDisplay(
                                    hasDeliveryModeColumn ? Convert.ToString(dr["DeliveryMode"]) : "Immediate",
                                    Convert.ToString(dr["ScheduledTime"]),
                                    dr["ScheduledDay"] == DBNull.Value ? (int?)null : Convert.ToInt32(dr["ScheduledDay"])
                                )
                            });
                        }
                        // Rows are ordered by CategoryName only. SortOrder is returned for callers
                        // but plays no part in the order.
                        return rows;
                    }
                }
            }
            catch (SqlException ex) when (ex.Message != null && ex.Message.IndexOf("DeliveryMode", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // After the flag is set to false, HasDeliveryModeColumn returns false on the retry
                // and the fallback query is used, which names no DeliveryMode column.
                _hasDeliveryModeColumn = false;
                return GetForUser(userId, roleName);
            }
            catch (Exception ex)
            {
                // Any other failure, including one from the retry, is logged and rethrown to the
                // caller.
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Upserts only IsEnabled, leaving mode, time and day untouched on an existing row, then
        /// syncs the queue from the stored setting. Disabling cancels the user's pending queue
        /// rows, and enabling sets them back to Pending.
        /// </summary>
        public void SetUserEnabled(long userId, long notificationTypeId, bool isEnabled)
        {
            try
            {
                bool hasDeliveryModeColumn = HasDeliveryModeColumn();
                // A newly inserted row starts as Immediate when the column exists. Otherwise the
                // column list leaves DeliveryMode out, so the same call works on both table
                // shapes.
                string sql = hasDeliveryModeColumn ? @"
MERGE dbo.ZALREVIA_EmailNotificationSetting AS target
USING (SELECT @UserId AS UserId, @NotificationTypeId AS NotificationTypeId) AS source
   ON target.UserId = source.UserId AND target.NotificationTypeId = source.NotificationTypeId
WHEN MATCHED THEN
    UPDATE SET IsEnabled = @IsEnabled, UpdatedOn = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (UserId, NotificationTypeId, IsEnabled, DeliveryMode, CreatedOn, UpdatedOn)
    VALUES (@UserId, @NotificationTypeId, @IsEnabled, 'Immediate', GETDATE(), GETDATE());" : @"
MERGE dbo.ZALREVIA_EmailNotificationSetting AS target
USING (SELECT @UserId AS UserId, @NotificationTypeId AS NotificationTypeId) AS source
   ON target.UserId = source.UserId AND target.NotificationTypeId = source.NotificationTypeId
WHEN MATCHED THEN
    UPDATE SET IsEnabled = @IsEnabled, UpdatedOn = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (UserId, NotificationTypeId, IsEnabled, CreatedOn, UpdatedOn)
    VALUES (@UserId, @NotificationTypeId, @IsEnabled, GETDATE(), GETDATE());";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                    cmd.Parameters.AddWithValue("@IsEnabled", isEnabled);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                // Runs only after the MERGE succeeds, so the queue is never changed for a setting
                // that failed to save.
                SyncPendingQueueRows(userId, notificationTypeId);
            }
            catch (SqlException ex) when (_hasDeliveryModeColumn != false && ex.Message != null && ex.Message.IndexOf("DeliveryMode", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The guard on the flag allows this retry only once. The second pass sees false,
                // uses the MERGE without DeliveryMode, and any further DeliveryMode error falls
                // through to logging.
                _hasDeliveryModeColumn = false;
                SetUserEnabled(userId, notificationTypeId, isEnabled);
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Sets only the delivery mode. The mode is normalized first, so an unknown value is stored
        /// as Immediate. When the table has no DeliveryMode column, the method does nothing and
        /// reports no error.
        /// </summary>
        public void SetUserDeliveryMode(long userId, long notificationTypeId, string deliveryMode)
        {
            string normalizedDeliveryMode = NormalizeDeliveryMode(deliveryMode);

            try
            {
                if (!HasDeliveryModeColumn())
                    return;

                // Switching to Immediate clears ScheduledTime, and any mode other than
                // WeeklyDigest clears DigestDayOfWeek. For example, moving from WeeklyDigest on
                // day 3 to DailyDigest keeps the time and drops the day. A new row is enabled and
                // has no time or day.
                string sql = @"
MERGE dbo.ZALREVIA_EmailNotificationSetting AS target
USING (SELECT @UserId AS UserId, @NotificationTypeId AS NotificationTypeId) AS source
   ON target.UserId = source.UserId AND target.NotificationTypeId = source.NotificationTypeId
WHEN MATCHED THEN
    UPDATE SET
        DeliveryMode = @DeliveryMode,
        ScheduledTime = CASE WHEN @DeliveryMode = 'Immediate' THEN NULL ELSE ScheduledTime END,
        DigestDayOfWeek = CASE WHEN @DeliveryMode = 'WeeklyDigest' THEN DigestDayOfWeek ELSE NULL END,
        UpdatedOn = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (UserId, NotificationTypeId, IsEnabled, DeliveryMode, ScheduledTime, DigestDayOfWeek, CreatedOn, UpdatedOn)
    VALUES (
        @UserId,
        @NotificationTypeId,
        1,
        @DeliveryMode,
        NULL,
        NULL,
        GETDATE(),
        GETDATE()
    );";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                    cmd.Parameters.AddWithValue("@DeliveryMode", normalizedDeliveryMode);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }

                // Re-reads the saved row so the queue gets the mode and the time or day left after
                // the CASE rules above.
                SyncPendingQueueRows(userId, notificationTypeId);
            }
            catch (SqlException ex) when (ex.Message != null && ex.Message.IndexOf("DeliveryMode", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The error is swallowed with no retry and no log. The flag stays false, so later
                // delivery-mode writes return early and later reads use the fallback query.
                _hasDeliveryModeColumn = false;
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Saves mode, time and day together and also forces the type to enabled. The queue is then
        /// synced from these values directly, without reading the row back. An empty or null time
        /// stores NULL, and a time that TRY_CONVERT cannot read is also stored as NULL.
        /// </summary>
        public void SaveUserDeliveryPreference(long userId, long notificationTypeId, string deliveryMode, string scheduledTime, int? digestDayOfWeek)
        {
            string normalizedDeliveryMode = NormalizeDeliveryMode(deliveryMode);
            string normalizedScheduledTime = (scheduledTime ?? string.Empty).Trim();
            // A null day becomes 0, which the SQL stores as NULL because only a day above 0 is
            // kept.
            int normalizedDigestDayOfWeek = digestDayOfWeek ?? 0;

            try
            {
                if (!HasDeliveryModeColumn())
                    return;

                bool hasDigestDayOfWeekColumn = HasColumn("DigestDayOfWeek");
                // Here DigestDayOfWeek takes precedence over ScheduledDay, the same as the read
                // order in GetForUser.
                string scheduledDayColumn = hasDigestDayOfWeekColumn ? "DigestDayOfWeek" : "ScheduledDay";

                // Example: mode "weeklydigest", time "08:30", day 3 normalizes to WeeklyDigest and
                // stores time 08:30:00 and day 3. The same input with mode DailyDigest stores the
                // time but a NULL day. With Immediate, both time and day are stored as NULL.
                string sql = @"
MERGE dbo.ZALREVIA_EmailNotificationSetting AS target
USING (SELECT @UserId AS UserId, @NotificationTypeId AS NotificationTypeId) AS source
   ON target.UserId = source.UserId AND target.NotificationTypeId = source.NotificationTypeId
WHEN MATCHED THEN
    UPDATE SET
        IsEnabled = 1,
        DeliveryMode = @DeliveryMode,
        ScheduledTime = CASE
            WHEN @DeliveryMode = 'Immediate' THEN NULL
            WHEN @ScheduledTime = '' THEN NULL
            ELSE TRY_CONVERT(time, @ScheduledTime)
        END,
        " + scheduledDayColumn + @" = CASE
            WHEN @DeliveryMode = 'WeeklyDigest' AND @ScheduledDay > 0 THEN @ScheduledDay
            ELSE NULL
        END,
        UpdatedOn = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (UserId, NotificationTypeId, IsEnabled, DeliveryMode, ScheduledTime, " + scheduledDayColumn + @", CreatedOn, UpdatedOn)
    VALUES (
        @UserId,
        @NotificationTypeId,
        1,
        @DeliveryMode,
        CASE
            WHEN @DeliveryMode = 'Immediate' THEN NULL
            WHEN @ScheduledTime = '' THEN NULL
            ELSE TRY_CONVERT(time, @ScheduledTime)
        END,
        CASE
            WHEN @DeliveryMode = 'WeeklyDigest' AND @ScheduledDay > 0 THEN @ScheduledDay
            ELSE NULL
        END,
        GETDATE(),
        GETDATE()
    );";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                    cmd.Parameters.AddWithValue("@DeliveryMode", normalizedDeliveryMode);
                    cmd.Parameters.AddWithValue("@ScheduledTime", normalizedScheduledTime);
                    cmd.Parameters.AddWithValue("@ScheduledDay", normalizedDigestDayOfWeek);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                // The queue gets the same mode and day rules the MERGE applied. A time passed with
                // Immediate has no effect, because the sync sends no ScheduledSendOn for
                // Immediate. If the MERGE throws a SqlException naming any of the four setting
                // columns, the method returns quietly with no sync and no log.
                SyncPendingQueueRows(
                    userId,
                    notificationTypeId,
                    isEnabled: true,
                    deliveryMode: normalizedDeliveryMode,
                    scheduledTime: string.IsNullOrWhiteSpace(normalizedScheduledTime) ? (TimeSpan?)null : TimeSpan.Parse(normalizedScheduledTime),
                    digestDayOfWeek: normalizedDeliveryMode.Equals("WeeklyDigest", StringComparison.OrdinalIgnoreCase) && normalizedDigestDayOfWeek > 0
                        ? normalizedDigestDayOfWeek
                        : (int?)null);
            }
            catch (SqlException ex) when (
                ex.Message != null && (
                    ex.Message.IndexOf("DeliveryMode", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("ScheduledTime", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("DigestDayOfWeek", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("ScheduledDay", StringComparison.OrdinalIgnoreCase) >= 0))
            {
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Sets only the scheduled time on an existing row and clears its weekly day; the delivery
        /// mode stays as it is. A new row is created as enabled Immediate with the given time. The
        /// date argument is trimmed but is not written by the SQL.
        /// </summary>
        public void SetUserSchedule(long userId, long notificationTypeId, string scheduledDate, string scheduledTime)
        {
            bool hasScheduledTimeColumn = HasColumn("ScheduledTime");
            bool hasScheduledDateColumn = HasColumn("ScheduledDate");
            bool hasDigestDayOfWeekColumn = HasColumn("DigestDayOfWeek");

            // Returns without error only when none of the three columns exist. If only some exist,
            // the MERGE still names ScheduledTime and DigestDayOfWeek, and an error naming either
            // is swallowed by the filtered catch.
            if (!hasScheduledTimeColumn && !hasScheduledDateColumn && !hasDigestDayOfWeekColumn)
                return;

            string normalizedDate = (scheduledDate ?? string.Empty).Trim();
            string normalizedTime = (scheduledTime ?? string.Empty).Trim();

            try
            {
                // An empty time stores NULL, and an unreadable one also becomes NULL through
                // TRY_CONVERT rather than raising an error.
                string sql = @"
MERGE dbo.ZALREVIA_EmailNotificationSetting AS target
USING (SELECT @UserId AS UserId, @NotificationTypeId AS NotificationTypeId) AS source
   ON target.UserId = source.UserId AND target.NotificationTypeId = source.NotificationTypeId
WHEN MATCHED THEN
    UPDATE SET
        ScheduledTime = CASE WHEN @ScheduledTime = '' THEN NULL ELSE TRY_CONVERT(time, @ScheduledTime) END,
        DigestDayOfWeek = NULL,
        UpdatedOn = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (UserId, NotificationTypeId, IsEnabled, DeliveryMode, ScheduledTime, DigestDayOfWeek, CreatedOn, UpdatedOn)
    VALUES (
        @UserId,
        @NotificationTypeId,
        1,
        'Immediate',
        CASE WHEN @ScheduledTime = '' THEN NULL ELSE TRY_CONVERT(time, @ScheduledTime) END,
        NULL,
        GETDATE(),
        GETDATE()
    );";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                    cmd.Parameters.AddWithValue("@ScheduledTime", normalizedTime);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                // The sync reads the row back, so queued rows lose any weekly day here, since the
                // MERGE has just cleared it.
                SyncPendingQueueRows(userId, notificationTypeId);
            }
            catch (SqlException ex) when (
                ex.Message != null && (
                    ex.Message.IndexOf("ScheduledDate", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("ScheduledTime", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("DigestDayOfWeek", StringComparison.OrdinalIgnoreCase) >= 0))
            {
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Stores a weekday and time for the type. An existing row keeps its delivery mode, while a
        /// new row is created as WeeklyDigest. A SqlException naming ScheduledDay, DigestDayOfWeek
        /// or ScheduledTime is swallowed without a sync or a log.
        /// </summary>
        public void SetUserScheduleDay(long userId, long notificationTypeId, int? scheduledDay, string scheduledTime)
        {
            bool hasScheduledDayColumn = HasColumn("ScheduledDay");
            bool hasDigestDayOfWeekColumn = HasColumn("DigestDayOfWeek");
            bool hasScheduledTimeColumn = HasColumn("ScheduledTime");

            if (!hasScheduledDayColumn && !hasDigestDayOfWeekColumn && !hasScheduledTimeColumn)
                return;

            string normalizedTime = (scheduledTime ?? string.Empty).Trim();
            // A null day and a day of 0 both become 0, which the SQL turns into NULL. Other
            // values, including ones outside 1 to 7, are stored as given.
            int normalizedDay = scheduledDay ?? 0;

            try
            {
                // The same precedence as the other writers, so reads and writes use the same day
                // column.
                string scheduledDayColumn = hasDigestDayOfWeekColumn ? "DigestDayOfWeek" : "ScheduledDay";
                // The day column name is joined into the text, not passed as a parameter, because
                // SQL parameters cannot name columns. It is one of two fixed literals chosen
                // above.
                string sql = @"
MERGE dbo.ZALREVIA_EmailNotificationSetting AS target
USING (SELECT @UserId AS UserId, @NotificationTypeId AS NotificationTypeId) AS source
   ON target.UserId = source.UserId AND target.NotificationTypeId = source.NotificationTypeId
WHEN MATCHED THEN
    UPDATE SET
        " + scheduledDayColumn + @" = CASE WHEN @ScheduledDay = 0 THEN NULL ELSE @ScheduledDay END,
        ScheduledTime = CASE WHEN @ScheduledTime = '' THEN NULL ELSE TRY_CONVERT(time, @ScheduledTime) END,
        UpdatedOn = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (UserId, NotificationTypeId, IsEnabled, DeliveryMode, " + scheduledDayColumn + @", ScheduledTime, CreatedOn, UpdatedOn)
    VALUES (
        @UserId,
        @NotificationTypeId,
        1,
        'WeeklyDigest',
        CASE WHEN @ScheduledDay = 0 THEN NULL ELSE @ScheduledDay END,
        CASE WHEN @ScheduledTime = '' THEN NULL ELSE TRY_CONVERT(time, @ScheduledTime) END,
        GETDATE(),
        GETDATE()
    );";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                    cmd.Parameters.AddWithValue("@ScheduledDay", normalizedDay);
                    cmd.Parameters.AddWithValue("@ScheduledTime", normalizedTime);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                SyncPendingQueueRows(userId, notificationTypeId);
            }
            catch (SqlException ex) when (
                ex.Message != null && (
                    ex.Message.IndexOf("ScheduledDay", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("DigestDayOfWeek", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("ScheduledTime", StringComparison.OrdinalIgnoreCase) >= 0))
            {
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Answers from the static cache when set; otherwise it checks INFORMATION_SCHEMA once and
        /// caches the answer. ExecuteScalar returns null when no row matches, so a missing column
        /// gives false.
        /// </summary>
        private bool HasDeliveryModeColumn()
        {
            if (_hasDeliveryModeColumn.HasValue)
                return _hasDeliveryModeColumn.Value;

            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT 1
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_SCHEMA = 'dbo'
  AND TABLE_NAME = 'ZALREVIA_EmailNotificationSetting'
  AND COLUMN_NAME = 'DeliveryMode';", con))
                {
                    con.Open();
                    object exists = cmd.ExecuteScalar();
                    _hasDeliveryModeColumn = exists != null;
                    return _hasDeliveryModeColumn.Value;
                }
            }
            catch
            {
                // Any failure, such as an unreachable database, is also cached as false for the
                // rest of the process.
                _hasDeliveryModeColumn = false;
                return false;
            }
        }

        /// <summary>
        /// Checks the settings table for one column with a fresh query on every call. DeliveryMode
        /// is routed to the cached check so both paths share one answer.
        /// </summary>
        private bool HasColumn(string columnName)
        {
            if (string.Equals(columnName, "DeliveryMode", StringComparison.OrdinalIgnoreCase))
                return HasDeliveryModeColumn();

            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT 1
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_SCHEMA = 'dbo'
  AND TABLE_NAME = 'ZALREVIA_EmailNotificationSetting'
  AND COLUMN_NAME = @ColumnName;", con))
                {
                    cmd.Parameters.AddWithValue("@ColumnName", columnName);
                    con.Open();
                    object exists = cmd.ExecuteScalar();
                    return exists != null;
                }
            }
            catch
            {
                // Any lookup failure counts as a missing column, so callers fall back to their
                // reduced SQL or return early.
                return false;
            }
        }

        /// <summary>
        /// Maps a mode case-insensitively to its canonical spelling after trimming. For example "
        /// dailydigest " becomes "DailyDigest".
        /// </summary>
        private static string NormalizeDeliveryMode(string deliveryMode)
        {
            string normalized = (deliveryMode ?? string.Empty).Trim();
            if (normalized.Equals("Individual", StringComparison.OrdinalIgnoreCase))
                return "Individual";
            if (normalized.Equals("ScheduledIndividual", StringComparison.OrdinalIgnoreCase))
                return "ScheduledIndividual";
            if (normalized.Equals("DailyDigest", StringComparison.OrdinalIgnoreCase))
                return "DailyDigest";
            if (normalized.Equals("WeeklyDigest", StringComparison.OrdinalIgnoreCase))
                return "WeeklyDigest";
            // Null, empty and any unrecognized value all become Immediate, so stored and queued
            // modes are always one of the five names above.
            return "Immediate";
        }

        /// <summary>
        /// Removes the weekly day from an existing row and leaves mode, time and enabled state as
        /// they are. A new row is created as enabled Immediate with no day.
        /// </summary>
        public void ClearUserScheduleDay(long userId, long notificationTypeId)
        {
            bool hasScheduledDayColumn = HasColumn("ScheduledDay");
            bool hasDigestDayOfWeekColumn = HasColumn("DigestDayOfWeek");
            if (!hasScheduledDayColumn && !hasDigestDayOfWeekColumn)
                return;

            try
            {
                string scheduledDayColumn = hasDigestDayOfWeekColumn ? "DigestDayOfWeek" : "ScheduledDay";
                // The day column name is one of two fixed literals, joined into the text as in
                // SetUserScheduleDay.
                string sql = @"
MERGE dbo.ZALREVIA_EmailNotificationSetting AS target
USING (SELECT @UserId AS UserId, @NotificationTypeId AS NotificationTypeId) AS source
   ON target.UserId = source.UserId AND target.NotificationTypeId = source.NotificationTypeId
WHEN MATCHED THEN
    UPDATE SET
        " + scheduledDayColumn + @" = NULL,
        UpdatedOn = GETDATE()
WHEN NOT MATCHED THEN
    INSERT (UserId, NotificationTypeId, IsEnabled, DeliveryMode, " + scheduledDayColumn + @", CreatedOn, UpdatedOn)
    VALUES (
        @UserId,
        @NotificationTypeId,
        1,
        'Immediate',
        NULL,
        GETDATE(),
        GETDATE()
    );";

                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(sql, con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);

                    con.Open();
                    cmd.ExecuteNonQuery();
                }
                SyncPendingQueueRows(userId, notificationTypeId);
            }
            catch (SqlException ex) when (
                ex.Message != null && (
                    ex.Message.IndexOf("ScheduledDay", StringComparison.OrdinalIgnoreCase) >= 0 ||
                    ex.Message.IndexOf("DigestDayOfWeek", StringComparison.OrdinalIgnoreCase) >= 0))
            {
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Public entry to re-apply the stored setting to the user's pending queue rows without
        /// changing the setting; failures are logged and rethrown.
        /// </summary>
        public void RefreshPendingQueueRows(long userId, long notificationTypeId)
        {
            try
            {
                SyncPendingQueueRows(userId, notificationTypeId);
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the current setting, or the enabled-Immediate default when no row exists, and
        /// hands it to the full overload.
        /// </summary>
        private void SyncPendingQueueRows(long userId, long notificationTypeId)
        {
            var setting = GetQueueSyncSetting(userId, notificationTypeId);
            SyncPendingQueueRows(
                userId,
                notificationTypeId,
                setting.IsEnabled,
                setting.DeliveryMode,
                setting.ScheduledTime,
                setting.DigestDayOfWeek);
        }

        /// <summary>
        /// Updates every unsent Pending or Cancelled queue row for this user and type so that it
        /// matches the given setting. Sent rows and rows in any other status are left alone.
        /// </summary>
        private void SyncPendingQueueRows(
            long userId,
            long notificationTypeId,
            bool isEnabled,
            string deliveryMode,
            TimeSpan? scheduledTime,
            int? digestDayOfWeek)
        {
            bool hasQueueDigestDayOfWeekColumn = HasQueueColumn("DigestDayOfWeek");
            string userEmail = GetUserEmailById(userId);
            // Computed from the raw argument; IsDigestMode compares case-insensitively, so a mode
            // that normalizes to a digest name is still detected.
            bool isDigestMode = IsDigestMode(deliveryMode);

            var normalizedSetting = new QueueSyncSetting
            {
                IsEnabled = isEnabled,
                DeliveryMode = NormalizeDeliveryMode(deliveryMode),
                ScheduledTime = scheduledTime,
                DigestDayOfWeek = digestDayOfWeek
            };

            // Rows with a null UserId are matched through ToEmail, and rows with a null
            // NotificationTypeId match any type. The SET then writes this user and type into them,
            // so later syncs find them by id. Cancelled rows are included so that enabling again
            // puts them back to Pending.
            string sql = @"
UPDATE dbo.ZALREVIA_EmailNotificationQueue
SET UserId = @UserId,
    NotificationTypeId = @NotificationTypeId,
    DeliveryMode = @DeliveryMode,
    ScheduledSendOn = @ScheduledSendOn,
    IsDigestItem = @IsDigestItem,
    DigestGroupKey = @DigestGroupKey,
    Status = @Status" + (hasQueueDigestDayOfWeekColumn ? @",
    DigestDayOfWeek = @DigestDayOfWeek" : string.Empty) + @"
WHERE (UserId = @UserId OR (UserId IS NULL AND @UserEmail IS NOT NULL AND ToEmail = @UserEmail))
  AND (NotificationTypeId = @NotificationTypeId OR NotificationTypeId IS NULL)
  AND Status IN ('Pending', 'Cancelled')
  AND SentOn IS NULL;";

            using (SqlConnection con = new SqlConnection(_connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                // A disabled setting writes the queue as Immediate and Cancelled, with no send
                // time, digest flag, group key or day, whatever the stored mode.
                cmd.Parameters.AddWithValue("@DeliveryMode", isEnabled ? normalizedSetting.DeliveryMode : "Immediate");
                // Typed as SqlDbType.Time so the TimeSpan is sent as a time of day. Immediate
                // mode, a disabled setting and a missing time all send NULL.
                cmd.Parameters.Add("@ScheduledSendOn", SqlDbType.Time).Value = (isEnabled && !string.Equals(normalizedSetting.DeliveryMode, "Immediate", StringComparison.OrdinalIgnoreCase))
                    ? ((object)normalizedSetting.ScheduledTime ?? DBNull.Value)
                    : DBNull.Value;
                cmd.Parameters.AddWithValue("@IsDigestItem", isEnabled && isDigestMode);
                // BuildDigestGroupKey returns null unless the setting is enabled and in a digest
                // mode; the null is sent as DBNull.
                cmd.Parameters.AddWithValue("@DigestGroupKey", BuildDigestGroupKey(userId, notificationTypeId, normalizedSetting) ?? (object)DBNull.Value);
                cmd.Parameters.AddWithValue("@Status", isEnabled ? "Pending" : "Cancelled");
                if (hasQueueDigestDayOfWeekColumn)
                {
                    cmd.Parameters.AddWithValue(
                        "@DigestDayOfWeek",
                        (object)(isEnabled ? normalizedSetting.DigestDayOfWeek : (int?)null) ?? DBNull.Value);
                }
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                // When the email lookup fails or finds nothing, the parameter is NULL, and the IS
                // NOT NULL test in the WHERE clause then blocks any match by email.
                cmd.Parameters.AddWithValue("@UserEmail", (object)userEmail ?? DBNull.Value);

                con.Open();
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads the one setting row for the user and type, using NULL or Immediate for columns the
        /// table lacks. With no row, the result is enabled Immediate with no time or day, the same
        /// defaults GetForUser shows.
        /// </summary>
        private QueueSyncSetting GetQueueSyncSetting(long userId, long notificationTypeId)
        {
            bool hasDeliveryModeColumn = HasDeliveryModeColumn();
            bool hasScheduledTimeColumn = HasColumn("ScheduledTime");
            bool hasDigestDayOfWeekColumn = HasColumn("DigestDayOfWeek");

            string sql = @"
SELECT TOP 1
    IsEnabled = ISNULL(s.IsEnabled, 1),
    DeliveryMode = " + (hasDeliveryModeColumn ? "ISNULL(s.DeliveryMode, 'Immediate')" : "'Immediate'") + @",
    ScheduledTime = " + (hasScheduledTimeColumn ? "s.ScheduledTime" : "NULL") + @",
    DigestDayOfWeek = " + (hasDigestDayOfWeekColumn ? "s.DigestDayOfWeek" : "NULL") + @"
FROM dbo.ZALREVIA_EmailNotificationSetting s
WHERE s.UserId = @UserId
  AND s.NotificationTypeId = @NotificationTypeId;";

            using (SqlConnection con = new SqlConnection(_connectionString))
            using (SqlCommand cmd = new SqlCommand(sql, con))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);

                con.Open();
                using (SqlDataReader dr = cmd.ExecuteReader())
                {
                    if (!dr.Read())
                    {
                        return new QueueSyncSetting
                        {
                            IsEnabled = true,
                            DeliveryMode = "Immediate"
                        };
                    }

                    // A SQL time column comes back from the reader as TimeSpan, so it is cast
                    // directly. The mode is normalized here so that the queue only ever sees the
                    // five canonical names.
                    return new QueueSyncSetting
                    {
                        IsEnabled = Convert.ToBoolean(dr["IsEnabled"]),
                        DeliveryMode = NormalizeDeliveryMode(Convert.ToString(dr["DeliveryMode"])),
                        ScheduledTime = dr["ScheduledTime"] == DBNull.Value ? (TimeSpan?)null : (TimeSpan)dr["ScheduledTime"],
                        DigestDayOfWeek = dr["DigestDayOfWeek"] == DBNull.Value ? (int?)null : Convert.ToInt32(dr["DigestDayOfWeek"])
                    };
                }
            }
        }

        /// <summary>
        /// Returns the user's Email_id. Null comes back when there is no user row, when the value
        /// is NULL, or when the query throws, so the queue sync goes on without email matching.
        /// </summary>
        private string GetUserEmailById(long userId)
        {
            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT TOP 1 Email_id
FROM dbo.ZALREVIA_User
WHERE User_id = @UserId;", con))
                {
                    cmd.Parameters.AddWithValue("@UserId", userId);
                    con.Open();
                    object value = cmd.ExecuteScalar();
                    return value == null || value == DBNull.Value ? null : Convert.ToString(value);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Checks a column of the queue table. Only the DigestDayOfWeek answer is cached, failures
        /// included, and any other name is queried on every call.
        /// </summary>
        private bool HasQueueColumn(string columnName)
        {
            if (string.Equals(columnName, "DigestDayOfWeek", StringComparison.OrdinalIgnoreCase) &&
                _hasQueueDigestDayOfWeekColumn.HasValue)
            {
                return _hasQueueDigestDayOfWeekColumn.Value;
            }

            try
            {
                using (SqlConnection con = new SqlConnection(_connectionString))
                using (SqlCommand cmd = new SqlCommand(@"
SELECT 1
FROM INFORMATION_SCHEMA.COLUMNS
WHERE TABLE_SCHEMA = 'dbo'
  AND TABLE_NAME = 'ZALREVIA_EmailNotificationQueue'
  AND COLUMN_NAME = @ColumnName;", con))
                {
                    cmd.Parameters.AddWithValue("@ColumnName", columnName);
                    con.Open();
                    object exists = cmd.ExecuteScalar();
                    bool hasColumn = exists != null;
                    // The answer is stored only for DigestDayOfWeek, the one queue column
                    // SyncPendingQueueRows checks.
                    if (string.Equals(columnName, "DigestDayOfWeek", StringComparison.OrdinalIgnoreCase))
                        _hasQueueDigestDayOfWeekColumn = hasColumn;
                    return hasColumn;
                }
            }
            catch
            {
                if (string.Equals(columnName, "DigestDayOfWeek", StringComparison.OrdinalIgnoreCase))
                    _hasQueueDigestDayOfWeekColumn = false;
                return false;
            }
        }

        /// <summary>
        /// True for DailyDigest or WeeklyDigest in any letter case; null and every other mode give
        /// false.
        /// </summary>
        private static bool IsDigestMode(string deliveryMode)
        {
            return string.Equals(deliveryMode, "DailyDigest", StringComparison.OrdinalIgnoreCase)
                || string.Equals(deliveryMode, "WeeklyDigest", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds the key that groups queued digest items sharing the same user, type, mode, day
        /// and time. Disabled or non-digest settings get null, which clears DigestGroupKey on the
        /// queued rows.
        /// </summary>
        private static string BuildDigestGroupKey(long userId, long notificationTypeId, QueueSyncSetting setting)
        {
            if (setting == null || !setting.IsEnabled || !IsDigestMode(setting.DeliveryMode))
                return null;

            // A TimeSpan's hours and minutes in two digits each, so 8h30m becomes "08:30". No time
            // gives "unscheduled".
            string timeKey = setting.ScheduledTime.HasValue
                ? setting.ScheduledTime.Value.ToString("hh\\:mm")
                : "unscheduled";

            if (string.Equals(setting.DeliveryMode, "WeeklyDigest", StringComparison.OrdinalIgnoreCase))
            {
                // Example: user 42, type 7, WeeklyDigest, day 3, time 08:30 gives
                // "42:7:WeeklyDigest:3:08:30", while a missing day gives "noday" in that slot. The
                // time part holds its own colon, so the key cannot be split on colons.
                return string.Format(
                    "{0}:{1}:{2}:{3}:{4}",
                    userId,
                    notificationTypeId,
                    setting.DeliveryMode,
                    setting.DigestDayOfWeek.HasValue ? setting.DigestDayOfWeek.Value.ToString() : "noday",
                    timeKey);
            }

            // Daily digests leave out the day. For example, user 42, type 7 with no time gives
            // "42:7:DailyDigest:unscheduled".
            return string.Format(
                "{0}:{1}:{2}:{3}",
                userId,
                notificationTypeId,
                setting.DeliveryMode,
                timeKey);
        }

        /// <summary>
        /// Builds the label from the normalized mode with an optional time and day. Example:
        /// ("weeklydigest", "14:30:00", 3) becomes "Weekly Digest - Wednesday, 02:30 PM" on a
        /// culture with AM/PM markers. With no day and no time it gives just "Weekly Digest".
        /// </summary>
        public static string FormatDeliveryModeDisplay(string deliveryMode, string scheduledTime, int? scheduledDay)
        {
            string normalizedDeliveryMode = NormalizeDeliveryMode(deliveryMode);
            string normalizedTime = FormatTimeDisplay(scheduledTime);
            string normalizedDay = FormatDayDisplay(scheduledDay);

            if (normalizedDeliveryMode.Equals("Immediate", StringComparison.OrdinalIgnoreCase))
                return "Immediate";

            if (normalizedDeliveryMode.Equals("Individual", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(normalizedTime))
                    return "All Emails for the day - " + normalizedTime;
                return "All Emails for the day";
            }

            if (normalizedDeliveryMode.Equals("DailyDigest", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(normalizedTime))
                    return "Daily Digest - " + normalizedTime;
                return "Daily Digest";
            }

            if (normalizedDeliveryMode.Equals("WeeklyDigest", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrWhiteSpace(normalizedDay) && !string.IsNullOrWhiteSpace(normalizedTime))
                    return "Weekly Digest - " + normalizedDay + ", " + normalizedTime;

                if (!string.IsNullOrWhiteSpace(normalizedDay))
                    return "Weekly Digest - " + normalizedDay;

                if (!string.IsNullOrWhiteSpace(normalizedTime))
                    return "Weekly Digest - " + normalizedTime;

                return "Weekly Digest";
            }

            // ScheduledIndividual has no branch above and is returned as its canonical name.
            return normalizedDeliveryMode;
        }

        /// <summary>
        /// Empty or blank input gives an empty string, which the display formatter reads as no
        /// time. A string DateTime.TryParse rejects is shown unchanged.
        /// </summary>
        public static string FormatTimeDisplay(string scheduledTime)
        {
            if (string.IsNullOrWhiteSpace(scheduledTime))
                return string.Empty;

            DateTime parsedTime;
            // "14:30:00" parses as that time today and formats as "02:30 PM". hh is the 12-hour
            // clock, and the AM/PM marker comes from the current culture.
            if (DateTime.TryParse(scheduledTime, out parsedTime))
                return parsedTime.ToString("hh:mm tt");

            return scheduledTime;
        }

        /// <summary>
        /// Maps 1 to 7 onto Monday to Sunday, the same range the digest day columns use here.
        /// </summary>
        public static string FormatDayDisplay(int? scheduledDay)
        {
            if (!scheduledDay.HasValue)
                return string.Empty;

            switch (scheduledDay.Value)
            {
                case 1: return "Monday";
                case 2: return "Tuesday";
                case 3: return "Wednesday";
                case 4: return "Thursday";
                case 5: return "Friday";
                case 6: return "Saturday";
                case 7: return "Sunday";
                // Zero, negative and values above 7 give an empty string, so the label shows no
                // day.
                default: return string.Empty;
            }
        }
    }
}
