/*
 * Prepares a support request form. The constructor builds a block of machine and clock details and
 * appends it to a prefilled description. It also sets a versioned subject and a contact-support
 * URL with the subject and, when known, the user's email. ValidateInputs checks the subject and
 * only the user-written part of the description, setting error texts that ResetErrors clears. Each
 * property setter raises change notification so bound views update.
 */
using Ralleza.Windows.Core.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using DeploymentService = Ralleza.Windows.Core.Services.DeploymentService;

namespace Ralleza.Windows.ViewModels
{
    public class DiagnosticsWindowViewModel : BaseViewModel
    {
        /// <summary>
        /// Separator line, localized heading and system details joined by new lines. The same
        /// string is placed in the description and later stripped from it for validation, so it
        /// must not change after construction.
        /// </summary>
        readonly string _diagnostics_System_information;

        private string _subject;
        public string Subject {
            get {
                return _subject;
            }
            set {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }

        private string _subjectError;
        public string SubjectError {
            get {
                return _subjectError;
            }
            set {
                _subjectError = value;
                OnPropertyChanged("SubjectError");
            }
        }

        private string _description;
        public string Description {
            get {
                return _description;
            }
            set {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        private string _descriptionError;
        public string DescriptionError {
            get {
                return _descriptionError;
            }
            set {
                _descriptionError = value;
                OnPropertyChanged("DescriptionError");
            }
        }

        private bool _buttonEnabled;
        public bool ButtonEnabled {
            get {
                return _buttonEnabled;
            }
            set {
                _buttonEnabled = value;
                OnPropertyChanged("ButtonEnabled");
            }
        }

        public DiagnosticsWindowViewModel()
        {
            _diagnostics_System_information =
                string.Join(Environment.NewLine, "-----------------------------------------------------------------", Resourses.locales.Locale.Diagnostics_System_information, GetSysInfoAsString());
            // The base address is read from the WebsiteBaseUrl app setting and placed before the
            // language segment without any separator handling.
            var websiteUrl = System.Configuration.ConfigurationManager.AppSettings["WebsiteBaseUrl"];

            // When no settings are stored, email falls back to empty and language to "en".
            var userEmail = SettingsService.Get()?.UserEmail ?? "";
            var language = SettingsService.Get()?.Language ?? "en";
            var version = DeploymentService.GetPublishedVersion().ToString();

            ButtonEnabled = true;
            // The visible subject uses localized text. The support URL below carries a fixed
            // English subject.
            Subject = Resourses.locales.Locale.Diagnostics_I_have_a_question_about_the_Garroza_desktop_app + $" [Windows] [{version}]";
            // Starts with two empty lines so the user types above the system details.
            Description = string.Join(Environment.NewLine, "", "", _diagnostics_System_information);

            var query = new Dictionary<string, string>
            {
                { "subject", WebUtility.UrlEncode($"I have a question about the Garroza desktop app [Windows] [{version}]")}
            };

            // The email parameter is added only when an email is known.
            if (!string.IsNullOrEmpty(userEmail))
            {
                query.Add("email", WebUtility.UrlEncode(userEmail));
            }

            // Yields base/language/home/support?subject=... with the already URL-encoded values
            // joined by "&". For example, language "en" gives
            // .../en/home/support?subject=...&email=...
            var url = $"{websiteUrl}/{language}/home/support?{string.Join("&", query.Select(x => x.Key + "=" + x.Value))}";
            ContactSupportUri = new Uri(url);
        }

        /// <summary>
        /// Sets error texts but never clears them, so call ResetErrors first. Otherwise an error
        /// from an earlier run keeps the result false.
        /// </summary>
        public bool ValidateInputs()
        {
            if (string.IsNullOrWhiteSpace(Subject))
            {
                SubjectError = Resourses.locales.Locale.Diagnostics_Subject_is_required;
            }

            // A subject longer than 120 characters replaces any required-field error. For example,
            // 130 characters gives the message filled with 120 and 130.
            if (Subject?.Length > 120)
            {
                SubjectError = string.Format(Resourses.locales.Locale.Diagnostics_Subject_max_length_120_characters_Entered, 120, Subject.Length);
            }

            if (string.IsNullOrWhiteSpace(Description))
            {
                DescriptionError = Resourses.locales.Locale.Diagnostics_Description_is_required;
            }
            else
            {
                // Only text the user added counts. The system block is removed and whitespace
                // trimmed, so typing "Hello" gives 5, which is below 10 and gives the
                // minimum-length error with 10 and 5.
                var descriptionLength = Description.Replace(_diagnostics_System_information, "").Trim().Length;
                if (descriptionLength < 10)
                {
                    DescriptionError = string.Format(Resourses.locales.Locale.Diagnostics_Description_min_length, 10, descriptionLength);
                }
                else if (descriptionLength > 1000 - _diagnostics_System_information.Length)
                {
                    // The allowed length is 1000 minus the system block's length. For example, a
                    // 400-character block leaves 600 characters for the user.
                    DescriptionError = string.Format(Resourses.locales.Locale.Diagnostics_Description_max_length_is_Entered, 1000 - _diagnostics_System_information.Length, descriptionLength);
                }
            }

            // Valid only when neither error text is set.
            return string.IsNullOrEmpty(SubjectError) && string.IsNullOrEmpty(DescriptionError);
        }

        /// <summary>
        /// Sets empty strings rather than null. ValidateInputs treats both the same.
        /// </summary>
        public void ResetErrors()
        {
            SubjectError = "";
            DescriptionError = "";
        }

        /// <summary>
        /// Writes one "name: value" line for each entry. Dates and other values use their default
        /// ToString, so their format follows the current culture.
        /// </summary>
        private static string GetSysInfoAsString()
        {
            var dict = new Dictionary<string, object> {
                { "Computer name", SystemInformation.ComputerName},
                { "User name", SystemInformation.UserName},
                { "Screen count", Screen.AllScreens.Length},
                { "Monitors same format", SystemInformation.MonitorsSameDisplayFormat},
                { "Application time UTC", App.Clock.UtcNow},
                { "Application time Local", App.Clock.Now},
                { "Computer Time Local", DateTime.Now},
                { "Computer Time Zone", TimeZoneInfo.Local.Id}};

            var sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kvp in dict)
            {
                sb.AppendLine($"{kvp.Key}: {kvp.Value}");
            }
            return sb.ToString();
        }

        private Uri _contactSupportUri;

        /// <summary>
        /// Set once by the constructor. The setter raises change notification for bindings.
        /// </summary>
        public Uri ContactSupportUri {
            get { return _contactSupportUri; }
            set {
                _contactSupportUri = value;
                OnPropertyChanged("ContactSupportUri");
            } 
        }
    }
}
