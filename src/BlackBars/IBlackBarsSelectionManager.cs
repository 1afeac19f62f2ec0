/*
 * Tray module and notification provider that tracks whether a black bars selection needs user
 * confirmation, raises a change event, confirms the selection and holds a delay for the duplicate
 * display notification.
 */
using System;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;

namespace Tobii.EyeX.Interaction.Tray.BlackBars
{
    public interface IBlackBarsSelectionManager : INotificationProvider, ITrayModule
    {
        bool NeedUserConfirmation { get; }
        event EventHandler<bool> NeedUserConfirmationChanged;
        void ConfirmBlackBarsSelection(bool showView = true);
        double DelayTimeMsBeforeShowingDuplicateDisplayNotification { set; get; }
    }
}
