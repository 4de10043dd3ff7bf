using System.Linq;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Serilog;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The members the app calls, joined to App and MainWindow; kept apart from the websocket
    /// logic in NotificationService.cs so that the logic can run without WPF.
    /// </summary>
    public partial class NotificationService
    {
        private static NotificationService _instance;

        public static NotificationService Instance => _instance ?? (_instance = new NotificationService(ShowOnMainWindow));

        public Task RefreshConnectionAndStartListening(bool force)
        {
            return RefreshConnectionAndStartListening(App.WebService, force);
        }

        /// <summary>
        /// Adds the notification to the stored unread list (so the next sync does not count it as
        /// new), then shows the balloon, adds it to the panel and updates the badge on the UI
        /// thread.
        /// </summary>
        private static void ShowOnMainWindow(RallezaRegularNotificationApiModel notification)
        {
            var unread = IoService.LoadUnreadNotifications();
            if (!unread.Any(x => x.Id == notification.Id))
            {
                unread.Insert(0, notification);
                IoService.SaveUnreadNotifications(unread);
            }

            var mainWindow = MainWindow.SelfRef;
            if (mainWindow == null)
            {
                Log.Warning("Notification received but there is no main window");
                return;
            }

            RallezaAppDispatcher.Invoke(() =>
            {
                mainWindow.ShowRallezaNotification(notification);
                mainWindow.AddUnreadNotificationToPanel(notification);
                mainWindow.UpdateUnreadNotificationsCounter(unread.Count);
            });
        }
    }
}
