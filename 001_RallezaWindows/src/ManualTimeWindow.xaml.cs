using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;

namespace Ralleza.Windows
{
    public partial class ManualTimeWindow
    {
        /// <summary>
        /// View model bound as DataContext; AddManualTime reads it from a pool thread, while the
        /// continuation in Button_Click updates it on the UI thread.
        /// </summary>
        private readonly ManualTimeWindowViewModel _vm;

        public ManualTimeWindow()
        {
            InitializeComponent();

            var projectInfo = ProjectService.Get();
            var settings = SettingsService.Get();
            _vm = new ManualTimeWindowViewModel(projectInfo, settings);
            DataContext = _vm;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Clear earlier validation messages first, so a failed check shows only the current
            // errors.
            _vm.ResetErrors();
            if (!_vm.ValidateData())
            {
                return;
            }

            // The button stays disabled until the continuation runs, which re-enables it whatever
            // the result.
            _vm.ButtonEnabled = false;
            ImgLoading.Spin = true;
            // The work runs off the UI thread. The continuation is scheduled on the click's
            // synchronization context so it can touch _vm, ImgLoading and MessageBox.
            Task
                .Run(AddManualTime)
                .ContinueWith(t =>
                {
                    // AddManualTime turns exceptions from its body into an error result, so
                    // reading Result here gets that result rather than a thrown exception.
                    var result = t.Result;
                    _vm.ButtonEnabled = true;
                    ImgLoading.Spin = false;
                    if (result.Succeded)
                    {
                        MessageBox.Show(Locale.ManualTime_Manual_time_added);
                    }
                    else
                    {
                        // An empty error list joins to an empty string, so the generic message is
                        // shown instead.
                        var error = string.Join(Environment.NewLine, result.Errors.Select(x => x.ErrorMessage));
                        if (string.IsNullOrEmpty(error))
                        {
                            MessageBox.Show(Locale.SomethingWentWrong);
                        }
                        else
                        {
                            MessageBox.Show(error);
                        }
                    }
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private async Task<ApiResultWithValidation> AddManualTime()
        {
            try
            {
                var selectedProject = _vm.SelectedProject;
                if (selectedProject == null)
                {
                    throw new Exception("Project is not selected");
                }

                NoteViewModel note;
                if (_vm.IsAddNewNoteMode)
                {
                    var message = _vm.Comment;
                    if (string.IsNullOrEmpty(message))
                    {
                        throw new Exception("new note message is empty");
                    }

                    // The match ignores case, so typing an existing note's text reuses that note
                    // instead of creating a duplicate.
                    var existNote = selectedProject.Notes.FirstOrDefault(x => string.Equals(x.Message, message, StringComparison.OrdinalIgnoreCase));
                    if (existNote != null)
                    {
                        note = existNote;
                    }
                    else
                    {
                        // The stored project info is reloaded and changed here because it is saved
                        // back whole by ProjectService.Save.
                        var projectInfo = ProjectService.Get();
                        if (projectInfo == null)
                        {
                            throw new NullReferenceException(nameof(projectInfo));
                        }

                        var selectedProjectId = selectedProject.Id;
                        var selectedProject_inner = projectInfo.Projects?.FirstOrDefault(x => x.Id == selectedProjectId);
                        if (selectedProject_inner == null)
                        {
                            throw new NullReferenceException(nameof(selectedProject));
                        }

                        // Id stays 0 until the server assigns one. The random InternalId is what
                        // finds the note again after the refresh.
                        var newNoteClientModel = new NoteClientModel
                                                 {
                                                     DateTime = App.Clock.UtcNow.AddMilliseconds(1),
                                                     Duration = 0,
                                                     ProjectId = selectedProject_inner.Id,
                                                     Message = message,
                                                     Id = 0,
                                                     Type = NoteType.New,
                                                     InternalId = Guid.NewGuid(),
                                                     IsDefault = false
                                                 };
                        // Order matters: store and queue the note, upload it, then fetch projects,
                        // so the refreshed list holds the server-side Id used as NoteId below.
                        selectedProject_inner.Notes.Add(newNoteClientModel);
                        ProjectService.Save(projectInfo);
                        IoService.AddNote(newNoteClientModel);
                        await UploadService.SendNotes();
                        var newProjects = await App.WebService.GetProjects();
                        if (newProjects == null)
                        {
                            throw new Exception("Failed to refresh projects");
                        }

                        // The lookup uses InternalId because the local copy still has Id 0.
                        var freshedNote = new ProjectsInfoModel(newProjects)
                                          .Projects?.FirstOrDefault(x => x.Id == selectedProjectId)?
                                          .Notes.FirstOrDefault(x => x.InternalId == newNoteClientModel.InternalId);
                        if (freshedNote == null)
                        {
                            throw new Exception("Note not found after upload");
                        }

                        var newNoteViewModel = new NoteViewModel
                                               {
                                                   Id = freshedNote.Id,
                                                   InternalId = freshedNote.InternalId,
                                                   Type = freshedNote.Type,
                                                   DurationView = TextService.GetNoteTimeLabel(TimeSpan.Zero),
                                                   DurationWithOutCurrentPeriod = 0,
                                                   Message = freshedNote.Message,
                                                   MessageHighLighted = freshedNote.Message,
                                                   IsDeletable = true,
                                                   State = "○",
                                                   IsDefault = false,
                                                   IsVisable = true,
                                                   DateLastActive = DateTime.UtcNow
                                               };

                        // The Notes collection is bound to CmbNotes, so it is changed on the UI
                        // thread.
                        Dispatcher.Invoke(() =>
                        {
                            selectedProject.Notes.Add(newNoteViewModel);
                        });

                        note = newNoteViewModel;
                    }
                }
                else
                {
                    note = _vm.SelectedNote;
                }

                if (note == null)
                {
                    throw new Exception("note not initialized");
                }

                var settings = SettingsService.Get();
                // Times are sent without zero padding, so 9:05 becomes "9:5".
                var request = new AddManualTimeApiRequest
                              {
                                  Date = _vm.Date.ToString("yyyy-MM-dd"),
                                  StartTime = $"{_vm.TimeStart.Hours}:{_vm.TimeStart.Minutes}",
                                  EndTime = $"{_vm.TimeEnd.Hours}:{_vm.TimeEnd.Minutes}",
                                  ProjectId = selectedProject.Id,
                                  NoteId = note.Id,
                                  ApplicationLanguage = settings?.Language
                              };
                var result = await App.WebService.AddManualTime(request);

                // Projects are refreshed only for entries on today's local date, the only day the
                // main window's projects show.
                if (result.Succeded
                    && _vm.Date.Date == DateTime.Now.Date)
                {
                    Serilog.Log.Information("Manual time should refresh projects");
                    await MainWindow.SelfRef.RefreshProjectsAndSettings(true);
                }

                return result;
            }
            catch (Exception exc)
            {
                Serilog.Log.Error(exc, "unhandled exception");
                return ApiResultWithValidation.WithErrors();
            }
        }

        private void ManualTimeUri_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // A failure to open the browser is logged so it cannot escape the event handler.
                Process.Start(e.Uri.AbsoluteUri);
            }
            catch (Exception ex)
            {
                Serilog.Log.Error(ex, "unhandled exception");
            }
        }
    }
}
