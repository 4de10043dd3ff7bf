using System;
using System.Collections.Generic;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// One saved chunk of a tracked period. Id is the period's id (RallezaBackGround's
    /// CurrentPeriodId), shared by all its chunks; ChunkId tells the chunks apart, so a chunk sent
    /// twice is stored once. Duration is in seconds; IsIdle marks idle time that was kept.
    /// </summary>
    public class PeriodV2
    {
        public Guid Id { get; set; }

        public Guid ChunkId { get; set; } = Guid.NewGuid();

        public Guid ProjectId { get; set; }

        public PeriodV2Note Note { get; set; }

        public DateTime DateStart { get; set; }

        public DateTime DateEnd { get; set; }

        public DateTime DateSave { get; set; }

        public string SessionId { get; set; }

        public double Duration { get; set; }

        public bool IsIdle { get; set; }

        public List<Activity> Activitys { get; set; } = new List<Activity>();

        public List<AppTime> AppTime { get; set; } = new List<AppTime>();

        public List<UrlInfo> Urls { get; set; } = new List<UrlInfo>();

        public List<string> Screenshots { get; set; } = new List<string>();

        public bool? VpnEnabled { get; set; }
    }
}
