using System;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// Input samples of one minute: Data holds one '1' (input seen) or '0' per sample.
    /// </summary>
    public class Activity
    {
        public DateTime Date { get; set; }

        public string Data { get; set; }
    }
}
