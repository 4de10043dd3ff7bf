using System.Drawing;
using System.Windows.Forms;
using Ralleza.Windows.Enums;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The tray icons: a green circle while tracking (Online), a grey one otherwise.
    /// </summary>
    public static class NotifyIconImageProvider
    {
        /// <summary>
        /// A new Icon on every call, in the system's small icon size: the main window disposes the
        /// icon it replaces. The resource's own instance is left alone, as the resource set may
        /// keep it.
        /// </summary>
        public static Icon GetNotifyIconImage(NotifyIconType type)
        {
            var source = type == NotifyIconType.Online ? Properties.Resources.notify_online : Properties.Resources.notify_default;
            return new Icon(source, SystemInformation.SmallIconSize);
        }
    }
}
