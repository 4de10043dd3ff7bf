/*
 * Holds a reduced form of a break period: its identifiers and its duration.
 */
using System;

namespace Ralleza.Windows.ApiModels
{
    public class BreakPeriodLightModel
    {
        public Guid Id { get; set; }

        public string BreakId { get; set; }

        public double Duration { get; set; }
    }
}
