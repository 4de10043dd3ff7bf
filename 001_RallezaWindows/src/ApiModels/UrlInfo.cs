using System;
using Ralleza.Windows.Enums;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// Seconds a browser address was active during the minute that starts at Date.
    /// </summary>
    public class UrlInfo
    {
        public string FullUrl { get; set; }

        public string Title { get; set; }

        public BrowserType Browser { get; set; }

        public DateTime Date { get; set; }

        public long Duration { get; set; }
    }
}
