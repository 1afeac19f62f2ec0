/*
 * Context menu contract. Items are added under a name, with text, a click action, and enabled,
 * checked, icon and bold options, and separators can be added too. It raises opening and closing
 * events and answers by name whether an item is enabled or available.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayMenu
{
    public interface ITrayContextMenu
    {
        event EventHandler ContextMenuOpening;
        event EventHandler ContextMenuClosed;
        void AddTrayContextMenuItem(string name, string text, Action onClick, bool enabled = true, bool isChecked = false, TrayContextMenuIcon trayContextMenuIcon = TrayContextMenuIcon.None, bool bold = false);
        void AddSeparator();
        void Halt();
        /// <summary>
        /// SimulateOpen, SimulateClose and ClickOnMenuItem drive the menu without a mouse.
        /// </summary>
        void SimulateOpen();
        void SimulateClose();
        void ClickOnMenuItem(string name);
        bool IsMenuItemEnabled(string name);
        bool IsMenuItemAvailable(string name);
    }
    /// <summary>
    /// Icon an item can carry: none by default, or a warning.
    /// </summary>
    public enum TrayContextMenuIcon
    {
        None,
        Warning,
    }

}
