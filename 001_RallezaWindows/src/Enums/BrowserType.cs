namespace Ralleza.Windows.Enums
{
    /// <summary>
    /// Browser that owns a window, for reading its address; Unknown for any other process.
    /// </summary>
    public enum BrowserType
    {
        Unknown,
        Chrome,
        Edge,
        Firefox,
        Opera,
        Yandex
    }
}
