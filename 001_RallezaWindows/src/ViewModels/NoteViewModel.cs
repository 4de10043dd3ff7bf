/*
 * A bindable note row. Seven properties raise PropertyChanged on every assignment, even when the
 * value has not changed. These are MessageHighLighted, DurationView, BackgroundColor, IsVisable,
 * IsDeletable, State and FaviconPath. The remaining properties are plain auto-properties, so
 * changing them after a binding has read them does not refresh the view.
 */
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Properties;
using Ralleza.Windows.Resourses.locales;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralleza.Windows.ViewModels
{
    public class NoteViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the seven notifying properties.
        /// </summary>
        private string _MessageHighLighted;
        private string _durationView;
        private string _backgroundColor;
        private bool _IsVisable;
        private bool _isDeletable;
        private string _state;
        private string _faviconPath;

        /// <summary>
        /// Id is a long and is separate from the Guid InternalId below.
        /// </summary>
        public long Id { get; set; }

        /// <summary>
        /// Message and IsHighLighted raise no notification. Only MessageHighLighted updates a bound
        /// view when it changes.
        /// </summary>
        public string Message { get; set; }
        public string MessageHighLighted
        {
            get
            {
                return _MessageHighLighted;
            }
            set
            {
                // Notifies even when the same string is assigned again.
                _MessageHighLighted = value;
                OnPropertyChanged(nameof(MessageHighLighted));
            }
        }

        public bool IsHighLighted { get; set; }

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
        public string BackgroundColor
        {
            get
            {
                return _backgroundColor;
            }
            set
            {
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public bool IsVisable
        {
            get { return _IsVisable; }
            set
            {
                _IsVisable = value;
                OnPropertyChanged(nameof(IsVisable));
            }
        }
        public bool IsDeletable
        {
            get
            {
                return _isDeletable;
            }
            set
            {
                _isDeletable = value;
                OnPropertyChanged(nameof(IsDeletable));
            }
        }

        public System.Guid InternalId { get; set; }

        public string State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        public string FaviconPath
        {
            get { return _faviconPath; }
            set
            {
                _faviconPath = value; OnPropertyChanged(nameof(FaviconPath));
            }
        }

        /// <summary>
        /// Type is fully qualified to ApiModels.NoteType.
        /// </summary>
        public ApiModels.NoteType Type { get; set; }

        /// <summary>
        /// DurationWithOutCurrentPeriod, DateLastActive and IsDefault do not notify either.
        /// </summary>
        public double DurationWithOutCurrentPeriod { get; set; }
        public DateTime DateLastActive { get; set; }
        public bool IsDefault { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each setter passes nameof explicitly, so the CallerMemberName default is not relied on
        /// here. The null-conditional call skips raising when there are no subscribers.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
