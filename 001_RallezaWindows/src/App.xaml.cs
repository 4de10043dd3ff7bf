/*
 * Sets up process-wide state and startup for the WPF application. The constructor configures
 * Serilog, may relaunch the app elevated, hooks global exception handlers, builds the taskbar jump
 * list and subscribes to system clock, power and session events, which ask the main window's
 * background worker to refresh its date. OnStartup acts on a single command-line argument, either
 * flagging that tracking should start after load or forwarding it to a running copy through
 * WM_COPYDATA. It then enforces a single instance with a named mutex. Application_Startup checks
 * for updates on the thread pool and, once the user confirms, restarts the app, saving and
 * uploading any running tracking first.
 */
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Linq;
using Squirrel;
using Ralleza.Windows.Core;
using Ralleza.Windows.Core.Services;
using System.Threading.Tasks;
using Ralleza.Windows.Resourses.locales;
using Serilog;
using Serilog.Events;
using Ralleza.Windows.Logging;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows.Shell;
using Serilog.Sinks.File;
using Ralleza.Windows.Enums;
using Microsoft.ApplicationInsights.Extensibility;
using Ralleza.Data.Events;
using Ralleza.Data.Events.Desktop;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Principal;
using Ralleza.Windows.Models;
using System.Threading;
using System.Configuration;

namespace Ralleza.Windows
{
    public partial class App
    {
        public static ConnectionStatus ConnectionStatus = ConnectionStatus.Online;
        public static WebService WebService;
        public static DateTime AppStart = DateTime.UtcNow;
        public static DateTime? LastCheckFreeSpace = null;
        public static DateTime? LastSync = null;

        private static CustomClock _clock = new(DateTime.UtcNow, TimeZoneInfo.Local, true);
        public static CustomClock Clock
        {
            get => _clock;
            // Each swap is logged with the old and new InitionDate, UtcNow, Now and IsLocalTime
            // side by side, so clock replacements can be compared in the log afterwards.
            set
            {
                Log.Information("App clock changed. InitionDate: {OldInitionDate}|{NewInitionDate} UtcNow: {OldUtcNow}|{NewUtcNow}, Now: {OldNow}|{NewNow}, IsLocalTime: {OldIsLocal}|{NewIsLocal}", _clock.InitionDate, value.InitionDate, _clock.UtcNow, value.UtcNow, _clock.Now, value.Now, _clock.IsLocalTime, value.IsLocalTime);
                _clock = value;
            }
        }

        /// <summary>
        /// Fixed for the process lifetime and stamped on every log event by the enricher configured
        /// in the constructor.
        /// </summary>
        public static string SessionId = $"win_{Guid.NewGuid()}";
        private static Mutex _mutex;

        /// <summary>
        /// Set only by OnStartup for the /restart-start-tracking argument, which
        /// Application_Startup passes when it restarts after an update while tracking was running.
        /// </summary>
        public static bool StartTrackingOnLoad { get; private set; } = false;

