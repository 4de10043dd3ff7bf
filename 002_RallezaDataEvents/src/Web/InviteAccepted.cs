/*
 * Web event with no properties, so its type alone marks an accepted invite.
 */
namespace Ralleza.Data.Events.Web
{
    public sealed class InviteAccepted : IRallezaEvent
    {
        public InviteAccepted()
        {
        }
    }
}
