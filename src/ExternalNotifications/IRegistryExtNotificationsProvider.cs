/*
 * Stores the last shown external notification message and reads it back.
 */
namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
    public interface IRegistryExtNotificationsProvider
    {
        void StoreLastShownMessage(string message);
        string GetLastStoredMessage();
    }
}
