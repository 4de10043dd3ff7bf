/*
 * Holds the title, message and button captions for a yes/no dialog.
 */
namespace Ralleza.Windows.ViewModels
{
    public class CustomDialogViewModel
    {
        public string Title
        {
            get; set;
        }

        public string Message
        {
            get; set;
        }

        public string YesButtonText
        {
            get; set;
        }

        public string NoButtonText
        {
            get; set;
        }

        /// <summary>
        /// Stores the four strings as given. None are checked for null or empty, and all can be
        /// changed later through the setters.
        /// </summary>
        public CustomDialogViewModel(string title, string message, string yesText, string noText)
        {
            Title = title;
            Message = message;
            YesButtonText = yesText;
            NoButtonText = noText;
        }
    }
}
