/*
 * Models notifications as a base class carrying a base-type value. One subclass describes a
 * regular notification with sender, receiver, title, text, read state and action details. The
 * other describes a command notification that pairs a name with untyped content.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ralleza.Windows.ApiModels
{
    public class RallezaNotificationApiModel
    {
        public RallezaNotificationBaseType BaseType { get; set; }
    }

    public class RallezaRegularNotificationApiModel : RallezaNotificationApiModel
    {
        public string Id { get; set; }

        public string SenderName { get; set; }

        public string SenderAvatarUrl { get; set; }

        public string ReceiverName { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public string TextRaw { get; set; }

        /// <summary>
        /// CreatedAt is kept as a string rather than a DateTime, so this model does no date
        /// parsing.
        /// </summary>
        public string CreatedAt { get; set; }

        public bool IsRead { get; set; }

        public RallezaNotificationActionType ActionType { get; set; }

        public string ActionUrlOrDefault { get; set; }

        public string ActionTextOrDefault { get; set; }

        public bool UserSubscribed { get; set; }
    }

    public class RallezaCommandNotificationApiModel : RallezaNotificationApiModel
    {
        public string Name { get; set; }

        /// <summary>
        /// Content is typed as object, so it can hold any value, and readers must cast or inspect
        /// it before use.
        /// </summary>
        public object Content { get; set; }
    }
}
