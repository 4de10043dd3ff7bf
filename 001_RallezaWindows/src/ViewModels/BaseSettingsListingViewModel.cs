/*
 * Turns a dictionary of setting names and raw values into pairs of a localized label and a
 * localized display text. CreateFormattedListForSettings switches on each key, casts the boxed
 * value to the type that setting carries and passes it to one of four private formatters: on/off
 * flags, idle-time permission, screenshot count and blur-rule lists. Keys that match no case
 * produce no pair. The method is a lazy iterator, so the casts and formatting run only when the
 * caller enumerates the result.
 */
using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.ApiModels;
using Ralleza.Windows.Enums;
using Ralleza.Windows.Models;
using Ralleza.Windows.Resourses.locales;

namespace Ralleza.Windows.ViewModels
{
    public class BaseSettingsListingViewModel
    {
        /// <summary>
        /// Keys are compared with nameof of SettingsInfoModel properties, so callers must key the
        /// dictionary by exact property name. Pairs come out in the dictionary's enumeration order.
        /// A value whose runtime type does not fit its case's cast throws InvalidCastException
        /// during enumeration, not at the call. Unboxing null to bool throws
        /// NullReferenceException.
        /// </summary>
        protected IEnumerable<KeyValuePair<string, string>> CreateFormattedListForSettings(
            Dictionary<string, object> changedSettings)
        {
            foreach (var kvp in changedSettings)
            { 
                switch (kvp.Key)
                {
                    // Cast to int? rather than int so that a null count reaches
                    // ScreenshotCountToStr and is shown as no screenshots.
                    case nameof(SettingsInfoModel.ScreenshotCount):
                        yield return new KeyValuePair<string, string>(Locale.ScreenshotCount,
                            ScreenshotCountToStr((int?)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.ActivityLevelTracking):
                        yield return new KeyValuePair<string, string>(Locale.ActivityLevelTracking,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.AppTracking):
                        yield return new KeyValuePair<string, string>(Locale.ApplicationTracking,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.UrlTracking):
                        yield return new KeyValuePair<string, string>(Locale.UrlTracking,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.AllowOfflineTime):
                        yield return new KeyValuePair<string, string>(Locale.AllowOfflineTime,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.ScreenshotNotify):
                        yield return new KeyValuePair<string, string>(Locale.ScreenshotNotify,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.PlaySound):
                        yield return new KeyValuePair<string, string>(Locale.Settings_PlaySound,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    // The boxed value must be an IdleTimePermitionType, because unboxing to an
                    // enum needs that enum or its underlying type.
                    case nameof(SettingsInfoModel.IdleTimePermition):
                        yield return new KeyValuePair<string, string>(Locale.IdleTimePermission,
                            IdleTimePermissionToStr((IdleTimePermitionType)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.AllowRemoveTime):
                        yield return new KeyValuePair<string, string>(Locale.AllowRemoveTime,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.ForceDesktopAppAutostart):
                        yield return new KeyValuePair<string, string>(Locale.ForceDesktopAppAutostart,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.CanAddTasks):
                        yield return new KeyValuePair<string, string>(Locale.AddingTasks,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.CanRemoveTasks):
                        yield return new KeyValuePair<string, string>(Locale.RemovingTasks,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.TrackDesktopEvents):
                        yield return new KeyValuePair<string, string>(Locale.EventTracking,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.AllowChangeNotificationSettingsInDesktop):
                        yield return new KeyValuePair<string, string>(Locale.Changing_screenshot_notification_settings,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.AutoBlurScreenshots):
                        yield return new KeyValuePair<string, string>(Locale.Auto_blur_screenshots,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    // The application and domain blur lists share one formatter and differ only in
                    // their label.
                    case nameof(SettingsInfoModel.ApplicationBlurList):
                        yield return new KeyValuePair<string, string>(Locale.Application_screenshot_blurring,
                            ScreenshotBlurRuleListToStr((IReadOnlyCollection<ApiScreenshotBlurRule>)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.DomainBlurList):
                        yield return new KeyValuePair<string, string>(Locale.Website_screenshot_blurring,
                            ScreenshotBlurRuleListToStr((IReadOnlyCollection<ApiScreenshotBlurRule>)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.MeetingTracking):
                        yield return new KeyValuePair<string, string>(Locale.Meeting_tracking,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.TrackMeetingIdleTime):
                        yield return new KeyValuePair<string, string>(Locale.Track_idle_time_during_meeting,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                    case nameof(SettingsInfoModel.UsbDriveTracking):
                        yield return new KeyValuePair<string, string>(Locale.Usb_drive_tracking,
                            BoolToSettingsStr((bool)kvp.Value));
                        break;
                }
            }
        }

        /// <summary>
        /// Maps true to the localized Allowed text and false to the localized Disabled text, the
        /// same words the idle-permission formatter uses for Allowed.
        /// </summary>
        private string BoolToSettingsStr(bool option)
        {
            return option ? Locale.Allowed : Locale.Disabled;
        }

        /// <summary>
        /// Allowed returns early with the plain Allowed text. Every other value is turned into a
        /// minute count and inserted into the auto-delete format string.
        /// </summary>
        private string IdleTimePermissionToStr(IdleTimePermitionType permission)
        {
            if (permission == IdleTimePermitionType.Allowed)
            {
                return Locale.Allowed;
            }

            // Starts at 0, so an enum value the switch does not list is formatted as zero minutes
            // instead of failing.
            var minutes = 0;
            // Case order does not matter. For example, After15minutes sets minutes to 15, and the
            // format string is filled with 15.
            switch (permission)
            {
                case IdleTimePermitionType.After5minutes:
                    minutes = 5;
                    break;
                case IdleTimePermitionType.After10minutes:
                    minutes = 10;
                    break;
                case IdleTimePermitionType.After15minutes:
                    minutes = 15;
                    break;
                case IdleTimePermitionType.After20minutes:
                    minutes = 20;
                    break;
                case IdleTimePermitionType.After30minutes:
                    minutes = 30;
                    break;
                case IdleTimePermitionType.After40minutes:
                    minutes = 40;
                    break;
                case IdleTimePermitionType.After50minutes:
                    minutes = 50;
                    break;
                case IdleTimePermitionType.After60minutes:
                    minutes = 60;
                    break;
                case IdleTimePermitionType.After3minutes:
                    minutes = 3;
                    break;
            }

            return string.Format(Locale.AutomaticallyDeleteAfterNMinutes, minutes);
        }

        /// <summary>
        /// Null and 0 both give the no-screenshots text. Any other value, for example 6, gives "6
        /// (" plus the localized per-hour text plus ")". Negative values are not treated specially.
        /// </summary>
        private string ScreenshotCountToStr(int? scrCount)
        {
            return scrCount == null || scrCount == 0 ? Locale.NoScreenshots : $"{scrCount} ({Locale.PerHour})";
        }

        /// <summary>
        /// A null list gives an empty string. Otherwise the Rule of each entry is joined in
        /// collection order with ", ", so rules "a" and "b" give "a, b".
        /// </summary>
        private string ScreenshotBlurRuleListToStr(IReadOnlyCollection<ApiScreenshotBlurRule> list)
        {
            return list == null ? string.Empty : string.Join(", ", list.Select(x => x.Rule).ToArray());
        }
    }
}
