/*
 * Contract for events that carry a project Guid through a settable property.
 */
using System;

namespace Ralleza.Data.Events
{
    public interface IEventWithProject
    {
        Guid ProjectId { get; set; }
    }
}
