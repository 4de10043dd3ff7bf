using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.Resourses.locales;

namespace Ralleza.Windows.ViewModels
{
    /// <summary>
    /// Lists the company settings that changed at the last sync (SettingsComparer.LastChanges,
    /// with the new values), worded and ordered as on the company settings screen.
    /// </summary>
    public class SettingsUpdateWindowViewModel : BaseSettingsListingViewModel
    {
        public Dictionary<string, string> Settings
        {
            get;
        }

        /// <param name="lastChanges">Setting name to new value; null (already reset) lists nothing.</param>
        public SettingsUpdateWindowViewModel(Dictionary<string, object> lastChanges)
        {
            // Null values are skipped as on the company settings screen; the formatter can't word them.
            var changes = (lastChanges ?? new Dictionary<string, object>())
                .Where(x => x.Value != null)
                .ToDictionary(x => x.Key, x => x.Value);

            // Alphabetical, notification settings last, as in CompanySettingsViewModel.
            var formattedSettings = CreateFormattedListForSettings(changes)
                .OrderBy(x => x.Key)
                .OrderBy(x => x.Key == Locale.ScreenshotNotify || x.Key == Locale.Settings_PlaySound);
            Settings = formattedSettings.ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
