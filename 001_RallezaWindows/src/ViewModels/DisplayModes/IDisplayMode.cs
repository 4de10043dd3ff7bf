namespace Ralleza.Windows.ViewModels.DisplayModes
{
    /// <summary>
    /// How the main window is shown in one mode (full or minimized widget); MainWindow applies it
    /// in SetWindowProperties.
    /// </summary>
    public interface IDisplayMode
    {
        int Width { get; }
        bool TopMost { get; }
        bool DisplayInTaskbar { get; }
        double Opacity { get; }
        double Left { get; }
        double Top { get; }
    }
}