        public App()
        {
            try
            {
                // Settings are read before the logger below is built, so a failure here goes to
                // the catch and is logged through Serilog's default logger, which discards events.
                var settings = SettingsService.Get();

                var conf = TelemetryConfiguration.CreateDefault();
                conf.InstrumentationKey = "YOUR_INSTRUMENTATION_KEY";
                var logPath = IoService.GetLogsPath();
                // Sinks split by level: the file gets everything from Verbose, rolls daily, keeps
                // 31 files and is opened shared. Application Insights gets Error and above, and
                // the HTTP endpoint gets Warning and above in batches of up to 1000 events with no
                // queue size limit.
                Serilog.Log.Logger = new LoggerConfiguration()
                    .Enrich.WithProperty("OperatingSystem", Environment.OSVersion.ToString())
                    .Enrich.WithProperty("SessionId", SessionId)
                    .Enrich.WithProperty("Version", $"win_s_{DeploymentService.GetPublishedVersion()}")
                    .Enrich.WithProperty("AppStart", DateTime.UtcNow)
                    .Enrich.WithProperty("UserEmail", settings.UserEmail)
                    .WithUniqueExceptionsByTimespan(TimeSpan.FromSeconds(20))
                    .WithUniqueWarningsByTimespan(TimeSpan.FromSeconds(20))
                    .WriteTo.File(logPath, LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", shared: true, retainedFileCountLimit: 31, rollingInterval: RollingInterval.Day)
                    .WriteTo.ApplicationInsights(conf, TelemetryConverter.Traces, LogEventLevel.Error)
                    .WriteTo.Http("https://logs-api.example/api/Logs", queueLimitBytes: null, logEventsInBatchLimit: 1000, restrictedToMinimumLevel: LogEventLevel.Warning)
                    .CreateLogger();

                var shouldRunAsAdmin = settings.IsAdministrator;
                var isAdmin = WinApiService.IsRunAsAdministrator();

                // Relaunching happens only when settings demand elevation and the process lacks
                // it; an already elevated process, or one not required to be, just continues.
                if (shouldRunAsAdmin && !isAdmin)
                {
                    Log.Information("Should run as admin: {ShouldRunAsAdmin}; is admin: {IsAdmin}", shouldRunAsAdmin, isAdmin);
                    TryGetAdministratorRight();
                }

                Log.Information("ApplicationStart {localtime} {localutc} {timezone}", DateTime.Now, DateTime.UtcNow, TimeZoneInfo.Local.StandardName);

                // The dispatcher handler can mark UI-thread exceptions handled so the app keeps
                // running; the AppDomain event cannot prevent termination, so that handler only
                // records the fatal error.
                Dispatcher.UnhandledException += OnDispatcherUnhandledException;

                AppDomain.CurrentDomain.UnhandledException += (s, e) =>
                {
                    Log.Fatal((Exception)e.ExceptionObject, "Global Fatal Error");
                };

                // Runs before GetJumpList, whose task titles are read from Locale strings.
                SettingsService.UpdateLocale();
                JumpList.SetJumpList(Current, GetJumpList());

                SystemEvents.TimeChanged += SystemEvents_TimeChanged;
                SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
            }
        }

        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            Log.Information("Session switch {Reason}. App Time - {AppTime}; PC Time - {PCTime}", e.Reason, Clock.UtcNow, DateTime.UtcNow);
            // Only an unlock refreshes the date; lock, logon and other reasons are just logged.
            if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                Log.Information("Will start date update");
                Ralleza.Windows.MainWindow.SelfRef.BackGround.DateUpdate();
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            Log.Information("System power mode changed {Value}. App Time - {AppTime}; PC Time - {PCTime}", e.Mode, Clock.UtcNow, DateTime.UtcNow);
            // Only Resume refreshes the date; Suspend and status changes are just logged.
            if (e.Mode == PowerModes.Resume)
            {
                Log.Information("Will start date update");
                Ralleza.Windows.MainWindow.SelfRef.BackGround.DateUpdate();
            }
        }

        private void SystemEvents_TimeChanged(object sender, EventArgs e)
        {
            Log.Information("System clock changed. App Time - {AppTime}; PC Time - {PCTime}", Clock.UtcNow, DateTime.UtcNow);
            // Unlike the power and session handlers, every system clock change triggers a refresh.
            Ralleza.Windows.MainWindow.SelfRef.BackGround.DateUpdate();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Only exactly one argument is acted on; with none or several, startup goes straight
            // to the instance check. Example: a jump list click starts a new process with "/stop",
            // which is sent to the running window, then the mutex check finds the name taken and
            // this process kills itself.
            if (e.Args.Length == 1)
            {
                Log.Information("Starting with argument {arg}", e.Args[0]);

                if (e.Args[0] == "/restart-start-tracking")
                {
                    StartTrackingOnLoad = true;
                }
                else
                {
                    SendCommandToOtherInstance(e.Args[0]);
                }
            }
            CheckAnotherAppInstanceV2();
        }

        private static void CheckAnotherAppInstance()
        {
            var proccess = Process.GetCurrentProcess();
            var other = Process.GetProcesses().FirstOrDefault(x => x.ProcessName == proccess.ProcessName && x.Id != proccess.Id);
            if (other != null)
            {
                Log.Warning("Same Application already runned with name - {name}", other.ProcessName);
                if (WinApiService.IsIconic(other.MainWindowHandle))
                {
                    WinApiService.ShowWindow(other.MainWindowHandle, 9);
                }
                else
                {
                    WinApiService.SetForegroundWindow(other.MainWindowHandle);
                }
                proccess.Kill();
            }
        }

