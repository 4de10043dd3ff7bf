using System;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// A task. InternalId is the client's id used everywhere; Id is the server's and stays 0
    /// until the task is uploaded. Duration is in seconds.
    /// </summary>
    public class NoteClientModel
    {
        public long Id { get; set; }

        public Guid InternalId { get; set; }

        public Guid ProjectId { get; set; }

        public string Message { get; set; }

        public string Description { get; set; }

        public double Duration { get; set; }

        public DateTime DateTime { get; set; }

        public bool? IsDefault { get; set; }

        public NoteType Type { get; set; }

        public string Source { get; set; }

        public string ExternalUrl { get; set; }

        public string IconUrl { get; set; }

        public string FaviconPath { get; set; }
    }
}
