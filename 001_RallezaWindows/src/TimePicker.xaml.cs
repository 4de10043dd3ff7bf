/*
 * Shows and edits a time of day held in the TimeOfDay dependency property, either as 24-hour HH:mm
 * or as 12-hour hh:mm with an AM/PM period. Button handlers call step methods that move the hour,
 * minute or period and wrap within one day. The text boxes parse typed values when they lose
 * focus. Every path writes TimeOfDay, and its change callback redraws the inputs and the popup
 * text through SetInputsText, so the display follows the stored value and not the other way round.
 * Seconds are never shown, and the paths that rebuild the time from hours and minutes drop them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Ralleza.Windows
{
    public partial class TimePicker : UserControl
    {

        /// <summary>
        /// False by default, so a new picker uses the 12-hour layout; changing it only redraws the
        /// text and leaves the stored time as it is.
        /// </summary>
        public static readonly DependencyProperty Use24HoursFormatProperty =
            DependencyProperty.Register(nameof(Use24HoursFormat),
                typeof(bool),
                typeof(TimePicker),
                new FrameworkPropertyMetadata(false, OnUse24HoursFormatChanged));

        /// <summary>
        /// Defaults to eight hours, which shows as 08:00 AM in the default 12-hour layout.
        /// </summary>
        public static readonly DependencyProperty TimeOfDayProperty =
            DependencyProperty.Register(nameof(TimeOfDay),
                typeof(TimeSpan),
                typeof(TimePicker),
                new FrameworkPropertyMetadata(TimeSpan.FromHours(8), OnTimeOfDayChanged));

        /// <summary>
        /// The minute step used by MinuteNext and MinutePrev, 1 by default; the typed minute box
        /// does not use it.
        /// </summary>
        public static readonly DependencyProperty MinuteIncrementProperty =
            DependencyProperty.Register(nameof(MinuteIncrement),
                typeof(int),
                typeof(TimePicker),
                new FrameworkPropertyMetadata(1, OnMinuteIncrementChanged));

        public bool Use24HoursFormat
        {
            get => (bool)GetValue(Use24HoursFormatProperty);
            set => SetValue(Use24HoursFormatProperty, value);
        }

        public TimeSpan TimeOfDay
        {
            get => (TimeSpan)GetValue(TimeOfDayProperty);
            set => SetValue(TimeOfDayProperty, value);
        }

        public int MinuteIncrement
        {
            get => (int)GetValue(MinuteIncrementProperty);
            set => SetValue(MinuteIncrementProperty, value);
        }

        /// <summary>
        /// Each button handler forwards to one step method; the step writes TimeOfDay and the
        /// change callback redraws the inputs.
        /// </summary>
        private void NextHour_Click(object sender, RoutedEventArgs e)
        {
            this.HourNext();
        }

        private void NextMinute_Click(object sender, RoutedEventArgs e)
        {
            this.MinuteNext();
        }

        private void NextPeriod_Click(object sender, RoutedEventArgs e)
        {
            this.PeriodNext();
        }

        private void PrevHour_Click(object sender, RoutedEventArgs e)
        {
            this.HourPrev();
        }

        private void PrevMinute_Click(object sender, RoutedEventArgs e)
        {
            this.MinutePrev();
        }

        private void PrevPeriod_Click(object sender, RoutedEventArgs e)
        {
            this.PeriodPrev();
        }

        private static void OnUse24HoursFormatChanged(DependencyObject src, DependencyPropertyChangedEventArgs e)
        {
            (src as TimePicker).SetInputsText();
        }

        /// <summary>
        /// WPF raises this only when the value actually changes, so paths that may leave the time
        /// equal call SetInputsText themselves.
        /// </summary>
        private static void OnTimeOfDayChanged(DependencyObject src, DependencyPropertyChangedEventArgs e)
        {
            (src as TimePicker).TimeOfDay = (TimeSpan)e.NewValue;

            (src as TimePicker).SetInputsText();
        }

        private static void OnMinuteIncrementChanged(DependencyObject src, DependencyPropertyChangedEventArgs e)
        {
            (src as TimePicker).MinuteIncrement = (int)e.NewValue;
        }

        /// <summary>
        /// The default TimeOfDay raises no change callback, so the boxes are filled here, once
        /// InitializeComponent has created the named controls.
        /// </summary>
        public TimePicker()
        {
            InitializeComponent();

            SetInputsText();
        }

        /// <summary>
        /// In 12-hour mode, hours above 12 drop by 12 and both 0 and 12 show as 12, with the period
        /// taken from the hour: 00:05 shows 12:05 AM, 12:30 shows 12:30 PM, 15:07 shows 03:07 PM
        /// and 09:00 shows 09:00 AM. PeriodInput is written only in this branch.
        /// </summary>
        private void SetInputsText()
        {
            if (Use24HoursFormat)
            {
                HourInput.Text = this.TimeOfDay.Hours.ToString().PadLeft(2, '0');
                MinuteInput.Text = this.TimeOfDay.Minutes.ToString().PadLeft(2, '0');
                PopupMenuPickerText.Text = HourInput.Text + ':' + MinuteInput.Text;
            }
            else
            {
                int curHour = (this.TimeOfDay.Hours <= 12 ? this.TimeOfDay.Hours : this.TimeOfDay.Hours - 12);

                HourInput.Text = curHour switch
                {
                    12 => "12",
                    0 => "12",
                    _ => curHour.ToString().PadLeft(2, '0')
                };

                MinuteInput.Text = this.TimeOfDay.Minutes.ToString().PadLeft(2, '0');

                PeriodInput.Text = curHour switch
                {
                    12 => "PM",
                    0 => "AM",
                    _ => this.TimeOfDay.Hours <= 12 ? "AM" : "PM"
                };

                PopupMenuPickerText.Text = HourInput.Text + ':' + MinuteInput.Text + ' ' + PeriodInput.Text;
            }
        }

        private void HourNext()
        {
            // increment hour by one; handle day rollover
            var nextTimeSpan = this.TimeOfDay.Add(TimeSpan.FromHours(1));
            // Reaching 24:00 wraps to hour 0 and keeps only the minutes. For example, 23:30
            // becomes 00:30.
            if (nextTimeSpan.TotalDays >= 1)
            {
                this.TimeOfDay = TimeSpan.FromMinutes(this.TimeOfDay.Minutes);
                return;
            }
            this.TimeOfDay = this.TimeOfDay.Add(TimeSpan.FromHours(1));
        }

        private void HourPrev()
        {

            // decrement hour by one; handle day rollover
            var nextTimeSpan = this.TimeOfDay;
            // Hour 0 wraps to 23 and keeps its minutes, so 00:45 becomes 23:45.
            if (nextTimeSpan.Hours < 1)
            {
                nextTimeSpan = TimeSpan.FromHours(23);
                this.TimeOfDay = nextTimeSpan.Add(TimeSpan.FromMinutes(this.TimeOfDay.Minutes));
                return;
            }
            this.TimeOfDay = this.TimeOfDay.Add(TimeSpan.FromHours(-1));
        }

        /// <summary>
        /// Rolls past midnight by taking one day off the sum: with a 15-minute step, 23:50 becomes
        /// 24:05 and then 00:05.
        /// </summary>
        private void MinuteNext()
        {
            var minuteIncrementTimeSpan = TimeSpan.FromMinutes(this.MinuteIncrement);
            var nextTimeSpan = this.TimeOfDay;
            nextTimeSpan = nextTimeSpan.Add(minuteIncrementTimeSpan);

            // handle day rollover
            if (nextTimeSpan.TotalDays >= 1)
            {
                nextTimeSpan = this.TimeOfDay;
                nextTimeSpan = nextTimeSpan.Add(minuteIncrementTimeSpan);
                this.TimeOfDay = nextTimeSpan.Add(TimeSpan.FromDays(-1));
                return;
            }

            this.TimeOfDay = this.TimeOfDay.Add(minuteIncrementTimeSpan);
        }

        /// <summary>
        /// Works like MinuteNext in reverse: a negative result is lifted by one day first, so 00:10
        /// with a 15-minute step becomes 24:10 minus 15, which is 23:55.
        /// </summary>
        private void MinutePrev()
        {
            var minuteDecrementTimeSpan = TimeSpan.FromMinutes(-this.MinuteIncrement);
            var nextTimeSpan = this.TimeOfDay;
            nextTimeSpan = nextTimeSpan.Add(minuteDecrementTimeSpan);
            // handle day rollover
            if (nextTimeSpan.TotalDays < 0)
            {
                nextTimeSpan = this.TimeOfDay;
                nextTimeSpan = nextTimeSpan.Add(TimeSpan.FromDays(1));
                this.TimeOfDay = nextTimeSpan.Add(minuteDecrementTimeSpan);
                return;
            }
            this.TimeOfDay = this.TimeOfDay.Add(minuteDecrementTimeSpan);
        }

        /// <summary>
        /// Hours 12 to 23 move back 12 and keep their minutes, so 21:15 becomes 09:15; earlier
        /// hours move forward 12.
        /// </summary>
        private void PeriodNext()
        {
            if (this.TimeOfDay.Hours >= 12)
            {
                var nextTimeSpan = TimeSpan.FromHours(this.TimeOfDay.Hours - 12);
                this.TimeOfDay = nextTimeSpan.Add(TimeSpan.FromMinutes(this.TimeOfDay.Minutes));
                return;
            }
            this.TimeOfDay = this.TimeOfDay.Add(TimeSpan.FromHours(12));
        }

        private void PeriodPrev()
        {
            // Hours 0 to 11 move forward 12 and keep their minutes, so 09:15 becomes 21:15. Later
            // hours move back 12.
            if (this.TimeOfDay.Hours < 12)
            {
                var nextTimeSpan = TimeSpan.FromHours(12 + this.TimeOfDay.Hours);
                this.TimeOfDay = nextTimeSpan.Add(TimeSpan.FromMinutes(this.TimeOfDay.Minutes));
                return;
            }
            this.TimeOfDay = this.TimeOfDay.Add(TimeSpan.FromHours(-12));
        }

        /// <summary>
        /// Text that is not an integer or is out of range only restores the display. The 24-hour
        /// range is 0 to 23 and the 12-hour range is 1 to 12, and the current minutes are kept.
        /// SetInputsText also runs after a valid entry because typing the same hour, such as 9 for
        /// 09, changes no value and raises no callback.
        /// </summary>
        private void HourInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(((TextBox)sender).Text, out int inputHour))
            {
                this.SetInputsText();
                return;
            }

            if (this.Use24HoursFormat)
            {
                if (inputHour < 0 || inputHour >= 24)
                {
                    this.SetInputsText();
                    return;
                }

                var inputHourTimeSpan = TimeSpan.FromHours(inputHour);
                this.TimeOfDay = inputHourTimeSpan.Add(TimeSpan.FromMinutes(this.TimeOfDay.Minutes));
                this.SetInputsText();
                return;
            }

            if (inputHour <= 0 || inputHour > 12)
            {
                this.SetInputsText();
                return;
            }

            // The period comes from the text currently shown and must exactly match "PM". For
            // example, 3 with "PM" becomes 15, 12 with "PM" noon and 12 with "AM" midnight.
            int inputHourFixed = inputHour % 12 + (this.PeriodInput?.Text == "PM" ? 12 : 0);
            var inputFixedHourTimeSpan = TimeSpan.FromHours(inputHourFixed);
            this.TimeOfDay = inputFixedHourTimeSpan.Add(TimeSpan.FromMinutes(this.TimeOfDay.Minutes));
            this.SetInputsText();
        }

        /// <summary>
        /// A typed 60 is taken as minute 0 of the same hour and is not carried to the next hour;
        /// any other value outside 0 to 59 only restores the display.
        /// </summary>
        private void MinuteInput_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(((TextBox)sender).Text, out int inputMinute))
            {
                this.SetInputsText();
                return;
            }

            if (inputMinute == 60)
            {
                inputMinute = 0;
            }

            if (inputMinute < 0 || inputMinute > 59)
            {
                this.SetInputsText();
                return;
            }

            var inputHourTimeSpan = TimeSpan.FromHours(this.TimeOfDay.Hours);
            this.TimeOfDay = inputHourTimeSpan.Add(TimeSpan.FromMinutes(inputMinute));
            this.SetInputsText();
        }

        /// <summary>
        /// Only am or pm is accepted, in any letter case; surrounding spaces make the match fail
        /// and the display is restored. When the typed period already matches the time, no branch
        /// runs and TimeOfDay stays as it was.
        /// </summary>
        private void PeriodInput_LostFocus(object sender, RoutedEventArgs e)
        {
            string inputPeriod = ((TextBox)sender).Text;
            if (string.IsNullOrEmpty(inputPeriod))
            {
                this.SetInputsText();
                return;
            }

            var hasAm = string.Equals(inputPeriod, "am", StringComparison.OrdinalIgnoreCase);
            var hasPm = string.Equals(inputPeriod, "pm", StringComparison.OrdinalIgnoreCase);
            if (!hasAm && !hasPm)
            {
                this.SetInputsText();
                return;
            }

            // Noon and later switch to AM; midnight and the morning switch to PM below.
            if (hasAm && this.TimeOfDay.Hours >= 12)
            {
                this.PeriodPrev();
                this.SetInputsText();
                return;
            }

            if (hasPm && this.TimeOfDay.Hours < 12)
            {
                this.PeriodNext();
                this.SetInputsText();
                return;
            }
        }
    }
}