        private static void CheckAnotherAppInstanceV2()
        {
            // The mutex is created already owned and kept in a static field so it lives as long as
            // the process. NamePrefix from app settings lets differently configured builds run
            // side by side; if it is absent, the name is just "GarrozaApp".
            _mutex = new Mutex(true, "GarrozaApp" + ConfigurationManager.AppSettings["NamePrefix"], out bool createdNew);

            // False means another process already owns a mutex of this name.
            if (createdNew == false)
            {
                var currProcessId = Process.GetCurrentProcess().Id;
                var currProcessName = Process.GetCurrentProcess().ProcessName;
                var other = Process.GetProcesses().FirstOrDefault(x => x.ProcessName == currProcessName && x.Id != currProcessId);
                if (other == null)
                {
                    Log.Warning("Other instance is running but can't find process by name {ProcessName}, exit", Process.GetCurrentProcess().ProcessName);
                    Process.GetCurrentProcess().Kill();
                }

                // A running copy hidden from view can have no main window handle. Its top-level
                // windows are then searched for the exact title "Garroza", which shown, focused
                // and sent /show_full, and this process kills itself.
                if (other.MainWindowHandle == IntPtr.Zero)
                {
                    Log.Warning("Other instance exist but main window handle is null");
                    var handles = WinApiService.EnumerateProcessWindowHandles(other.Id);
                    foreach (var handle in handles)
                    {
                        // Window titles are read into a 1024-character buffer and compared for an
                        // exact match, so windows of the other process with any other title are
                        // skipped.
                        var sb = new StringBuilder(1024);
                        WinApiService.GetWindowText(handle, sb, sb.Capacity);
                        if (sb.ToString() == "Garroza")
                        {
                            Log.Information("Found window by process id, activating main window and exit");
                            WinApiService.ShowWindow(handle, 1);
                            WinApiService.ShowWindow(handle, 9);
                            WinApiService.SetForegroundWindow(handle);
                            SendCommandToOtherInstance("/show_full");
                            Process.GetCurrentProcess().Kill();
                        }
                    }
                }

                // The other copy has a main window: a minimized one is restored, otherwise it is
                // brought to the foreground. Unlike the hidden-window path, no command is sent
                // before this process kills itself.
                Log.Warning("Same Application already runned with name - {name} {Title}", other.ProcessName, other.MainWindowTitle);
                if (WinApiService.IsIconic(other.MainWindowHandle))
                {
                    WinApiService.ShowWindow(other.MainWindowHandle, 9);
                }
                else
                {
                    WinApiService.SetForegroundWindow(other.MainWindowHandle);
                }
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Calls to this method are compiled only when DEVELOP or RELEASE is defined; in other
        /// builds the constructor logs the elevation mismatch and carries on unelevated.
        /// </summary>
        [Conditional("DEVELOP")]
        [Conditional("RELEASE")]
        private static void TryGetAdministratorRight()
        {
            try
            {
                var repoPath = ConfigurationManager.AppSettings["ApplicationRepository"];

                Log.Information("TryGetAdministratorRight. Repo path: {Path}", repoPath);

                // The update manager is used here only to locate the install root, from which the
                // executable path is built.
                using var manager = new UpdateManager(repoPath);

                var appPath = Path.Combine(manager.RootAppDirectory, "Garroza.exe");

                Log.Information("TryGetAdministratorRight. Applicaton path: {Path}", appPath);

                // The "runas" verb with shell execute asks Windows for elevation; if the user
                // declines, Process.Start throws, the catch logs it and the finally still shuts
                // this instance down.
                var startedProcess = Process.Start(new ProcessStartInfo(appPath) { UseShellExecute = true, Verb = "runas"});

                Log.Information("TryGetAdministratorRight. Started process: {Id} {Name}", startedProcess?.Id, startedProcess?.ProcessName);
            }
            catch (Exception ex)
            {
                Log.Fatal(ex, "unhandled exception");
            }
            finally
            {
                Log.Information("TryGetAdministratorRight Shutdown()");
                // Flushing is capped at five seconds so a slow sink cannot hold up shutdown.
                Task.Run(Log.CloseAndFlush).Wait(5000);
                Current.Shutdown();
            }
        }

        static void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Log.Fatal(e.Exception, "An global unhandled exception occurred");
            // Marking the exception handled keeps the application running after a UI-thread error.
            e.Handled = true;
        }
        
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // The closed event carries the version with a "win_" prefix, while log events use
            // "win_s_". Logs are flushed last so the steps before it are still written out.
            EventService.Instance.SaveEvent(RallezaEventTypes.ApplicationClosed, new ApplicationClosed { Version = $"win_{DeploymentService.GetPublishedVersion()}" });
            Log.Information("Application Exit");
            SettingsService.RemoveStorageInfo();
            Task.Run(Log.CloseAndFlush).Wait(5000);
        }

