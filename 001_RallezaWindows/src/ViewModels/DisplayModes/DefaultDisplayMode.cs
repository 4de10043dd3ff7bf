/*
 * Describes the normal window layout: 337 wide, shown in the taskbar, not topmost, fully opaque,
 * positioned at the given point.
 */
using System.Windows;

namespace Ralleza.Windows.ViewModels.DisplayModes
{
    public class DefaultDisplayMode : IDisplayMode
    {
        public int Width { get; }
        public bool TopMost { get; }
        public bool DisplayInTaskbar { get; }
        public double Opacity { get; }
        public double Left { get; }
        public double Top { get; }

        public DefaultDisplayMode(Point p)
        {
            Width = 337;
            TopMost = false;
            DisplayInTaskbar = true;
            Opacity = 1;
            // The point's X and Y become the window's Left and Top.
            Left = p.X;
            Top = p.Y;
        }
    }
}
