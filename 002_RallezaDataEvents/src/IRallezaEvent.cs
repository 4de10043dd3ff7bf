namespace Ralleza.Data.Events
{
    /// <summary>
    /// Marks a class as a desktop or web event that EventService can queue and send.
    /// </summary>
    public interface IRallezaEvent
    {
    }
}
