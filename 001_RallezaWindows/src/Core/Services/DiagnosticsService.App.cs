using System.IO;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    internal static partial class DiagnosticsService
    {
        /// <summary>
        /// Sends with the signed-in WebService, the log folder and the Application event log.
        /// </summary>
        public static Task<bool> SendDiagnostics(string subject, string description)
        {
            return SendDiagnostics(App.WebService, subject, description,
                Path.GetDirectoryName(IoService.GetLogsPath()), WinEventViewer.GetDiagnosticsEvents());
        }
    }
}
