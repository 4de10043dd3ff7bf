using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Core.Tracking;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Serilog;

namespace Ralleza.Windows.Core
{
    /// <summary>
    /// What the engine needs from the window and App. The real one is in
    /// RallezaBackGround.Window.cs (it names App and MainWindow, so it can't run without WPF);
    /// tests pass their own.
    /// </summary>
    internal interface IRallezaBackGroundWindow
    {
        /// <summary>
        /// App.ConnectionStatus.
        /// </summary>
        ConnectionStatus ConnectionStatus { get; set; }

        /// <summary>
        /// ViewModel.IsRun, set before Start or Stop returns.
        /// </summary>
        void SetIsRun(bool isRun);

        /// <summary>
        /// A period closed: its seconds (removed idle left out) go into the day, week, project and
        /// task totals that the tick adds WindowClock to.
        /// </summary>
        void PeriodClosed(Guid projectId, Guid noteInternalId, double seconds);

        /// <summary>
        /// MainWindow.WindowClock restarts with the new period.
        /// </summary>
        void RestartWindowClock();

        void SettingsUpdated(SettingsInfoModel settings);

        void ConnectionNotify(ConnectionStatus status);

        /// <summary>
        /// App.LastSync after an upload that reached the server.
        /// </summary>
        void Synced(DateTime utcNow);

        /// <summary>
        /// App.Clock re-anchored to the server's date.
        /// </summary>
        void SetServerDate(DateTime serverUtcNow);
    }

    /// <summary>
    /// The tracking engine. A running period (CurrentPeriodId) is saved in chunks of about ten
    /// minutes, and when it stops, to IoService's offline store; Upload sends the store and the
    /// other queues to the server. Save and Stop build their chunks at once and write them on one
    /// sequential background queue (TaskFactoryWait awaits it); the *Sync variants write inline.
    /// UI work is done on the calling thread through the window sink, never from the queue, so
    /// nothing here waits for a blocked UI thread.
    /// The sampling plugs in through the partial methods OnStarted, OnTick, OnStopped and
    /// OnSettingsUpdated, and gives each chunk its screenshots (AddScreenshot) and VPN flag
    /// (VpnEnabled).
    /// </summary>
    public partial class RallezaBackGround
    {
        /// <summary>
        /// A running period is saved and uploaded once its unsaved part is this long.
        /// </summary>
        internal static readonly TimeSpan SaveInterval = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Spans shorter than this (e.g. between Save(onStopSave) and Stop) make no chunk.
        /// </summary>
        private const double MinChunkSeconds = 1;

        private readonly object _lock = new object();
        private readonly object _queueLock = new object();
        private readonly SemaphoreSlim _uploadLock = new SemaphoreSlim(1, 1);
        private readonly Func<DateTime> _utcNow;
        private readonly Func<WebService> _webService;
        private readonly string _sessionId;
        private readonly IRallezaBackGroundWindow _window;
        private readonly bool _useTimer;
        private readonly List<(string Path, DateTime Date)> _screenshots = new List<(string Path, DateTime Date)>();
        private Task _queue = Task.CompletedTask;
        private Timer _tickTimer;
        private SettingsInfoModel _settings;
        private Guid _projectId;
        private Guid _noteInternalId;
        private double _periodSeconds;
        private volatile bool _isStarted;

        /// <param name="utcNow">App.Clock.UtcNow.</param>
        /// <param name="webService">App.WebService, read at each use (it changes on sign-in).</param>
        /// <param name="sessionId">App.SessionId.</param>
        /// <param name="useTimer">false: no per-second tick (tests call Tick themselves).</param>
        internal RallezaBackGround(SettingsInfoModel settings, Func<DateTime> utcNow, Func<WebService> webService,
                                   string sessionId, IRallezaBackGroundWindow window, bool useTimer = true)
        {
            _settings = settings;
            _utcNow = utcNow;
            _webService = webService;
            _sessionId = sessionId;
            _window = window;
            _useTimer = useTimer;
        }

        public bool IsStarted => _isStarted;

