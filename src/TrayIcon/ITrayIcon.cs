/*
 * Contract for the notification area icon: events for left, right and double clicks, settable
 * text, icon, image and context menu, plus Run, Halt and cache clearing.
 */
using System;
using System.Drawing;
using Tobii.EyeX.Interaction.Tray.TrayMenu;

namespace Tobii.EyeX.Interaction.Tray.TrayIcon
{
    public interface ITrayIcon
    {
        event EventHandler MouseLeftClick;
        event EventHandler MouseRightClick;
        event EventHandler MouseDoubleClick;

        string Text { get; set; }
        Icon Icon { get; set; }
        ITrayContextMenu TrayContextMenu { get; set; }
        TrayIconImage TrayIconImage { get; set; }
        void Halt();
        void Run();
        void ClearCache();
    }
}
