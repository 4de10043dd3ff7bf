/*
 * Backs a form for entering time by hand. The constructor fills the start, end and date from the
 * clock, builds a sorted project list in which each project's notes begin with an "Add new" entry,
 * and restores the last chosen project and note from the settings. The bound properties each raise
 * a change notice when set, and each input has a matching error text. Before saving, callers run
 * ResetErrors and then ValidateData, which writes messages into those error texts and returns true
 * only when none is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Threading;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;

namespace Ralleza.Windows.ViewModels
{
    public class ManualTimeWindowViewModel : BaseViewModel
    {
        public ManualTimeWindowViewModel(ProjectsInfoModel projectsInfo, SettingsInfoModel settings)
        {
            // The current time is cut down to a multiple of ten minutes with seconds dropped, so
            // 14:37:52 becomes 14:30:00, which then serves as the end time.
            DateTime now = DateTime.Now;
            var dateTime =
                new System.DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute - (now.Minute%10),
                    0);
            // Start is ten minutes before the rounded time, so 14:30 gives 14:20 to 14:30. Just
            // after midnight, at 00:05, the start stays at 00:00 of the same day.
            TimeStart = dateTime.TimeOfDay >= TimeSpan.FromMinutes(10) ? dateTime.TimeOfDay.Add(TimeSpan.FromMinutes(-10)) : TimeSpan.Zero;
            TimeEnd = dateTime.TimeOfDay;
            Date = dateTime.Date;
                
            // A short time pattern that contains the AM/PM designator "tt", such as "h:mm tt",
            // turns the 24-hour format off; a pattern like "HH:mm" leaves it on.
            Use24HoursFormat = !Thread.CurrentThread.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("tt");
            // The AppPath setting must exist, since TrimEnd on a null value throws. Trimming
            // trailing slashes means an AppPath with or without a final slash gives a single slash
            // before "report/".
            var appPath = ConfigurationManager.AppSettings["AppPath"];
            ManualTimeUri = new Uri($"{appPath.TrimEnd('/')}/report/");

            // Without permission to add offline time, the button is disabled and carries the
            // reason, but the rest of the form is still filled below.
            if (!settings.AllowOfflineTime)
            {
                ButtonEnabled = false;
                ButtonError = Locale.ManualTime_You_are_not_allowed_to_add_manual_time;
            }
            else
            {
                ButtonEnabled = true;
            }

            // With no project data the constructor stops here, leaving Projects, SelectedProject
            // and SelectedNote null while the times, date and button state are already set.
            if (projectsInfo?.Projects == null) return;

            var defaultNoteMessageText = Locale.Main_Default;

            Projects = new ObservableCollection<ProjectViewModel>();
            // Projects are sorted by lower-cased name so that letter case does not change their
            // order.
            foreach (var project in projectsInfo.Projects.OrderBy(x => x.Name.ToLower()))
            {
                var projectItem = new ProjectViewModel
                {
                    Id = project.Id,
                    Name = TextService.CutString(project.Name, 34),
                    DurationView = TextService.GetProjectTimeLabel(TimeSpan.FromSeconds(project.Duration)),
                    DurationWithOutCurrentPeriod = project.Duration,
                    Billable = project.Billable,
                    Notes = new ObservableCollection<NoteViewModel>()
                };
                Projects.Add(projectItem);

                // Each project gets its own "Add new" entry. Its InternalId of Guid.Empty is what
                // the SelectedNote setter checks to switch into add-new mode.
                var addNewNote = new NoteViewModel
                {
                    Id = 0,
                    Message = Locale.ManualTime_Add_new,
                    DurationView = TextService.GetNoteTimeLabel(TimeSpan.Zero),
                    IsDeletable = false,
                    DurationWithOutCurrentPeriod = 0,
                    Type = NoteType.New,
                    InternalId = Guid.Empty,
                    IsDefault = true,
                    DateLastActive = App.Clock.UtcNow,
                    IsVisable = true
                };

                // A project without notes gets two entries: the "Add new" entry and a default note
                // with a fresh InternalId. This leaves an existing note to pick besides adding a
                // new one.
                if (project.Notes == null || !project.Notes.Any())
                {
                    var defaultNote = new NoteViewModel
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
                    projectItem.Notes = new ObservableCollection<NoteViewModel> {addNewNote, defaultNote};
                }
                else
                {
                    // A note with an empty message, or one flagged as default, is shown under the
                    // default text. Otherwise Message is a shortened copy (limit 50) and
                    // MessageHighLighted keeps the full text. Only notes whose message has
                    // non-blank text can be deleted.
                    var notes = new List<NoteViewModel>();
                    notes.AddRange(
                        project.Notes.Select(note => new NoteViewModel
                        {
                            Id = note.Id,
                            Message =
                                !string.IsNullOrEmpty(note.Message) && !note.IsDefault.GetValueOrDefault()
                                    ? TextService.CutString(note.Message, 50)
                                    : defaultNoteMessageText,
                            MessageHighLighted =
                                !string.IsNullOrEmpty(note.Message) && !note.IsDefault.GetValueOrDefault()
                                    ? note.Message
                                    : defaultNoteMessageText,
                            DurationView = TextService.GetNoteTimeLabel(
                                TimeSpan.FromSeconds(note.Duration)),
                            IsDeletable = !string.IsNullOrWhiteSpace(note.Message),
                            DurationWithOutCurrentPeriod = note.Duration,
                            DateLastActive = note.DateTime,
                            Type = note.Type,
                            IsDefault = note.IsDefault.GetValueOrDefault(),
                            InternalId = note.InternalId,
                            IsVisable = true,
                            FaviconPath = note.FaviconPath
                        })
                            .OrderBy(x => x.Message)
                            .ToList());

                    // The "Add new" entry is inserted after sorting, so it stays first whatever
                    // its text.
                    notes.Insert(0, addNewNote);

                    projectItem.Notes = new ObservableCollection<NoteViewModel>(notes);
                }
            }


            // The saved project is used only when it is set, is not Guid.Empty and is still in the
            // list. Otherwise the first project by name is chosen, or null when the list is empty.
            SelectedProject = settings?.LastSelectedProjectId == null || settings.LastSelectedProjectId == Guid.Empty || Projects.All(x => x.Id != settings.LastSelectedProjectId)
                ? Projects.FirstOrDefault()
                : Projects.FirstOrDefault(x => x.Id == settings.LastSelectedProjectId);
            if (SelectedProject!=null)
                SelectedProject.DurationView =
                    TextService.GetProjectTimeLabel(
                        TimeSpan.FromSeconds(SelectedProject.DurationWithOutCurrentPeriod));

            // Likewise, the saved note is used only if the selected project still has a note with
            // that InternalId. Otherwise the note with the latest DateLastActive is chosen, which
            // may be the "Add new" entry, since it carries the clock time of construction.
            if (settings?.LastSelectedNoteId.HasValue != true || settings.LastSelectedNoteId == Guid.Empty
                || (SelectedProject?.Notes == null || SelectedProject.Notes.Any(x => x.InternalId == settings.LastSelectedNoteId) != true) 
                )
            { 
                SelectedNote = SelectedProject?.Notes?.OrderByDescending(x => x.DateLastActive)?.FirstOrDefault();
            }
            else
            {
                SelectedNote = SelectedProject?.Notes?.FirstOrDefault(x => x.InternalId == settings.LastSelectedNoteId); 
            }
        }


        #region Properties

        /// <summary>
        /// Null when the constructor received no project data; otherwise it holds one entry per
        /// project, sorted by name.
        /// </summary>
        public ObservableCollection<ProjectViewModel> Projects { get; set; }

        private NoteViewModel _selectedNote;

        /// <summary>
        /// Selecting the "Add new" entry, recognised by its InternalId of Guid.Empty, turns on
        /// add-new mode, in which ValidateData asks for a comment instead of an existing note.
        /// Setting null turns the mode off.
        /// </summary>
        public NoteViewModel SelectedNote
        {
            get
            {
                return _selectedNote;
            }
            set
            {
                _selectedNote = value;
                IsAddNewNoteMode = value != null && value.InternalId == Guid.Empty;
                OnPropertyChanged("SelectedNote");
            }
        }
        private string _selectedNoteError;

        public string SelectedNoteError
        {
            get { return _selectedNoteError; }
            set
            {
                _selectedNoteError = value;
                OnPropertyChanged("SelectedNoteError");
            }
        }
        private string _comment;

        public string Comment
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comment");
            }
        }

        private string _commentError;

        public string CommentErrror
        {
            get { return _commentError; }
            set
            {
                _commentError = value;
                OnPropertyChanged("CommentErrror");
            }
        }

        private ProjectViewModel _selectedProject;

        public ProjectViewModel SelectedProject
        {
            get { return _selectedProject; }
            set
            {
                _selectedProject = value;
                OnPropertyChanged("SelectedProject");
            }
        }
        private string _selectedProjectError;

        public string SelectedProjectError
        {
            get { return _selectedProjectError; }
            set
            {
                _selectedProjectError = value;
                OnPropertyChanged("SelectedProjectError");
            }
        }
        private bool _isAddNewNoteMode;

        public bool IsAddNewNoteMode
        {
            get { return _isAddNewNoteMode; }
            set
            {
                _isAddNewNoteMode = value;
                OnPropertyChanged("IsAddNewNoteMode");
            }
        }

        private DateTime _date;

        public DateTime Date
        {
            get { return _date; }
            set
            {
                _date = value;
                OnPropertyChanged("Date");
            }
        }
        private string _dateError;

        public string DateError
        {
            get { return _dateError; }
            set
            {
                _dateError = value;
                OnPropertyChanged("DateError");
            }
        }

        private TimeSpan _timeStart;

        public TimeSpan TimeStart
        {
            get { return _timeStart; }
            set
            {
                _timeStart = value;
                OnPropertyChanged("TimeStart");
            }
        }
        private string _timeStartError;

        public string TimeStartError
        {
            get { return _timeStartError; }
            set
            {
                _timeStartError = value;
                OnPropertyChanged("TimeStartError");
            }
        }

        private TimeSpan _timeEnd;

        public TimeSpan TimeEnd
        {
            get { return _timeEnd; }
            set
            {
                _timeEnd = value;
                OnPropertyChanged("TimeEnd");
            }
        }
        private string _timeEndError;

        public string TimeEndError
        {
            get { return _timeEndError; }
            set
            {
                _timeEndError = value;
                OnPropertyChanged("TimeEndError");
            }
        }
        private bool _use24HoursFormat;
        private Uri _manualTimeUri;
        private string _buttonError;
        private bool _buttonEnabled;

        public bool Use24HoursFormat
        {
            get { return _use24HoursFormat; }
            set
            {
                _use24HoursFormat = value;
                OnPropertyChanged("Use24HoursFormat");
            }
        }
        
        public Uri ManualTimeUri
        {
            get { return _manualTimeUri; }
            set
            {
                _manualTimeUri = value;
                OnPropertyChanged("ManualTimeUri");
            }
        }    
        
        public string ButtonError
        {
            get { return _buttonError; }
            set
            {
                _buttonError = value;
                OnPropertyChanged("ButtonError");
            }
        }
        
        public bool ButtonEnabled
        {
            get { return _buttonEnabled; }
            set
            {
                _buttonEnabled = value;
                OnPropertyChanged("ButtonEnabled");
            }
        }
        #endregion

        /// <summary>
        /// ValidateData only writes messages and never clears them, so this must run before each
        /// validation. Otherwise an earlier message stays and ValidateData keeps returning false.
        /// </summary>
        public void ResetErrors()
        {
            SelectedProjectError = "";
            SelectedNoteError = "";
            CommentErrror = "";
            DateError = "";
            TimeStartError = "";
            TimeEndError = "";
        }

        /// <summary>
        /// Runs every check rather than stopping at the first, so all failing fields show a message
        /// at once. The result is true only when all six error texts are empty.
        /// </summary>
        public bool ValidateData()
        {
            if (SelectedProject == null)
                SelectedProjectError = Locale.ManualTime_Project_required;


            // In add-new mode the comment must have at least four characters, spaces included:
            // "abc" fails and "abcd" passes. Outside this mode, an existing note must be selected
            // instead.
            if (IsAddNewNoteMode)
            {
                if (string.IsNullOrEmpty(Comment))
                    CommentErrror = Locale.Manual_time_Comment_required;
                else if (Comment.Length < 4)
                    CommentErrror = Locale.Manual_time_Comment_required;
            }
            else if (SelectedNote == null)
            {
                SelectedNoteError = Locale.ManualTime_Note_is_required;
            }


            var now = DateTime.Now;
            // Only the calendar day is compared here; a future time on today's date is caught by
            // the checks further down.
            if (Date.Date > now.Date)
            {
                DateError = Locale.ManualTime_You_can_not_add_time_in_the_future;
            }

            // A start after the end marks both fields. Equal times pass both checks, so a
            // zero-length period is accepted.
            if (TimeStart > TimeEnd)
            {
                TimeStartError = Locale.Manual_Time_Start_time_should_be_before_end_time;
            }
            if (TimeEnd < TimeStart)
            {
                TimeEndError = Locale.Manual_time_End_time_should_be_after_start_time;
            }

            // These run after the order checks, so a future start replaces the order message. With
            // now at 14:35 and a start of 14:40 and end of 14:30 today, TimeStartError ends with
            // the future message and TimeEndError with the order message.
            if (Date.Date.Add(TimeStart) > now)
            {
                TimeStartError = Locale.ManualTime_You_can_not_add_time_in_the_future;
            }
            if (Date.Add(TimeEnd) > now)
            {
                TimeEndError = Locale.ManualTime_You_can_not_add_time_in_the_future;
            }
            return string.IsNullOrEmpty(SelectedProjectError)
                   && string.IsNullOrEmpty(SelectedNoteError)
                   && string.IsNullOrEmpty(CommentErrror)
                   && string.IsNullOrEmpty(DateError)
                   && string.IsNullOrEmpty(TimeStartError)
                   && string.IsNullOrEmpty(TimeEndError);
        }
    }
}
