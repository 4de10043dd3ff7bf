using System.Runtime.InteropServices;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// A window's rectangle in screen pixels, laid out as user32's RECT.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct WindowRect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
