using System;
using System.Runtime.CompilerServices;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The members of IoService that read App.
    /// </summary>
    /// <remarks>Not inlined, so that where App can't load (the tests under Mono) only these calls fail.</remarks>
    public static partial class IoService
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static partial void ReadLastCheckFreeSpace(ref DateTime? lastCheck)
        {
            lastCheck = App.LastCheckFreeSpace;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static partial void WriteLastCheckFreeSpace(DateTime lastCheck)
        {
            App.LastCheckFreeSpace = lastCheck;
        }
    }
}