        void Application_Startup(object sender, StartupEventArgs e)
        {
            // The check and install run on the thread pool; the continuation is scheduled on the
            // synchronization context captured here, so the message box and main window calls run
            // on the thread that raised Startup.
            Task.Run(async () =>
            {
                var updateAvailable = await DeploymentService.CheckUpdate();

                if (updateAvailable)
                {
                    await DeploymentService.TryUpdate();
                }
                
                return updateAvailable;
            }).ContinueWith(async updateTask =>
            {
                // The message box appears only when an update was found and applied; the restart
                // follows only when it returns OK.
                if (updateTask.Result && MessageBox.Show(Locale.Error_UpdateSuccess, Locale.Error_UpdateTitle, MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    Log.Information("Application should be restarted");

                    // When tracking is running, it is saved, stopped and uploaded, with the
                    // loading animation shown, before the restart. The restart argument then makes
                    // the new process set StartTrackingOnLoad; otherwise the app restarts with no
                    // argument.
                    if (Ralleza.Windows.MainWindow.SelfRef != null && Ralleza.Windows.MainWindow.SelfRef.BackGround != null && Ralleza.Windows.MainWindow.SelfRef.BackGround.IsStarted)
                    {
                        Ralleza.Windows.MainWindow.SelfRef.BackGround.Save(null, null, true);
                        Ralleza.Windows.MainWindow.SelfRef.BackGround.Stop();
                        Ralleza.Windows.MainWindow.SelfRef.StartLoadingAnimation();
                        await Ralleza.Windows.MainWindow.SelfRef.BackGround.UploadTask();
                        UpdateManager.RestartApp(null, "/restart-start-tracking");
                    }
                    else
                    {
                        UpdateManager.RestartApp();
                    }
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());            
        }

        /// <summary>
        /// Each task starts the executable with one argument, which OnStartup forwards to the
        /// already running window before this new process exits.
        /// </summary>
        private JumpList GetJumpList()
        {
            return new JumpList
            {
                JumpItems =
                {
                    new JumpTask
                    {
                        Title = Locale.StartTracking,
                        Description = "Start time tracking",
                        CustomCategory = "Actions",
                        Arguments = "/start",
                    },
                    new JumpTask
                    {
                        Title = Locale.StopTracking,
                        Description = "Stop time tracking",
                        CustomCategory = "Actions",
                        Arguments = "/stop",
                    },
                    new JumpTask
                    {
                        Title = Locale.Settings_Settings,
                        Description = "Show settings",
                        CustomCategory = "Actions",
                        Arguments = "/settings",
                    },
                    new JumpTask
                    {
                        Title = Locale.CompanySettings,
                        Description = "Show company settings",
                        CustomCategory = "Actions",
                        Arguments = "/company-settings",
                    },
                    new JumpTask
                    {
                        Title = Locale.Main_RefreshProjects,
                        Description = "Sync with server",
                        CustomCategory = "Actions",
                        Arguments = "/sync",
                    },
                    new JumpTask
                    {
                        Title = Locale.ShowApplication,
                        Description = "Show application",
                        CustomCategory = "Actions",
                        Arguments = "/show_full",
                    },
                    new JumpTask
                    {
                        Title = Locale.Main_OptionsLogout,
                        Description = "Logout",
                        CustomCategory = "Actions",
                        Arguments = "/logout",
                    }
                }
            };
        }

        private static void SendCommandToOtherInstance(string command)
        {
            // The target is found by exact window title; if no window matches, the command is
            // logged and dropped.
            var window = WinApiService.FindWindow(null, "Garroza");

            if (window == IntPtr.Zero)
            {
                Log.Warning("Received {command} but cant find window by title", command);
                return;
            }

            var dataPtr = IntPtr.Zero;
            var textPtr = IntPtr.Zero;
            try
            {
                var copyData = new CopyData();
                // DwData carries a fixed numeric tag alongside the text.
                copyData.DwData = (IntPtr)394432;
                // The byte count includes the terminating null that StringToHGlobalAnsi appends.
                // Example: "/sync" is 5 characters, so 6 bytes are declared.
                copyData.CbData = (IntPtr)(command.Length + 1);
                textPtr = Marshal.StringToHGlobalAnsi(command);
                copyData.LpData = textPtr;

                // WM_COPYDATA takes a pointer to the structure as lParam, so it is copied into
                // unmanaged memory first.
                dataPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(copyData));

                Marshal.StructureToPtr(copyData, dataPtr, false);
                // SendMessage returns only after the receiver has handled the message, so the
                // struct and text buffers can be freed afterwards.
                WinApiService.SendMessage(window, WinApiService.WM_COPYDATA, IntPtr.Zero, dataPtr);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to send message to the window {ptr} {command}", window, command);
            }
            finally
            {
                // Each buffer is freed with the allocator that made it. The zero checks skip
                // buffers that were never allocated because an earlier step threw.
                if (dataPtr != IntPtr.Zero)
                {
                    Marshal.FreeCoTaskMem(dataPtr);
                }

                if (textPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(textPtr);
                }
            }
        }
    }
}