        /// <summary>
        /// A break is being recorded (BreaksService holds it).
        /// </summary>
        public bool IsBreakMode => BreaksService.CurrentBreak != null;

        /// <summary>
        /// The running period's id, new on every Start and StartNext, null after Stop. Every chunk
        /// of the period carries it, and the server's weekly periods return it.
        /// </summary>
        public Guid? CurrentPeriodId { get; private set; }

        /// <summary>
        /// Start of the current idle time (App clock), set while the idle dialog is pending.
        /// </summary>
        public DateTime? DateDowntime { get; set; }

        /// <summary>
        /// Start of the part of the period not yet saved as a chunk (App clock).
        /// </summary>
        public DateTime DateIntervalStart { get; set; }

        /// <summary>
        /// Last time input was seen (App clock); the end of an idle span.
        /// </summary>
        public DateTime LastActiveTime { get; set; }

        /// <summary>
        /// PC clock (DateTime.UtcNow) at the last downtime check.
        /// </summary>
        public DateTime LastDateDowntimeCheck { get; set; }

        /// <summary>
        /// The downtime came from a clock difference (sleep, clock change), not from idleness.
        /// </summary>
        public bool IsLocalTimeDiffDowntime { get; set; }

        /// <summary>
        /// The settings last handed over (for the sampling).
        /// </summary>
        internal SettingsInfoModel Settings => _settings;

        /// <summary>
        /// Set by the sampling while VpnTracking is on; each chunk takes it. Null: not checked.
        /// </summary>
        internal bool? VpnEnabled { get; set; }

        /// <summary>
        /// A screenshot file taken during the running period at date (App clock); the chunk whose
        /// span holds it carries it and the upload sends it.
        /// </summary>
        internal void AddScreenshot(string path, DateTime date)
        {
            lock (_lock)
            {
                _screenshots.Add((path, date));
            }
        }

        // Hooks for the sampling. They run under _lock, so InMemoryDataStore and the
        // state above may be used from them without more locking.
        partial void OnStarted(DateTime utcNow);

        /// <summary>
        /// Every second while started, before the chunk check.
        /// </summary>
        partial void OnTick(DateTime utcNow);

        partial void OnStopped(DateTime utcNow);

        partial void OnSettingsUpdated(SettingsInfoModel settings);

        /// <summary>
        /// Begins a period for the project and the task's InternalId. byUser is false for the
        /// automatic start and the idle dialog's restart; then WindowClock is restarted here.
        /// </summary>
        public void Start(Guid projectId, Guid noteInternalId, bool byUser = true)
        {
            try
            {
                lock (_lock)
                {
                    if (_isStarted)
                    {
                        Log.Warning("Start tracking, but tracking is already running {PeriodId}", CurrentPeriodId);
                        return;
                    }

                    var now = _utcNow();
                    BeginPeriod(projectId, noteInternalId, now);
                    LastActiveTime = now;
                    LastDateDowntimeCheck = DateTime.UtcNow;
                    _isStarted = true;
                    OnStarted(now);
                    if (_useTimer)
                    {
                        _tickTimer = new Timer(_ => Tick(), null, 1000, 1000);
                    }

                    Log.Information("Tracking started {PeriodId} project {ProjectId} note {NoteId}", CurrentPeriodId, projectId, noteInternalId);
                }

                if (!byUser)
                {
                    _window.RestartWindowClock();
                }

                _window.SetIsRun(true);
            }
            catch (Exception e)
            {
                Log.Error(e, "Start tracking failed");
            }
        }

