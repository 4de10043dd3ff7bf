/*
 * Refers to a note by its internal identifier only.
 */
using System;

namespace Ralleza.Windows.ApiModels
{
    public class PeriodV2Note
    {
        public PeriodV2Note()
        {
        }

        /// <summary>
        /// Copies only InternalId from the note, and a null note throws.
        /// </summary>
        public PeriodV2Note(NoteClientModel note)
        {
            InternalId = note.InternalId;
        }

        public Guid InternalId { get; set; }
    }
}
