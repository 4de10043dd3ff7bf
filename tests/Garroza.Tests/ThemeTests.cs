using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;
using Ralleza.Windows.ViewModels;
using Ralleza.Windows.ViewModels.ColorThemes;
using Xunit;

namespace Garroza.Tests
{
    public class ThemeTests
    {
        /// <summary>
        /// ThemeFactoryJSON reads each ApplicationTheme property by name, and Json.NET fills each
        /// block through its constructor (or, without one, its settable properties). The blocks
        /// hold WPF brushes, which Mono can't load, so the shapes are read from Garroza.dll's
        /// metadata instead of through reflection.
        /// </summary>
        [Theory]
        [InlineData("light")]
        [InlineData("dark")]
        public void Theme_file_has_every_colour_ApplicationTheme_takes(string themeName)
        {
            var assembly = typeof(ThemeFactoryJSON).Assembly;
            JObject json;
            using (var stream = assembly.GetManifestResourceStream(ApplicationViewModel.GetThemeResourcePath(themeName)))
            using (var reader = new StreamReader(stream))
            {
                json = JObject.Parse(reader.ReadToEnd());
            }

            using (var pe = new PEReader(File.OpenRead(assembly.Location)))
            {
                var shapes = new ThemeShapes(pe.GetMetadataReader());
                var missing = new List<string>();
                shapes.Check(json, shapes.Properties(typeof(ApplicationTheme).FullName), themeName, missing);
                Assert.Empty(missing);
                Assert.Equal(26, json.Count);
            }
        }

