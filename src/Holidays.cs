/*
 * Holds one holiday or leave entry with its location, date, type, category and approval status; a
 * null UserId means no user.
 */
using System;
using System.Web;

public class Holidays
    {
        public int Id { get; set; }
        public string Location { get; set; }
        public DateTime Date { get; set; }
        public string Description { get; set; }
        public string EventType { get; set; }
        public int? UserId { get; set; }
        public string EmployeeName { get; set; }
        public string CategoryName { get; set; }
        public string ApprovalStatus { get; set; }
    }
