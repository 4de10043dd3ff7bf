/*
 * Prepares the choices for the summary report window. It sets a default date range from the start
 * of the current week (using the culture's first day) to today. It also lists project names, with
 * a localized "All" entry mapped to Guid.Empty, and lists the display options. Both lists are
 * keyed by their display text, and the lookup methods translate a selected label back to a project
 * id or option key.
 */
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ralleza.Windows.ViewModels
{
    public class SummaryReportWindowViewModel
    {
        private readonly Dictionary<string, Guid> _projectMap;
        private readonly Dictionary<string, string> _displayOptionMap;

        public SummaryReportWindowViewModel()
        {
            // Uses the current thread's culture for the first day of the week. .Date trims the
            // time, so the range starts at midnight.
            StartDate = StartOfWeek(DateTime.Now, System.Threading.Thread.CurrentThread.CurrentCulture.DateTimeFormat.FirstDayOfWeek).Date;
            EndDate = DateTime.Now.Date;

            // Keys are localized labels. If both labels localize to the same text, the collection
            // initializer's Add throws ArgumentException.
            _displayOptionMap = new Dictionary<string, string>()
            {
                { Locale.Show_Activity,"activity" },
                { Locale.ShowIdleTime, "idleTime" }
            };

            // Projects are sorted by name, and "All" is then placed ahead of them. A project with
            // a null Name makes ToDictionary throw ArgumentNullException.
            var projects = ProjectService.Get().Projects.OrderBy(x => x.Name).ToList();
            projects.Insert(0, new ProjectDailyItem
            {
                Name = Locale.Options_All,
                Id = Guid.Empty
            });


            // Only the first of two projects that share a name, or of a project named like the
            // localized "All" entry and that entry, is listed.
            _projectMap = projects.GroupBy(x => x.Name).ToDictionary(x => x.Key, x => x.First().Id);

            ProjectNames = new ObservableCollection<string>(_projectMap.Keys);
            DisplayOptionsNames = new ObservableCollection<string>(_displayOptionMap.Keys);
        }

        private DateTime StartOfWeek(DateTime dt, DayOfWeek startOfWeek)
        {
            // C#'s % keeps the sign, so adding 7 keeps the result between 0 and 6. Wednesday with
            // a Monday start: (7+2)%7=2, so step back two days. Sunday with a Monday start:
            // (7-1)%7=6, so step back six days.
            int diff = (7 + (dt.DayOfWeek - startOfWeek)) % 7;
            return dt.AddDays(-1 * diff);
        }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public ObservableCollection<string> ProjectNames { get; }
        public ObservableCollection<string> DisplayOptionsNames { get; }

        /// <summary>
        /// "All" also maps to Guid.Empty, so callers cannot tell "All" apart from an unknown name.
        /// A null name throws in ContainsKey.
        /// </summary>
        public Guid GetProjectIdByName(string name)
        {
            if (_projectMap.ContainsKey(name))
            {
                return _projectMap[name];
            }

            return Guid.Empty;
        }

        /// <summary>
        /// An unknown label yields an empty string rather than an option key.
        /// </summary>
        public string GetDisplayOptionByName(string name)
        {
            if (_displayOptionMap.ContainsKey(name))
            {
                return _displayOptionMap[name];
            }

            return "";
        }
    }
}
