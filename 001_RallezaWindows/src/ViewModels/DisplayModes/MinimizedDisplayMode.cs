/*
 * Describes the compact window layout: 190 wide, kept above other windows and hidden from the
 * taskbar. It starts fully opaque.
 */
using System.Windows;

namespace Ralleza.Windows.ViewModels.DisplayModes
{
    public class MinimizedDisplayMode:IDisplayMode
    {
        public int Width { get; }
        public bool TopMost { get; }
        public bool DisplayInTaskbar { get; }
        /// <summary>
        /// The protected setter lets MinimizedDisplayModeWithOpacity replace the opacity after this
        /// constructor has set it to 1.
        /// </summary>
        public double Opacity
        {
            get;
            protected set;
        }
        public double Left { get; }
        public double Top { get; }

        public MinimizedDisplayMode(Point p)
        {
            Width = 190;
            TopMost = true;
            DisplayInTaskbar = false;
            Opacity = 1;
            Left = p.X;
            Top = p.Y;

        }
    }
}
