/*
 * Disposable notification provider for pre-setup messages, with one method that tries to activate
 * it.
 */
using System;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;

namespace Tobii.EyeX.Interaction.Tray.ExternalNotifications
{
    public interface IPreSetupNotificationsManager : INotificationProvider, IDisposable
    {
        void TryActivate();
    }
}
