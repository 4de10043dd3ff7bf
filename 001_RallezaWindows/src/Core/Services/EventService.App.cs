using Ralleza.Data.Events;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Ralleza.Windows.Core.Services
{
    /// <summary>
    /// The members of EventService that read App.
    /// </summary>
    public partial class EventService
    {
        /// <summary>
        /// Queues the event on App.Clock; with sendNow the queue is sent at once in the background,
        /// else with the next upload.
        /// </summary>
        public void SaveEvent(string type, IRallezaEvent data, bool sendNow = false)
        {
            try
            {
                if (QueueEvent(type, data, App.Clock.UtcNow) == null || !sendNow)
                    return;

                var webService = App.WebService;
                if (webService != null)
                    Task.Run(() => SendEvents(webService));
            }
            catch (Exception ex)
            {
                Log.Error(ex, "SaveEvent {Type} failed", type);
            }
        }
    }
}
