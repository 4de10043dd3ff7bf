using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Resourses.locales;
using Ralleza.Windows.ViewModels;
using Xunit;

namespace Garroza.Tests
{
    public class ViewModelTests
    {
        public ViewModelTests()
        {
            Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en");
        }

        [Fact]
        public void SettingsUpdateWindow_lists_the_changed_settings_worded_and_ordered_as_the_company_settings_screen()
        {
            var lastChanges = new Dictionary<string, object>
            {
                ["ScreenshotNotify"] = true,
                ["DomainBlurList"] = new List<ApiScreenshotBlurRule> { new ApiScreenshotBlurRule { Rule = "example.com" }, new ApiScreenshotBlurRule { Rule = "example.org" } },
                ["AppTracking"] = false,
                ["IdleTimePermition"] = IdleTimePermitionType.After10minutes,
                ["ScreenshotCount"] = null,
            };

            var rows = new SettingsUpdateWindowViewModel(lastChanges).Settings.ToList();

            Assert.Equal(new[]
            {
                new KeyValuePair<string, string>("Application Tracking", "Disabled"),
                new KeyValuePair<string, string>(Locale.IdleTimePermission, "Automatically remove inactive time after 10 minutes"),
                new KeyValuePair<string, string>("Website screenshot blurring", "example.com, example.org"),
                new KeyValuePair<string, string>("Screenshot Notify", "Allowed"),
            }, rows);
            Assert.Empty(new SettingsUpdateWindowViewModel(null).Settings);
        }
    }
}
