using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Mvvm.Commands;
using Ralleza.Windows.Core.Services;
using Serilog;

namespace Ralleza.Windows.ViewModels
{
    /// <summary>
    /// The notification panel: all unread notifications, and the read ones a page at a time
    /// ("Load More"). Each row can be marked read or unread, or unsubscribed from; marking
    /// moves the row to the other list and updates the badge and the stored unread list.
    /// Commands take the row's notification as their parameter.
    /// </summary>
    public class NotificationsViewModel : BaseViewModel
    {
        private bool _isInitialized;
        private bool _hasMoreReadNotifications;
        private int _readPage;
        private string _language;

        public NotificationsViewModel()
        {
            UnreadNotifications = new ObservableCollection<RallezaRegularNotificationApiModel>();
            ReadNotifications = new ObservableCollection<RallezaRegularNotificationApiModel>();
            MarkAsReadCommand = new AsyncRelayCommand(x => MarkAsRead(x as RallezaRegularNotificationApiModel), null);
            MarkAsUnreadCommand = new AsyncRelayCommand(x => MarkAsUnread(x as RallezaRegularNotificationApiModel), null);
            UnsubscribeCommand = new AsyncRelayCommand(x => Unsubscribe(x as RallezaRegularNotificationApiModel), null);
            MarkAllAsReadCommand = new AsyncRelayCommand(_ => MarkAllAsRead(), null);
            LoadMoreCommand = new AsyncRelayCommand(_ => LoadMore(), null);
        }

        public ObservableCollection<RallezaRegularNotificationApiModel> UnreadNotifications { get; }

        public ObservableCollection<RallezaRegularNotificationApiModel> ReadNotifications { get; }

        public AsyncRelayCommand MarkAsReadCommand { get; }

        public AsyncRelayCommand MarkAsUnreadCommand { get; }

        public AsyncRelayCommand UnsubscribeCommand { get; }

        public AsyncRelayCommand MarkAllAsReadCommand { get; }

        public AsyncRelayCommand LoadMoreCommand { get; }

        /// <summary>
        /// False until Initialize has loaded the lists, and again after ResetToDefaultState.
        /// </summary>
        public bool IsInitialized
        {
            get { return _isInitialized; }
            private set
            {
                _isInitialized = value;
                OnPropertyChanged(nameof(IsInitialized));
            }
        }

        /// <summary>
        /// Whether the server has more read pages ("Load More"); when false the panel says
        /// "You have no more notifications to load".
        /// </summary>
        public bool HasMoreReadNotifications
        {
            get { return _hasMoreReadNotifications; }
            private set
            {
                _hasMoreReadNotifications = value;
                OnPropertyChanged(nameof(HasMoreReadNotifications));
            }
        }

        public bool HasUnreadNotifications => UnreadNotifications.Count > 0;

        /// <summary>
        /// "There are no notifications for you yet".
        /// </summary>
        public bool HasNoNotifications => UnreadNotifications.Count == 0 && ReadNotifications.Count == 0;

        /// <summary>
        /// Loads the unread notifications and the first page of read ones (called off the UI
        /// thread). Throws when the unread list can't be loaded, so the panel tells the user and
        /// tries again on its next opening.
        /// </summary>
        public async Task Initialize()
        {
            var language = SettingsService.Get().Language;
            var unread = await App.WebService.GetUnreadNotifications(language, default);
            if (unread == null)
            {
                throw new InvalidOperationException("Unread notifications could not be loaded");
            }

            var read = await App.WebService.GetReadNotifications(1, language);

            RallezaAppDispatcher.Invoke(() =>
            {
                _language = language;
                UnreadNotifications.Clear();
                ReadNotifications.Clear();
                foreach (var notification in unread)
                {
                    UnreadNotifications.Add(notification);
                }

                SetReadPage(read, 1);
                IsInitialized = true;
                OnListsChanged();
            });

            SaveUnreadAndUpdateCounter();
        }

