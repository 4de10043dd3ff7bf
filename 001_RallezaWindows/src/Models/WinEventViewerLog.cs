/*
 * Holds one Windows event log record: machine and user names, time, source, System.Diagnostics
 * entry type, and message text.
 */
using System;
using System.Diagnostics;

namespace Ralleza.Windows.Models
{
    class WinEventViewerLog
    {
        public string MachineName { get; set; }
        public string UserName { get; set; }
        public DateTime Date { get; set; }
        public string Source { get; set; }
        public EventLogEntryType EntryType { get; set; }
        public string Message { get; set; }
    }
}
