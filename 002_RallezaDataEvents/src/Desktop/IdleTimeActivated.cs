/*
 * Event type with no properties, so its type alone marks idle-time activation.
 */
namespace Ralleza.Data.Events.Desktop
{
    public sealed class IdleTimeActivated : IRallezaEvent
    {
        public IdleTimeActivated()
        {
        }
    }
}
