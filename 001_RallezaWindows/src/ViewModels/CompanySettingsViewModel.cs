/*
 * Builds the company settings list shown to the user. It reads the stored SettingsInfoModel once,
 * collects the values of its public properties that are non-null and not empty blur lists, and
 * formats them through the base class. It then sorts them into a read-only label-to-text
 * dictionary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Models;

namespace Ralleza.Windows.ViewModels
{
    public class CompanySettingsViewModel : BaseSettingsListingViewModel
    {
        public Dictionary<string, string> Settings
        {
            get;
        }

        public CompanySettingsViewModel()
        {
            // The settings are read once, in the constructor. Later changes to the stored settings
            // are not reflected in Settings.
            SettingsInfoModel settings = Core.Services.SettingsService.Get();

            // Reflection takes every public property. Properties without a matching case in
            // CreateFormattedListForSettings are dropped there.
            var props = settings.GetType().GetProperties().Where(x => ShouldDisplaySetting(x, settings));
            var settingValues = props.ToDictionary(
                x => x.Name,
                x => x.GetValue(settings));
           
            // Order alphabetically by key, notification settings last
            var formattedSettings = CreateFormattedListForSettings(settingValues);
            // Enumerable.OrderBy is a stable sort, so the second sort keeps this alphabetical
            // order within each group.
            formattedSettings = formattedSettings.OrderBy(x => x.Key);
            // Sorts on a bool, where false comes before true, so only the screenshot-notify and
            // play-sound labels move to the end.
            formattedSettings = formattedSettings.OrderBy(x => x.Key == Resourses.locales.Locale.ScreenshotNotify || x.Key == Resourses.locales.Locale.Settings_PlaySound);
            // ToDictionary throws if two settings format to the same localized label.
            Settings = formattedSettings.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <summary>
        /// Checks whether the setting should be considered for display.
        /// </summary>
        private bool ShouldDisplaySetting(PropertyInfo propertyInfo, SettingsInfoModel settings)
        {
            object value = propertyInfo.GetValue(settings);
            if (value == null)
            {
                return false;
            }

            // Null values were rejected above, so this only hides blur-rule lists that exist but
            // contain no rules.
            if (value is IReadOnlyCollection<ApiScreenshotBlurRule> blurRules && blurRules.Count <= 0)
            {
                return false;
            }

            return true;
        }
    }
}