        /// <summary>
        /// Every window binds its background and text colour to the theme, and every theme path
        /// the XAML binds to names properties of the theme classes that both theme files fill.
        /// </summary>
        [Fact]
        public void Windows_bind_to_theme_colours_both_theme_files_fill()
        {
            var src = Path.Combine(TestsFolder(), "..", "..", "001_RallezaWindows", "src");
            var xamls = Directory.GetFiles(src, "*.xaml", SearchOption.AllDirectories)
                .Where(f => !f.Replace('\\', '/').Contains("/src/Garroza/")).ToList();
            var missing = new List<string>();
            foreach (var root in xamls.Select(f => XDocument.Load(f).Root).Where(r => r.Name.LocalName == "Window"))
            {
                foreach (var name in new[] { "Background", "Foreground" })
                    if (((string)root.Attribute(name))?.Contains("ApplicationViewModel.Theme.") != true)
                        missing.Add(root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")).Value + "." + name);
            }

            var assembly = typeof(ThemeFactoryJSON).Assembly;
            var themes = new[] { "light", "dark" }.Select(n => JObject.Parse(new StreamReader(
                assembly.GetManifestResourceStream(ApplicationViewModel.GetThemeResourcePath(n))).ReadToEnd())).ToList();
            using (var pe = new PEReader(File.OpenRead(assembly.Location)))
            {
                var shapes = new ThemeShapes(pe.GetMetadataReader());
                var paths = xamls.SelectMany(f => Regex.Matches(File.ReadAllText(f), @"ApplicationViewModel\.Theme\.([\w.]+)").Cast<Match>())
                    .Select(m => m.Groups[1].Value).Distinct().ToList();
                Assert.NotEmpty(paths);
                foreach (var path in paths)
                {
                    var type = typeof(ApplicationTheme).FullName;
                    var values = themes.Cast<JToken>().ToList();
                    foreach (var segment in path.Split('.'))
                    {
                        type = shapes.Properties(type).FirstOrDefault(p => p.Key == segment).Value;
                        values = values.Select(v => (v as JObject)?.GetValue(segment, StringComparison.OrdinalIgnoreCase)).ToList();
                    }

                    if (type != "System.Windows.Media.SolidColorBrush" || values.Any(v => v?.Type != JTokenType.String))
                        missing.Add(path);
                }
            }

            Assert.Empty(missing);
        }

        private static string TestsFolder([CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>
        /// Member names and type names of the theme classes, from metadata.
        /// </summary>
        private class ThemeShapes : ISignatureTypeProvider<string, object>
        {
            private static readonly Regex Colour = new Regex("^#[0-9A-Fa-f]{8}$");
            private readonly MetadataReader _md;
            private readonly Dictionary<string, TypeDefinition> _types = new Dictionary<string, TypeDefinition>();

            public ThemeShapes(MetadataReader md)
            {
                _md = md;
                foreach (var handle in md.TypeDefinitions)
                {
                    var type = md.GetTypeDefinition(handle);
                    _types[md.GetString(type.Namespace) + "." + md.GetString(type.Name)] = type;
                }
            }

            public List<KeyValuePair<string, string>> Properties(string typeName)
            {
                var type = _types[typeName];
                return type.GetProperties().Select(h => _md.GetPropertyDefinition(h))
                    .Select(p => new KeyValuePair<string, string>(_md.GetString(p.Name), p.DecodeSignature(this, null).ReturnType))
                    .ToList();
            }

            /// <summary>
            /// The block's constructor parameters, or its properties when it has no constructor
            /// with parameters.
            /// </summary>
            private List<KeyValuePair<string, string>> Members(string typeName)
            {
                var type = _types[typeName];
                var ctors = type.GetMethods().Select(h => _md.GetMethodDefinition(h))
                    .Where(m => _md.GetString(m.Name) == ".ctor" && m.GetParameters().Count > 0).ToList();
                if (ctors.Count == 0)
                {
                    return Properties(typeName);
                }

                var ctor = ctors[0];

                var types = ctor.DecodeSignature(this, null).ParameterTypes;
                return ctor.GetParameters().Select(h => _md.GetParameter(h))
                    .Select(p => new KeyValuePair<string, string>(_md.GetString(p.Name), types[p.SequenceNumber - 1]))
                    .ToList();
            }

            public void Check(JObject json, List<KeyValuePair<string, string>> members, string path, List<string> missing)
            {
                foreach (var member in members)
                {
                    var value = json.Properties().FirstOrDefault(x => string.Equals(x.Name, member.Key, StringComparison.OrdinalIgnoreCase))?.Value;
                    var memberPath = path + "." + member.Key;
                    if (_types.ContainsKey(member.Value))
                    {
                        if (value is JObject obj)
                            Check(obj, Members(member.Value), memberPath, missing);
                        else
                            missing.Add(memberPath);
                    }
                    else if (member.Value == "System.Windows.Media.SolidColorBrush" || member.Value == "System.Windows.Media.Color")
                    {
                        if (value?.Type != JTokenType.String || !Colour.IsMatch((string)value))
                            missing.Add(memberPath);
                    }
                    else
                    {
                        missing.Add(memberPath + " of unexpected type " + member.Value);
                    }
                }
            }

            public string GetTypeFromDefinition(MetadataReader reader, TypeDefinitionHandle handle, byte rawTypeKind)
            {
                var type = reader.GetTypeDefinition(handle);
                return reader.GetString(type.Namespace) + "." + reader.GetString(type.Name);
            }

            public string GetTypeFromReference(MetadataReader reader, TypeReferenceHandle handle, byte rawTypeKind)
            {
                var type = reader.GetTypeReference(handle);
                return reader.GetString(type.Namespace) + "." + reader.GetString(type.Name);
            }

            public string GetPrimitiveType(PrimitiveTypeCode typeCode) => typeCode.ToString();
            public string GetTypeFromSpecification(MetadataReader reader, object context, TypeSpecificationHandle handle, byte rawTypeKind) => "?";
            public string GetSZArrayType(string elementType) => elementType + "[]";
            public string GetArrayType(string elementType, ArrayShape shape) => elementType + "[,]";
            public string GetByReferenceType(string elementType) => elementType + "&";
            public string GetPointerType(string elementType) => elementType + "*";
            public string GetPinnedType(string elementType) => elementType;
            public string GetGenericInstantiation(string genericType, ImmutableArray<string> typeArguments) => genericType;
            public string GetGenericTypeParameter(object context, int index) => "!" + index;
            public string GetGenericMethodParameter(object context, int index) => "!!" + index;
            public string GetFunctionPointerType(MethodSignature<string> signature) => "method";
            public string GetModifiedType(string modifier, string unmodifiedType, bool isRequired) => unmodifiedType;
        }
    }
}
