/*
 * Builds extension list item view models: one for each given tray extension, single items for
 * intro and product overview with visible and enabled flags, and one for vouchers.
 */
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Tray.TrayExtensions;
using Tobii.EyeX.Interaction.Tray.ViewModels;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public interface IExtensionsListItemViewModelFactory
    {
        IEnumerable<ExtensionsListItemViewModel> CreateForTrayExtensions(IEnumerable<TrayExtension> extension);
        ExtensionsListItemViewModel CreateForIntro(bool isVisible, bool isEnabled);
        ExtensionsListItemViewModel CreateForProductOverview(bool isVisible, bool isEnabled);
        ExtensionsListItemViewModel CreateForVouchers();
    }
}
