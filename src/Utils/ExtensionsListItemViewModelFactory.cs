/*
 * Turns tray extension descriptions, the active voucher and two built-in entries into view models
 * for an extensions list. Beta handling rests on two flags kept in fields: whether the user
 * enabled beta mode in settings, and whether the branding configuration offers the Beta feature.
 * GetBetaSettings refreshes both flags in the constructor, and again whenever user settings update
 * or the eye-tracking enabled state changes. CreateForTrayExtensions reads the flags to hide or
 * disable beta items. The single-item factories return null when their entry is not to be shown or
 * when building it throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tobii.Common.Logging;
using Tobii.EyeX.Branding.Framework;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Settings.Framework;
using Tobii.EyeX.Interaction.Tray.TrayExtensions;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.EyeX.Interaction.Tray.ViewModels;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Utils
{
    public class ExtensionsListItemViewModelFactory : IExtensionsListItemViewModelFactory
    {
        private readonly IBrandingManager _brandingManager;
        private readonly IVoucherManager _voucherManager;
        private readonly IUserSettings _userSettings;
        /// <summary>
        /// Holds the user's BetaMode.Enabled setting as of the last GetBetaSettings call.
        /// </summary>
        private bool _isBetaModeEnabled = false;
        /// <summary>
        /// True only when the branding configuration lists BrandableFeature.Beta; false when the
        /// configuration or its feature list is null.
        /// </summary>
        private bool _isBetaModeAvailable = false;

        public ExtensionsListItemViewModelFactory(
            IBrandingManager brandingManager, IVoucherManager voucherManager, IUserSettings userSettings, IEyeTrackingEnabledStateObserver eyeTrackingEnabledStateObserver)
        {
            _brandingManager = brandingManager;
            _voucherManager = voucherManager;
            _userSettings = userSettings;
            GetBetaSettings();
            _userSettings.SettingsUpdated += _userSettings_SettingsUpdated;
            eyeTrackingEnabledStateObserver.Changed += EyeTrackingEnabledStateObserver_Changed;
        }

        public IEnumerable<ExtensionsListItemViewModel> CreateForTrayExtensions(IEnumerable<TrayExtension> extensions)
        {
            var list = new List<ExtensionsListItemViewModel>();
            foreach (var trayExtension in extensions)
            {
                // Installed extensions take their button text and statistics key from InstallInfo,
                // and others take them from DownloadInfo, so each case needs the matching info
                // object present.
                var buttonText = trayExtension.IsInstalled ? trayExtension.InstallInfo.ButtonText : trayExtension.DownloadInfo.ButtonText;
                var statsKey = trayExtension.IsInstalled ? trayExtension.InstallInfo.StatisticsKey : trayExtension.DownloadInfo.StatisticsKey;

                // Not installed stays Web, because the && skips TryParse. Installed with a
                // parsable ExecutionType string uses the parsed value. Installed with an
                // unparsable string falls back to FilePath, which replaces the default value
                // TryParse writes on failure.
                GamesPanelExecutionType executionType = GamesPanelExecutionType.Web;

                if (trayExtension.IsInstalled && !Enum.TryParse(trayExtension.InstallInfo.ExecutionType, out executionType))
                {
                    executionType = GamesPanelExecutionType.FilePath;
                }

                var vm = new ExtensionsListItemViewModel
                {
                    Name = trayExtension.Name,
                    PathToExecute = trayExtension.IsInstalled ? trayExtension.InstallInfo.ExecutablePath : trayExtension.DownloadInfo.Link,
                    IsBeta = trayExtension.IsBeta,
                    IsInstalled = trayExtension.IsInstalled,
                    IsEnabled = !trayExtension.IsBeta || trayExtension.IsBeta && _isBetaModeAvailable && _isBetaModeEnabled,
                    ExecutionType = executionType,
                    ButtonText = LanguageResources.ResourceManager.GetString(buttonText) ?? buttonText,
                    Arguments = trayExtension.InstallInfo?.Arguments,
                    StatisticsKey = statsKey
                };

                // Beta items are dropped entirely when beta is unavailable, so any beta item that
                // is listed differs only in IsEnabled, which follows the user setting.
                if (!vm.IsBeta || _isBetaModeAvailable)
                    list.Add(vm);
            }

            return list;
        }

        public ExtensionsListItemViewModel CreateForIntro(bool isVisible, bool isEnabled)
        {
            try
            {
                // An item is returned only when it is asked to be visible and the path for
                // GameHubIntroVideo resolves; otherwise, and after a logged exception, the result
                // is null.
                if (isVisible && TobiiApplicationUtils.GetExecutionFilePathForTobiiApplication(TobiiApplication.GameHubIntroVideo) != null)
                    return new ExtensionsListItemViewModel
                    {
                        Name = LanguageResources.GamesAndAppsView_PrimaryHeading_Intro,
                        ButtonText = LanguageResources.General_Button_Start,
                        PathToExecute = "",
                        IsBeta = false,
                        IsInstalled = true,
                        IsEnabled = isEnabled,
                        ExecutionType = GamesPanelExecutionType.Intro
                    };
            }
            catch (Exception ex)
            {
                this.LogError("Method CreateForIntro caught an exception: ", ex);
            }
            return null;
        }

        public ExtensionsListItemViewModel CreateForProductOverview(bool isVisible, bool isEnabled)
        {
            try
            {
                if (isVisible && TobiiApplicationUtils.GetExecutionFilePathForTobiiApplication(TobiiApplication.GameHubProductOverview) != null)
                    return new ExtensionsListItemViewModel
                    {
                        Name = LanguageResources.GamesAndAppsView_PrimaryHeading_ProductOverview,
                        ButtonText = LanguageResources.General_Button_Start,
                        PathToExecute = "",
                        IsBeta = false,
                        IsInstalled = true,
                        IsEnabled = isEnabled,
                        ExecutionType = GamesPanelExecutionType.ProductOverview
                    };
            }
            catch (Exception ex)
            {
                this.LogError("Method CreateForIntro caught an exception: ", ex);
            }
            return null;
        }

        public ExtensionsListItemViewModel CreateForVouchers()
        {
            try
            {
                // The item mirrors the active voucher: its message as Description, its link as
                // PathToExecute and its campaign id as Ticket, badged and always enabled. With no
                // active voucher the result is null.
                if (_voucherManager.ActiveVoucher != null)
                {
                    return new ExtensionsListItemViewModel
                    {
                        Name = LanguageResources.GamesAndAppsView_PrimaryHeading_Voucher,
                        Description = _voucherManager.ActiveVoucher.Message,
                        ButtonText = LanguageResources.GamesAndAppsView_Button_RedeemVoucher,
                        PathToExecute = _voucherManager.ActiveVoucher.Link,
                        IsBeta = false,
                        IsInstalled = true,
                        IsEnabled = true,
                        ExecutionType = GamesPanelExecutionType.Voucher,
                        IsBadged = true,
                        Ticket = _voucherManager.ActiveVoucher.CampaignId
                    };
                }
            }
            catch (Exception ex)
            {
                this.LogError("Method CreateForVouchers caught an exception: ", ex);
            }
            return null;
        }

        private void _userSettings_SettingsUpdated(object sender, SettingsUpdatedEventArgs e)
        {
            GetBetaSettings();
        }

        private void EyeTrackingEnabledStateObserver_Changed(object sender, EngineStateValue<bool> e)
        {
            GetBetaSettings();
        }

        private void GetBetaSettings()
        {
            // The user setting is read before the branding checks, so it is refreshed even when an
            // early return leaves availability false.
            _isBetaModeEnabled = _userSettings.BetaMode.Enabled;

            IBrandingConfiguration brandingConfiguration = _brandingManager.BrandingConfiguration;

            if (brandingConfiguration == null)
            {
                _isBetaModeAvailable = false;
                return;
            }
            BrandableFeature[] availableFeatures = brandingConfiguration.GetAvailableFeatures();

            if (availableFeatures == null)
            {
                _isBetaModeAvailable = false;
                return;
            }

            // Any element equal to BrandableFeature.Beta makes beta available; duplicates make no
            // difference.
            _isBetaModeAvailable = availableFeatures.Where(x => x.Equals(BrandableFeature.Beta)).Any();
        }
    }
}
