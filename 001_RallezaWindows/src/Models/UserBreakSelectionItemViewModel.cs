/*
 * Holds display data for one selectable break: its id and name, remaining duration and count,
 * whether it is paid, and whether it is available.
 */
namespace Ralleza.Windows.Models
{
    public class UserBreakSelectionItemViewModel
    {
        public string Id { get; set; }
        public string Name { get; set; }

        public string RemainingDuration { get; set; }
        public int RemainingCount { get; set; }
        public bool Payable { get; set; }

        public bool IsAvailable { get; set; }
        public string CountStr { get; set; }
    }
}
