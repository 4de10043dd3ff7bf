/*
 * Web event for manually added time on a project, holding Seconds and a Date.
 */
using System;

namespace Ralleza.Data.Events.Web
{
    public sealed class ManualTimeAdded : IRallezaEvent, IEventWithProject
    {
        public Guid ProjectId { get; set; }
        /// <summary>
        /// A double, so it can hold fractional seconds.
        /// </summary>
        public double Seconds { get; set; }
        public DateTime Date { get; set; }

        public ManualTimeAdded()
        {
        }
    }
}
