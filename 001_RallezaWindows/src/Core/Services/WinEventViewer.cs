/*
 * Reads the Windows Application event log and keeps only Error and FailureAudit entries, mapped
 * into WinEventViewerLog objects. Any exception is logged and an empty list is returned, so
 * callers never receive null.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.Models;
using Serilog;


namespace Ralleza.Windows.Core.Services
{
    internal class WinEventViewer
    {
        public static List<WinEventViewerLog> GetDiagnosticsEvents()
        {
            try
            {
                // The using declaration disposes the log when the method returns. That is why
                // ToList must run first: it reads the lazy query before disposal.
                using var eventLog = new EventLog("Application");
                return eventLog
                    .Entries.Cast<EventLogEntry>()
                    .Where(x => x.EntryType == EventLogEntryType.FailureAudit || x.EntryType == EventLogEntryType.Error)
                    .Select(x => new WinEventViewerLog
                    {
                        MachineName = x.MachineName,
                        UserName = x.UserName,
                        Source = x.Source,
                        Date = x.TimeGenerated,
                        EntryType = x.EntryType,
                        Message = x.Message
                    })
                    .ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "unhandled exception");

                return new List<WinEventViewerLog>();
            }
        }
    }
}
