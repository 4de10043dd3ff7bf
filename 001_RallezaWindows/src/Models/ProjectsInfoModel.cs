using System.Collections.Generic;
using System.Linq;
using Ralleza.Windows.ApiModels;

namespace Ralleza.Windows.Models
{
    public partial class ProjectsInfoModel
    {
        public ProjectsInfoModel() { }

        public List<ProjectDailyItem> Projects { get; set; }

        public long Duration { get; set; }
    }
}
