using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Resourses.locales;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// Paths and offline files of the application folder %LOCALAPPDATA%\Garroza{NamePrefix}, the
    /// folder SettingsService keeps Settings.json in. Failures are logged; nothing here throws.
    /// </summary>
    public static partial class IoService
    {
        private const string PeriodsFolder = "Periods";
        private const string ScreenshotsFolder = "Screenshots";
        private const string LastScreenshotFolder = "LastScreenshot";
        private const string BackupsFolder = "Backups";
        private const string LogsFolder = "Logs";
        private const string NotesFile = "Notes.json";
        private const string NotificationsFile = "UnreadNotifications.json";
        private const string AvatarFile = "Avatar.png";

        /// <summary>
        /// Below this many free bytes on the application drive the user is warned.
        /// </summary>
        private const long MinFreeSpace = 100L * 1024 * 1024;

        /// <summary>
        /// The free space is checked at most once in this time (App.LastCheckFreeSpace).
        /// </summary>
        private static readonly TimeSpan FreeSpaceCheckInterval = TimeSpan.FromHours(1);

        /// <summary>
        /// Guards the read-modify-write of the JSON queues, which the UI and the pool both use.
        /// </summary>
        private static readonly object _lock = new object();

        private static readonly JsonConverter[] _converters = { new StringEnumConverter() };

        /// <summary>
        /// Reads App.LastCheckFreeSpace (IoService.App.cs, built together with App).
        /// </summary>
        static partial void ReadLastCheckFreeSpace(ref DateTime? lastCheck);

        /// <summary>
        /// Writes App.LastCheckFreeSpace (IoService.App.cs, built together with App).
        /// </summary>
        static partial void WriteLastCheckFreeSpace(DateTime lastCheck);

        /// <summary>
        /// The application folder, created when missing.
        /// </summary>
        public static string GetApplicationPath()
        {
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Garroza" + ConfigurationManager.AppSettings["NamePrefix"]);
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't create the application folder {Path}", path);
            }

            return path;
        }

        /// <summary>
        /// Warns with Error_NeedMoreSpace when the application drive is nearly full. Checked at most
        /// once an hour; it runs inside SettingsService.Save, so it must not save settings itself.
        /// </summary>
        public static void CkeckFreeSpace()
        {
            try
            {
                // First, so that the folder exists for Settings.json even when the check is skipped.
                var path = GetApplicationPath();
                DateTime? lastCheck = null;
                ReadLastCheckFreeSpace(ref lastCheck);
                var utcNow = DateTime.UtcNow;
                if (lastCheck.HasValue && utcNow - lastCheck.Value < FreeSpaceCheckInterval)
                    return;

                WriteLastCheckFreeSpace(utcNow);

                var drive = new DriveInfo(Path.GetPathRoot(path));
                if (drive.AvailableFreeSpace >= MinFreeSpace)
                    return;

                Log.Warning("Low free space on {Drive}: {Bytes} bytes", drive.Name, drive.AvailableFreeSpace);
                // Shown from the pool so that the save that asked does not wait for the user.
                Task.Run(() => System.Windows.Forms.MessageBox.Show(Locale.Error_NeedMoreSpace));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "CkeckFreeSpace failed");
            }
        }

        /// <summary>
        /// Squirrel's root folder (the parent of the app-x.y.z folder the exe runs in), so the
        /// autorun entry survives updates; otherwise the exe's own folder.
        /// </summary>
        public static string GetExecutablePath()
        {
            var exeFolder = new DirectoryInfo(Path.GetDirectoryName(typeof(IoService).Assembly.Location));
            if (exeFolder.Name.StartsWith("app-", StringComparison.OrdinalIgnoreCase) && exeFolder.Parent != null)
                return exeFolder.Parent.FullName;

            return exeFolder.FullName;
        }

        /// <summary>
        /// The Serilog file path, Logs\log.txt; the daily files are named log{yyyyMMdd}*.txt beside
        /// it. The folder is created.
        /// </summary>
        public static string GetLogsPath()
        {
            return Path.Combine(GetFolder(LogsFolder), "log.txt");
        }

        /// <summary>
        /// Deletes the daily log files whose date (from the name) is before localDate.
        /// </summary>
        public static void DeleteLogsOlderThan(DateTime localDate)
        {
            try
            {
                foreach (var file in Directory.GetFiles(GetFolder(LogsFolder), "log*"))
                {
                    var name = Path.GetFileNameWithoutExtension(file);
                    if (name.Length >= 11 && DateTime.TryParseExact(name.Substring(3, 8), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date) && date < localDate.Date)
                        DeleteFile(file);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "DeleteLogsOlderThan failed");
            }
        }

        /// <summary>
        /// Deletes the backups of uploaded periods and screenshots moved there before localDate.
        /// </summary>
        public static void DeleteBackupsOlderThan(DateTime localDate)
        {
            try
            {
                foreach (var file in Directory.GetFiles(GetFolder(BackupsFolder)))
                {
                    if (File.GetLastWriteTime(file) < localDate)
                        DeleteFile(file);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "DeleteBackupsOlderThan failed");
            }
        }

        /// <summary>
        /// The absolute path of the last screenshot, or null when there is none.
        /// </summary>
        public static string GetLastScreenshotFileName()
        {
            try
            {
                return new DirectoryInfo(GetFolder(LastScreenshotFolder)).GetFiles()
                    .OrderByDescending(x => x.LastWriteTimeUtc)
                    .FirstOrDefault()?.FullName;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "GetLastScreenshotFileName failed");
                return null;
            }
        }

        /// <summary>
        /// The absolute path of the saved avatar, or null when there is none.
        /// </summary>
        public static string GetAvatarPathOrDefault()
        {
            var path = Path.Combine(GetApplicationPath(), AvatarFile);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// Writes the avatar and returns its path; "" on null bytes or failure.
        /// </summary>
        public static string SaveAvatar(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return "";

            try
            {
                var path = Path.Combine(GetApplicationPath(), AvatarFile);
                File.WriteAllBytes(path, bytes);
                return path;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SaveAvatar failed");
                return "";
            }
        }

        public static void DeleteAvatar()
        {
            DeleteFile(Path.Combine(GetApplicationPath(), AvatarFile));
        }

        /// <summary>
        /// The stored unread notifications; never null.
        /// </summary>
        public static List<RallezaRegularNotificationApiModel> LoadUnreadNotifications()
        {
            return ReadJson<List<RallezaRegularNotificationApiModel>>(Path.Combine(GetApplicationPath(), NotificationsFile))
                   ?? new List<RallezaRegularNotificationApiModel>();
        }

        public static void SaveUnreadNotifications(List<RallezaRegularNotificationApiModel> notifications)
        {
            WriteJson(Path.Combine(GetApplicationPath(), NotificationsFile), notifications);
        }

        public static void DeleteNotifications()
        {
            DeleteFile(Path.Combine(GetApplicationPath(), NotificationsFile));
        }

        /// <summary>
        /// Queues a created or deleted task for UploadService.SendNotes. A later change of the same
        /// task (same InternalId) replaces the queued one.
        /// </summary>
        public static void AddNote(NoteClientModel note)
        {
            if (note == null)
                return;

            lock (_lock)
            {
                var notes = LoadNotes();
                notes.RemoveAll(x => x.InternalId == note.InternalId);
                notes.Add(note);
                WriteJson(NotesPath, notes);
            }
        }

        /// <summary>
        /// The queue of created and deleted tasks, oldest first; never null.
        /// </summary>
        public static List<NoteClientModel> LoadNotes()
        {
            return ReadJson<List<NoteClientModel>>(NotesPath) ?? new List<NoteClientModel>();
        }

        /// <summary>
        /// Removes sent tasks from the queue. An entry whose Type changed since it was sent stays.
        /// </summary>
        public static void RemoveNotes(IEnumerable<NoteClientModel> sent)
        {
            lock (_lock)
            {
                var sentList = sent.ToList();
                var notes = LoadNotes();
                notes.RemoveAll(x => sentList.Any(s => s.InternalId == x.InternalId && s.Type == x.Type));
                WriteJson(NotesPath, notes);
            }
        }

        /// <summary>
        /// Creates the working folders.
        /// </summary>
        public static void CreateDir()
        {
            GetFolder(PeriodsFolder);
            GetFolder(ScreenshotsFolder);
            GetFolder(LastScreenshotFolder);
            GetFolder(BackupsFolder);
        }

        /// <summary>
        /// Another user signs in: the previous user's periods, screenshots, queues, avatar,
        /// notifications and project cache go. Settings and logs stay.
        /// </summary>
        public static void ClearData()
        {
            foreach (var folder in new[] { PeriodsFolder, ScreenshotsFolder, LastScreenshotFolder })
            {
                try
                {
                    foreach (var file in Directory.GetFiles(GetFolder(folder)))
                        DeleteFile(file);
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "ClearData failed for {Folder}", folder);
                }
            }

            DeleteFile(NotesPath);
            DeleteFile(Path.Combine(GetApplicationPath(), EventService.QueueFile));
            DeleteFile(Path.Combine(GetApplicationPath(), BreaksService.QueueFile));
            DeleteAvatar();
            DeleteNotifications();
            // Through ProjectService, which also drops its in-memory copy.
            ProjectService.Delete();
        }

        /// <summary>
        /// Stores one chunk of a period as Periods\{ChunkId}.json; a later save of the chunk
        /// replaces it.
        /// </summary>
        public static void SavePeriod(PeriodV2 period)
        {
            CkeckFreeSpace();
            WriteJson(Path.Combine(GetFolder(PeriodsFolder), period.ChunkId + ".json"), period);
        }

        /// <summary>
        /// The stored chunks, oldest DateStart first; never null. Unreadable files are skipped.
        /// </summary>
        public static List<PeriodV2> LoadPeriods()
        {
            try
            {
                return Directory.GetFiles(GetFolder(PeriodsFolder), "*.json")
                    .Select(ReadJson<PeriodV2>)
                    .Where(x => x != null)
                    .OrderBy(x => x.DateStart)
                    .ToList();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "LoadPeriods failed");
                return new List<PeriodV2>();
            }
        }

        /// <summary>
        /// After upload: the chunk's file moves to Backups.
        /// </summary>
        public static void DeletePeriod(PeriodV2 period)
        {
            MoveToBackups(Path.Combine(GetFolder(PeriodsFolder), period.ChunkId + ".json"));
        }

        /// <summary>
        /// Writes Screenshots\scr_{utc file time}.jpg, makes a copy of it the only file in
        /// LastScreenshot and returns the full path; null on failure.
        /// </summary>
        public static string SaveScreenshot(byte[] jpeg, DateTime utc)
        {
            CkeckFreeSpace();
            try
            {
                var name = $"scr_{utc.ToFileTimeUtc()}.jpg";
                var path = Path.Combine(GetFolder(ScreenshotsFolder), name);
                File.WriteAllBytes(path, jpeg);

                var lastFolder = GetFolder(LastScreenshotFolder);
                foreach (var file in Directory.GetFiles(lastFolder))
                    DeleteFile(file);
                File.Copy(path, Path.Combine(lastFolder, name), true);

                return path;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SaveScreenshot failed");
                return null;
            }
        }

        /// <summary>
        /// After upload: the screenshot moves to Backups.
        /// </summary>
        public static void DeleteScreenshot(string path)
        {
            MoveToBackups(path);
        }

        private static string NotesPath => Path.Combine(GetApplicationPath(), NotesFile);

        /// <summary>
        /// A subfolder of the application folder, created when missing.
        /// </summary>
        private static string GetFolder(string name)
        {
            var path = Path.Combine(GetApplicationPath(), name);
            try
            {
                Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't create the folder {Path}", path);
            }

            return path;
        }

        /// <summary>
        /// Moves the file into Backups, stamped with the time of the move so that
        /// DeleteBackupsOlderThan keeps it for its full term.
        /// </summary>
        private static void MoveToBackups(string path)
        {
            try
            {
                if (!File.Exists(path))
                    return;

                var target = Path.Combine(GetFolder(BackupsFolder), Path.GetFileName(path));
                DeleteFile(target);
                File.Move(path, target);
                File.SetLastWriteTime(target, DateTime.Now);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't move {Path} to backups", path);
            }
        }

        private static void DeleteFile(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.SetAttributes(path, FileAttributes.Normal);
                    File.Delete(path);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't delete {Path}", path);
            }
        }

        /// <summary>
        /// Reads a JSON file written by WriteJson; null when missing or unreadable.
        /// </summary>
        internal static T ReadJson<T>(string path) where T : class
        {
            try
            {
                return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path), _converters) : null;
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't read {Path}", path);
                return null;
            }
        }

        /// <summary>
        /// Writes the object as JSON with enum names, like ProjectInfo.json.
        /// </summary>
        internal static void WriteJson(string path, object value)
        {
            try
            {
                File.WriteAllText(path, JsonConvert.SerializeObject(value, _converters));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Can't write {Path}", path);
            }
        }
    }
}
