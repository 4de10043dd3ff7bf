/*
 * Contract for events that carry a note's external Guid through a settable property.
 */
using System;

namespace Ralleza.Data.Events
{
    public interface IEventWithNote
    {
        Guid NoteExternalId { get; set; }
    }
}
