/*
 * Event record for tracking stop, exposing ProjectId and NoteExternalId through IEventWithProject
 * and IEventWithNote.
 */
using System;

namespace Ralleza.Data.Events.Desktop
{
    public sealed class TrackingStopped : IRallezaEvent, IEventWithProject, IEventWithNote
    {
        public Guid ProjectId { get; set; }
        public Guid NoteExternalId { get; set; }

        public TrackingStopped()
        {
        }
    }
}
