using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralleza.Windows.Core.Services;
using Xunit;

namespace Garroza.Tests
{
    /// <summary>
    /// The sync's avatar and notification steps, the time-zone change and the log housekeeping,
    /// through WebService and IoService as MainWindow calls them.
    /// </summary>
    [Collection("StubServer")]
    public class SyncTests
    {
        private readonly StubServerFixture _server;

        public SyncTests(StubServerFixture server)
        {
            _server = server;
            _server.Reset();
        }

        [Fact]
        public async Task Sync_downloads_the_avatar_and_the_unread_notifications_it_counts()
        {
            var ws = await _server.SignIn();

            var url = await ws.GetAvatarUrlOrDefault(CancellationToken.None);
            var path = IoService.SaveAvatar(await WebService.DownloadFile(url, CancellationToken.None));
            try
            {
                Assert.Equal(path, IoService.GetAvatarPathOrDefault());
                Assert.True(new FileInfo(path).Length > 0);
            }
            finally
            {
                IoService.DeleteAvatar();
            }
            Assert.Null(IoService.GetAvatarPathOrDefault());

            var count = await ws.GetUnreadNotificationsCount(CancellationToken.None);
            var unread = await ws.GetUnreadNotifications("en", CancellationToken.None);
            Assert.True(count > 0);
            Assert.Equal(count, unread.Count);
            Assert.All(unread, n => Assert.False(n.IsRead));
        }

        [Fact]
        public async Task Changing_the_time_zone_moves_the_week()
        {
            var ws = await _server.SignIn();

            Assert.True(await ws.ChangeTimeZone("Tokyo Standard Time", CancellationToken.None));
            Assert.Equal("Tokyo Standard Time", (await ws.GetWeeklyPeriods()).Timezone);
        }

        [Fact]
        public async Task Old_daily_logs_are_deleted_and_yesterdays_are_uploaded()
        {
            var logs = Path.GetDirectoryName(IoService.GetLogsPath());
            var yesterday = Path.Combine(logs, $"log{DateTime.Today.AddDays(-1):yyyyMMdd}.txt");
            var old = Path.Combine(logs, $"log{DateTime.Today.AddMonths(-3):yyyyMMdd}.txt");
            File.WriteAllText(yesterday, "yesterday");
            File.WriteAllText(old, "old");
            try
            {
                IoService.DeleteLogsOlderThan(DateTime.Today.AddMonths(-2));

                Assert.False(File.Exists(old));
                Assert.True(File.Exists(yesterday));
                Assert.True(await (await _server.SignIn()).UploadLogFile(yesterday));
            }
            finally
            {
                File.Delete(yesterday);
                File.Delete(old);
            }
        }
    }
}
