/*
 * Event record for tracking start, exposing ProjectId and NoteExternalId through IEventWithProject
 * and IEventWithNote.
 */
using System;

namespace Ralleza.Data.Events.Desktop
{
    public sealed class TrackingStarted : IRallezaEvent, IEventWithProject, IEventWithNote
    {
        public Guid ProjectId { get; set; }
        public Guid NoteExternalId { get; set; }

        public TrackingStarted()
        {
        }
    }
}