        /// <summary>
        /// A pushed notification goes on top of the unread list, unless it is already there.
        /// </summary>
        public void AddUnreadNotification(RallezaRegularNotificationApiModel notification)
        {
            if (notification == null || UnreadNotifications.Any(x => x.Id == notification.Id))
            {
                return;
            }

            UnreadNotifications.Insert(0, notification);
            OnListsChanged();
        }

        public void ResetToDefaultState()
        {
            UnreadNotifications.Clear();
            ReadNotifications.Clear();
            _readPage = 0;
            HasMoreReadNotifications = false;
            IsInitialized = false;
            OnListsChanged();
        }

        private async Task MarkAsRead(RallezaRegularNotificationApiModel notification)
        {
            if (notification == null || !await App.WebService.MarkNotification(notification.Id, true))
            {
                Log.Warning("Mark notification {id} as read failed", notification?.Id);
                return;
            }

            MoveToRead(notification);
            OnListsChanged();
            SaveUnreadAndUpdateCounter();
        }

        private async Task MarkAsUnread(RallezaRegularNotificationApiModel notification)
        {
            if (notification == null || !await App.WebService.MarkNotification(notification.Id, false))
            {
                Log.Warning("Mark notification {id} as unread failed", notification?.Id);
                return;
            }

            ReadNotifications.Remove(notification);
            notification.IsRead = false;
            UnreadNotifications.Insert(0, notification);
            OnListsChanged();
            SaveUnreadAndUpdateCounter();
        }

        private async Task MarkAllAsRead()
        {
            foreach (var notification in UnreadNotifications.ToList())
            {
                if (await App.WebService.MarkNotification(notification.Id, true))
                {
                    MoveToRead(notification);
                }
                else
                {
                    Log.Warning("Mark notification {id} as read failed", notification.Id);
                }
            }

            OnListsChanged();
            SaveUnreadAndUpdateCounter();
        }

        /// <summary>
        /// On success the row stays, with UserSubscribed cleared; it is put back in its list so
        /// the row shows the change.
        /// </summary>
        private async Task Unsubscribe(RallezaRegularNotificationApiModel notification)
        {
            if (notification == null || !await App.WebService.UnsubscribeNotification(notification.Id))
            {
                Log.Warning("Unsubscribe from notification {id} failed", notification?.Id);
                return;
            }

            notification.UserSubscribed = false;
            var list = notification.IsRead ? ReadNotifications : UnreadNotifications;
            var index = list.IndexOf(notification);
            if (index >= 0)
            {
                list[index] = notification;
            }
        }

        private async Task LoadMore()
        {
            var page = _readPage + 1;
            var read = await App.WebService.GetReadNotifications(page, _language);
            if (read == null)
            {
                Log.Warning("Load read notifications page {page} failed", page);
                return;
            }

            SetReadPage(read, page);
            OnListsChanged();
        }

        /// <summary>
        /// Appends a page of read notifications, skipping rows already shown (marking read moves
        /// rows between pages on the server).
        /// </summary>
        private void SetReadPage(Models.PagedList<RallezaRegularNotificationApiModel> read, int page)
        {
            if (read == null)
            {
                HasMoreReadNotifications = false;
                return;
            }

            foreach (var notification in read.Items.Where(x => ReadNotifications.All(y => y.Id != x.Id)))
            {
                ReadNotifications.Add(notification);
            }

            _readPage = page;
            HasMoreReadNotifications = page < read.PageCount;
        }

        private void MoveToRead(RallezaRegularNotificationApiModel notification)
        {
            UnreadNotifications.Remove(notification);
            notification.IsRead = true;
            ReadNotifications.Insert(0, notification);
        }

        private void OnListsChanged()
        {
            OnPropertyChanged(nameof(HasUnreadNotifications));
            OnPropertyChanged(nameof(HasNoNotifications));
        }

        /// <summary>
        /// Keeps the stored unread list and the badge in step with the panel.
        /// </summary>
        private void SaveUnreadAndUpdateCounter()
        {
            var unread = UnreadNotifications.ToList();
            IoService.SaveUnreadNotifications(unread);
            MainWindow.SelfRef?.UpdateUnreadNotificationsCounter(unread.Count);
        }
    }
}
