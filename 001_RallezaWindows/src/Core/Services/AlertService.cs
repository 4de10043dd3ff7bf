using System;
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
            Task.Run(() => Send(login, error));
        }

        private static async Task Send(string login, string error)
        {
            try
            {
                var version = DeploymentService.GetPublishedVersion()?.ToString();
                var alert = new DesktopAppAlertObject("Login failed", version, new { Login = login, Error = error });
                await WebService.SendAlert(alert).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Log.Error(e, "SendLoginAlert failed");
            }
        }
    }
}
