/*
 * Maps status text to CSS class names for rendering. Each lookup lowercases the input and switches
 * over fixed strings, returning an empty class for anything unrecognised. FormatManagerStatus
 * builds on GetStatusClass, wrapping each parenthesised status inside a larger string in a span
 * carrying that class. Different lookups classify the same word differently, so callers must pick
 * the one for their kind of record.
 */
using System.Text.RegularExpressions;

namespace ElreDor.Classes
{
    public static class Utility
    {
        /// <summary>
        /// Every parenthesised group is replaced independently; for example "Lee (Active), Kim
        /// (Paused)" becomes "Lee &lt;span class='status stat-active'&gt;(Active)&lt;/span&gt;, Kim
        /// &lt;span class='status stat-Pause'&gt;(Paused)&lt;/span&gt;". Null or empty input yields
        /// an empty string.
        /// </summary>
        public static string FormatManagerStatus(string managerStatus)
        {
            if (string.IsNullOrEmpty(managerStatus))
            {
                return string.Empty;
            }

            // The pattern captures text up to the first closing parenthesis and needs at least one
            // character, so empty parentheses are left unchanged.
            return Regex.Replace(managerStatus, @"\(([^)]+)\)", match =>
            {
                string status = match.Groups[1].Value;
                string statusClass = GetStatusClass(status);
                return $"<span class='{statusClass}'>({status})</span>";
            });
        }
        public static string GetClientStatusClass(string status)
        {
            // Status must not be null, since ToLower is called on it directly; only "former" and
            // "active" get a class.
            switch (status.ToLower())
            {
                case "former":
                    return "In-active";
                case "active":
                    return "status stat-active";
                default:
                    return "";
            }
        }
        /// <summary>
        /// Matching ignores case but not surrounding spaces. Several statuses share one class, such
        /// as completed, substantially completed, approved and submitted.
        /// </summary>
        public static string GetStatusClass(string status)
        {
            switch (status.ToLower())
            {
                case "to do":
                    return "status stat-todo";
                case "active":
                    return "status stat-active";
                case "in progress":
                    return "status stat-progress";
                case "pending":
                    return "status stat-pending";
                case "completed":
                    return "status stat-completed";
                case "on hold":
                    return "status stat-On-Hold";
                case "suspended":
                    return "status stat-Suspend";
                case "paused":
                    return "status stat-Pause";
                case "invoice delivered":
                    return "status stat-waiting";
                case "substantially completed":
                    return "status stat-completed";
                case "approved":
                    return "status stat-completed";
                case "rejected":
                    return "status stat-rejected";
                case "under review":
                    return "status stat-progress"; // Approximately similar to In-Progress
                case "under progress":
                    return "status stat-progress"; // Approximately similar to In-Progress
                case "submitted":
                    return "status stat-completed"; // Approximately similar to Completed
                case "requested":
                    return "status stat-Requested";
                case "resolved":
                    return "status stat-Resolved";
                // The space-free mid-year and year-end names fall through in pairs to the pending
                // and completed classes.
                case "midyearpending":
                case "yearendpending":
                    return "status stat-pending";
                case "midyearapproved":
                case "yearendapproved":
                    return "status stat-completed";
                default:
                    return "";
            }
        }
        public static string GetEvaluationStatusClass(string status)
        {
            // Null becomes an empty string and whitespace is trimmed, so these inputs return an
            // empty class instead of throwing. Submitted and in progress map to the to-do class
            // here, unlike in GetStatusClass.
            switch ((status ?? string.Empty).Trim().ToLowerInvariant())
            {
                case "submitted":
                    return "status stat-todo";
                case "pending":
                    return "status stat-pending";
                case "in progress":
                case "under progress":
                    return "status stat-todo";
                case "under review":
                    return "status stat-progress";
                case "completed":
                    return "status stat-completed";
                default:
                    return "";
            }
        }
        public static string GetStatusClassAvailability(string status)
        {
            // Returns label classes rather than status classes; "available after at" must match in
            // full.
            switch (status.ToLower())
            {
                case "available":
                    return "label label-success";
                case "unavailable":
                    return "label label-danger";
                case "available after at":
                    return "label label-warning";
                default:
                    return "";
            }
        }
        public static string GetLeaveStatusClass(string status)
        {
            // Pending and in progress share the warning class, and rejected and not approved share
            // the danger class.
            switch (status.ToLower())
            {
                case "pending":
                case "in progress":
                    return "status stat-warning";
                case "rejected":
                    return "status stat-danger";
                case "approved":
                    return "status stat-success"; 
                case "not approved":
                    return "status stat-danger";
                case "withdrawn":
                    return "status stat-withdrawn";
                default:
                    return "";
            }
        }



    }
}
