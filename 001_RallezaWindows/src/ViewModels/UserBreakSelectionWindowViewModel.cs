/*
 * Builds the break picker from BreaksService settings when constructed. It sums used time across
 * all breaks into a label, then adds one row per break. Available breaks come first, then rows are
 * sorted by name. Breaks and TotalUsedTime are filled once and do not notify, while IsEnabled
 * starts true and notifies.
 */
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using static Ralleza.Windows.Core.Services.BreaksService;
using static Ralleza.Windows.Core.Services.TextService;

namespace Ralleza.Windows.ViewModels
{
    public class UserBreakSelectionWindowViewModel : BaseViewModel
    {
        public ObservableCollection<UserBreakSelectionItemViewModel> Breaks { get; set; }
        public string TotalUsedTime { get; set; }

        private bool _isEnabled = true;
        public bool IsEnabled
        {
            get
            {
                return _isEnabled;
            }
            set
            {
                _isEnabled = value;
                OnPropertyChanged(nameof(IsEnabled));
            }
        }

        public UserBreakSelectionWindowViewModel()
        {
            Breaks = new ObservableCollection<UserBreakSelectionItemViewModel>();

            var breakSettings = GetSettings();

            // UsedDuration is treated as seconds.
            var totalUsedTime = TimeSpan.FromSeconds(breakSettings.Sum(x => x.UsedDuration));

            TotalUsedTime = GetTotalTimeLabelWithLabels(totalUsedTime);

            // Sorting a bool in descending order puts true first, so available breaks lead.
            foreach (var x in breakSettings.OrderByDescending(x => x.IsAvailable).ThenBy(x => x.Name))
            {
                // Empty when one or fewer remain. With RemainingCount 3 and CountTotal 5,
                // Locale.Break_nn_available is formatted with 3 and 5 and wrapped in parentheses.
                var countStr = x.RemainingCount <= 1 ? "" : $"({String.Format(Locale.Break_nn_available, x.RemainingCount, x.CountTotal)})";

                Breaks.Add(new UserBreakSelectionItemViewModel
                {
                    Id = x.Id,
                    Name = x.Name,
                    RemainingDuration = Core.Services.TextService.GetProjectTimeLabel(TimeSpan.FromSeconds(x.RemainingDurationSeconds)),
                    RemainingCount = x.RemainingCount,
                    Payable = x.Payable,
                    IsAvailable = x.IsAvailable,
                    CountStr = countStr
                });
            }
        }
    }
}
