/*
 * Checks the localized resources for each language the settings offer. Switching Locale.Culture
 * must move sample texts away from English. That language's own resource set must hold every
 * English key with the same format placeholders. Placeholders reduces a text to its sorted {n...}
 * items, so translations that reorder them still compare equal. The finally block sets
 * Locale.Culture back to null, which returns later lookups to the thread's UI culture.
 */
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Text.RegularExpressions;
using Ralleza.Windows.Resourses.locales;
using Xunit;

namespace Garroza.Tests
{
    public class LocaleTests
    {
        [Fact]
        public void Each_language_of_the_settings_reads_its_translated_texts_from_a_satellite_holding_every_key()
        {
            // The codes SettingsViewModel saves, which SettingsService.UpdateLocale sets as Locale.Culture.
            var languages = new[] { "ru", "it", "de", "fr", "es", "zh-CN", "ja", "ko", "hi", "pt" };
            // The invariant set holds the neutral English texts. It is read with tryParents false,
            // so no fallback is involved.
            var english = Locale.ResourceManager.GetResourceSet(CultureInfo.InvariantCulture, true, false)
                .Cast<DictionaryEntry>().ToDictionary(x => (string)x.Key, x => (string)x.Value);
            try
            {
                foreach (var language in languages)
                {
                    Locale.Culture = new CultureInfo(language);
                    // Three sample keys must differ from their English text, which shows a
                    // translation is being read.
                    Assert.NotEqual(english["Main_Start"], Locale.Main_Start);
                    Assert.NotEqual(english["Login_Login_or_password_is_empty"], Locale.Login_Login_or_password_is_empty);
                    Assert.NotEqual(english["DownTime_Youve_been_idle_for"], Locale.DownTime_Youve_been_idle_for);
                    Assert.Equal(Placeholders(english["DownTime_Youve_been_idle_for"]), Placeholders(Locale.DownTime_Youve_been_idle_for));

                    // The satellite itself (zh-CN finds it through its parent zh), without the English fallback.
                    var culture = Locale.Culture;
                    ResourceSet satellite;
                    // With tryParents false, a culture without its own satellite gives null. The
                    // loop moves to the parent but stops before the invariant culture, so the
                    // English set is never taken and a missing satellite stays null.
                    while ((satellite = Locale.ResourceManager.GetResourceSet(culture, true, false)) == null && !culture.Parent.Equals(CultureInfo.InvariantCulture))
                    {
                        culture = culture.Parent;
                    }

                    Assert.NotNull(satellite);
                    var translated = satellite.Cast<DictionaryEntry>().ToDictionary(x => (string)x.Key, x => (string)x.Value);
                    // Every English key must exist in the satellite; extra keys are allowed.
                    Assert.Empty(english.Keys.Except(translated.Keys));
                    // Each failure is listed as "language: key" for a text whose placeholders
                    // differ.
                    Assert.Empty(english.Where(x => Placeholders(x.Value) != Placeholders(translated[x.Key])).Select(x => language + ": " + x.Key));
                }
            }
            finally
            {
                Locale.Culture = null;
            }
        }

        private static string Placeholders(string text)
        {
            // Matches forms such as {0} and {1:N0}. Sorting removes the effect of order, so "{1}
            // of {0}" and "{0} of {1}" both give "{0},{1}".
            return string.Join(",", Regex.Matches(text, @"\{\d+[^}]*\}").Cast<Match>().Select(x => x.Value).OrderBy(x => x));
        }
    }
}
