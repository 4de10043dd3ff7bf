/*
 * Loads the week's tracked time from App.WebService for display. Load orders the days by UTC date
 * and converts each to the time zone the response names. For each day it adds period and break
 * seconds, labels the result, and keeps a running weekly total. It builds a new Items collection,
 * notifies Items, and only then sets Loaded. That order means a view bound to Loaded sees the
 * finished list.
 */
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.ComponentModel;

namespace Ralleza.Windows.ViewModels
{
    public class WeeklyTimeViewModel : INotifyPropertyChanged
    {
        private bool _loaded = false;
        public bool Loaded
        {
            get
            {
                return _loaded;
            }
            set
            {
                _loaded = value;
                OnPropertyChanged(nameof(Loaded));
            }
        }

        private string _totalDurationStr;
        public string TotalDurationStr
        {
            get
            {
                return _totalDurationStr;
            }
            set
            {
                _totalDurationStr = value;
                OnPropertyChanged(nameof(TotalDurationStr));
            }
        }

        /// <summary>
        /// Starts empty, so bindings that read Items before Load see an empty list.
        /// </summary>
        public ObservableCollection<WeeklyTimeItemViewModel> Items { get; set; } = new ObservableCollection<WeeklyTimeItemViewModel>();

        public async Task Load()
        {
            // If the request throws, Items and Loaded keep their previous values.
            var weeklyPeriods = await App.WebService.GetWeeklyPeriods();

            var ordered = weeklyPeriods.DailyItems.OrderBy(x => x.DateUtc);

            // weeklyPeriods.Timezone must be a Windows time zone id; an unknown id throws before any item is
            // built.
            var timezoneInfo = TimeZoneInfo.FindSystemTimeZoneById(weeklyPeriods.Timezone);

            double weeklySeconds = 0;

            // A new collection replaces the old one rather than clearing it. Bindings keep the old
            // instance until Items is notified at the end.
            Items = new ObservableCollection<WeeklyTimeItemViewModel>();


            foreach (var dailyItem in ordered)
            {
                // The converted local date is what later becomes the row's Date and DateStr.
                var date = TimeZoneInfo.ConvertTimeFromUtc(dailyItem.DateUtc, timezoneInfo);

                var periodsSec = dailyItem.Periods.Count == 0 ? 0 : dailyItem.Periods.Sum(x => x.Duration);
                var breaksSec = dailyItem.Breaks.Count != 0 ? dailyItem.Breaks.Sum(x => x.Duration) : 0;

                // Breaks count toward the day's total. Periods of 3600 and 1800 plus a 900 break
                // give 6300 seconds, which is 1h45m.
                var durationSeconds = periodsSec + breaksSec;

                weeklySeconds += durationSeconds;

                var durationLabel = Core.Services.TextService.GetProjectTimeLabel(TimeSpan.FromSeconds(durationSeconds));
                Items.Add(new WeeklyTimeItemViewModel
                {
                    Date = date.Date,
                    IsCurrentDay = dailyItem.IsCurrentDay,
                    DateStr = date.ToShortDateString(),
                    DurationStr = durationLabel
                });
            }

            // The weekly total uses a different label formatter than the daily rows.
            TotalDurationStr = TextService.GetWeeklyProjectTimeLabel(TimeSpan.FromSeconds(weeklySeconds));

            // Needed because Items was reassigned without notification.
            OnPropertyChanged(nameof(Items));
            Loaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
