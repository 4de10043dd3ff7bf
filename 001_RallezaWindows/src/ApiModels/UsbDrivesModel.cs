/*
 * Wraps a sequence of drive names, held as strings, under one property.
 */
using System.Collections.Generic;

namespace Ralleza.Windows.ApiModels
{
    public class UsbDrivesModel
    {
        public IEnumerable<string> Drives { get; set; }
    }
}
