using System;
using System.Collections.Generic;
using Protocol.Data;

namespace ViewModels.Reporting.DataSets
{
    /// <summary>
    /// One line of a trip's audit trail (a server log entry), as the trip audit report prints it.
    /// </summary>
    public class AuditLine
    {
        public string TripId { get; set; } = "";
        public DateTimeOffset DateTime { get; set; }
        public string Operation { get; set; } = "";
        public string Description { get; set; } = "";
        public string Program { get; set; } = "";
        public string Data { get; set; } = "";

        public AuditLine()
        {
        }

        public AuditLine(LogEntry entry)
        {
            DateTime = entry.Timestamp;
            Operation = entry.Operation;
            Description = entry.Description;
            Program = entry.Program;
            Data = entry.Data;
        }
    }

    /// <summary>
    /// The rows of the trip audit report (Reporting/Reports/TripAudit.rdlc, data set DataSet1): the trip's
    /// audit lines, oldest first, each carrying the trip id.
    /// </summary>
    public class AuditDetailsList : List<AuditLine>
    {
        public AuditDetailsList(Trip trip, List<AuditLine> auditLines)
        {
            foreach (var Line in auditLines)
            {
                Line.TripId = trip.TripId;
                Add(Line);
            }
            Sort((a, b) => a.DateTime.CompareTo(b.DateTime));
        }
    }
}
