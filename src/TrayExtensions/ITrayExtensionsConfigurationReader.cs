/*
 * Loads the configured tray extensions and returns them as a list.
 */
using System.Collections.Generic;

namespace Tobii.EyeX.Interaction.Tray.TrayExtensions
{
    public interface ITrayExtensionsConfigurationReader
    {
        List<TrayExtension> LoadTrayExtensions();
    }
}
