/*
 * Holds the details shown for a note: the title with its first letter in upper case, the
 * description, the source and the external link. A flag is set when the note has neither a
 * description nor a link.
 */
using System.Linq;

namespace Ralleza.Windows.ViewModels
{
    public class NoteDetailsViewModel
    {
        public bool IsEmptyDetails { get; }
        public string Title { get; }
        public string Description { get; }
        public string Source { get; }
        public string ExternalUrl { get; }

        public NoteDetailsViewModel(string title, string desc, string src, string eUrl)
        {
            Title = ToUpperFirst(title);
            Description = desc;
            Source = src;
            ExternalUrl = eUrl;
            IsEmptyDetails = string.IsNullOrEmpty(desc) && string.IsNullOrEmpty(eUrl);
        }

        /// <summary>
        /// Null or empty text gives an empty string. Otherwise only the first character is
        /// upper-cased using the current culture, so "report" becomes "Report".
        /// </summary>
        private string ToUpperFirst(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }
            return string.Join("",
                text.Substring(0, 1).ToUpper().Concat(text.Substring(1, text.Length - 1)));
        }
    }
}