        /// <summary>
        /// Switches the running period to another task: the current one is closed and saved and
        /// a new one begins, and the store is uploaded as after a stop, so a task added or deleted
        /// while tracking reaches the server before the next sync. The task completes when the
        /// closed period's chunk is written.
        /// </summary>
        public Task StartNext(Guid projectId, Guid noteInternalId)
        {
            try
            {
                List<PeriodV2> chunks;
                Guid oldProjectId;
                Guid oldNoteId;
                double seconds;
                lock (_lock)
                {
                    if (!_isStarted)
                    {
                        Log.Warning("Start next, but tracking is not running");
                        return Task.CompletedTask;
                    }

                    var now = _utcNow();
                    chunks = TakeChunks(now, null, false, true);
                    oldProjectId = _projectId;
                    oldNoteId = _noteInternalId;
                    seconds = _periodSeconds;
                    var oldPeriodId = CurrentPeriodId;
                    BeginPeriod(projectId, noteInternalId, now);
                    Log.Information("Tracking switched {OldPeriodId} -> {PeriodId} project {ProjectId} note {NoteId}", oldPeriodId, CurrentPeriodId, projectId, noteInternalId);
                }

                var written = Enqueue(() => WriteChunks(chunks));
                Upload();
                _window.PeriodClosed(oldProjectId, oldNoteId, seconds);
                _window.RestartWindowClock();
                return written;
            }
            catch (Exception e)
            {
                Log.Error(e, "Start next failed");
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// Ends the period. With downtimeStart it ends there, and the idle span up to now is
        /// dropped when needRemoval, else saved as an idle chunk. Without downtimeStart a pending
        /// DateDowntime is taken, with the idle dialog's default removal. byUser is false on the
        /// idle dialog and break paths.
        /// </summary>
        public void Stop(bool byUser = true, DateTime? downtimeStart = null, bool needRemoval = false)
        {
            StopCore(downtimeStart, needRemoval, false);
        }

        /// <summary>
        /// Stop for shutdown: the last chunk is written before it returns.
        /// </summary>
        public void StopSync()
        {
            StopCore(null, false, true);
        }

        /// <summary>
        /// Saves the unsaved part of the period as a chunk (see Stop for downtimeStart and
        /// needRemoval). onStopSave and fromBreak mark the final chunk before a stop; upload sends
        /// the store right after.
        /// </summary>
        public void Save(DateTime? downtimeStart = null, bool? needRemoval = null, bool onStopSave = false, bool upload = false, bool fromBreak = false)
        {
            SaveCore(downtimeStart, needRemoval ?? false, onStopSave || fromBreak, upload, false);
        }

        /// <summary>
        /// Save for shutdown: the chunk is written before it returns.
        /// </summary>
        public void SaveSync(DateTime? downtimeStart = null, bool? needRemoval = null, bool onStopSave = false, bool upload = false, bool fromBreak = false)
        {
            SaveCore(downtimeStart, needRemoval ?? false, onStopSave || fromBreak, upload, true);
        }

        /// <summary>
        /// Sends everything pending in the background. Returns at once and never throws.
        /// </summary>
        public void Upload()
        {
            try
            {
                Task.Run(async () =>
                {
                    try
                    {
                        await UploadTask().ConfigureAwait(false);
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Upload failed");
                    }
                });
            }
            catch (Exception e)
            {
                Log.Error(e, "Upload failed");
            }
        }

        /// <summary>
        /// Waits for queued saves, then sends the task queue (UploadService), the saved chunks
        /// (chunks that reached the server, with their screenshots, leave the store), the events
        /// and the breaks. Progress goes from 0 to 100. Failures are logged; a period upload that
        /// fails marks the connection offline and the chunks wait for the next upload.
        /// OperationCanceledException propagates.
        /// </summary>
        public async Task UploadTask(IProgress<int> progress = null, CancellationToken ct = default)
        {
            await _uploadLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                progress?.Report(0);
                await TaskFactoryWait().ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();

                var webService = _webService();
                if (webService == null)
                {
                    Log.Warning("Upload skipped, no web service");
                    return;
                }

                await UploadService.SendNotes(webService, ct).ConfigureAwait(false);
                progress?.Report(20);
                ct.ThrowIfCancellationRequested();

                var online = await UploadPeriods(webService, progress, ct).ConfigureAwait(false);
                progress?.Report(80);
                ct.ThrowIfCancellationRequested();

                await EventService.Instance.SendEvents(webService).ConfigureAwait(false);
                progress?.Report(90);
                ct.ThrowIfCancellationRequested();

                await BreaksService.SendBreaks(webService).ConfigureAwait(false);
                progress?.Report(100);

                if (online != null)
                {
                    SetConnectionStatus(online.Value ? ConnectionStatus.Online : ConnectionStatus.Offline);
                }

                if (online != false)
                {
                    _window.Synced(_utcNow());
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception e)
            {
                Log.Error(e, "Upload task failed");
            }
            finally
            {
                _uploadLock.Release();
            }
        }

        /// <summary>
        /// Completes when the saves and stops queued so far are written.
        /// </summary>
        public Task TaskFactoryWait()
        {
            lock (_queueLock)
            {
                return _queue;
            }
        }

        /// <summary>
        /// Takes freshly saved settings. Cheap; called on every settings change, from any thread.
        /// </summary>
        public void SettingsUpdate(SettingsInfoModel settings)
        {
            try
            {
                lock (_lock)
                {
                    _settings = settings;
                    OnSettingsUpdated(settings);
                }

                _window.SettingsUpdated(settings);
            }
            catch (Exception e)
            {
                Log.Error(e, "Settings update failed");
            }
        }

        /// <summary>
        /// After an unlock, a resume or a clock change: re-anchors App.Clock to the server's date
        /// in the background. Without an answer the clock stays.
        /// </summary>
        public void DateUpdate()
        {
            Task.Run(async () =>
            {
                try
                {
                    var webService = _webService();
                    var serverDate = webService == null ? null : await webService.GetServerDate().ConfigureAwait(false);
                    if (serverDate == null)
                    {
                        Log.Warning("Date update: no server date, the clock stays. PC time {PcTime}", DateTime.UtcNow);
                        return;
                    }

                    Log.Information("Date update: app time {AppTime}, server time {ServerTime}, PC time {PcTime}", _utcNow(), serverDate.Value, DateTime.UtcNow);
                    _window.SetServerDate(serverDate.Value);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Date update failed");
                }
            });
        }

        /// <summary>
        /// The per-second tick while started: the sampling's OnTick, then a chunk is saved and
        /// uploaded once SaveInterval has passed (not while an idle dialog is pending, nor while no
        /// input has been seen for a minute).
        /// </summary>
        internal void Tick()
        {
            try
            {
                bool save;
                lock (_lock)
                {
                    if (!_isStarted)
                    {
                        return;
                    }

                    var now = _utcNow();
                    OnTick(now);
                    // While no input has been seen for a minute the chunk waits, so idle time that
                    // the idle dialog may yet remove is not saved as work.
                    save = _isStarted && DateDowntime == null && now - DateIntervalStart >= SaveInterval
                           && now - LastActiveTime < TimeSpan.FromMinutes(1);
                }

                if (save)
                {
                    Save(upload: true);
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Tracking tick failed");
            }
        }

        private void BeginPeriod(Guid projectId, Guid noteInternalId, DateTime now)
        {
            CurrentPeriodId = Guid.NewGuid();
            _projectId = projectId;
            _noteInternalId = noteInternalId;
            _periodSeconds = 0;
            DateIntervalStart = now;
        }

        private void SaveCore(DateTime? downtimeStart, bool needRemoval, bool final, bool upload, bool sync)
        {
            try
            {
                List<PeriodV2> chunks;
                lock (_lock)
                {
                    if (!_isStarted)
                    {
                        Log.Warning("Save, but tracking is not running");
                        return;
                    }

                    chunks = TakeChunks(_utcNow(), downtimeStart, needRemoval, final);
                }

                if (sync)
                {
                    WriteChunks(chunks);
                    WaitQueue();
                }
                else
                {
                    Enqueue(() => WriteChunks(chunks));
                }

                if (upload)
                {
                    Upload();
                }
            }
            catch (Exception e)
            {
                Log.Error(e, "Save failed");
            }
        }

        private void StopCore(DateTime? downtimeStart, bool needRemoval, bool sync)
        {
            try
            {
                List<PeriodV2> chunks;
                Guid projectId;
                Guid noteId;
                double seconds;
                lock (_lock)
                {
                    if (!_isStarted)
                    {
                        Log.Warning("Stop, but tracking is not running");
                        return;
                    }

                    var now = _utcNow();
                    chunks = TakeChunks(now, downtimeStart, needRemoval, true);
                    projectId = _projectId;
                    noteId = _noteInternalId;
                    seconds = _periodSeconds;
                    _isStarted = false;
                    _tickTimer?.Dispose();
                    _tickTimer = null;
                    OnStopped(now);
                    Log.Information("Tracking stopped {PeriodId}, {Seconds} s", CurrentPeriodId, seconds);
                    CurrentPeriodId = null;

                    // A pending idle dialog belongs to this period; left set, the next period would
                    // neither save chunks nor look for idle time or take screenshots.
                    DateDowntime = null;
                }

                if (sync)
                {
                    WriteChunks(chunks);
                    WaitQueue();
                }
                else
                {
                    Enqueue(() => WriteChunks(chunks));
                }

                _window.SetIsRun(false);
                _window.PeriodClosed(projectId, noteId, seconds);
            }
            catch (Exception e)
            {
                Log.Error(e, "Stop failed");
            }
        }

        /// <summary>
        /// Cuts the unsaved part of the period, from DateIntervalStart to now or to downtimeStart,
        /// into a work chunk and (downtime kept) an idle chunk up to now, and moves
        /// DateIntervalStart past them. Screenshots of a removed idle span are deleted. Called
        /// under _lock.
        /// </summary>
        private List<PeriodV2> TakeChunks(DateTime now, DateTime? downtimeStart, bool needRemoval, bool final)
        {
            if (downtimeStart == null && DateDowntime != null)
            {
                // Stopped while the idle dialog is pending: the idle span goes as the dialog
                // would take it without a change of its checkbox.
                downtimeStart = DateDowntime;
                needRemoval = IdleRules.DefaultNeedRemoval(_settings);
            }

            var chunks = new List<PeriodV2>();
            var start = DateIntervalStart;
            var end = downtimeStart.HasValue && downtimeStart.Value < now ? downtimeStart.Value : now;
            if ((end - start).TotalSeconds >= MinChunkSeconds)
            {
                chunks.Add(NewChunk(start, end, now, false, final));
            }

            if (end > DateIntervalStart)
            {
                DateIntervalStart = end;
            }

            if (downtimeStart.HasValue)
            {
                var idleStart = DateIntervalStart;
                var idleEnd = now;
                if ((idleEnd - idleStart).TotalSeconds >= MinChunkSeconds)
                {
                    if (needRemoval)
                    {
                        Log.Information("Idle time removed {PeriodId} {IdleStart} - {IdleEnd}", CurrentPeriodId, idleStart, idleEnd);
                        TakeScreenshots(idleEnd).ForEach(IoService.DeleteScreenshot);
                    }
                    else
                    {
                        var idle = NewChunk(idleStart, idleEnd, now, true, final);
                        idle.IsIdle = true;
                        chunks.Add(idle);
                    }
                }

                if (idleEnd > DateIntervalStart)
                {
                    DateIntervalStart = idleEnd;
                }
            }

            _periodSeconds += chunks.Sum(x => x.Duration);
            return chunks;
        }

        /// <summary>
        /// One chunk with the usage data InMemoryDataStore holds for its completed minutes (all of
        /// it for the final chunk), the screenshots taken up to its end and the VPN flag.
        /// </summary>
        private PeriodV2 NewChunk(DateTime start, DateTime end, DateTime now, bool isIdle, bool final)
        {
            var chunk = new PeriodV2
            {
                Id = CurrentPeriodId.GetValueOrDefault(),
                ProjectId = _projectId,
                Note = new PeriodV2Note { InternalId = _noteInternalId },
                DateStart = start,
                DateEnd = end,
                DateSave = now,
                SessionId = _sessionId,
                Duration = (end - start).TotalSeconds,
                IsIdle = isIdle,
                Screenshots = TakeScreenshots(end),
                VpnEnabled = VpnEnabled,
            };

            // Usage data goes with the work chunk; an idle chunk after it gets none.
            if (!isIdle)
            {
                var store = InMemoryDataStore.Instance;
                DateTime? minute = final ? null : now;
                chunk.AppTime = store.GetAppTimeList(minute);
                store.ClearAppsList(minute);
                chunk.Urls = store.GetUrlList(minute);
                store.ClearUrlsList(minute);

                var currentMinute = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, now.Kind);
                var activities = store.GetActivities();
                store.ClearActivities();
                foreach (var activity in activities.OrderBy(x => x.Key))
                {
                    if (final || activity.Key < currentMinute)
                    {
                        chunk.Activitys.Add(new Activity { Date = activity.Key, Data = activity.Value });
                    }
                    else
                    {
                        // The current minute's samples stay for the next chunk.
                        foreach (var sample in activity.Value)
                        {
                            store.SaveActivity(activity.Key, sample == '1');
                        }
                    }
                }
            }

            return chunk;
        }

        /// <summary>
        /// The screenshots taken up to end, which leave the list.
        /// </summary>
        private List<string> TakeScreenshots(DateTime end)
        {
            var taken = _screenshots.Where(x => x.Date <= end).Select(x => x.Path).ToList();
            _screenshots.RemoveAll(x => x.Date <= end);
            return taken;
        }

        private static void WriteChunks(List<PeriodV2> chunks)
        {
            foreach (var chunk in chunks)
            {
                try
                {
                    IoService.SavePeriod(chunk);
                }
                catch (Exception e)
                {
                    Log.Error(e, "Failed to save period chunk {PeriodId} {ChunkId}", chunk.Id, chunk.ChunkId);
                }
            }
        }

        /// <summary>
        /// For the *Sync variants: the process may end next, so saves queued earlier are given a
        /// moment to be written (the queue only writes files, it never needs the UI thread).
        /// </summary>
        private void WaitQueue()
        {
            if (!TaskFactoryWait().Wait(TimeSpan.FromSeconds(5)))
            {
                Log.Warning("Queued saves not written in time");
            }
        }

        /// <summary>
        /// Queues work after everything queued before it.
        /// </summary>
        private Task Enqueue(Action action)
        {
            lock (_queueLock)
            {
                _queue = _queue.ContinueWith(_ =>
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Log.Error(e, "Queued save failed");
                    }
                }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);
                return _queue;
            }
        }

