/*
 * Tray module for the panel: async Show and Hide, with opened and closed events.
 */
using System;
using System.Threading.Tasks;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public interface ITrayPanel : ITrayModule
    {
        event EventHandler OnClosed;
        event EventHandler OnOpened;
        Task Show();
        Task Hide();
    }
}
