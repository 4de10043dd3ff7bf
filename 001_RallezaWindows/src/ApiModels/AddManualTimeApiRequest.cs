/*
 * Carries the fields of a request to add manually entered time to a project, with the date and
 * times held as strings.
 */
using System;

namespace Ralleza.Windows.ApiModels
{
    public class AddManualTimeApiRequest
    {
        public string Date { get; set; }

        public string StartTime { get; set; }

        public string EndTime { get; set; }

        public Guid ProjectId { get; set; }

        public long NoteId { get; set; }

        public string ApplicationLanguage { get; set; }
    }
}
