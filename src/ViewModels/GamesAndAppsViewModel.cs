/*
 * Backs a tray panel that lists featured items and launches them when clicked: a voucher,
 * configured tray extensions, an intro and a product overview. Run subscribes to height,
 * feature-availability, visibility and voucher events, and Halt removes the same handlers.
 * Becoming visible, a voucher change or an availability change rebuilds FeaturedExtensions on the
 * UI thread. A click goes through ExecuteExtensionListItem, which picks a launcher by execution
 * type. Each launcher records a statistics event first, then starts a process or application, and
 * then the panel hides.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using Caliburn.Micro;
using Tobii.EyeX.Common.Extensions;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Foundation.Applications;
using Tobii.EyeX.Interaction.Tray.Applications;
using Tobii.EyeX.Interaction.Tray.TrayExtensions;
using Tobii.EyeX.Interaction.Tray.TrayFeatures;
using Tobii.EyeX.Interaction.Tray.TrayPanel;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.Interaction.Model;

namespace Tobii.EyeX.Interaction.Tray.ViewModels
{
    public class GamesAndAppsViewModel : BaseTrayPanelScreen
    {
        private readonly ITrayFeatureAvailabilityManager _trayFeatureAvailabilityManager;
        private readonly ITrayPanelHeightAdjustor _trayPanelHeightAdjustor;
        private readonly IApplicationHandler _applicationHandler;
        private readonly IVoucherManager _voucherManager;
        private readonly IStatisticsRecorder _statisticsRecorder;
        private readonly IExtensionsListItemViewModelFactory _extensionsListItemViewModelFactory;
        private readonly ITrayExtensionsConfigurationReader _trayExtensionsConfigurationReader;

        /// <summary>
        /// Read from the adjustor on every access; the UI only re-reads it when the height-changed
        /// handler raises a change notification for this property.
        /// </summary>
        public override double WindowHeight => _trayPanelHeightAdjustor.Height;
        public override double WindowWidth => 580;

        private readonly string _tobiiGamingLink = "https://gaming.example/";
        private readonly string _tobiiGamingGamesLink = "https://gaming.example/games/";
        private readonly string _gameHubDownloadLink = "https://gaming.example/getstarted/?bundle=game-hub";

        /// <summary>
        /// Created once in the constructor so bindings keep the same instance; each reload clears
        /// and refills it in display order: voucher, tray extensions, intro, product overview.
        /// </summary>
        public ObservableCollection<ExtensionsListItemViewModel> FeaturedExtensions { get; }

        /// <summary>
        /// Computed on each read with no notification of its own; it updates in the view only when
        /// Refresh raises change notification for all properties.
        /// </summary>
        public bool ShowVoucherIcon => _voucherManager.ActiveVoucher != null;

        /// <summary>
        /// True when the install path helper returns a non-empty path; it is re-evaluated on each
        /// read, so a later Refresh reflects an install made while the panel was hidden.
        /// </summary>
        public bool IsGameHubInstalled => !InstallPathHelper.GetGameHubInstallPath().IsNullOrEmpty();

        public GamesAndAppsViewModel(
            IContext context,
            IWindowForegrounder windowForegrounder,
            ITrayFeatureAvailabilityManager trayFeatureAvailabilityManager,
            ITrayPanelHeightAdjustor trayPanelHeightAdjustor,
            IApplicationHandler applicationHandler,
            IVoucherManager voucherManager,
            IStatisticsRecorder statisticsRecorder,
            IExtensionsListItemViewModelFactory extensionsListItemViewModelFactory,
            ITrayExtensionsConfigurationReader trayExtensionsConfigurationReader) : base(context, windowForegrounder)
        {
            _trayFeatureAvailabilityManager = trayFeatureAvailabilityManager;
            _trayPanelHeightAdjustor = trayPanelHeightAdjustor;
            _applicationHandler = applicationHandler;
            _voucherManager = voucherManager;
            _statisticsRecorder = statisticsRecorder;
            _extensionsListItemViewModelFactory = extensionsListItemViewModelFactory;
            _trayExtensionsConfigurationReader = trayExtensionsConfigurationReader;
            FeaturedExtensions = new ObservableCollection<ExtensionsListItemViewModel>();
        }

        public override void Run()
        {
            this.LogInfo("Games & apps view model run");
            // Handlers are attached before base.Run, so the panel reacts to events from its first
            // run onward.
            _trayPanelHeightAdjustor.TrayPanelHeightChanged += TrayPanelHeightAdjustorOnTrayPanelHeightChanged;
            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged += OnTrayFeatureAvailabilityChanged;
            VisibilityChanged += GamesAndAppsViewModel_VisibilityChanged;
            _voucherManager.ActiveVoucherChanged += OnActiveVoucherChanged;
            base.Run();
        }

        public override void Halt()
        {
            this.LogInfo("Games & apps view model halt");
            // Removes exactly the four handlers Run attached, so a halted panel no longer reloads
            // or changes height.
            _trayPanelHeightAdjustor.TrayPanelHeightChanged -= TrayPanelHeightAdjustorOnTrayPanelHeightChanged;
            _trayFeatureAvailabilityManager.TrayFeatureAvailabilityChanged -= OnTrayFeatureAvailabilityChanged;
            VisibilityChanged -= GamesAndAppsViewModel_VisibilityChanged;
            _voucherManager.ActiveVoucherChanged -= OnActiveVoucherChanged;
            base.Halt();
        }

        private void HideTrayPanel()
        {
            this.LogInfo("Games & apps view model hide tray panel");
            // Owner may be null, in which case only this screen is hidden.
            Owner?.Hide();
            Hide();
        }

        /// <summary>
        /// The three public link actions differ only in the statistics key and the URI they pass to
        /// GoToWeb.
        /// </summary>
        public void TobiiGaming()
        {
            this.LogInfo("Game Hub download text gaming.example link");
            GoToWeb("extension.gototobiigaming.click", _tobiiGamingLink);
        }

        public void FindGames()
        {
            this.LogInfo("Find games button");
            GoToWeb("extension.findgames.click", _tobiiGamingGamesLink);
        }

        public void GameHubDownload()
        {
            this.LogInfo("Game Hub download button");
            GoToWeb("extension.gamehubdownload.click", _gameHubDownloadLink);
        }

        /// <summary>
        /// The statistics record comes before Process.Start, so a click is counted even if opening
        /// fails. An exception skips HideTrayPanel, so the panel stays open and the error is only
        /// logged. A Win32Exception, such as when no handler opens the URI, is logged separately
        /// from other failures.
        /// </summary>
        private void GoToWeb(string statisticsKey, string uri)
        {
            try
            {
                _statisticsRecorder.Record(statisticsKey);
                Process.Start(uri);
                HideTrayPanel();
            }
            catch (Win32Exception exception)
            {
                this.LogError("Method 'GoToWeb' could not open " + uri, exception);
            }
            catch (Exception exception)
            {
                this.LogError("Method 'GoToWeb' caught an exception when starting " + uri, exception);
            }
        }

        public void ExecuteExtensionListItem(ExtensionsListItemViewModel extensionsListItemViewModel)
        {
            try
            {
                // Example: a Web item whose PathToExecute holds a URL goes to GoToWeb with its
                // StatisticsKey. A Voucher item passes its Ticket as the campaign id. An
                // unrecognised type launches nothing, but the panel still hides.
                switch (extensionsListItemViewModel.ExecutionType)
                {
                    case GamesPanelExecutionType.FilePath:
                        LaunchPath(extensionsListItemViewModel.PathToExecute,
                            extensionsListItemViewModel.Name, 
                            extensionsListItemViewModel.Arguments,
                            extensionsListItemViewModel.StatisticsKey);
                        break;
                    case GamesPanelExecutionType.Web:
                        GoToWeb(extensionsListItemViewModel.StatisticsKey, extensionsListItemViewModel.PathToExecute);
                        break;
                    case GamesPanelExecutionType.Voucher:
                        LaunchVoucher(extensionsListItemViewModel.PathToExecute, extensionsListItemViewModel.Ticket);
                        break;
                    case GamesPanelExecutionType.Intro:
                        LaunchIntro();
                        break;
                    case GamesPanelExecutionType.ProductOverview:
                        LaunchProductOverview();
                        break;
                    default:
                        break;
                }
                // For Intro and ProductOverview this runs as soon as the async launcher reaches
                // its first await, not after the application has started.
                HideTrayPanel();
            }
            catch (Win32Exception exception)
            {
                this.LogError("Method 'ExecuteExtensionListItem' caught a Win32 exception when downloading/starting " + extensionsListItemViewModel.PathToExecute, exception);
            }
            catch (Exception exception)
            {
                this.LogError("Method 'ExecuteExtensionListItem' caught an exception when downloading/starting " + extensionsListItemViewModel.PathToExecute, exception);
            }
        }

        public void LaunchVoucher(string path, string campaignId)
        {
            this.LogInfo("Eye Tracking Game Panel voucher clicked " + path + " - " + campaignId);

            // Recorded before the path check, so a voucher with an empty path still counts as a
            // click. Exceptions from Process.Start are not caught here; when this is called from
            // ExecuteExtensionListItem, that method's handlers log them.
            _statisticsRecorder.Record("extension.voucher.click", campaignId);

            if (!string.IsNullOrEmpty(path))
            {
                Process.Start(path);
            }
            else
            {
                this.LogDebug("LaunchVoucher: Null or empty path for voucher.");
            }
        }

        private void LaunchPath(string path, string name, string arguments, string statisticsKey)
        {
            this.LogInfo("Eye Tracking Game Panel extension clicked : " + path + " - " + arguments);

            // Falls back to a generic key. Example: statisticsKey null and name "Foo" records
            // ("extension.feature.click", "Foo").
            if (statisticsKey.IsNullOrEmpty())
            {
                statisticsKey = "extension.feature.click";
            }
            _statisticsRecorder.Record(statisticsKey, name);

            if (!string.IsNullOrEmpty(path))
            {
                // Arguments are passed separately from the path, so the path names only the
                // executable.
                Process.Start(path, arguments);
            }
            else
            {
                this.LogDebug("LaunchPath: Null or empty path for extension with name " + name + ", args " + arguments + ".");
            }
        }

        public async void LaunchIntro()
        {
            this.LogInfo("Eye Tracking Intro clicked");
            _statisticsRecorder.Record("extension.feature.click", "Intro");
            // The busy marker stays alive until TryStart completes and is disposed when the using
            // block ends.
            using (new TrayPanelBusyMarker(this, true, true))
            {
                await _applicationHandler.TryStart(TobiiApplication.Intro, false);
            }
        }

        public async void LaunchProductOverview()
        {
            this.LogInfo("Eye Tracking Product Overview clicked");
            _statisticsRecorder.Record("extension.feature.click", "Product Overview");
            using (new TrayPanelBusyMarker(this, true, true))
            {
                await _applicationHandler.TryStart(TobiiApplication.ProductOverview, false);
            }
        }

        /// <summary>
        /// This method loads all items that are configured to be present in the Eye Tracking game panel.
        /// </summary>
        private void LoadExtensions()
        {
            // The bound ObservableCollection must be changed on the UI thread, so the whole
            // rebuild is marshalled there.
            Execute.OnUIThread(() =>
            {
                // Cleared first so repeated reloads, from visibility, voucher and availability
                // events, never duplicate items.
                FeaturedExtensions.Clear();
                _trayExtensionsConfigurationReader.LoadTrayExtensions();
                // The call order here fixes the order items appear in the panel.
                LoadVouchers();
                LoadTrayExtensions();
                LoadIntro();
                LoadProductOverview();
            });
        }

        /// <summary>
        /// Load the configured tray extensions.
        /// </summary>
        private void LoadTrayExtensions()
        {
            // The configured extensions are read, and the factory turns them into list item view
            // models, each appended in the order returned.
            var trayExtensions = _trayExtensionsConfigurationReader.LoadTrayExtensions();
            var extensionsListItems = _extensionsListItemViewModelFactory.CreateForTrayExtensions(trayExtensions);

            foreach (var itemViewModel in extensionsListItems)
            {
                FeaturedExtensions.Add(itemViewModel);
            }
        }

        /// <summary>
        /// Load Intro into the Eye Tracking Games Panel.
        /// </summary>
        private void LoadIntro()
        {
            // Visibility and enabled state come from the availability manager; the factory may
            // return null, in which case no Intro item is shown.
            var isVisible = TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.Intro, _trayFeatureAvailabilityManager);
            var isEnabled = TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.Intro, _trayFeatureAvailabilityManager);
            var extensionsListItemViewModel = _extensionsListItemViewModelFactory.CreateForIntro(isVisible, isEnabled);
            if (extensionsListItemViewModel != null)
            {
                FeaturedExtensions.Add(extensionsListItemViewModel);
            }
        }

        /// <summary>
        /// Load ProductOverview into the Eye Tracking Games Panel.
        /// </summary>
        private void LoadProductOverview()
        {
            // Same pattern as LoadIntro; a null from the factory leaves Product Overview out of
            // the list.
            var isVisible = TrayFeatureUtils.TrayFeatureIsVisible(TrayFeature.ProductOverview, _trayFeatureAvailabilityManager);
            var isEnabled = TrayFeatureUtils.TrayFeatureIsEnabled(TrayFeature.ProductOverview, _trayFeatureAvailabilityManager);
            var extensionsListItemViewModel = _extensionsListItemViewModelFactory.CreateForProductOverview(isVisible, isEnabled);
            if (extensionsListItemViewModel != null)
            {
                FeaturedExtensions.Add(extensionsListItemViewModel);
            }
        }

        /// <summary>
        ///  Load voucher if present
        /// </summary>
        private void LoadVouchers()
        {
            // A null result means no voucher item is added.
            var extensionsListItemViewModel = _extensionsListItemViewModelFactory.CreateForVouchers();
            if (extensionsListItemViewModel != null)
            {
                FeaturedExtensions.Add(extensionsListItemViewModel);
            }
        }

        private void GamesAndAppsViewModel_VisibilityChanged(object sender, bool isVisible)
        {
            if (isVisible)
            {
                // Refresh re-raises all property notifications, so ShowVoucherIcon and
                // IsGameHubInstalled are current each time the panel opens.
                Refresh();
                _statisticsRecorder.Record("extension.panel.open");
                if (_voucherManager.ActiveVoucher != null)
                {
                    // A voucher impression is recorded, with its campaign id, only when a voucher
                    // is active at the moment the panel opens.
                    _statisticsRecorder.Record("extension.voucher.show", _voucherManager.ActiveVoucher.CampaignId);
                }

                // The list is rebuilt on every show, so it picks up configuration changes made
                // while the panel was hidden.
                LoadExtensions();
            }
        }

        private void OnActiveVoucherChanged(object sender, VoucherMessage voucher)
        {
            // Rebuilding adds or removes the voucher item to match the new active voucher.
            LoadExtensions();
        }

        private void TrayPanelHeightAdjustorOnTrayPanelHeightChanged(object sender, EventArgs eventArgs)
        {
            // The event may arrive off the UI thread, so the WindowHeight notification is posted
            // there; the window then reads the adjustor's new Height.
            Execute.OnUIThreadAsync(async () =>
            {
                NotifyOfPropertyChange(() => WindowHeight);
            });
        }

        private void OnTrayFeatureAvailabilityChanged(object sender, EventArgs eventArgs)
        {
            Execute.OnUIThreadAsync(async () =>
            {
                // This already runs on the UI thread, so the rebuild happens immediately. Refresh
                // then updates computed properties that depend on feature availability.
                LoadExtensions();
                Refresh();
            });
        }
    }
}
