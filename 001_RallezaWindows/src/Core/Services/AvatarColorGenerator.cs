using System.Windows.Media;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The background colour of a name avatar.
    /// </summary>
    public static class AvatarColorGenerator
    {
        private static readonly Color[] Palette =
        {
            Color.FromRgb(0x4E, 0x79, 0xA7),
            Color.FromRgb(0xF2, 0x8E, 0x2B),
            Color.FromRgb(0xE1, 0x57, 0x59),
            Color.FromRgb(0x76, 0xB7, 0xB2),
            Color.FromRgb(0x59, 0xA1, 0x4F),
            Color.FromRgb(0xB0, 0x7A, 0xA1),
            Color.FromRgb(0x9C, 0x75, 0x5F),
            Color.FromRgb(0x6B, 0x5B, 0x95)
        };

        /// <summary>
        /// The same name always gets the same colour, on every machine and run (string.GetHashCode
        /// isn't stable across runtimes, so the hash is computed here). A null or empty name gets
        /// the first colour.
        /// </summary>
        public static Color Generate(string userName)
        {
            unchecked
            {
                uint hash = 17;
                foreach (var c in userName ?? string.Empty)
                {
                    hash = hash * 31 + c;
                }

                return string.IsNullOrEmpty(userName) ? Palette[0] : Palette[hash % Palette.Length];
            }
        }
    }
}
