/*
 * Event record for an added task, carrying Message text and, through IEventWithProject, a project
 * Guid.
 */
using System;

namespace Ralleza.Data.Events.Desktop
{
    public sealed class TaskAdded : IRallezaEvent, IEventWithProject
    {
        public Guid ProjectId { get; set; }
        public string Message { get; set; }

        public TaskAdded()
        {
        }
    }
}
