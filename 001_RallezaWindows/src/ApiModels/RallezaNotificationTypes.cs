namespace Ralleza.Windows.ApiModels
{
    /// <summary>
    /// Tells a notification shown to the user from a command to the app.
    /// </summary>
    public enum RallezaNotificationBaseType
    {
        Regular,
        Command
    }

    /// <summary>
    /// What a regular notification offers: nothing, or a link (ActionUrlOrDefault).
    /// </summary>
    public enum RallezaNotificationActionType
    {
        None,
        Link
    }
}
