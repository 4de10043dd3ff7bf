/*
 * Handles hover and click behaviour for one notification row. Hovering the row switches its
 * background between two theme colours. Hovering the buttons grid opens a translucent popup whose
 * buttons zoom in one after another. Leaving both the grid and the popup zooms the buttons out and
 * closes the popup once the animation ends. The popup's MouseLeave handler is attached when the
 * popup opens and detached on each hide path, so opening and hiding must stay paired.
 */
namespace Ralleza.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Threading.Tasks;
    using System.Collections.Generic;
    using System.Diagnostics;
    using Ralleza.Windows.ApiModels;
    using Ralleza.Windows.Core.Mvvm;
    using Ralleza.Windows.ViewModels;

    public partial class NotificationControl : UserControl
    {
        /// <summary>
        /// Length of both zoom animations in milliseconds; HidePopup waits this long so the
        /// zoom-out can finish before the popup closes.
        /// </summary>
        private const int AnimationDurationMS = 300;

        public NotificationControl()
        {
            InitializeComponent();

            MouseEnter += (_, __) => SetActiveBackgroundColor();
            MouseLeave += (_, __) => SetDefaultBackgroundColor();

            ButtonsGrid.MouseEnter += ShowPopupWithButtonsIfNeeded;
            ButtonsGrid.MouseLeave += CheckIfShouldHidePopupAndHide;
            // Entering the popup re-applies the highlight, because moving into the popup can raise
            // the row's MouseLeave and reset the colour.
            ButtonsPopup.MouseEnter += (_, __) => SetActiveBackgroundColor();
        }

        private void SetActiveBackgroundColor()
        {
            // The theme is read on every call, so a theme change shows up on the next hover
            // without any extra wiring.
            var currentTheme = ViewModelLocator.Instance.ApplicationViewModel.Theme;
            BorderBackground.Background = currentTheme.ListboxTheme.SelectedItemBackgroundColor;
        }

        private void SetDefaultBackgroundColor()
        {
            var currentTheme = ViewModelLocator.Instance.ApplicationViewModel.Theme;
            BorderBackground.Background = currentTheme.WindowTheme.BackgroundColor;
        }

        /// <summary>
        /// A click on a notification with a link opens the link in the browser; the row's buttons
        /// handle their own clicks.
        /// </summary>
        private void BorderBackground_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var url = (DataContext as RallezaRegularNotificationApiModel)?.ActionUrlOrDefault;
            // A click that a button inside the row already marked handled is ignored, and so is a
            // notification with no link.
            if (e.Handled || string.IsNullOrEmpty(url))
            {
                return;
            }

            try
            {
                Process.Start(new ProcessStartInfo(url));
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // A failure to launch is logged rather than thrown, so a bad link cannot bring
                // down the UI event handler.
                Serilog.Log.Error(ex, "Failed to open the notification link {Url}", url);
            }
        }

        private void ShowPopupWithButtonsIfNeeded(object sender, MouseEventArgs e)
        {
            // Without this guard, re-entering the grid while the popup is open would restart the
            // animations and attach HidePopupImmediately a second time.
            if (ButtonsPopup.IsOpen)
            {
                return;
            }

            var currentTheme = ViewModelLocator.Instance.ApplicationViewModel.Theme;
            var color = currentTheme.PopupTheme.BackgroundColor.Color;
            // Keeps the theme's RGB but sets alpha to 240 of 255, so theme colour (30,30,30)
            // becomes ARGB (240,30,30,30), nearly opaque.
            var themedColor = System.Windows.Media.Color.FromArgb(240, color.R, color.G, color.B);
            BorderButtonsPopup.Background = new System.Windows.Media.SolidColorBrush(themedColor);

            ButtonsPopup.IsOpen = true;
            ShowButtonsAnimated();

            // Added each time the popup opens and removed when it hides.
            ButtonsPopup.MouseLeave += HidePopupImmediately;
        }

        private void CheckIfShouldHidePopupAndHide(object sender, MouseEventArgs e)
        {
            // The 400 ms wait gives the pointer time to cross from the grid into the popup. The
            // continuation runs on the UI context because it reads and changes WPF elements.
            Task.Run(async () => await Task.Delay(400))
                .ContinueWith(_ =>
                {
                    if (ButtonsPopup.IsMouseOver)
                    {
                        return;
                    }

                    if (ButtonsGrid.IsMouseOver)
                    {
                        return;
                    }

                    if (!ButtonsPopup.IsOpen)
                    {
                        return;
                    }

                    // Hiding happens only if the pointer is over neither the grid nor the popup
                    // and the popup is still open.
                    HideButtonsAnimated();
                    HidePopup();
                    SetDefaultBackgroundColor();
                    ButtonsPopup.MouseLeave -= HidePopupImmediately;
                },
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void HidePopupImmediately(object sender, MouseEventArgs e)
        {
            // Same checks as the delayed path but with no wait, since the pointer has already left
            // the popup itself.
            if (ButtonsPopup.IsMouseOver)
            {
                return;
            }

            if (ButtonsGrid.IsMouseOver)
            {
                return;
            }

            if (!ButtonsPopup.IsOpen)
            {
                return;
            }

            SetDefaultBackgroundColor();
            HideButtonsAnimated();
            HidePopup();
            ButtonsPopup.MouseLeave -= HidePopupImmediately;
        }

        private void ShowButtonsAnimated()
        {
            var buttonsToShow = new List<Button>();
            if (BtnMarkAsRead.Visibility == Visibility.Visible)
            {
                buttonsToShow.Add(BtnMarkAsRead);
            }

            if (BtnMarkAsUnread.Visibility == Visibility.Visible)
            {
                buttonsToShow.Add(BtnMarkAsUnread);
            }

            // Unsubscribe is always animated; the read and unread buttons are animated only when
            // they are visible.
            buttonsToShow.Add(BtnUnsubscribe);

            for (int it = 0; it < buttonsToShow.Count; it++)
            {
                // Staggers the buttons by position: with three buttons, the delays are 0, 90 and
                // 180 ms.
                var delay = 90 * it;
                var animation = new RallezaAnimation(buttonsToShow[it]);
                animation
                    .ZoomInBouncedCentered(
                        TimeSpan.FromMilliseconds(AnimationDurationMS),
                        TimeSpan.FromMilliseconds(delay))
                    .Start();
            }
        }

        private void HideButtonsAnimated()
        {
            var buttonsToHide = new List<Button>();
            if (BtnMarkAsRead.Visibility == Visibility.Visible)
            {
                buttonsToHide.Add(BtnMarkAsRead);
            }

            if (BtnMarkAsUnread.Visibility == Visibility.Visible)
            {
                buttonsToHide.Add(BtnMarkAsUnread);
            }

            buttonsToHide.Add(BtnUnsubscribe);

            // The same set of buttons zooms out all at once, with no stagger.
            for (int i = 0; i < buttonsToHide.Count; i++)
            {
                var animation = new RallezaAnimation(buttonsToHide[i]);
                animation
                    .ZoomOutLinearCentered(TimeSpan.FromMilliseconds(AnimationDurationMS))
                    .Start();
            }
        }

        private void HidePopup()
        {
            // Closes the popup on the UI thread after the zoom-out duration has passed.
            Task.Run(async () => await Task.Delay(AnimationDurationMS))
                .ContinueWith(_ => ButtonsPopup.IsOpen = false,
                    TaskScheduler.FromCurrentSynchronizationContext());
        }

    }
}
