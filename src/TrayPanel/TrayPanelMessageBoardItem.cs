/*
 * Immutable message board entry holding a text, a button label, an action run on click and one run
 * when shown; null texts become empty strings.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanelMessageBoardItem
    {
        public TrayPanelMessageBoardItem(string message, string buttonText, Action clickAction, Action displayAction )
        {
            ClickAction = clickAction;
            DisplayAction = displayAction;
            Message = message ?? "";
            ButtonText = buttonText ?? "";
        }
        public string Message { get; }
        public Action ClickAction { get; }
        public Action DisplayAction { get; }
        public string ButtonText { get; }
    }
}
