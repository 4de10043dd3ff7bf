using System;
using System.Collections.Generic;
using Ralleza.Windows.ApiModels;

namespace Ralleza.Windows.Models
{
    /// <summary>
    /// A project with its tasks. Duration is today's seconds, DurationWeekly the week's; Status
    /// "Deleted" marks a removed project.
    /// </summary>
    public class ProjectDailyItem
    {
        public Guid Id { get; set; }

        public string Name { get; set; }

        public string Desc { get; set; }

        public string Status { get; set; }

        public double Duration { get; set; }

        public double DurationWeekly { get; set; }

        public bool Billable { get; set; }

        public List<NoteClientModel> Notes { get; set; } = new List<NoteClientModel>();
    }
}
