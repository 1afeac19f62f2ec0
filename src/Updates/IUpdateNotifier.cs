/*
 * Tray notification module exposing whether unattended updates are available, with a change event
 * and a way to mark updates checked.
 */
using System;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;

namespace Tobii.EyeX.Interaction.Tray.Updates
{
    public interface IUpdateNotifier : INotificationProvider, ITrayModule
    {
        bool UnattendedUpdatesAvailable { get; }
        event EventHandler<bool> UnattendedUpdatesAvailableChanged;

        void MarkUpdatesAsChecked();
    }
}
