/*
 * One day row in the weekly summary. Only IsCurrentDay raises PropertyChanged. Date, DateStr and
 * DurationStr are set once by the object initializer in WeeklyTimeViewModel.Load.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Ralleza.Windows.ViewModels
{
    public class WeeklyTimeItemViewModel: INotifyPropertyChanged
    {
        public DateTime Date { get; set; }
        public string DateStr { get; set; }

        public string DurationStr { get; set; }

        private bool _isCurrentDay = false;
        public bool IsCurrentDay
        {
            get
            {
                return _isCurrentDay;
            }
            set
            {
                _isCurrentDay = value;
                OnPropertyChanged(nameof(IsCurrentDay));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so outside code may raise a notification for any property name.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
