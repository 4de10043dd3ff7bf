using System;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// Seconds an application was in the foreground during the minute that starts at Date.
    /// </summary>
    public class AppTime
    {
        public string ApplicationName { get; set; }

        public DateTime Date { get; set; }

        public double Duration { get; set; }
    }
}
