/*
 * Exposes the tray panel height and an event raised when it changes.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public interface ITrayPanelHeightAdjustor
    {
        double Height { get; }
        event EventHandler TrayPanelHeightChanged;
    }
}
