namespace Ralleza.Windows.Enums
{
    /// <summary>
    /// Tray icon states: Online while tracking, Default otherwise.
    /// </summary>
    public enum NotifyIconType
    {
        Default,
        Online
    }
}
