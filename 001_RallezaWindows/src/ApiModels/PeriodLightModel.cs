using System;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// A period's total on one day: NoteId is the task's InternalId as a string, Duration in
    /// seconds.
    /// </summary>
    public class PeriodLightModel
    {
        public Guid Id { get; set; }

        public Guid ProjectId { get; set; }

        public string NoteId { get; set; }

        public double Duration { get; set; }
    }
}
