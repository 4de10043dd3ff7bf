/*
 * Loads a theme from an embedded resource in a given assembly. It reads the resource stream as
 * text and hands it to ThemeFactoryJSON, which does the parsing.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ralleza.Windows.ViewModels.ColorThemes
{
    class ResourceBasedThemeFactory : IThemeFactory
    {
        private readonly Assembly _assembly;
        private readonly string _resourcePath;

        public ResourceBasedThemeFactory(Assembly assembly, string resourcePath)
        {
            _assembly = assembly;
            _resourcePath = resourcePath;
        }

        public ApplicationTheme Create()
        {
            // The check is case-sensitive, so a path ending in ".JSON" is rejected.
            if (!_resourcePath.EndsWith(".json"))
            {
                throw new NotImplementedException(_resourcePath + " not supported");
            }

            // For a name the assembly does not contain, GetManifestResourceStream returns null,
            // and the StreamReader constructor then throws ArgumentNullException.
            using (Stream stream = _assembly.GetManifestResourceStream(_resourcePath))
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    var json = reader.ReadToEnd();

                    var factory = new ThemeFactoryJSON(json);

                    return factory.Create();
                }
            }
        }
    }
}
