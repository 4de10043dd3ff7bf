/*
 * Drives the RallezaBackGround tracking engine through start, save, stop, task switch, downtime
 * and upload, with the stub server shared across the collection. The engine reads its clock and
 * web service through lambdas over _now and _webService, so a test moves time or takes the server
 * offline by reassigning a field. FakeWindow records the engine's window callbacks, and tests
 * check those records against the chunks stored locally. Started and Stored note each period and
 * chunk id a test touches, and Dispose uses them to remove stored chunks, backups and screenshot
 * files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Xunit;

namespace Garroza.Tests
{
    [Collection("StubServer")]
    public class RallezaBackGroundTests : IDisposable
    {
        private readonly StubServerFixture _server;
        private readonly FakeWindow _window = new FakeWindow();
        private readonly List<Guid> _periodIds = new List<Guid>();
        private readonly HashSet<Guid> _chunkIds = new HashSet<Guid>();
        private readonly List<string> _files = new List<string>();
        /// <summary>
        /// Engine time: tests add minutes to it between steps, and the durations asserted below are
        /// those minutes in seconds.
        /// </summary>
        private DateTime _now = DateTime.UtcNow.AddMinutes(-30);
        /// <summary>
        /// Stays null in tests that never sign in, since each test gets a fresh instance.
        /// </summary>
        private WebService _webService;

        public RallezaBackGroundTests(StubServerFixture server)
        {
            _server = server;
            _server.Reset();
        }

        public void Dispose()
        {
            // Stored adds the chunk ids it finds to _chunkIds, so it has to run before the loop
            // over _chunkIds for the backups of chunks still stored to be deleted as well.
            foreach (var chunk in Stored(_periodIds.ToArray()))
            {
                IoService.DeletePeriod(chunk);
            }

            foreach (var chunkId in _chunkIds)
            {
                File.Delete(Path.Combine(IoService.GetApplicationPath(), "Backups", chunkId + ".json"));
            }

            // A screenshot may also sit under the same file name in the Backups and LastScreenshot
            // folders, so each of those places is cleared.
            foreach (var file in _files)
            {
                File.Delete(file);
                File.Delete(Path.Combine(IoService.GetApplicationPath(), "Backups", Path.GetFileName(file)));
                File.Delete(Path.Combine(IoService.GetApplicationPath(), "LastScreenshot", Path.GetFileName(file)));
            }
        }

        [Fact]
        public async Task Start_save_and_stop_leave_one_chunk_that_the_upload_sends_under_the_period_id()
        {
            _webService = await _server.SignIn();
            var project = (await _webService.GetProjects()).First();
            var noteId = project.Notes.First().InternalId;
            var engine = NewEngine();

            engine.Start(project.Id, noteId);
            var periodId = Started(engine);
            // Twelve minutes, so 720 seconds is expected both in the Closed record and in the
            // stored chunk.
            _now = _now.AddMinutes(12);
            var screenshot = Screenshot(engine, _now);
            engine.Save(onStopSave: true);
            engine.Stop();
            // Waits for the engine's queued work before storage is read back.
            await engine.TaskFactoryWait();

            Assert.False(engine.IsStarted);
            Assert.Null(engine.CurrentPeriodId);
            // Start recorded true and Stop recorded false, in that order.
            Assert.Equal(new[] { true, false }, _window.IsRun);
            Assert.Equal((project.Id, noteId, 720d), _window.Closed.Single());
            var chunk = Stored(periodId).Single();
            Assert.Equal(project.Id, chunk.ProjectId);
            Assert.Equal(noteId, chunk.Note.InternalId);
            Assert.Equal(720, chunk.Duration);
            Assert.Equal("win_test", chunk.SessionId);
            Assert.False(chunk.IsIdle);
            Assert.Equal(new[] { screenshot }, chunk.Screenshots.ToArray());
            Assert.True(File.Exists(screenshot));

            // The upload takes the chunk and its screenshot file off the disk and reports a sync
            // time to the window.
            await engine.UploadTask();

            Assert.Empty(Stored(periodId));
            Assert.False(File.Exists(screenshot));
            Assert.NotNull(_window.LastSync);
            var weekly = await _webService.GetWeeklyPeriods();
            var period = weekly.DailyItems.SelectMany(x => x.Periods).Single(x => x.Id == periodId);
            Assert.Equal(720, period.Duration);
            // The server gives the note id as the Guid's string form.
            Assert.Equal(noteId.ToString(), period.NoteId);
        }

        [Fact]
        public async Task While_the_server_is_down_the_chunk_stays_and_goes_with_the_next_upload()
        {
            var online = await _server.SignIn();
            var project = (await online.GetProjects()).First();
            // Port 9 on the loopback address, where the test expects no server to answer, so this
            // upload fails and the chunk stays stored.
            _webService = new WebService("token", "http://127.0.0.1:9/api/");
            var engine = NewEngine();
            engine.Start(project.Id, project.Notes.First().InternalId);
            var periodId = Started(engine);
            _now = _now.AddMinutes(5);
            engine.Stop();

            await engine.UploadTask();

            Assert.Single(Stored(periodId));
            Assert.Equal(ConnectionStatus.Offline, _window.ConnectionStatus);

            // The engine reads _webService on each use, so this same engine now uploads to the
            // signed-in service.
            _webService = online;
            await engine.UploadTask();

            Assert.Empty(Stored(periodId));
            // Exactly two notifications: Offline after the failed upload, then Online after the
            // retry.
            Assert.Equal(new[] { ConnectionStatus.Offline, ConnectionStatus.Online }, _window.Notified.ToArray());
            Assert.Contains((await online.GetWeeklyPeriods()).DailyItems.SelectMany(x => x.Periods), x => x.Id == periodId);
        }

        [Fact]
        public async Task StartNext_closes_one_period_and_opens_another()
        {
            var projectId = Guid.NewGuid();
            var firstNote = Guid.NewGuid();
            var secondNote = Guid.NewGuid();
            var engine = NewEngine();
            engine.Start(projectId, firstNote);
            var firstId = Started(engine);
            _now = _now.AddMinutes(3);

            // Closes the first period at three minutes (180 seconds), stores it, restarts the
            // window clock once and opens a period with a new id for the second note.
            await engine.StartNext(projectId, secondNote);

            var secondId = Started(engine);
            Assert.NotEqual(firstId, secondId);
            Assert.True(engine.IsStarted);
            Assert.Equal(1, _window.ClockRestarts);
            Assert.Equal((projectId, firstNote, 180d), _window.Closed.Single());
            var first = Stored(firstId).Single();
            Assert.Equal(firstNote, first.Note.InternalId);
            Assert.Equal(180, first.Duration);

            // Two more minutes, so the second chunk holds 120 seconds.
            _now = _now.AddMinutes(2);
            engine.Stop();
            await engine.TaskFactoryWait();

            var second = Stored(secondId).Single();
            Assert.Equal(secondNote, second.Note.InternalId);
            Assert.Equal(120, second.Duration);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Pausing_at_a_downtime_start_ends_the_period_there_and_drops_or_keeps_the_idle_span_with_its_screenshots(bool needRemoval)
        {
            var engine = NewEngine();
            engine.Start(Guid.NewGuid(), Guid.NewGuid());
            var periodId = Started(engine);
            // Four minutes in: the work before it is 240 seconds, and the idle span up to minute 9
            // is 300 seconds, 540 in all.
            var downtimeStart = _now.AddMinutes(4);
            // The last input was seen on the tick just after the downtime start.
            engine.LastActiveTime = downtimeStart.AddSeconds(0.5);
            // At minute 6, inside the idle span, so it goes with the idle chunk or is deleted
            // along with it.
            var idleScreenshot = Screenshot(engine, downtimeStart.AddMinutes(2));
            _now = _now.AddMinutes(9);

            // The idle dialog's Pause: Save and Stop at the pending downtime start.
            engine.DateDowntime = downtimeStart;
            // Both calls get the same downtime start and needRemoval, as the Pause choice passes
            // them.
            engine.Save(engine.DateDowntime, needRemoval, upload: true);
            engine.Stop(false, engine.DateDowntime, needRemoval);
            await engine.TaskFactoryWait();

            var chunks = Stored(periodId).OrderBy(x => x.DateStart).ToList();
            // The work chunk ends at the downtime start and has no screenshot, since the only one
            // was taken after it.
            Assert.Equal(240, chunks[0].Duration);
            Assert.Equal(downtimeStart, chunks[0].DateEnd);
            Assert.False(chunks[0].IsIdle);
            Assert.Empty(chunks[0].Screenshots);
            if (needRemoval)
            {
                Assert.Single(chunks);
                // With removal, the closed period counts only the 240 seconds of work.
                Assert.Equal(240, _window.Closed.Single().Item3);
                Assert.False(File.Exists(idleScreenshot));
            }
            else
            {
                Assert.Equal(2, chunks.Count);
                Assert.True(chunks[1].IsIdle);
                Assert.Equal(downtimeStart, chunks[1].DateStart);
                Assert.Equal(300, chunks[1].Duration);
                Assert.Equal(new[] { idleScreenshot }, chunks[1].Screenshots.ToArray());
                // Kept idle time adds its 300 seconds: 240 plus 300 makes 540.
                Assert.Equal(540, _window.Closed.Single().Item3);
            }
        }

        [Fact]
        public async Task A_stop_while_the_idle_dialog_is_pending_saves_work_up_to_the_downtime_and_removes_the_idle_span()
        {
            var engine = NewEngine();
            engine.Start(Guid.NewGuid(), Guid.NewGuid());
            var periodId = Started(engine);
            // Minute 3 lies before the downtime at minute 4 and stays with the work; minute 6 lies
            // after it.
            var workScreenshot = Screenshot(engine, _now.AddMinutes(3));
            var idleScreenshot = Screenshot(engine, _now.AddMinutes(6));
            engine.DateDowntime = _now.AddMinutes(4);
            _now = _now.AddMinutes(9);

            // The Stop button: no downtime start is passed.
            engine.Save(onStopSave: true);
            engine.Stop();
            await engine.TaskFactoryWait();

            var chunk = Stored(periodId).Single();
            Assert.False(chunk.IsIdle);
            // 240 seconds up to the pending downtime, not the 540 that the clock has reached.
            Assert.Equal(240, chunk.Duration);
            Assert.Equal(new[] { workScreenshot }, chunk.Screenshots.ToArray());
            Assert.False(File.Exists(idleScreenshot));
            // The stop also clears the pending downtime.
            Assert.Null(engine.DateDowntime);
        }

        [Fact]
        public async Task Switching_task_while_tracking_sends_the_task_queue()
        {
            _webService = await _server.SignIn();
            var project = (await _webService.GetProjects()).First();
            // A task with a fresh id and type New, which the server only learns of once the queue
            // is sent.
            var added = new NoteClientModel { InternalId = Guid.NewGuid(), ProjectId = project.Id, Type = NoteType.New, Message = "Task added while tracking", DateTime = _now };
            var engine = NewEngine();
            engine.Start(project.Id, project.Notes.First().InternalId);
            Started(engine);
            _now = _now.AddMinutes(2);

            // As the main window adds a task while tracking: queued, then selected.
            IoService.AddNote(added);
            await engine.StartNext(project.Id, added.InternalId);
            Started(engine);
            // Polls every 100 ms, for about 10 seconds at most, until the note leaves the local
            // queue; the test takes that as sent.
            for (var i = 0; i < 100 && IoService.LoadNotes().Any(x => x.InternalId == added.InternalId); i++)
            {
                await Task.Delay(100);
            }

            Assert.Contains((await _webService.GetProjects()).SelectMany(x => x.Notes), x => x.InternalId == added.InternalId);
            engine.Stop();
        }

        private RallezaBackGround NewEngine()
        {
            // The clock and the web service go in as lambdas, so the engine sees later changes to
            // _now and _webService.
            return new RallezaBackGround(new SettingsInfoModel(), () => _now, () => _webService, "win_test", _window, false);
        }

        private string Screenshot(RallezaBackGround engine, DateTime date)
        {
            // Writes a small image file under the given date, keeps its path for cleanup in
            // Dispose and hands it to the engine.
            var path = IoService.SaveScreenshot(new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 }, date);
            _files.Add(path);
            engine.AddScreenshot(path, date);
            return path;
        }

        private Guid Started(RallezaBackGround engine)
        {
            // Value throws if no period is open, so this also checks that the engine started.
            var periodId = engine.CurrentPeriodId.Value;
            _periodIds.Add(periodId);
            return periodId;
        }

        /// <summary>
        /// The stored chunks of these periods (other tests may store theirs at the same time).
        /// </summary>
        private List<PeriodV2> Stored(params Guid[] periodIds)
        {
            // Records each chunk id found, so Dispose can remove backups of chunks even after an
            // upload has taken them out of the store.
            var chunks = IoService.LoadPeriods().Where(x => periodIds.Contains(x.Id)).ToList();
            _chunkIds.UnionWith(chunks.Select(x => x.ChunkId));
            return chunks;
        }

        /// <summary>
        /// Records the engine's window callbacks in lists and counters, in call order, for the
        /// tests to assert on.
        /// </summary>
        private class FakeWindow : IRallezaBackGroundWindow
        {
            public readonly List<bool> IsRun = new List<bool>();
            /// <summary>
            /// Project id, note id and closed duration in seconds.
            /// </summary>
            public readonly List<(Guid, Guid, double)> Closed = new List<(Guid, Guid, double)>();
            public readonly List<ConnectionStatus> Notified = new List<ConnectionStatus>();
            public int ClockRestarts;
            public DateTime? LastSync;

            public ConnectionStatus ConnectionStatus { get; set; }

            public void SetIsRun(bool isRun) => IsRun.Add(isRun);

            public void PeriodClosed(Guid projectId, Guid noteInternalId, double seconds) => Closed.Add((projectId, noteInternalId, seconds));

            public void RestartWindowClock() => ClockRestarts++;

            public void SettingsUpdated(SettingsInfoModel settings)
            {
            }

            public void ConnectionNotify(ConnectionStatus status) => Notified.Add(status);

            public void Synced(DateTime utcNow) => LastSync = utcNow;

            public void SetServerDate(DateTime serverUtcNow)
            {
            }
        }
    }
}
