/*
 * Bundles an alert subject and an application version with an optional payload of any type, all
 * set through the constructor.
 */
namespace Ralleza.Windows.ApiModels
{
    public class DesktopAppAlertObject
    {
        public string Subject { get; set; }

        public string AppVersion { get; set; }

        public object Payload { get; set; }

        /// <summary>
        /// Payload is null when it is left out.
        /// </summary>
        public DesktopAppAlertObject(string subject, string appVersion, object payload = null)
        {
            Subject = subject;
            AppVersion = appVersion;
            Payload = payload;
        }
    }
}
