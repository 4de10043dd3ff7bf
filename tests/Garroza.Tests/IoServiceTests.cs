/*
 * Integration tests of the client's per-user application folder and of uploads to a stub server.
 * They cover settings, periods, screenshots and backups, queued notes, the avatar, notifications,
 * the encrypted login, desktop events and breaks. The constructor resets the shared server, moves
 * an existing application folder aside and deletes the project cache. Dispose deletes what the
 * test created, moves the saved folder back and restores the login that was read when the instance
 * was built. Each test therefore starts from an empty folder, and upload tests sign in through the
 * fixture before sending their queues.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security.Policy;
using System.Threading.Tasks;
using Ralleza.Data.Events.Desktop;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Xunit;

namespace Garroza.Tests
{
    /// <summary>
    /// Tests of the application folder's files. They share the folder, so they run in one
    /// collection; a folder that was there before is moved aside and put back afterwards.
    /// </summary>
    [Collection("StubServer")]
    public class IoServiceTests : IDisposable
    {
        /// <summary>
        /// The folder name carries the configured NamePrefix suffix, and the tests below look for
        /// Screenshots, Backups and ProjectInfo.json inside it.
        /// </summary>
        private readonly string _appPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garroza" + ConfigurationManager.AppSettings["NamePrefix"]);
        private readonly string _aside;
        /// <summary>
        /// Field initializers run before the constructor, so this login is captured before any test
        /// can overwrite it.
        /// </summary>
        private readonly SecureSevice.LoginModel _savedLogin = SecureSevice.SafeLoad();
        private readonly StubServerFixture _server;

        public IoServiceTests(StubServerFixture server)
        {
            _server = server;
            // The same fixture instance serves every test of the collection, so it is reset for
            // each one.
            _server.Reset();
            _aside = _appPath + ".tests-aside";
            // If an aside copy already exists, the live folder is not moved, so that copy is never
            // overwritten. Dispose still deletes the live folder and then restores the aside one.
            if (Directory.Exists(_appPath) && !Directory.Exists(_aside))
                Directory.Move(_appPath, _aside);
            ProjectService.Delete();
        }

        public void Dispose()
        {
            ProjectService.Delete();
            if (Directory.Exists(_appPath))
                Directory.Delete(_appPath, true);
            if (Directory.Exists(_aside))
                Directory.Move(_aside, _appPath);
            // Writing the captured login back undoes the login test's saves, including its null
            // save.
            SecureSevice.SafeSave(_savedLogin);
        }

        [Fact]
        public void ClearData_when_another_user_signs_in_wipes_the_previous_users_data_but_keeps_settings()
        {
            // Every store gets data for one user: settings, a period, a screenshot, a queued note,
            // an avatar, unread notifications and the project cache.
            IoService.CreateDir();
            SettingsService.Save(new SettingsInfoModel { UserEmail = "first@example.com" });
            IoService.SavePeriod(new PeriodV2 { Id = Guid.NewGuid(), DateStart = DateTime.UtcNow });
            IoService.SaveScreenshot(new byte[] { 1, 2, 3 }, DateTime.UtcNow);
            IoService.AddNote(new NoteClientModel { InternalId = Guid.NewGuid(), Type = NoteType.New, Message = "Write docs" });
            IoService.SaveAvatar(new byte[] { 4 });
            IoService.SaveUnreadNotifications(new List<RallezaRegularNotificationApiModel> { new RallezaRegularNotificationApiModel { Id = "n1" } });
            ProjectService.Save(new ProjectsInfoModel { Projects = new List<ProjectDailyItem> { new ProjectDailyItem { Id = Guid.NewGuid(), Notes = new List<NoteClientModel>() } } });

            IoService.ClearData();

            Assert.Empty(IoService.LoadPeriods());
            // The Screenshots folder must still exist, or GetFiles would throw; only its files are
            // gone.
            Assert.Empty(Directory.GetFiles(Path.Combine(_appPath, "Screenshots")));
            Assert.Null(IoService.GetLastScreenshotFileName());
            Assert.Empty(IoService.LoadNotes());
            Assert.Null(IoService.GetAvatarPathOrDefault());
            Assert.Empty(IoService.LoadUnreadNotifications());
            Assert.Null(ProjectService.Get());
            // The settings survive ClearData, unlike every other store filled above.
            Assert.Equal("first@example.com", SettingsService.Get().UserEmail);
        }

        [Fact]
        public void Offline_stores_keep_periods_oldest_first_and_move_uploaded_files_to_backups()
        {
            var later = new PeriodV2 { Id = Guid.NewGuid(), DateStart = new DateTime(2026, 3, 2, 10, 0, 0) };
            // Both periods share one Id but start ten minutes apart, so they are told apart by
            // ChunkId.
            var earlier = new PeriodV2 { Id = later.Id, DateStart = new DateTime(2026, 3, 2, 9, 50, 0) };
            IoService.SavePeriod(later);
            IoService.SavePeriod(earlier);
            var utc = new DateTime(2026, 3, 2, 9, 55, 0, DateTimeKind.Utc);
            var screenshot = IoService.SaveScreenshot(new byte[] { 1 }, utc);

            // The periods were saved with the later one first, yet they load ordered by start
            // time, earlier first.
            Assert.Equal(new[] { earlier.ChunkId, later.ChunkId }, IoService.LoadPeriods().Select(x => x.ChunkId));
            // The screenshot is named by its UTC capture time as a Windows file time, the form
            // OrderDataByDateCreation sorts on.
            Assert.Equal($"scr_{utc.ToFileTimeUtc()}.jpg", Path.GetFileName(screenshot));
            Assert.Equal(Path.GetFileName(screenshot), Path.GetFileName(IoService.GetLastScreenshotFileName()));

            IoService.DeletePeriod(earlier);
            IoService.DeleteScreenshot(screenshot);

            Assert.Equal(new[] { later.ChunkId }, IoService.LoadPeriods().Select(x => x.ChunkId));
            Assert.False(File.Exists(screenshot));
            // Deleting the period and the screenshot moves each into Backups rather than erasing
            // it, which gives two backup files.
            Assert.Equal(2, Directory.GetFiles(Path.Combine(_appPath, "Backups")).Length);
            // A cutoff one day ahead makes every backup older than it, so all of them are removed.
            IoService.DeleteBackupsOlderThan(DateTime.Now.AddDays(1));
            Assert.Empty(Directory.GetFiles(Path.Combine(_appPath, "Backups")));
        }

        [Fact]
        public void SettingsService_saves_and_loads_Settings_json_in_the_application_folder()
        {
            // The folder starts empty, so Get returns the default settings.
            Assert.Equal(SettingsService.Default.ScreenshotCount, SettingsService.Get().ScreenshotCount);

            SettingsService.Save(new SettingsInfoModel { UserEmail = "user@example.com", ScreenshotCount = 6, IdleTimePermition = IdleTimePermitionType.After10minutes });

            var loaded = SettingsService.Get();
            Assert.Equal("user@example.com", loaded.UserEmail);
            Assert.Equal(6, loaded.ScreenshotCount);
            Assert.Equal(IdleTimePermitionType.After10minutes, loaded.IdleTimePermition);
            // The enum is written by name as a JSON string, not as its number.
            Assert.Contains("\"After10minutes\"", File.ReadAllText(Path.Combine(IoService.GetApplicationPath(), "Settings.json")));
        }

        [Fact]
        public void SecureSevice_saves_the_login_encrypted_and_loads_it_and_a_plain_one_saved_before()
        {
            SecureSevice.SafeSave(new SecureSevice.LoginModel { Login = "user@example.com", Password = "Passw0rd!", TokenV2 = "token", Remember = true });

            // The password must not appear in clear text in the isolated-storage file.
            Assert.DoesNotContain("Passw0rd!", ReadLoginFile());
            var loaded = SecureSevice.SafeLoad();
            Assert.Equal("user@example.com", loaded.Login);
            Assert.Equal("Passw0rd!", loaded.Password);
            Assert.Equal("token", loaded.TokenV2);
            Assert.True(loaded.Remember);

            // A login file holding plain, unencrypted JSON must still load, password included.
            using (var store = LoginStore())
            using (var writer = new StreamWriter(new IsolatedStorageFileStream(LoginFile, FileMode.Create, store)))
                writer.WriteLine("{\"Login\":\"old@example.com\",\"Password\":\"Old\",\"Remember\":true}");
            Assert.Equal("Old", SecureSevice.SafeLoad().Password);

            SecureSevice.SafeSave(null);
            // Saving null leaves nothing to load, so SafeLoad returns null.
            Assert.Null(SecureSevice.SafeLoad());
        }

        /// <summary>
        /// The file name carries the same NamePrefix suffix as the application folder.
        /// </summary>
        private static readonly string LoginFile = "ApiData412131" + ConfigurationManager.AppSettings["NamePrefix"];

        /// <summary>
        /// SecureSevice's store: the program's assembly is its identity, not this one.
        /// </summary>
        private static IsolatedStorageFile LoginStore() =>
            IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Domain | IsolatedStorageScope.Assembly,
                AppDomain.CurrentDomain.Evidence, typeof(Url), typeof(SecureSevice).Assembly.Evidence, typeof(Url));

        /// <summary>
        /// FileMode.Open throws when the login file doesn't exist, so this read fails in that case
        /// rather than returning empty text.
        /// </summary>
        private static string ReadLoginFile()
        {
            using (var store = LoginStore())
            using (var reader = new StreamReader(new IsolatedStorageFileStream(LoginFile, FileMode.Open, store)))
                return reader.ReadToEnd();
        }

        [Fact]
        public async Task The_task_queue_is_sent_and_emptied_and_the_server_ids_land_in_the_project_cache()
        {
            var ws = await _server.SignIn();
            var projects = new ProjectsInfoModel { Projects = await ws.GetProjects() };
            // The chosen project has a non-default note that can be deleted.
            var project = projects.Projects.First(x => x.Notes.Any(n => n.IsDefault != true));
            var deleted = project.Notes.First(x => x.IsDefault != true);
            // An Id of 0 marks a note the server has not numbered yet; InternalId is what links it
            // to the server's copy afterwards.
            var added = new NoteClientModel { Id = 0, InternalId = Guid.NewGuid(), ProjectId = project.Id, Type = NoteType.New, Message = "Write docs", DateTime = DateTime.UtcNow };
            // As the main window adds and deletes a task: the cache first, then the queue.
            project.Notes.Add(added);
            deleted.Type = NoteType.Deleted;
            ProjectService.Save(projects);
            IoService.AddNote(added);
            IoService.AddNote(deleted);

            // SendNotes must send both queue entries, empty the queue and write the server's Id
            // for the added note into the cached projects.
            await UploadService.SendNotes(ws);

            Assert.Empty(IoService.LoadNotes());
            var onServer = (await ws.GetProjects()).SelectMany(x => x.Notes).ToList();
            var serverId = onServer.Single(x => x.InternalId == added.InternalId).Id;
            // A non-zero Id shows the server assigned one in place of the client's 0.
            Assert.NotEqual(0, serverId);
            Assert.DoesNotContain(onServer, x => x.InternalId == deleted.InternalId);
            // The cache is read from the file itself, so the check covers what was written to
            // disk.
            var cached = IoService.ReadJson<ProjectsInfoModel>(Path.Combine(_appPath, "ProjectInfo.json"));
            Assert.Equal(serverId, cached.Projects.SelectMany(x => x.Notes).Single(x => x.InternalId == added.InternalId).Id);
        }

        [Fact]
        public async Task An_event_is_dropped_while_TrackDesktopEvents_is_off_and_sent_while_on()
        {
            var events = EventService.Instance;
            SettingsService.Save(new SettingsInfoModel { TrackDesktopEvents = false });
            // With TrackDesktopEvents off in the saved settings, QueueEvent returns null and
            // queues nothing.
            Assert.Null(events.QueueEvent("app-on", new ApplicationLaunched { Version = "win_s_1.0.0" }, DateTime.UtcNow));
            Assert.Empty(events.LoadEvents());

            SettingsService.Save(new SettingsInfoModel { TrackDesktopEvents = true });
            var projectId = Guid.NewGuid();
            events.QueueEvent("task-added", new TaskAdded { ProjectId = projectId, Message = "Write docs" }, new DateTime(2026, 3, 2, 9, 0, 0, DateTimeKind.Utc));

            var queued = Assert.Single(events.LoadEvents());
            Assert.Equal("task-added", queued.Type);
            // DateTime equality compares ticks only, so the UTC value matches this value of
            // unspecified kind.
            Assert.Equal(new DateTime(2026, 3, 2, 9, 0, 0), queued.Date);
            Assert.Contains(projectId.ToString(), queued.Json);

            // Sending through a signed-in client empties the queue.
            await events.SendEvents(await _server.SignIn());
            Assert.Empty(events.LoadEvents());
        }

        [Fact]
        public async Task A_finished_break_comes_off_its_allowance_until_spent_and_leaves_the_queue_once_sent()
        {
            var ws = await _server.SignIn();
            // The server's first allowance is reset to 900 seconds left and one use, then saved as
            // the local break settings.
            var allowance = (await ws.GetUserBreaks(default)).Breaks.First();
            allowance.UsedDuration = 0;
            allowance.RemainingDurationSeconds = 900;
            allowance.RemainingCount = 1;
            allowance.IsAvailable = true;
            BreaksService.SaveSettings(new List<UserBreakApiModel> { allowance });
            var start = new DateTime(2026, 3, 2, 12, 0, 0, DateTimeKind.Utc);

            var running = BreaksService.StartBreak(allowance, start, "win_test", null);
            Assert.Same(running, BreaksService.CurrentBreak);
            // Stopping ten minutes after the start gives a break of 600 seconds and clears
            // CurrentBreak.
            var done = BreaksService.StopBreak(start.AddMinutes(10));

            Assert.Null(BreaksService.CurrentBreak);
            Assert.Equal(600, done.Duration);
            var saved = BreaksService.GetSettings().Single();
            // The 600 seconds come off the allowance, leaving 900 - 600 = 300 seconds. The single
            // use is spent, so the allowance is unavailable even though time remains.
            Assert.Equal(600, saved.UsedDuration);
            Assert.Equal(300, saved.RemainingDurationSeconds);
            Assert.Equal(0, saved.RemainingCount);
            Assert.False(saved.IsAvailable);
            // The finished break stays in the queue until SendBreaks removes it.
            Assert.Equal(done.Id, Assert.Single(BreaksService.LoadBreaks()).Id);

            await BreaksService.SendBreaks(ws);
            Assert.Empty(BreaksService.LoadBreaks());
        }
    }
}
