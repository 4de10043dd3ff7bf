using System;
using System.Media;
using System.Windows;
using System.Windows.Interop;
using Ralleza.Windows.Core.Services;
using Serilog;

namespace Ralleza.Windows.Core
{
    /// <summary>
    /// Window chores on top of WinApiService, and the screenshot sound.
    /// </summary>
    public static class RallezaHelper
    {
        private static readonly Lazy<SoundPlayer> ScreenshotSound = new Lazy<SoundPlayer>(() =>
        {
            var player = new SoundPlayer(Properties.Resources.screenshot);
            player.Load();
            return player;
        });

        /// <summary>
        /// Flashes the window's taskbar button until the user brings it to the front.
        /// </summary>
        public static void FlashWindow(Window window)
        {
            try
            {
                WinApiService.FlashWindow(new WindowInteropHelper(window).Handle);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to flash window");
            }
        }

        /// <summary>
        /// Moves the window with the mouse as if its caption were dragged; returns when the mouse
        /// button is released, so the caller can read the new position.
        /// </summary>
        public static void DragMove(IntPtr hWnd)
        {
            WinApiService.ReleaseCapture();
            WinApiService.SendMessage(hWnd, WinApiService.WM_NCLBUTTONDOWN, (IntPtr)WinApiService.HT_CAPTION, IntPtr.Zero);
        }

        /// <summary>
        /// Plays the shutter sound of a screenshot without waiting for it. The player is kept, as
        /// it owns the sound's bytes while they play.
        /// </summary>
        public static void PlaySound()
        {
            try
            {
                ScreenshotSound.Value.Play();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to play the screenshot sound");
            }
        }
    }
}
