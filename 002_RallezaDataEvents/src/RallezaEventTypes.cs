/*
 * String identifiers for event kinds, with one constant named after each Desktop and Web event
 * class.
 */
namespace Ralleza.Data.Events
{
    public static class RallezaEventTypes
    {
        public const string TaskAdded = "task-added";
        public const string TrackingStarted = "tracking-started";
        public const string TrackingStopped = "tracking-stopped";
        /// <summary>
        /// These two values are abbreviated rather than spelled out like the class names.
        /// </summary>
        public const string ApplicationLaunched = "app-on";
        public const string ApplicationClosed = "app-off";

        public const string InviteAccepted = "invite-accepted";
        public const string ManualTimeAdded = "manual-add";
        public const string IdleTimeActivated = "idle-activate";
    }
}
