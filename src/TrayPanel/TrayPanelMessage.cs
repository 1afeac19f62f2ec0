/*
 * Describes one tray panel status message: its id, text and type, plus optional click and dismiss
 * callbacks. IsClickable and IsDismissable only report whether the matching callback is set, so
 * leaving one out in the constructor turns that interaction off.
 */
using System;
using System.Threading.Tasks;
using Tobii.Common.Logging;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanelMessage
    {
        public TrayPanelMessage(TrayPanelMessageId id, string message, TrayPanelMessageType type, Func<Task> clickAction = null, Action dismissAction = null)
        {
            Id = id;
            Message = message;
            Type = type;
            ClickAction = clickAction;
            DismissAction = dismissAction;
        }

        public string Message { get; set; }
        public TrayPanelMessageType Type { get; set; }

        public TrayPanelMessageId Id { get; set; }

        public Action DismissAction { get; set; }

        /// <summary>
        /// Returns a Task so a click can start asynchronous work, such as launching a configuration
        /// flow.
        /// </summary>
        public Func<Task> ClickAction { get; set; }

        public bool IsDismissable
        {
            get
            {
                return DismissAction != null;
            }
        }

        public bool IsClickable
        {
            get
            {
                return ClickAction != null;
            }
        }
    }
}
