/*
 * Two connection states; Online is zero, so an unset ConnectionStatus reads as Online.
 */
namespace Ralleza.Windows.Enums
{
    public enum ConnectionStatus
    {
        Online = 0,
        Offline
    }
}
