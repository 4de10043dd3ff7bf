/*
 * Builds and holds the state behind the main window, turning project, note, settings, break and
 * screenshot data into bindable labels and collections. The constructor sums durations, builds the
 * project list with each project's notes, restores the last selected project and note, sorts the
 * notes and sets screenshot and avatar images. Most properties raise PropertyChanged from their
 * setters, and any change reported for SelectedProject also raises SelectProjectChanged with a
 * Reset action. Typing into AddNoteText filters and highlights the selected project's notes in
 * place. A few setters write straight to controls on MainWindow.SelfRef, so that window reference
 * must exist before they run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using Ralleza.Windows.ViewModels.DisplayModes;
using Serilog;

namespace Ralleza.Windows.ViewModels
{
    /// <summary>
    /// Bindable state for the main window. Setters store the value and then notify; none of them
    /// compares against the old value, so assigning the same value still raises PropertyChanged.
    /// </summary>
    public sealed class MainWindowViewModel: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised with a Reset action whenever SelectedProject is reported as changed. It also
        /// forwards CollectionChanged from the Notes collection that the selected project holds at
        /// construction time.
        /// </summary>
        public event NotifyCollectionChangedEventHandler SelectProjectChanged;

        private NoteDetailsViewModel _noteDetailViewModel;
        private NoteViewModel _selectedNote;
        private ProjectViewModel _selectedProject;

        
        
        private string _downtime;
        private bool _isDowntime;
        private bool _isRun;
        private string _online;
        private string _lastSync;
        private string _time;
        private string _weeklyTime;
        private bool _addNoteFocused;
        private string _addNoteText;
        private string _addNotesPlaceholder;

        private bool _screenTrackingEnabled;
        private string _lastScreenShot;
        private string _lastScreenshotLabel;
        private bool _showLastScreenshot;
        private IDisplayMode _displayMode;
        private ImageSource _avatarImagePath;
        private bool _canAddTasks;
        private bool _canRemoveTasks;
        private bool _weeklyLimitEnabled;
        private int _weeklyLimitHours;

        private bool _userTimeZoneIsCorrect;
        /// <summary>
        /// Backs IncorrectTimeZonePopupViewModel. The constructor fills it with a default instance
        /// when none is passed, but only after the early return for a model with no projects.
        /// </summary>
        private IncorrectTimeZonePopupViewModel _tzPopupVm;

        private bool _hasUnreadNotifications;
        private int _unreadNotificationsCount;
        private bool _notificationsPanelVisible;


        public MainWindowViewModel(ProjectsInfoModel model, SettingsInfoModel settins, string lastScreenShot,
                                   IDisplayMode displayMode, string avatarPath, 
                                   IncorrectTimeZonePopupViewModel tzPopupViewModel,
                                   List<UserBreakApiModel> userBreaks)
        {
            // Set before the early return below, so NoteDetailViewModel and UserTimeZoneIsCorrect
            // have values even when no projects arrive; everything set after that return stays at
            // its default.
            _noteDetailViewModel = new NoteDetailsViewModel("", "", "", "");
            _userTimeZoneIsCorrect = true;
            if (model?.Projects == null)
                return;
            _tzPopupVm = tzPopupViewModel ?? new IncorrectTimeZonePopupViewModel(true, "", "");

            // Only payable breaks count. Example: breaks of 600 s (payable) and 300 s (not
            // payable) give breakTime = 600.
            var breakTime = userBreaks?.Where(x => x.Payable)?.Sum(x => x.UsedDuration) ?? 0;
            // The addition binds tighter than ??, so this is (sum + breakTime) ?? 0. Example:
            // project durations 3600 and 1800 plus 600 of payable break give 6000 seconds. The
            // same break time is added to the weekly total below.
            var projTimeSeconds = model?.Projects?.Sum(x => x.Duration) + breakTime ?? 0;
            var projWTimeSeconds = model?.Projects?.Sum(x => x.DurationWeekly) + breakTime ?? 0;

            Time = TextService.GetTotalTimeLabel(TimeSpan.FromSeconds(projTimeSeconds));
            WeeklyTime = TextService.GetWeeklyProjectTimeLabel(TimeSpan.FromSeconds(projWTimeSeconds));
            Email = settins?.UserEmail;
            // Read once from App.ConnectionStatus here; later connection changes have to be
            // written to Online by other code.
            Online = App.ConnectionStatus == Enums.ConnectionStatus.Online ? Resourses.locales.Locale.Main_Online : Resourses.locales.Locale.Main_Offline;

            // The raw seconds are kept next to the formatted labels so that later code can add
            // time to them without parsing a label.
            TimeSecondsWithOutCurrentPeriod = projTimeSeconds;
            WeeklyTimeSecondsWithOutCurrentPeriod = projWTimeSeconds;

            // A missing screenshot count falls back to 3, which is above zero, so screen tracking
            // counts as enabled unless the settings give 0 or less.
            SetLastScreenshot(settins.ScreenshotCount ?? 3, lastScreenShot, settins.LastScreenshotDate);

            var defaultNoteMessageText = Resourses.locales.Locale.Main_Default;

            Projects = new ObservableCollection<ProjectViewModel>();
            // Projects are ordered case-insensitively by name, and each name is shortened through
            // CutString with a limit of 34.
            foreach (var p in model.Projects.OrderBy(x => x.Name.ToLower()))
            {
                var projectInItem = new ProjectViewModel()
                {
                    Id = p.Id,
                    Name = TextService.CutString(p.Name, 34),
                    DurationView = TextService.GetProjectTimeLabel(TimeSpan.FromSeconds(p.Duration)),
                    DurationWithOutCurrentPeriod = p.Duration,
                    Billable = p.Billable,
                    Notes = new ObservableCollection<NoteViewModel>()
                };

                Projects.Add(projectInItem);
                // A project with a null or empty note list gets a single placeholder note: Id 0, a
                // fresh InternalId, default message, zero time, not deletable, and last active at
                // the current clock time.
                if (p.Notes == null || !p.Notes.Any())
                {
                    var note = new NoteViewModel()
                    {
                        Id = 0,
                        Message = defaultNoteMessageText,
                        DurationView = TextService.GetNoteTimeLabel(TimeSpan.Zero),
                        IsDeletable = false,
                        DurationWithOutCurrentPeriod = 0,
                        Type = NoteType.New,
                        InternalId = Guid.NewGuid(),
                        IsDefault = true,
                        DateLastActive = App.Clock.UtcNow,
                        IsVisable = true
                    };
                    projectInItem.Notes = new ObservableCollection<NoteViewModel>() { note };
                }
                else
                {
                    var notes = p.Notes.Select(note =>
                    {
                        var noteInItem = new NoteViewModel() { Id = note.Id, InternalId = note.InternalId };
                        // An empty message or an IsDefault flag shows the localized default text.
                        // The highlighted copy starts equal to the shown message so search has a
                        // clean baseline to restore.
                        noteInItem.Message = (!string.IsNullOrEmpty(note.Message) && !note.IsDefault.GetValueOrDefault()) ? note.Message : defaultNoteMessageText;
                        noteInItem.MessageHighLighted = (!string.IsNullOrEmpty(note.Message) && !note.IsDefault.GetValueOrDefault()) ? note.Message : defaultNoteMessageText;
                        noteInItem.DurationView = TextService.GetNoteTimeLabel(TimeSpan.FromSeconds(note.Duration));
                        // Deletability is read from the raw message, not the shown one, so a note
                        // flagged as default that still has message text stays deletable.
                        noteInItem.IsDeletable = !string.IsNullOrWhiteSpace(note.Message);
                        noteInItem.DurationWithOutCurrentPeriod = note.Duration;
                        noteInItem.Type = note.Type;
                        noteInItem.IsDefault = note.IsDefault.GetValueOrDefault();
                        noteInItem.DateLastActive = note.DateTime;
                        noteInItem.IsVisable = true;
                        noteInItem.FaviconPath = note.FaviconPath;

                        return noteInItem;
                    }).OrderByDescending(x => x.DateLastActive).ToList();
                    projectInItem.Notes = new ObservableCollection<NoteViewModel>(notes);
                }

            }


            // The saved project id is used only when it is set, not Guid.Empty, and present in
            // Projects (the negated All is an Any). Otherwise the first project by name is chosen,
            // or null when there are none.
            SelectedProject =
                settins?.LastSelectedProjectId != null && settins.LastSelectedProjectId != Guid.Empty && !Projects.All(x => x.Id != settins.LastSelectedProjectId)
                    ? (Projects.FirstOrDefault(x => x.Id == settins.LastSelectedProjectId))
                    : Projects.FirstOrDefault();

            if (SelectedProject != null)
            {
                SelectedProject.DurationView = TextService.GetProjectTimeLabel(TimeSpan.FromSeconds(SelectedProject.DurationWithOutCurrentPeriod));
                // Forwarded to the handlers this view model has when the change happens, so views
                // that subscribe later hear it too.
                SelectedProject.PropertyChanged += (s, e) => PropertyChanged?.Invoke(s, e);
                // Attached only to the project and Notes collection chosen at this point; the
                // SelectedProject setter attaches nothing, so a project assigned later is not
                // forwarded.
                SelectedProject.Notes.CollectionChanged += (s, e) => SelectProjectChanged?.Invoke(s, e);
            }

            // The saved note is restored by InternalId, not by Id, because placeholder notes all
            // share Id 0. When it is not found in the selected project, the most recently active
            // note is chosen.
            SelectedNote = (settins?.LastSelectedNoteId != null && settins.LastSelectedNoteId != Guid.Empty &&
                            SelectedProject?.Notes?.Any(x => x.InternalId == settins.LastSelectedNoteId) == true)
                ? SelectedProject?.Notes?.FirstOrDefault(x => x.InternalId == settins.LastSelectedNoteId)
                : SelectedProject?.Notes?.OrderByDescending(x => x.DateLastActive).FirstOrDefault();

            if (SelectedNote != null)
            {
                // Marks the restored note with the "○" state symbol.
                SelectedNote.State = "○";
            }

            // Runs after SelectedNote is set because the sort puts that note first.
            SortNotes();

            // Comes from settings separately from ScreenTrackingEnabled, so the two flags can
            // differ.
            ShowLastScreenshot = settins.ShouldDisplayLastScreenshot;

            DisplayMode = displayMode;
            CanAddTasks = settins.CanAddTasks;
            CanRemoveTasks = settins.CanRemoveTasks;

            // Passing the empty string through the setter makes every note in the selected project
            // visible and clears highlights.
            AddNoteText = "";

            WeeklyLimitEnabled = settins.WorklimitEnabled;
            WeeklyLimitHours = settins.Worklimit;

            UserBreaks = new ObservableCollection<UserBreakApiModel>();
            if (userBreaks != null)
            {
                foreach (var ub in userBreaks)
                {
                    UserBreaks.Add(ub);
                }
            }
            // The input box serves as both add field and search field; the placeholder says which,
            // depending on CanAddTasks.
            AddNotesPlaceholder = CanAddTasks ? Resourses.locales.Locale.Main_What_are_you_working_on : Resourses.locales.Locale.Main_SearchTasks;
            SetAvatarFromPath(avatarPath);
            // Raised explicitly at the end so bindings read the finished collections and selection
            // once everything is built.
            OnPropertyChanged(nameof(Projects));
            OnPropertyChanged(nameof(SelectedProject));
            OnPropertyChanged(nameof(SelectedNote));
            OnPropertyChanged(nameof(AddNotesPlaceholder));
        }

        public NoteDetailsViewModel NoteDetailViewModel
        {
            get => _noteDetailViewModel;
            set
            {
                _noteDetailViewModel = value;
                OnPropertyChanged();
            }
        }


        public ObservableCollection<ProjectViewModel> Projects { get; set; }

        public NoteViewModel SelectedNote
        {
            get => _selectedNote;
            set
            {
                _selectedNote = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Rebuilds the selected project's Notes as a new collection ordered with the selected note
        /// first and the rest newest first. Example: notes A (yesterday), B (today), selected C
        /// (last week) become C, B, A. With no selected project the exception is logged and nothing
        /// changes.
        /// </summary>
        public void SortNotes()
        {
            try
            {
                // OrderByDescending on a bool places true before false, so only the note matching
                // IsSelectedNote rises to the top.
                var notes = SelectedProject.Notes.OrderByDescending(IsSelectedNote).ThenByDescending(x => x.DateLastActive).ToList();
                SelectedProject.Notes = new ObservableCollection<NoteViewModel>(notes);
                OnPropertyChanged(nameof(SelectedProject));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Sort notes failed");
            }  
        }

        private bool IsSelectedNote(NoteViewModel note)
        {
            // Compares InternalId rather than references, so a different object standing for the
            // same note still counts as selected.
            return SelectedNote != null && note != null && SelectedNote.InternalId == note.InternalId;
        }


        public ProjectViewModel SelectedProject
        {
            get => _selectedProject;
            set
            {
                _selectedProject = value;
                OnPropertyChanged();
            }
        }

        public string Downtime
        {
            get => _downtime;
            set
            {
                _downtime = value;
                OnPropertyChanged();
            }
        }

        public bool IsDowntime
        {
            get => _isDowntime;
            set
            {
                _isDowntime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The setter calls MainWindow.SelfRef.TogglePlayIcon before notifying, so the play icon is
        /// updated even for code paths that do not bind to IsRun.
        /// </summary>
        public bool IsRun
        {
            get => _isRun;
            set
            {
                _isRun = value;
                MainWindow.SelfRef.TogglePlayIcon(value);
                OnPropertyChanged();
            }
        }

        public string Online
        {
            get => _online;
            set
            {
                _online = value;
                OnPropertyChanged();
            }
        }

        public string LastSync
        {
            get => _lastSync;
            set
            {
                _lastSync = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Summed seconds from the constructor (project durations plus payable break time), kept
        /// separate from the formatted Time label.
        /// </summary>
        public double TimeSecondsWithOutCurrentPeriod { get; set; }

        public string Time
        {
            get => _time;
            set
            {
                _time = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Weekly counterpart of TimeSecondsWithOutCurrentPeriod, built with the same break time
        /// added.
        /// </summary>
        public double WeeklyTimeSecondsWithOutCurrentPeriod { get; set; }

        public string WeeklyTime
        {
            get => _weeklyTime;
            set
            {
                _weeklyTime = value;
                OnPropertyChanged();
            }
        }

        public bool AddNoteFocused
        {
            get => _addNoteFocused;
            set
            {
                _addNoteFocused = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Besides storing the text, the setter filters and highlights the selected project's notes
        /// in place. Nothing else happens when there is no selected project or it has no notes.
        /// </summary>
        public string AddNoteText
        {
            get => _addNoteText;
            set
            {
                _addNoteText = value;
                OnPropertyChanged();

                if (SelectedProject?.Notes == null) return;

                var search = value.Trim();
                // Whitespace-only or empty input restores every note: highlights are removed,
                // MessageHighLighted goes back to Message, and hidden notes are shown again.
                if (string.IsNullOrWhiteSpace(search))
                {
                    foreach (var n in SelectedProject.Notes)
                    {
                        if (n.IsHighLighted)
                        {
                            n.IsHighLighted = false;
                            n.MessageHighLighted = n.Message;
                        }
                        if (!n.IsVisable)
                            n.IsVisable = true;
                    }
                    return;
                }
                if (search.Length <= 0)
                    return;

                // The input is escaped so characters like "." or "(" match literally, and matching
                // ignores case.
                var searchRegex = new Regex(Regex.Escape(search), RegexOptions.IgnoreCase | RegexOptions.Compiled);
                // Matches are wrapped in "|~S~|" and "|~E~|" markers for the view to render. The
                // replacement holds the typed text, not the matched text, so note "Fix Login" with
                // search "login" becomes "Fix |~S~|login|~E~|".
                string customizedReplacement = "|~S~|" + search + "|~E~|";

                foreach (var n in SelectedProject.Notes)
                {
                    // A note that does not match is hidden and loses any earlier highlight; a
                    // match is shown and given the marked message.
                    if (!searchRegex.Match(n.Message).Success)
                    {
                        if (n.IsHighLighted)
                        {
                            n.IsHighLighted = false;
                            n.MessageHighLighted = n.Message;
                        }
                        n.IsVisable = false;
                    }
                    else
                    {
                        var formattedMessage = searchRegex.Replace(n.Message, customizedReplacement);
                        n.IsVisable = true;
                        n.IsHighLighted = true;
                        n.MessageHighLighted = formattedMessage;
                    }
                }

                // Reported as a SelectedProject change, which also raises SelectProjectChanged
                // with Reset, so lists bound to the notes refresh after the in-place edits.
                OnPropertyChanged(nameof(SelectedProject));
            }
        }

        public string AddNotesPlaceholder
        {
            get => _addNotesPlaceholder;
            set
            {
                _addNotesPlaceholder = value;
                OnPropertyChanged();
            }
        }

        public bool ScreenTrackingEnabled
        {
            get => _screenTrackingEnabled;
            set
            {
                _screenTrackingEnabled = value;
                OnPropertyChanged();
            }
        }

        public string LastScreenShot
        {
            get { return _lastScreenShot; }
            set
            {
                // A null or empty value clears the image and the path.
                if (string.IsNullOrEmpty(value))
                {
                    MainWindow.SelfRef.ImageLastScreen.Source = null;
                    _lastScreenShot = value;
                    OnPropertyChanged();
                    return;
                }
                // OnLoad reads the whole file during EndInit, and IgnoreImageCache makes a new
                // file at an already-used path load fresh instead of from WPF's image cache. The
                // path must be absolute or the Uri constructor throws.
                try
                {
                    var bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache;
                    bitmapImage.UriSource = new Uri(value, UriKind.Absolute);
                    bitmapImage.EndInit();
                    MainWindow.SelfRef.ImageLastScreen.Source = bitmapImage;
                }
                catch (Exception ex)
                {
                    // A failed load is logged and the control keeps its previous image, but the
                    // new path is still stored and reported below.
                    Log.Fatal(ex, "unhandled exception");
                }

                _lastScreenShot = value;
                OnPropertyChanged();
            }
        }

        public string LastScreenshotLabel
        {
            get => _lastScreenshotLabel;
            set
            {
                _lastScreenshotLabel = value;
                OnPropertyChanged();
            }
        }

        public bool ShowLastScreenshot
        {
            get => _showLastScreenshot;
            set
            {
                _showLastScreenshot = value;
                OnPropertyChanged();
            }
        }

        public IDisplayMode DisplayMode
        {
            get => _displayMode;
            set
            {
                _displayMode = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set only through SetLastScreenshot and raises no change notification.
        /// </summary>
        public DateTime? LastScreenshotDate { get; set; }

        public Guid? SelectedId { get; set; }


        public Guid LastSelectedId { get; set; }

        public string Email { get; set; }

        public Point LastMaximizedLocation
        {
            get; set;
        }

        public Point LastMinimizedLocation
        {
            get; set;
        }

        /// <summary>
        /// Beyond the normal notification, any change reported for SelectedProject also raises
        /// SelectProjectChanged with a Reset action, including the explicit calls from SortNotes
        /// and the search setter.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            if (propertyName == nameof(SelectedProject))
                SelectProjectChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// A count of zero or less turns screen tracking off and clears the path, date and label.
        /// Otherwise the path and date are stored and the label is built from that date and the
        /// current clock time.
        /// </summary>
        public void SetLastScreenshot(int scrCount, string lastScreenShot, DateTime? lastScreenShotDate)
        {
            ScreenTrackingEnabled = scrCount > 0;

            if (!ScreenTrackingEnabled)
            {
                // Going through the LastScreenShot setter with an empty string also clears the
                // image on the main window.
                LastScreenShot = "";
                LastScreenshotDate = null;
                LastScreenshotLabel = "";
                return;
            }

            LastScreenShot = lastScreenShot;
            LastScreenshotDate = lastScreenShotDate;

            LastScreenshotLabel = TextService.GetLastScreenLabelText(lastScreenShotDate, App.Clock.UtcNow);
        }

        public ImageSource AvatarImagePath
        {
            get => _avatarImagePath;
            set
            {
                _avatarImagePath = value;
                OnPropertyChanged();
            }
        }

        public bool CanAddTasks
        {
            get => _canAddTasks;
            set
            {
                _canAddTasks = value;
                OnPropertyChanged();
            }
        }

        public bool CanRemoveTasks
        {
            get => _canRemoveTasks;
            set
            {
                _canRemoveTasks = value;
                OnPropertyChanged();
            }
        }

        public bool WeeklyLimitEnabled
        {
            get => _weeklyLimitEnabled;
            set
            {
                _weeklyLimitEnabled = value;
                OnPropertyChanged();
            }
        }

        public int WeeklyLimitHours
        {
            get => _weeklyLimitHours;
            set
            {
                _weeklyLimitHours = value;
                OnPropertyChanged();
            }
        }

        public bool UserTimeZoneIsCorrect
        {
            get => _userTimeZoneIsCorrect;
            set
            {
                _userTimeZoneIsCorrect = value;
                OnPropertyChanged();
            }
        }

        public IncorrectTimeZonePopupViewModel IncorrectTimeZonePopupViewModel
        {
            get => _tzPopupVm;
            set
            {
                _tzPopupVm = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed from UserBreaks with no change notification. It is false when the collection is
        /// null or empty.
        /// </summary>
        public bool HasBreak
        {
            get => UserBreaks?.Count > 0;
        }

        public ObservableCollection<UserBreakApiModel> UserBreaks { get; set; }

        public bool HasUnreadNotifications
        {
            get => _hasUnreadNotifications;
            set
            {
                _hasUnreadNotifications = value;
                OnPropertyChanged();
            }
        }

        public int UnreadNotificationsCount
        {
            get => _unreadNotificationsCount;
            set
            {
                _unreadNotificationsCount = value;
                OnPropertyChanged();
            }
        }

        public bool NotificationsPanelVisible
        {
            get => _notificationsPanelVisible;
            set
            {
                _notificationsPanelVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loads the avatar with the same OnLoad and cache options as the screenshot. A null, empty
        /// or missing path clears the avatar. A load error is logged, and the previous avatar stays
        /// because the property is assigned only after EndInit succeeds.
        /// </summary>
        public void SetAvatarFromPath(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    AvatarImagePath = null;
                    return;
                }
                if (!File.Exists(path))
                {
                    AvatarImagePath = null;
                    return;
                }

                var bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.CreateOptions = BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache;
                bitmapImage.UriSource = new Uri(path, UriKind.Absolute);
                bitmapImage.EndInit();
                AvatarImagePath = bitmapImage;
                // The setter above already raised this notification, so bindings get it twice.
                OnPropertyChanged(nameof(AvatarImagePath));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "Setavatar from path failed");
            }

        }

        /// <summary>
        /// Clears the avatar through the property, which notifies the view; any error is logged
        /// rather than thrown.
        /// </summary>
        public void RemoveAvatarFromView()
        {
            try
            {
                AvatarImagePath = null;
                OnPropertyChanged(nameof(AvatarImagePath));
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "RemoveAvatar failed");
            }

        }
    }
}
