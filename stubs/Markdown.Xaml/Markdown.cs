// Stand-in for the Markdown.Xaml package (not served here). Only what the program calls:
// Markdown.Transform, handed on to Markdig.Wpf.
using System.Windows.Documents;

namespace Markdown.Xaml
{
    /// <summary>
    /// Turns markdown text into a WPF FlowDocument.
    /// </summary>
    public class Markdown
    {
        /// <summary>
        /// Markdig.Wpf's default pipeline; the paragraphs, emphasis, lists and links of a task
        /// description come out as FlowDocument blocks and inlines.
        /// </summary>
        public FlowDocument Transform(string text)
        {
            return global::Markdig.Wpf.Markdown.ToFlowDocument(text ?? string.Empty);
        }
    }
}
