/*
 * Records a dated event by its type name and a JSON string body.
 */
using System;

namespace Ralleza.Windows.ApiModels
{
    public class DesktopEventApiModel
    {
        public DateTime Date { get; set; }

        public string Type { get; set; }

        public string Json { get; set; }
    }
}
