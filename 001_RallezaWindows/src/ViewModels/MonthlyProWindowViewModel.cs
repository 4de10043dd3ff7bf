/*
 * Lets the user pick a project, month, year and report type for a monthly report by showing
 * localized text. Each choice is translated back to a value: a project Guid, a month number, the
 * year, or a fixed report type identifier. The constructor builds the lookup maps and lists, then
 * selects the current month and year and the first report type. The Get methods read those
 * selections through the maps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Ralleza.Windows.Core.Services;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;

namespace Ralleza.Windows.ViewModels
{
    public class MonthlyProWindowViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Keys are the display texts shown in the lists; values are what the Get methods return.
        /// </summary>
        private readonly Dictionary<string, Guid> _projectMap;
        private readonly Dictionary<string, int> _monthNameMap;
        private readonly Dictionary<string, string> _reportTypeMap;

        public MonthlyProWindowViewModel()
        {
            var projectsInfo = ProjectService.Get();
            // Cultures return a thirteenth month name, empty in most; the list offers the first
            // twelve.
            var monthNames = Thread.CurrentThread.CurrentCulture.DateTimeFormat.MonthNames;
            // The current year and the nine before it, newest first.
            var years = Enumerable.Range(0, 10).Select(x => DateTime.Now.Year - x);

            // Labels come from the current locale, while the identifiers returned by
            // GetSelectedReportType are the same in every language.
            _reportTypeMap = new Dictionary<string, string>
            {
                {Locale.Worked_time, "worked-time"},
                {Locale.Inactive_time, "idle-time"},
                {Locale.OutOfLimitTime, "out-of-limit-time"}
            };
            
            var projects = projectsInfo.Projects.OrderBy(x => x.Name).ToList();
            // The "All" entry is placed first in the sorted list, with Guid.Empty as its Id.
            projects.Insert(0, new ProjectDailyItem
            {
                Name = Locale.Options_All,
                Id = Guid.Empty
            });
            
            // Projects are looked up by name, so of two projects with the same name, or one named
            // like the "All" entry, only the first is listed.
            _projectMap = projects.GroupBy(x => x.Name).ToDictionary(x => x.Key, x => x.First().Id);
            ProjectNames = new ObservableCollection<string>(_projectMap.Keys);
            // Months are numbered by position plus one, so the culture's first month name maps to
            // 1.
            _monthNameMap = monthNames.Select((x, i) => new KeyValuePair<string, int>(x, i + 1)).ToDictionary(x => x.Key, x => x.Value);
            Months = new ObservableCollection<string>(monthNames.Take(12));
            Years = new ObservableCollection<int>(years);
            ReportTypes = new ObservableCollection<string>(_reportTypeMap.Keys); 
            // The month is matched by number rather than by name, so the culture's own name for
            // the current month is selected.
            SelectedMonth = _monthNameMap.First(x => x.Value == DateTime.Now.Month).Key;
            SelectedYear = Years.First(x => x == DateTime.Now.Year);
            SelectedReportType = ReportTypes[0];
        }
        
        public ObservableCollection<string> Months { get; }

        private string _selectedMonth;
        public string SelectedMonth
        {
            get => _selectedMonth;
            set
            {
                _selectedMonth = value;
                OnPropertyChanged(nameof(SelectedMonth));
            }
        }

        public ObservableCollection<int> Years { get; }

        private int _selectedYear;
        public int SelectedYear
        {
            get => _selectedYear;
            set
            {
                _selectedYear = value;
                OnPropertyChanged(nameof(SelectedYear));
            }
        }
        
        public ObservableCollection<string> ProjectNames { get; }
        public ObservableCollection<string> ReportTypes { get; }
        
        private string _selectedReportType;
        
        public string SelectedReportType
        {
            get => _selectedReportType;
            set
            {
                _selectedReportType = value;
                OnPropertyChanged(nameof(SelectedReportType));
            }
        }

        /// <summary>
        /// Unknown names give Guid.Empty, the same value as the "All" entry.
        /// </summary>
        public Guid GetProjectIdByName(string name)
        {
            return _projectMap.ContainsKey(name) ? _projectMap[name] : Guid.Empty;
        }

        public int GetSelectedYear()
        {
            return SelectedYear;
        }

        public int GetSelectedMonth()
        {
            // Throws if SelectedMonth is not one of the names listed by the constructor, since the
            // dictionary has no entry to return.
            return _monthNameMap[SelectedMonth];
        }

        public string GetSelectedReportType()
        {
            return _reportTypeMap[SelectedReportType];
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A caller that omits the name gets its own member name; the setters here pass it
        /// explicitly with nameof.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
