/*
 * Tray module that holds the current message board item, raises an event when it changes, and is
 * told when an item has been displayed.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public interface ITrayPanelMessageBoardManager : ITrayModule
    {
        TrayPanelMessageBoardItem CurrentTrayPanelMessageBoardItem { get; }
        event EventHandler<TrayPanelMessageBoardItem> CurrentTrayPanelMessageBoardItemChanged;
        void TrayPanelMessageBoardItemDisplayed();
    }
}
