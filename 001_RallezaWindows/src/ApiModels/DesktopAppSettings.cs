/*
 * Maps the settings for screenshot notices, sound and language to camel-case JSON names through
 * Newtonsoft attributes.
 */
using Newtonsoft.Json;

namespace Ralleza.Windows.ApiModels
{
    public class DesktopAppSettings
    {
        [JsonProperty("screenshotNotify")]
        public bool ScreenshotNotify { get; set; }

        [JsonProperty("playSound")]
        public bool PlaySound { get; set; }

        [JsonProperty("language")]
        public string Language { get; set; }
    }
}
