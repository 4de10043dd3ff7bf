/*
 * Adds an attached DocumentText string property for WPF RichTextBox controls. Each change of the
 * bound value rebuilds the control's whole FlowDocument in the change callback. Null or empty text
 * shows the localized no-description message as plain text, and any other text is rendered as
 * Markdown through Markdown.Xaml. The property binds two-way by default, and the static Get/Set
 * pair are the accessors XAML uses for attached properties.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Ralleza.Windows.Resourses.locales;
using Markdown.Xaml;
using Serilog;

namespace Ralleza.Windows.Core
{
    public class RichTextBoxHelper : DependencyObject
    {
        public static readonly DependencyProperty DocumentTextProperty =
            DependencyProperty.RegisterAttached("DocumentText",
                typeof(string),
                typeof(RichTextBoxHelper),
                new FrameworkPropertyMetadata
                {
                    BindsTwoWayByDefault = true,
                    PropertyChangedCallback = (obj, e) =>
                    {
                        // Any failure is logged and swallowed here, including the cast when the
                        // property is attached to something other than a RichTextBox, so no
                        // exception leaves the property-change notification.
                        try
                        {
                            var richTextBox = (RichTextBox)obj;

                            var inputText = GetDocumentText(richTextBox);

                            // No text to parse
                            if (string.IsNullOrEmpty(inputText))
                            {
                                // Loading the message through a TextRange in DataFormats.Text
                                // inserts it as plain text, so the resource string is never parsed
                                // as Markdown.
                                var document = new FlowDocument();
                                var textRange = new TextRange(document.ContentStart, document.ContentEnd);
                                textRange.Load(new MemoryStream(Encoding.UTF8.GetBytes(Locale.NoDescription)), DataFormats.Text);
                                richTextBox.Document = document;

                                richTextBox.Document.PagePadding = new Thickness(0);
                            }
                            else
                            {
                                // Each newline is doubled before the transform because Markdown
                                // joins single line breaks into one paragraph. For example, "a\nb"
                                // becomes "a\n\nb", which renders as two paragraphs.
                                var markdown = new Markdown.Xaml.Markdown();

                                // Assign the new document

                                richTextBox.Document = markdown.Transform(inputText.Replace("\n", "\n\n"));

                                // Zero padding and a small fixed line height keep the rendered
                                // Markdown compact; the empty-text branch sets only the padding.
                                richTextBox.Document.PagePadding = new Thickness(0);
                                richTextBox.Document.LineHeight = 4.0;

                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex, "Unhandled exception");
                        }
                    }
                });

        public static string GetDocumentText(DependencyObject obj)
        {
            return (string)obj.GetValue(DocumentTextProperty);
        }

        public static void SetDocumentText(DependencyObject obj, string value)
        {
            obj.SetValue(DocumentTextProperty, value);
        }
    }
}
