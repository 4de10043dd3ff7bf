namespace Ralleza.Windows.ViewModels.ColorThemes
{
    /// <summary>
    /// Builds an application theme from some source (an embedded resource, a JSON text).
    /// </summary>
    internal interface IThemeFactory
    {
        ApplicationTheme Create();
    }
}
