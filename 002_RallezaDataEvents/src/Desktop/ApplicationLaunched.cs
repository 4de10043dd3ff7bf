/*
 * Event record marking application launch, carrying only a Version string.
 */
using System;

namespace Ralleza.Data.Events.Desktop
{
    public sealed class ApplicationLaunched : IRallezaEvent
    {
        public string Version { get; set; }

        public ApplicationLaunched()
        {
        }
    }
}
