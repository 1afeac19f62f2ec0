/*
 * Integration settings that raise Changed: default and get-started panel messages with their
 * links, and flags to skip the OOB flow and to show pre-setup messages.
 */
using System;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface IOemIntegrationInfo
    {
        event EventHandler Changed;
        string TrayPanelDefaultMessage { get; }
        string TrayPanelDefaultMessageLink { get; }
        string TrayPanelGetStartedMessage { get; }
        string TrayPanelGetStartedMessageLink { get; }
        bool SkipOobFlow { get; }
        bool ShowPreSetupMessages { get; }
    }
}
