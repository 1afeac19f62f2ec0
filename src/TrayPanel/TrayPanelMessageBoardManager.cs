/*
 * Chooses the single item shown on the tray panel's message board and raises an event when it is
 * replaced. Run subscribes to voucher and OEM integration changes, takes the active voucher and
 * builds the first item; each later change rebuilds it under a lock. An active voucher wins, then
 * a get-started prompt until the user has clicked it, then the OEM default message. Every item's
 * click and display actions record statistics, and clicks open a link through the process utility.
 * Halt only unsubscribes and leaves the current item in place.
 */
using System;
using Tobii.Common.Logging;
using Tobii.EyeX.Common.Extensions;
using Tobii.EyeX.Interaction.Core.Statistics;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.EyeX.Interaction.Tray.Utils;
using Tobii.EyeX.Interaction.Tray.Vouchers;
using Tobii.EyeX.Interaction.UI.Common.Localization;

namespace Tobii.EyeX.Interaction.Tray.TrayPanel
{
    public class TrayPanelMessageBoardManager : ITrayPanelMessageBoardManager, ITrayModule
    {
        private readonly IUserSettings _userSettings;
        private readonly IVoucherManager _voucherManager;
        private readonly IOemIntegrationInfo _oemIntegrationInfo;
        private readonly IProcessUtil _processUtil;
        private readonly IStatisticsRecorder _statisticsRecorder;

        public event EventHandler<TrayPanelMessageBoardItem> CurrentTrayPanelMessageBoardItemChanged;
        private VoucherMessage _currentVoucher;
        private TrayPanelMessageBoardItem _currentTrayPanelMessageBoardItem;
        /// <summary>
        /// Guards UpdateTrayPanelMessageBoardItem so rebuilds triggered by different change events
        /// cannot interleave while the item is chosen and assigned.
        /// </summary>
        private readonly object _lockObject = new object();

        public TrayPanelMessageBoardManager(IUserSettings userSettings, IVoucherManager voucherManager, IOemIntegrationInfo oemIntegrationInfo, IProcessUtil processUtil, IStatisticsRecorder statisticsesRecorder)
        {
            _userSettings = userSettings;
            _voucherManager = voucherManager;
            _oemIntegrationInfo = oemIntegrationInfo;
            _processUtil = processUtil;
            _statisticsRecorder = statisticsesRecorder;
        }

        public TrayPanelMessageBoardItem CurrentTrayPanelMessageBoardItem
        {
            get { return _currentTrayPanelMessageBoardItem; }
            private set
            {
                // Each rebuild creates a new item, so this only skips assigning the very same
                // instance; in practice every rebuild raises the change event.
                if (ReferenceEquals(_currentTrayPanelMessageBoardItem, value))
                {
                    return;
                }
                _currentTrayPanelMessageBoardItem = value;
                CurrentTrayPanelMessageBoardItemChanged.Raise(this, _currentTrayPanelMessageBoardItem);
            }
        }

        public void Run()
        {
            _voucherManager.ActiveVoucherChanged += ActiveVoucherManagerOnActiveVoucherChanged;
            _currentVoucher = _voucherManager.ActiveVoucher;
            _oemIntegrationInfo.Changed += OemIntegrationInfoOnChanged;
            UpdateTrayPanelMessageBoardItem();
        }

        private void OemIntegrationInfoOnChanged(object sender, EventArgs eventArgs)
        {
            UpdateTrayPanelMessageBoardItem();
        }

        private void ActiveVoucherManagerOnActiveVoucherChanged(object sender, VoucherMessage voucher)
        {
            _currentVoucher = voucher;
            UpdateTrayPanelMessageBoardItem();
        }

        public void Halt()
        {
            _voucherManager.ActiveVoucherChanged -= ActiveVoucherManagerOnActiveVoucherChanged;
            _oemIntegrationInfo.Changed -= OemIntegrationInfoOnChanged;
        }

        private void UpdateTrayPanelMessageBoardItem()
        {
            lock (_lockObject)
            {
                if (_currentVoucher != null)
                {
                    // The click and display lambdas read _currentVoucher when they run, not when
                    // the item is built, so a later voucher change alters the campaign recorded
                    // and the link opened.
                    CurrentTrayPanelMessageBoardItem = new TrayPanelMessageBoardItem(_currentVoucher?.Message, LanguageResources.TrayPanelBoard_Button_ClaimVoucher, () =>
                    {
                        _statisticsRecorder.Record("messageboard.voucher.click", _currentVoucher?.CampaignId);
                        _processUtil.StartProcess(_currentVoucher?.Link);
                    }, () =>
                    {
                        _statisticsRecorder.Record("messageboard.voucher.show", _currentVoucher?.CampaignId);
                    });
                }
                else if (!_userSettings.PersistentSettings.HasClickedGetStarted)
                {
                    // Shown until HasClickedGetStarted is persisted as true; GetStartedOnClicked
                    // sets that flag, after which this branch is skipped in favour of the default
                    // message.
                    CurrentTrayPanelMessageBoardItem = new TrayPanelMessageBoardItem(_oemIntegrationInfo.TrayPanelGetStartedMessage, LanguageResources.TrayPanelBoard_Button_GetStarted, GetStartedOnClicked, () =>
                    {
                        _statisticsRecorder.Record("messageboard.getstarted.show");
                    });
                }
                else
                {
                    // Fallback when there is no voucher and get-started has already been clicked;
                    // its button opens the OEM default message link.
                    CurrentTrayPanelMessageBoardItem = new TrayPanelMessageBoardItem(_oemIntegrationInfo.TrayPanelDefaultMessage, LanguageResources.General_Button_TobiiGamingCom, () =>
                    {
                        _statisticsRecorder.Record("messageboard.default.click");
                        _processUtil.StartProcess(_oemIntegrationInfo.TrayPanelDefaultMessageLink);
                    }, () =>
                    {
                        _statisticsRecorder.Record("messageboard.default.show");
                    });
                }
            }
        }

        private void GetStartedOnClicked()
        {
            _statisticsRecorder.Record("messageboard.getstarted.click");
            _userSettings.PersistentSettings.HasClickedGetStarted = true;
            _processUtil.StartProcess(_oemIntegrationInfo.TrayPanelGetStartedMessageLink);
            // Rebuilds at once, so the board leaves the get-started item without waiting for
            // another voucher or OEM change.
            UpdateTrayPanelMessageBoardItem();
        }

        /// <summary>
        /// Callers report that the board item became visible; its display action records a show
        /// statistic, and nothing happens while no item has been built yet, as before Run.
        /// </summary>
        public void TrayPanelMessageBoardItemDisplayed()
        {
            CurrentTrayPanelMessageBoardItem?.DisplayAction();
        }
    }
}
