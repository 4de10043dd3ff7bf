namespace Ralleza.Windows.Enums
{
    /// <summary>
    /// Online must stay 0: MainWindowViewModel tests the numeric value.
    /// </summary>
    public enum ConnectionStatus
    {
        Online = 0,
        Offline
    }
}
