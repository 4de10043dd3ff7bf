/*
 * Holds a list of project items and a total duration. The list-taking constructor builds it by
 * copying each source project into a new ProjectDailyItem. Every copied project ends up with at
 * least one note: a project whose notes are null or empty gets a single placeholder note marked as
 * default. Copied notes take their ProjectId from the owning project rather than from the note.
 * Their null Description, Source and ExternalUrl become empty strings, and FaviconPath is always
 * cleared.
 */
using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.ApiModels;

namespace Ralleza.Windows.Models
{
    public class ProjectsInfoModel
    {
        public ProjectsInfoModel() { }

        public ProjectsInfoModel(List<ProjectDailyItem> projects)
        {
            // The project and note objects are new instances, so later edits to this model leave
            // the source list untouched. A null projects argument throws from Select.
            Projects = projects.Select(x => new ProjectDailyItem()
            {
                Name = x.Name,
                Desc = x.Desc,
                Status = x.Status,
                Duration = x.Duration,
                DurationWeekly = x.DurationWeekly,
                Notes = x.Notes == null || !x.Notes.Any()
                        ? new List<NoteClientModel>
                        {
                            new NoteClientModel
                            {
                                // The placeholder has Id 0 and a fresh Guid as InternalId, so each
                                // call creates a distinct placeholder. Its timestamp comes from
                                // App.Clock.UtcNow, and its type is NoteType.New.
                                Message = string.Empty,
                                Duration = 0,
                                InternalId = System.Guid.NewGuid(),
                                ProjectId = x.Id,
                                Id = 0,
                                IsDefault = true,
                                DateTime = App.Clock.UtcNow,
                                Type = NoteType.New,
                                Description = "",
                                Source = "",
                                ExternalUrl = "",
                                FaviconPath = "",
                                IconUrl =null,
                            }
                        }
                        : x.Notes.Select(z => new NoteClientModel()
                        {
                            Message = z.Message,
                            Duration = z.Duration,
                            InternalId = z.InternalId,
                            ProjectId = x.Id,
                            Id = z.Id,
                            DateTime = z.DateTime,
                            IsDefault = z.IsDefault,
                            Type = z.Type,
                            Description = z.Description ?? "",
                            Source = z.Source ?? "",
                            ExternalUrl = z.ExternalUrl ?? "",
                            FaviconPath = "",
                            IconUrl = z.IconUrl,
                        }).ToList(),
                Id = x.Id,
                Billable = x.Billable,
            }).ToList();

            // Duration starts at zero and is not summed from the copied projects.
            Duration = 0;
        }

        public List<ProjectDailyItem> Projects { get; set; }

        public long Duration { get; set; }
    }
}
