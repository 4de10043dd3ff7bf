using System;
using System.Reflection;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Serilog;

namespace Ralleza.Windows.Core.Services
{
    public static class AlertService
    {
        /// <summary>
        /// Tells the server that a sign-in could not reach the identity server. Fire and forget:
        /// it returns at once and never throws.
        /// </summary>
        public static void SendLoginAlert(string login, string error)
        {
            try
            {
                var alert = new DesktopAppAlertObject("Login failed", AppVersion(), new { Login = login, Error = error });
                Task.Run(() => WebService.SendAlert(alert));
            }
            catch (Exception e)
            {
                Log.Error(e, "SendLoginAlert failed");
            }
        }

        // DeploymentService.GetPublishedVersion() isn't in the build yet; the assembly version stands in.
        private static string AppVersion() => Assembly.GetExecutingAssembly().GetName().Version.ToString();
    }
}
