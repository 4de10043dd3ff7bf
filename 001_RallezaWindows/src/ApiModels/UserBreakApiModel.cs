using System.Collections.Generic;

namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// A break the company allows the user, with what is left of it today. Durations in seconds.
    /// </summary>
    public class UserBreakApiModel
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Payable { get; set; }

        public bool IsAvailable { get; set; }

        public double UsedDuration { get; set; }

        public double RemainingDurationSeconds { get; set; }

        public int RemainingCount { get; set; }

        public int CountTotal { get; set; }
    }

    /// <summary>
    /// The server's answer to the breaks request.
    /// </summary>
    public class UserBreaksResponse
    {
        public List<UserBreakApiModel> Breaks { get; set; } = new List<UserBreakApiModel>();
    }
}
