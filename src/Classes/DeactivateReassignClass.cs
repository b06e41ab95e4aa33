using System;
using System.Data;

namespace ElreDor.Classes
{
    /// <summary>
    /// Collects a user's assigned tasks and led projects for deactivation and reassignment.
    /// </summary>
    public class DeactivateReassignClass : ErrorLog
    {
        /// <summary>
        /// Both helpers are created with this instance, and their calls run on it.
        /// </summary>
        private readonly TaskClass _TaskClass = new TaskClass();
        private readonly ProjectClass _ProjectClass = new ProjectClass();

        /// <summary>
        /// Gets tasks currently assigned to the user, one row per task ID.
        /// </summary>
        /// <param name="userId">User identifier.</param>
        /// <returns>DataTable of assigned tasks, or an empty DataTable if none were found.</returns>
        public DataTable GetAssignedTasks(long userId)
        {
            try
            {
                DataSet ds = _TaskClass.GetTaskByUserID(userId);
                DataTable raw = new DataTable();
                if (ds != null && ds.Tables.Count > 0)
                {
                    // Copy detaches the rows from the returned DataSet, so deduplication works on
                    // an independent table. If nothing came back, the new table has no ID column
                    // and passes through unchanged.
                    raw = ds.Tables[0].Copy();
                }
                return DedupeTasksByTaskId(raw);
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Gets projects where the user is the Project Lead or Project Co-Lead.
        /// The same userId is passed as lead, co-lead and assigned user in one trip.
        /// If a Role column is present, rows are narrowed to the Lead and Co-Lead roles
        /// and grouped by project.
        /// </summary>
        /// <param name="userId">User identifier.</param>
        /// <returns>DataTable of projects the user leads, or an empty DataTable if none were found.</returns>
        public DataTable GetLeadCoLeadProjects(long userId)
        {
            try
            {
                // The same userId fills the lead, co-lead and assigned-user filters in one call.
                DataSet ds = _ProjectClass.GetLeadColeadProjects_Test(userId, userId, userId);
                DataTable raw = new DataTable();
                if (ds != null && ds.Tables.Count > 0)
                {
                    raw = ds.Tables[0].Copy();
                }

                // Without a Role column, rows come back neither filtered nor grouped.
                if (!raw.Columns.Contains("Role"))
                {
                    return raw;
                }

                DataTable filtered = raw.Clone();
                foreach (DataRow row in raw.Rows)
                {
                    // Role is trimmed and compared ignoring case, so " lead " matches but "CoLead"
                    // does not.
                    string role = Convert.ToString(row["Role"]).Trim();
                    if (String.Equals(role, "Lead", StringComparison.OrdinalIgnoreCase)
                        || String.Equals(role, "Co-Lead", StringComparison.OrdinalIgnoreCase))
                    {
                        filtered.ImportRow(row);
                    }
                }
                return GroupByProject(filtered);
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw ex;
            }
        }

        // Keeps one row per SNumber, merging its distinct services with comma separation.
        private static DataTable GroupByProject(DataTable source)
        {
            if (source == null)
            {
                return new DataTable();
            }

            if (!source.Columns.Contains("SNumber") || !source.Columns.Contains("Service"))
            {
                return source;
            }

            // Output order: rows with a blank SNumber come first, in source order, followed by one
            // row per SNumber in first-seen order. All columns except Service come from that key's
            // first row.
            DataTable output = source.Clone();
            System.Collections.Generic.List<string> order = new System.Collections.Generic.List<string>();
            System.Collections.Generic.Dictionary<string, DataRow> firstRow =
                new System.Collections.Generic.Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
            System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>> services =
                new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<string>>(StringComparer.OrdinalIgnoreCase);

            foreach (DataRow row in source.Rows)
            {
                // Keys are trimmed and matched ignoring case, so "S1" and " s1" merge.
                string key = Convert.ToString(row["SNumber"]).Trim();
                if (String.IsNullOrEmpty(key))
                {
                    output.ImportRow(row);
                    continue;
                }

                string service = Convert.ToString(row["Service"]).Trim();
                if (!firstRow.ContainsKey(key))
                {
                    firstRow[key] = row;
                    services[key] = new System.Collections.Generic.List<string>();
                    order.Add(key);
                }
                // For example, the services "Tax", "tax" and "Audit" under one SNumber become
                // "Tax, Audit". First-seen casing is kept and blank services are dropped.
                if (!String.IsNullOrEmpty(service)
                    && !services[key].Exists(current => String.Equals(current, service, StringComparison.OrdinalIgnoreCase)))
                {
                    services[key].Add(service);
                }
            }

            foreach (string key in order)
            {
                output.ImportRow(firstRow[key]);
                DataRow inserted = output.Rows[output.Rows.Count - 1];
                inserted["Service"] = String.Join(", ", services[key].ToArray());
            }
            return output;
        }

        // Keeps one row per task ID; rows whose ID is not numeric are all kept.
        private static DataTable DedupeTasksByTaskId(DataTable source)
        {
            if (source == null)
            {
                return new DataTable();
            }
            if (!source.Columns.Contains("ID"))
            {
                return source;
            }

            DataTable output = source.Clone();
            System.Collections.Generic.HashSet<long> seenTaskIds =
                new System.Collections.Generic.HashSet<long>();
            foreach (DataRow row in source.Rows)
            {
                long taskId;
                // A null ID does not parse, so such rows are kept. "42" and "042" parse to the
                // same value and count as duplicates, and the first occurrence wins.
                if (!long.TryParse(Convert.ToString(row["ID"]), out taskId))
                {
                    output.ImportRow(row);
                    continue;
                }
                if (seenTaskIds.Add(taskId))
                {
                    output.ImportRow(row);
                }
            }
            return output;
        }
    }
}
