/*
 * A bindable project row holding its notes. Only DurationView raises PropertyChanged. Name,
 * durations, Billable and the Notes reference change silently.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralleza.Windows.ViewModels
{
    public class ProjectViewModel : INotifyPropertyChanged
    {
        public ProjectViewModel()
        {
            // Notes starts as an empty collection, so it is not null after construction. Assigning
            // a new collection through the public setter raises no notification.
            Notes = new ObservableCollection<NoteViewModel>();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }

        private string _durationView;
        /// <summary>
        /// Raises PropertyChanged on every assignment, including a repeat of the same value.
        /// </summary>
        public string DurationView
        {
            get
            {
                return _durationView;
            }
            set
            {
                _durationView = value;
                OnPropertyChanged(nameof(DurationView));
            }
        }

        public double DurationWithOutCurrentPeriod { get; set; }

        public bool Billable { get; set; }

        public ObservableCollection<NoteViewModel> Notes { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
