using System;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The members of IoService that read App; this file joins the build together with App.
    /// </summary>
    public static partial class IoService
    {
        static partial void ReadLastCheckFreeSpace(ref DateTime? lastCheck)
        {
            lastCheck = App.LastCheckFreeSpace;
        }

        static partial void WriteLastCheckFreeSpace(DateTime lastCheck)
        {
            App.LastCheckFreeSpace = lastCheck;
        }
    }
}
