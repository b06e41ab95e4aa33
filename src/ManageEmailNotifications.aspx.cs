/*
 * Lets a signed-in user view and change their email notification settings for each notification
 * type. Each setting has an on/off state and a delivery mode: Immediate, Individual, DailyDigest
 * or WeeklyDigest, with a time and, for weekly, a day. Single-row edits go through
 * EmailNotificationUserSettingStore, from grid row commands and a delivery modal. Bulk enable,
 * disable and delivery changes run raw SQL in one transaction per request. For each ticked type, a
 * bulk change first upserts the setting row, then reads it back and rewrites the user's unsent
 * queue rows to match. After every change the grid is rebound and a toastr message is queued as a
 * startup script.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor
{
    public partial class ManageEmailNotifications : System.Web.UI.Page
    {
        /// <summary>
        /// Read once per page instance; only the bulk paths open connections with it, while
        /// single-row edits go through the settings store.
        /// </summary>
        private readonly string _connectionString = DbConfig.GetConnectionString();

        /// <summary>
        /// Effective settings for one user and type; SyncBulkQueueRows uses it to fill in any field
        /// that a bulk call leaves unchanged.
        /// </summary>
        private sealed class QueueState
        {
            public bool IsEnabled { get; set; }
            public string DeliveryMode { get; set; }
            public TimeSpan? ScheduledTime { get; set; }
            public int? DigestDayOfWeek { get; set; }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // Without a session user or role the request goes to the login page; the true argument
            // ends the response there, so the return is only a fallback.
            if (SessionState._User == null || string.IsNullOrEmpty(SessionState._User.role))
            {
                Response.Redirect("~/Login.aspx", true);
                return;
            }

            // The grid is bound only on first load; on postback its rows come back from view
            // state, so row commands and checkbox reads see what was shown, and each handler
            // rebinds after writing.
            if (!IsPostBack)
            {
                BindGrid();
            }
        }

        /// <summary>
        /// Rows depend on both the user id and the role; each item is an EmailNotificationRow,
        /// which RowDataBound and the row commands read.
        /// </summary>
        private void BindGrid()
        {
            long userId = SessionState._User.UserId;
            string roleName = SessionState._User.role;

            var store = new EmailNotificationUserSettingStore();
            gvEmailNotifications.DataSource = store.GetForUser(userId, roleName);
            gvEmailNotifications.DataBind();
        }

        protected void gvEmailNotifications_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            // Header, footer and pager rows have no data item, so only data rows are styled.
            if (e.Row.RowType != DataControlRowType.DataRow)
            {
                return;
            }

            var setting = (EmailNotificationUserSettingStore.EmailNotificationRow)e.Row.DataItem;

            var btn = (LinkButton)e.Row.FindControl("btnToggle");
            if (btn != null)
            {
                // The active class and aria-pressed come from the stored enabled flag, so the
                // toggle shows the saved state after every rebind.
                btn.CssClass = setting.IsEnabledForUser ? "btn btn-sm btn-toggle active" : "btn btn-sm btn-toggle";

                btn.Attributes["aria-pressed"] = setting.IsEnabledForUser ? "true" : "false";
            }

            var lblMode = (Label)e.Row.FindControl("lblDeliveryMode");
            if (lblMode != null)
            {
                // A blank display value shows as Immediate, the same default that the save and
                // bulk paths fall back to.
                lblMode.Text = string.IsNullOrWhiteSpace(setting.DeliveryModeDisplay) ? "Immediate" : setting.DeliveryModeDisplay;
            }
        }

        protected void gvEmailNotifications_RowCommand(object sender, GridViewCommandEventArgs e)
        {
            // Toggle flips one type's enabled flag, reading the current value again from the store
            // rather than from the posted row. An id that doesn't parse, a lost session or a type
            // not in the user's list ends the command silently.
            if (string.Equals(e.CommandName, "Toggle", StringComparison.OrdinalIgnoreCase))
            {
                long notificationTypeId;
                if (!long.TryParse(Convert.ToString(e.CommandArgument), out notificationTypeId))
                {
                    return;
                }

                if (SessionState._User == null)
                {
                    return;
                }

                long userId = SessionState._User.UserId;
                string roleName = SessionState._User.role;

                var store = new EmailNotificationUserSettingStore();
                var current = store.GetForUser(userId, roleName).Find(x => x.NotificationTypeId == notificationTypeId);
                if (current == null)
                {
                    return;
                }

                bool newState = !current.IsEnabledForUser;
                store.SetUserEnabled(userId, notificationTypeId, newState);

                string msg = newState ? "Enabled" : "Disabled";
                // The message is one of two fixed words put straight into the script; BindGrid
                // then redraws the button with its new state.
                ScriptManager.RegisterStartupScript(this, GetType(), "toggleToast", "toastr.success('" + msg + "');", true);
                BindGrid();
                return;
            }

            // EditDelivery only fills the modal from the stored setting and opens it; nothing is
            // saved until btnSaveDeliveryMode_Click. The type id goes into hfNotificationTypeId so
            // the save postback knows which setting it edits.
            if (string.Equals(e.CommandName, "EditDelivery", StringComparison.OrdinalIgnoreCase))
            {
                long notificationTypeId;
                if (!long.TryParse(Convert.ToString(e.CommandArgument), out notificationTypeId))
                {
                    return;
                }

                if (SessionState._User == null)
                {
                    return;
                }

                long userId = SessionState._User.UserId;
                string roleName = SessionState._User.role;

                var store = new EmailNotificationUserSettingStore();
                var current = store.GetForUser(userId, roleName).Find(x => x.NotificationTypeId == notificationTypeId);
                if (current == null)
                {
                    return;
                }

                hfNotificationTypeId.Value = notificationTypeId.ToString();

                // A blank or unlisted stored mode selects Immediate, because assigning
                // SelectedValue a value missing from the list throws.
                string mode = string.IsNullOrWhiteSpace(current.DeliveryMode) ? "Immediate" : current.DeliveryMode;
                if (ddlDeliveryMode.Items.FindByValue(mode) != null)
                {
                    ddlDeliveryMode.SelectedValue = mode;
                }
                else
                {
                    ddlDeliveryMode.SelectedValue = "Immediate";
                }

                // Both time boxes get the stored time, because the save handler reads
                // txtDeliveryTime for Individual and DailyDigest and txtDeliveryDateTimeTime for
                // WeeklyDigest.
                txtDeliveryTime.Text = current.ScheduledTime;
                txtDeliveryDateTimeTime.Text = current.ScheduledTime;

                // Clearing first stops a day from an earlier edit carrying over; a stored day that
                // isn't in the list leaves no day chosen.
                ddlDeliveryDay.ClearSelection();
                if (current.ScheduledDay.HasValue)
                {
                    string dayVal = current.ScheduledDay.Value.ToString();
                    if (ddlDeliveryDay.Items.FindByValue(dayVal) != null)
                    {
                        ddlDeliveryDay.SelectedValue = dayVal;
                    }
                }

                // The 50 ms delay lets the page finish updating before the script runs. It calls
                // the page's UI refresh hook if present, then opens the modal with the Bootstrap
                // Modal API or, failing that, the jQuery modal plugin.
                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "openDeliveryModeModal",
                    "setTimeout(function(){ if(window.__updateDeliveryModeUI){ window.__updateDeliveryModeUI(); } var el=document.getElementById('deliveryModeModal'); if(!el) return; if(window.bootstrap && bootstrap.Modal){ (bootstrap.Modal.getOrCreateInstance(el)).show(); } else if(window.jQuery && jQuery.fn && jQuery.fn.modal){ $('#deliveryModeModal').modal('show'); } }, 50);",
                    true);
            }
        }

        /// <summary>
        /// Saves the modal's choice for the type in hfNotificationTypeId. The mode chooses the time
        /// source: Immediate saves an empty time; Individual, ScheduledIndividual and DailyDigest
        /// use txtDeliveryTime; WeeklyDigest uses txtDeliveryDateTimeTime plus a day. Any other
        /// mode is saved as given, with an empty time and no day.
        /// </summary>
        protected void btnSaveDeliveryMode_Click(object sender, EventArgs e)
        {
            if (SessionState._User == null)
            {
                return;
            }

            long notificationTypeId;
            if (!long.TryParse(hfNotificationTypeId.Value, out notificationTypeId))
            {
                return;
            }

            long userId = SessionState._User.UserId;

            var store = new EmailNotificationUserSettingStore();

            string deliveryMode = (ddlDeliveryMode.SelectedValue ?? string.Empty).Trim();
            string scheduledTime = string.Empty;
            int? scheduledDay = null;

            if (deliveryMode.Equals("Immediate", StringComparison.OrdinalIgnoreCase))
            {
                scheduledTime = string.Empty;
            }
            else if (deliveryMode.Equals("ScheduledIndividual", StringComparison.OrdinalIgnoreCase)
                || deliveryMode.Equals("Individual", StringComparison.OrdinalIgnoreCase)
                || deliveryMode.Equals("DailyDigest", StringComparison.OrdinalIgnoreCase))
            {
                scheduledTime = txtDeliveryTime.Text;
            }
            else if (deliveryMode.Equals("WeeklyDigest", StringComparison.OrdinalIgnoreCase))
            {
                scheduledTime = txtDeliveryDateTimeTime.Text;
                int day;
                // A day that doesn't parse leaves day at 0, and 0 becomes null: "3" saves 3, ""
                // saves no day.
                int.TryParse(ddlDeliveryDay.SelectedValue, out day);
                scheduledDay = day != 0 ? (int?)day : null;
            }

            store.SaveUserDeliveryPreference(userId, notificationTypeId, deliveryMode, scheduledTime, scheduledDay);

            ScriptManager.RegisterStartupScript(this, GetType(), "saveToast", "toastr.success('Changes saved successfully.');", true);

            BindGrid();

            // The close script uses the same 50 ms delay and the same Bootstrap-then-jQuery
            // fallback as the open script; it uses its own key, so it and the toast both register.
            ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                "closeDeliveryModeModal",
                "setTimeout(function(){ var el=document.getElementById('deliveryModeModal'); if(!el) return; if(window.bootstrap && bootstrap.Modal){ var inst = bootstrap.Modal.getInstance(el); if(inst){ inst.hide(); } } else if(window.jQuery && jQuery.fn && jQuery.fn.modal){ $('#deliveryModeModal').modal('hide'); } }, 50);",
                true);
        }

        /// <summary>
        /// Sets one delivery mode on every ticked type. updateIsEnabled is false, so each type
        /// keeps its enabled flag and only the delivery fields change. The mode is normalized
        /// before the checks, so they compare canonical names: Individual and both digests need a
        /// time, and WeeklyDigest also needs a day.
        /// </summary>
        protected void btnApplyBulkUpdate_Click(object sender, EventArgs e)
        {
            string selectedStatus = (ddlBulkDeliveryMode.SelectedValue ?? string.Empty).Trim();
            bool updateIsEnabled = false;
            bool updateDeliveryMode = !string.IsNullOrWhiteSpace(selectedStatus);

            if (!updateDeliveryMode)
            {
                ShowMessage("Select a delivery mode before applying.", false);
                return;
            }

            var notificationIds = GetSelectedNotificationTypeIds();
            if (notificationIds.Count == 0)
            {
                ShowMessage("Select at least one notification type.", false);
                return;
            }

            string normalizedMode = NormalizeBulkDeliveryMode(selectedStatus);
            string scheduledTime = (txtBulkTime.Text ?? string.Empty).Trim();
            // An empty day value gives null, which the WeeklyDigest check below rejects.
            int? scheduledDay = string.IsNullOrWhiteSpace(ddlBulkDay.SelectedValue) ? (int?)null : Convert.ToInt32(ddlBulkDay.SelectedValue);

            if (updateDeliveryMode)
            {
                if (normalizedMode == "Individual" || normalizedMode == "DailyDigest" || normalizedMode == "WeeklyDigest")
                {
                    if (string.IsNullOrWhiteSpace(scheduledTime))
                    {
                        ShowMessage("Time is required for Individual, DailyDigest, and WeeklyDigest.", false);
                        return;
                    }
                }

                if (normalizedMode == "WeeklyDigest" && scheduledDay == null)
                {
                    ShowMessage("Day is required for WeeklyDigest.", false);
                    return;
                }
            }

            long userId = SessionState._User.UserId;
            bool isEnabledValue = false;

            // The time is parsed once and shared by all ticked types; "08:30" becomes 8 h 30 min.
            TimeSpan? parsedTime = null;
            if (updateDeliveryMode && !string.IsNullOrWhiteSpace(scheduledTime))
            {
                parsedTime = TimeSpan.Parse(scheduledTime);
            }

            // All types are written in one transaction. If any statement throws, the transaction
            // is disposed without Commit and rolls back, which is why the failure message says
            // nothing was saved; the exception is logged through ErrorLog.
            try
            {
                using (var sqlConn = new SqlConnection(_connectionString))
                {
                    sqlConn.Open();
                    using (var tran = sqlConn.BeginTransaction())
                    {
                        // The setting upsert has to run before the queue sync, because the sync
                        // reads the setting row back inside the same transaction.
                        foreach (long notificationTypeId in notificationIds)
                        {
                            UpsertBulkNotificationSetting(
                                sqlConn,
                                tran,
                                userId,
                                notificationTypeId,
                                updateIsEnabled,
                                isEnabledValue,
                                updateDeliveryMode,
                                normalizedMode,
                                parsedTime,
                                scheduledDay);

                            SyncBulkQueueRows(
                                sqlConn,
                                tran,
                                userId,
                                notificationTypeId,
                                updateIsEnabled,
                                isEnabledValue,
                                updateDeliveryMode,
                                normalizedMode,
                                parsedTime,
                                scheduledDay);
                        }

                        tran.Commit();
                    }
                }

                // Rebinding after the connection closes means the store reads the committed
                // values.
                BindGrid();
                ShowMessage("Selected notification settings updated successfully.", true);

                ScriptManager.RegisterStartupScript(
                    this,
                    GetType(),
                    "closeBulkUpdateModal",
                    "setTimeout(function(){ var el=document.getElementById('bulkUpdateModal'); if(!el) return; if(window.bootstrap && bootstrap.Modal){ var inst = bootstrap.Modal.getInstance(el); if(inst){ inst.hide(); } } else if(window.jQuery && jQuery.fn && jQuery.fn.modal){ $('#bulkUpdateModal').modal('hide'); } }, 50);",
                    true);
            }
            catch (Exception ex)
            {
                var errorlog = new ErrorLog();
                errorlog.InsertErrorlog(ex);
                ShowMessage("Bulk update failed. No changes were saved.", false);
            }
        }

        protected void btnBulkEnable_Click(object sender, EventArgs e)
        {
            ApplyBulkStatusChange(true);
        }

        protected void btnBulkDisable_Click(object sender, EventArgs e)
        {
            ApplyBulkStatusChange(false);
        }

        /// <summary>
        /// Collects ids of ticked data rows from the grid's data keys. A row counts as ticked if
        /// its CheckBox reports Checked or if the posted form holds any non-empty value under its
        /// UniqueID, which covers a tick that the control's state did not pick up. With nothing
        /// ticked it returns an empty list, and the callers report that and stop.
        /// </summary>
        private List<long> GetSelectedNotificationTypeIds()
        {
            var selectedIds = new List<long>();

            foreach (GridViewRow row in gvEmailNotifications.Rows)
            {
                if (row.RowType == DataControlRowType.DataRow)
                {
                    var chkSelectRow = row.FindControl("chkSelectRow") as CheckBox;
                    bool isChecked = (chkSelectRow != null)
                        && (chkSelectRow.Checked || !string.IsNullOrWhiteSpace(Request.Form[chkSelectRow.UniqueID]));

                    if (isChecked)
                    {
                        long notificationTypeId = Convert.ToInt64(gvEmailNotifications.DataKeys[row.RowIndex].Value);
                        selectedIds.Add(notificationTypeId);
                    }
                }
            }

            return selectedIds;
        }

        /// <summary>
        /// Turns the enabled flag on or off for every ticked type in one transaction.
        /// updateDeliveryMode is false, so existing delivery fields are kept and a new setting row
        /// gets Immediate with no time or day. The queue sync then takes its delivery values from
        /// the stored setting.
        /// </summary>
        private void ApplyBulkStatusChange(bool isEnabled)
        {
            var notificationIds = GetSelectedNotificationTypeIds();
            if (notificationIds.Count == 0)
            {
                ShowMessage("Select at least one notification type.", false);
                return;
            }

            long userId = SessionState._User.UserId;

            try
            {
                using (var sqlConn = new SqlConnection(_connectionString))
                {
                    sqlConn.Open();
                    using (var tran = sqlConn.BeginTransaction())
                    {
                        foreach (long notificationTypeId in notificationIds)
                        {
                            UpsertBulkNotificationSetting(
                                sqlConn,
                                tran,
                                userId,
                                notificationTypeId,
                                true,
                                isEnabled,
                                false,
                                "Immediate",
                                null,
                                null);

                            SyncBulkQueueRows(
                                sqlConn,
                                tran,
                                userId,
                                notificationTypeId,
                                true,
                                isEnabled,
                                false,
                                "Immediate",
                                null,
                                null);
                        }

                        tran.Commit();
                    }
                }

                BindGrid();
                ShowMessage(isEnabled ? "Selected notifications enabled successfully." : "Selected notifications disabled successfully.", true);
            }
            catch (Exception ex)
            {
                var errorlog = new ErrorLog();
                errorlog.InsertErrorlog(ex);
                ShowMessage("Bulk status update failed. No changes were saved.", false);
            }
        }

        /// <summary>
        /// Creates or updates one user's setting for one type on the caller's connection and
        /// transaction. Each field changes only when its flag is set; otherwise an existing row
        /// keeps its value, and a new row gets enabled, Immediate, no time and no day. Example:
        /// disabling a type that has no row inserts IsEnabled 0, Immediate, NULL, NULL.
        /// </summary>
        private void UpsertBulkNotificationSetting(
            SqlConnection sqlConn,
            SqlTransaction tran,
            long userId,
            long notificationTypeId,
            bool updateIsEnabled,
            bool isEnabled,
            bool updateDeliveryMode,
            string deliveryMode,
            TimeSpan? scheduledTime,
            int? digestDayOfWeek)
        {
            string sql = @"
IF EXISTS
(
    SELECT 1
    FROM dbo.ZALREVIA_EmailNotificationSetting
    WHERE UserId = @UserId
      AND NotificationTypeId = @NotificationTypeId
)
BEGIN
    UPDATE dbo.ZALREVIA_EmailNotificationSetting
    SET
        IsEnabled = CASE 
                        WHEN @UpdateIsEnabled = 1 THEN @IsEnabled 
                        ELSE IsEnabled 
                    END,
        DeliveryMode = CASE 
                        WHEN @UpdateDeliveryMode = 1 THEN @DeliveryMode 
                        ELSE DeliveryMode 
                    END,
        ScheduledTime = CASE 
                        WHEN @UpdateDeliveryMode = 1 THEN @ScheduledTime 
                        ELSE ScheduledTime 
                    END,
        DigestDayOfWeek = CASE 
                        WHEN @UpdateDeliveryMode = 1 THEN @DigestDayOfWeek 
                        ELSE DigestDayOfWeek 
                    END,
        UpdatedOn = GETDATE()
    WHERE UserId = @UserId
      AND NotificationTypeId = @NotificationTypeId;
END
ELSE
BEGIN
    INSERT INTO dbo.ZALREVIA_EmailNotificationSetting
    (
        UserId,
        NotificationTypeId,
        IsEnabled,
        DeliveryMode,
        ScheduledTime,
        DigestDayOfWeek,
        CreatedOn,
        UpdatedOn
    )
    VALUES
    (
        @UserId,
        @NotificationTypeId,
        CASE WHEN @UpdateIsEnabled = 1 THEN @IsEnabled ELSE 1 END,
        CASE WHEN @UpdateDeliveryMode = 1 THEN @DeliveryMode ELSE 'Immediate' END,
        CASE WHEN @UpdateDeliveryMode = 1 THEN @ScheduledTime ELSE NULL END,
        CASE WHEN @UpdateDeliveryMode = 1 THEN @DigestDayOfWeek ELSE NULL END,
        GETDATE(),
        GETDATE()
    );
END";

            using (var cmd = new SqlCommand(sql, sqlConn, tran))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                cmd.Parameters.AddWithValue("@UpdateIsEnabled", updateIsEnabled);
                cmd.Parameters.AddWithValue("@IsEnabled", isEnabled);
                cmd.Parameters.AddWithValue("@UpdateDeliveryMode", updateDeliveryMode);
                cmd.Parameters.AddWithValue("@DeliveryMode", deliveryMode ?? "Immediate");
                // ?? binds tighter than ?:, so this reads flag ? (time ?? DBNull) : DBNull. The
                // Time type is set explicitly so the TimeSpan is sent as a SQL time value.
                cmd.Parameters.Add("@ScheduledTime", SqlDbType.Time).Value = updateDeliveryMode ? (object)scheduledTime ?? DBNull.Value : DBNull.Value;
                cmd.Parameters.AddWithValue("@DigestDayOfWeek", updateDeliveryMode ? (object)digestDayOfWeek ?? DBNull.Value : DBNull.Value);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Rewrites the user's unsent queue rows for one type so they match the setting. Each value
        /// comes from the call when its flag is set, and otherwise from the stored setting, which
        /// already holds the new values because the upsert ran first in the same transaction.
        /// </summary>
        private void SyncBulkQueueRows(
            SqlConnection sqlConn,
            SqlTransaction tran,
            long userId,
            long notificationTypeId,
            bool updateIsEnabled,
            bool isEnabledValue,
            bool updateDeliveryMode,
            string deliveryModeValue,
            TimeSpan? scheduledTimeValue,
            int? digestDayOfWeekValue)
        {
            QueueState currentState = GetCurrentQueueState(sqlConn, tran, userId, notificationTypeId);

            bool isEnabled = updateIsEnabled ? isEnabledValue : currentState.IsEnabled;
            string deliveryMode = updateDeliveryMode ? deliveryModeValue : currentState.DeliveryMode;
            TimeSpan? scheduledTime = updateDeliveryMode ? scheduledTimeValue : currentState.ScheduledTime;
            int? digestDayOfWeek = updateDeliveryMode ? digestDayOfWeekValue : currentState.DigestDayOfWeek;

            bool isDigest = string.Equals(deliveryMode, "DailyDigest", StringComparison.OrdinalIgnoreCase)
                || string.Equals(deliveryMode, "WeeklyDigest", StringComparison.OrdinalIgnoreCase);
            string userEmail = GetUserEmailById(sqlConn, tran, userId);

            // Matches Pending or Cancelled rows with no SentOn that belong to the user, or that
            // have no UserId but the user's email as ToEmail, with this type or no type. Matched
            // rows are given the user id and type id, so an unassigned row is taken by the first
            // type processed, and later types in the loop no longer match it.
            string sql = @"
UPDATE dbo.ZALREVIA_EmailNotificationQueue
SET UserId = @UserId,
    NotificationTypeId = @NotificationTypeId,
    DeliveryMode = @DeliveryMode,
    ScheduledSendOn = @ScheduledSendOn,
    IsDigestItem = @IsDigestItem,
    DigestGroupKey = @DigestGroupKey,
    Status = @Status,
    DigestDayOfWeek = @DigestDayOfWeek
WHERE (UserId = @UserId OR (UserId IS NULL AND @UserEmail IS NOT NULL AND ToEmail = @UserEmail))
  AND (NotificationTypeId = @NotificationTypeId OR NotificationTypeId IS NULL)
  AND Status IN ('Pending', 'Cancelled')
  AND SentOn IS NULL;";

            using (var cmd = new SqlCommand(sql, sqlConn, tran))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);
                cmd.Parameters.AddWithValue("@UserEmail", (object)userEmail ?? DBNull.Value);
                // Disabling turns rows into Cancelled Immediate items with no send time, digest
                // flag, group key or day. Example: enabling a DailyDigest type at 08:00 for user
                // 42, type 7 gives Pending, DailyDigest, ScheduledSendOn 08:00, IsDigestItem 1,
                // key "42:7:DailyDigest:08:00".
                cmd.Parameters.AddWithValue("@DeliveryMode", isEnabled ? deliveryMode : "Immediate");
                cmd.Parameters.Add("@ScheduledSendOn", SqlDbType.Time).Value = (isEnabled && !string.Equals(deliveryMode, "Immediate", StringComparison.OrdinalIgnoreCase))
                    ? (object)scheduledTime ?? DBNull.Value
                    : DBNull.Value;
                cmd.Parameters.AddWithValue("@IsDigestItem", isEnabled && isDigest);
                cmd.Parameters.AddWithValue("@DigestGroupKey", (object)BuildDigestGroupKey(userId, notificationTypeId, isEnabled, deliveryMode, scheduledTime, digestDayOfWeek) ?? DBNull.Value);
                cmd.Parameters.AddWithValue("@Status", (isEnabled ? "Pending" : "Cancelled"));
                cmd.Parameters.AddWithValue("@DigestDayOfWeek", isEnabled ? (object)digestDayOfWeek ?? DBNull.Value : DBNull.Value);

                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads the setting row inside the caller's transaction. A missing row, or NULL IsEnabled
        /// and DeliveryMode, gives enabled and Immediate, the same defaults the upsert inserts. The
        /// mode passes through NormalizeBulkDeliveryMode, so any mode other than the three named
        /// ones comes back as Immediate.
        /// </summary>
        private QueueState GetCurrentQueueState(SqlConnection sqlConn, SqlTransaction tran, long userId, long notificationTypeId)
        {
            string sql = @"
SELECT TOP 1
    IsEnabled = ISNULL(IsEnabled, 1),
    DeliveryMode = ISNULL(DeliveryMode, 'Immediate'),
    ScheduledTime,
    DigestDayOfWeek
FROM dbo.ZALREVIA_EmailNotificationSetting
WHERE UserId = @UserId
  AND NotificationTypeId = @NotificationTypeId;";

            using (var cmd = new SqlCommand(sql, sqlConn, tran))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                cmd.Parameters.AddWithValue("@NotificationTypeId", notificationTypeId);

                using (var rdr = cmd.ExecuteReader())
                {
                    if (!rdr.Read())
                    {
                        return new QueueState
                        {
                            IsEnabled = true,
                            DeliveryMode = "Immediate"
                        };
                    }

                    return new QueueState
                    {
                        IsEnabled = Convert.ToBoolean(rdr["IsEnabled"]),
                        DeliveryMode = NormalizeBulkDeliveryMode(Convert.ToString(rdr["DeliveryMode"])),
                        ScheduledTime = rdr["ScheduledTime"] == DBNull.Value ? (TimeSpan?)null : (TimeSpan)rdr["ScheduledTime"],
                        DigestDayOfWeek = rdr["DigestDayOfWeek"] == DBNull.Value ? (int?)null : Convert.ToInt32(rdr["DigestDayOfWeek"])
                    };
                }
            }
        }

        /// <summary>
        /// Returns null if the user row is missing or Email_id is NULL; the queue sync then passes
        /// DBNull, and its IS NOT NULL guard turns off matching by email.
        /// </summary>
        private string GetUserEmailById(SqlConnection sqlConn, SqlTransaction tran, long userId)
        {
            string sql = @"
SELECT TOP 1 Email_id
FROM dbo.ZALREVIA_User
WHERE User_id = @UserId;";

            using (var cmd = new SqlCommand(sql, sqlConn, tran))
            {
                cmd.Parameters.AddWithValue("@UserId", userId);
                object value = cmd.ExecuteScalar();
                return value == null || value == DBNull.Value ? null : Convert.ToString(value);
            }
        }

        /// <summary>
        /// Only enabled digest settings get a key; all others get null. The mode is written into
        /// the key exactly as passed. Examples: user 42, type 7, WeeklyDigest, day 3, 08:30 gives
        /// "42:7:WeeklyDigest:3:08:30"; DailyDigest with no time gives
        /// "42:7:DailyDigest:unscheduled"; a weekly setting with no day uses "noday".
        /// </summary>
        private static string BuildDigestGroupKey(long userId, long notificationTypeId, bool isEnabled, string deliveryMode, TimeSpan? scheduledTime, int? digestDayOfWeek)
        {
            if (!isEnabled || (!string.Equals(deliveryMode, "DailyDigest", StringComparison.OrdinalIgnoreCase)
                && !string.Equals(deliveryMode, "WeeklyDigest", StringComparison.OrdinalIgnoreCase)))
            {
                return null;
            }

            // hh is the hours component, so 08:30 formats as "08:30", and any whole days in the
            // TimeSpan are dropped.
            string timeKey = scheduledTime.HasValue ? scheduledTime.Value.ToString(@"hh\:mm") : "unscheduled";

            if (string.Equals(deliveryMode, "WeeklyDigest", StringComparison.OrdinalIgnoreCase))
            {
                return $"{userId}:{notificationTypeId}:{deliveryMode}:{(digestDayOfWeek.HasValue ? digestDayOfWeek.Value.ToString() : "noday")}:{timeKey}";
            }

            return $"{userId}:{notificationTypeId}:{deliveryMode}:{timeKey}";
        }

        /// <summary>
        /// Matching ignores case and surrounding spaces; null, empty and any other value,
        /// ScheduledIndividual included, become Immediate. Example: " dailydigest " returns
        /// "DailyDigest".
        /// </summary>
        private static string NormalizeBulkDeliveryMode(string deliveryMode)
        {
            string raw = (deliveryMode ?? string.Empty).Trim();
            if (raw.Equals("Individual", StringComparison.OrdinalIgnoreCase)) return "Individual";
            if (raw.Equals("DailyDigest", StringComparison.OrdinalIgnoreCase)) return "DailyDigest";
            if (raw.Equals("WeeklyDigest", StringComparison.OrdinalIgnoreCase)) return "WeeklyDigest";
            return "Immediate";
        }

        /// <summary>
        /// Messages appear as toastr toasts; lblMessage is only cleared. JavaScriptStringEncode
        /// escapes quotes and backslashes so the text stays inside the single-quoted literal. A new
        /// Guid gives each call its own key, because RegisterStartupScript skips a second script
        /// with the same type and key.
        /// </summary>
        private void ShowMessage(string message, bool success)
        {
            if (lblMessage != null) lblMessage.Text = string.Empty;

            string jsMessage = System.Web.HttpUtility.JavaScriptStringEncode(message ?? string.Empty);
            string toastType = success ? "success" : "warning";

            ScriptManager.RegisterStartupScript(
                this,
                GetType(),
                ("toast_" + Guid.NewGuid().ToString("N")),
                "toastr." + toastType + "('" + jsMessage + "');",
                true);
        }
    }
}
