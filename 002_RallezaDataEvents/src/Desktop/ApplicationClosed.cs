/*
 * Event record marking application closure, carrying only a Version string.
 */
using System;

namespace Ralleza.Data.Events.Desktop
{
    public sealed class ApplicationClosed : IRallezaEvent
    {
        public string Version { get; set; }

        public ApplicationClosed()
        {
        }
    }
}
