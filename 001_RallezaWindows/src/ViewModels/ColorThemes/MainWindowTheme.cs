/*
 * Aggregates the main window palette. It has its own brushes for the background, border, secondary
 * text, separators and an overlay, plus one nested theme object for each child control. The nested
 * themes start null, so each must be assigned before its members are read.
 */
using System.Windows.Media;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    public class MainWindowTheme
    {
        public SolidColorBrush BackgroundColor { get; set; }

        public SolidColorBrush BorderColor { get; set; }

        public SolidColorBrush TextSecondary { get; set; }
        public SolidColorBrush Separator { get; set; }

        /// <summary>
        /// The overlay background and border are separate from the window's own background and
        /// border brushes.
        /// </summary>
        public SolidColorBrush BackgroundOverlayColor { get; set; }
        public SolidColorBrush BackgroundOverlayBorder { get; set; }

        /// <summary>
        /// Child themes are assigned as whole objects; replacing one swaps every color it holds,
        /// but raises no change notification.
        /// </summary>
        public MainWindowButtonsTheme MainButtons { get; set; }
        public MainWindowRefreshButtonTheme RefreshButton { get; set; }
        public MainWindowProjectSelectTheme ProjectSelect { get; set; }
        public MainWindowAddTaskControlTheme AddTaskControl { get; set; }
        public MainWindowTaskListControlTheme TaskListControl { get; set; }
        public MainWindowContextMenuTheme ContextMenuTheme { get; set; }
        public NoteDetailsTheme NoteDetailsTheme { get; set; }
    }
}