        /// <summary>
        /// Sends the stored chunks, then each chunk's screenshots; a chunk leaves the store when
        /// the server has it and all its screenshots. Returns null when nothing was stored, else
        /// whether the server was reached.
        /// </summary>
        private async Task<bool?> UploadPeriods(WebService webService, IProgress<int> progress, CancellationToken ct)
        {
            var periods = IoService.LoadPeriods();
            if (!periods.Any())
            {
                return null;
            }

            if (!await webService.SendPeriods(periods, ct).ConfigureAwait(false))
            {
                Log.Warning("Periods not sent, {Count} chunks wait for the next upload", periods.Count);
                return false;
            }

            progress?.Report(50);
            var online = true;
            foreach (var period in periods)
            {
                var sent = true;
                foreach (var path in period.Screenshots ?? new List<string>())
                {
                    ct.ThrowIfCancellationRequested();
                    if (!File.Exists(path))
                    {
                        Log.Warning("Screenshot file is gone {Path}", path);
                        continue;
                    }

                    var file = new ScreenshotFileUploadToInternalApiModel
                    {
                        FileName = Path.GetFileName(path),
                        OriginBytes = File.ReadAllBytes(path),
                    };
                    file.ResizedBytes = Tracking.ScreenCapture.Resize(file.OriginBytes);
                    if (await webService.UploadScreenshot(period.Id, file, ct).ConfigureAwait(false))
                    {
                        IoService.DeleteScreenshot(path);
                    }
                    else
                    {
                        sent = false;
                        online = false;
                    }
                }

                if (sent)
                {
                    IoService.DeletePeriod(period);
                }
            }

            return online;
        }

        /// <summary>
        /// App.ConnectionStatus and the window's balloon, only on a change.
        /// </summary>
        private void SetConnectionStatus(ConnectionStatus status)
        {
            if (_window.ConnectionStatus == status)
            {
                return;
            }

            Log.Information("Connection status {Status}", status);
            _window.ConnectionStatus = status;
            _window.ConnectionNotify(status);
        }
    }
}
