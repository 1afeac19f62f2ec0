/*
 * Creates an INotificationPresenter.
 */
namespace Tobii.EyeX.Interaction.Tray.TrayNotifications
{
    public interface INotificationPresenterFactory
    {
        INotificationPresenter CreateNotificationPresenter();
    }
}
