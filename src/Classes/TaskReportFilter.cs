/*
 * Holds report filter criteria as plain properties: lists of ids and statuses, an optional date
 * range where either end may be unset, and the requesting user's id and admin flag.
 */
using System;
using System.Collections.Generic;

namespace ElreDor.Classes
{
    public class TaskReportFilter
    {
        public List<int> AssigneeIds { get; set; }
        public List<int> ClientIds { get; set; }
        public List<int> TaskIds { get; set; }
        public List<string> Statuses { get; set; }
        public DateTime? FromDate { get; set; }
        public DateTime? ToDate { get; set; }
        public long UserId { get; set; }
        public bool IsAdmin { get; set; }
    }
}
