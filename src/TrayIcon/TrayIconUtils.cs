/*
 * Produces and shows the tray icon. TrayIconUtils loads image resources from the tray assembly and
 * turns them into System.Drawing icons: it squares PNGs, optionally draws a corner badge, and
 * falls back to the default application icon. TrayIcon wraps a Windows Forms NotifyIcon. It
 * forwards clicks as its own events and, only while visible, pushes text and icon changes to the
 * UI thread through Caliburn.Micro. After Run subscribes, TrayIconManager recomputes image,
 * updaters and tooltip under the base class lock whenever tray state, device type, out-of-box
 * mode, the screen-confirmation need or the active voucher changes.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Resources;
using Tobii.Common.Logging;
using Binding = System.Windows.Data.Binding;
using Drawing = System.Drawing;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace Tobii.EyeX.Interaction.Tray.TrayIcon
{
    public static class TrayIconUtils
    {
        /// <summary>
        /// Built on first use of TrayIconUtils by parsing the string form of an application brush
        /// resource as an HTML colour. This needs Application.Current and that resource to exist at
        /// that moment.
        /// </summary>
        public static SolidBrush BrushForBadge { get; } = new SolidBrush(ColorTranslator.FromHtml(Application.Current.Resources["TobiiAccentBrush"].ToString()));

        /// <summary>
        /// Win32 call that frees an icon handle. Icon.FromHandle in CreateIconFromPng does not take
        /// ownership of the handle GetHicon creates, so such a handle is released only by this
        /// call.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern bool DestroyIcon(IntPtr handle);

        /// <summary>
        /// Picks a decoder by the lower-cased extension, so ".PNG" and ".png" behave alike; any
        /// other extension, or none, yields the default icon. A null lookup result throws on the
        /// Stream access inside the try and also falls back. The lookup itself runs before the try,
        /// so any exception it throws propagates.
        /// </summary>
        public static Drawing.Icon CreateIcon(string path, bool addBadge)
        {
            var resourceStreaminfo = GetResourceStream(path);
            var extension = Path.GetExtension(path)?.ToLower();

            try
            {
                switch (extension)
                {
                    case ".ico":
                        return CreateIconFromIco(resourceStreaminfo.Stream);
                    case ".png":
                        // The badge flag is honoured only for PNG sources; ICO files and the
                        // default icon never get a badge.
                        return CreateIconFromPng(resourceStreaminfo.Stream, addBadge);
                    default:
                        return CreateDefaultIcon();
                }
            }
            catch
            {
                return CreateDefaultIcon();
            }
        }

        /// <summary>
        /// The default icon is read at the system small-icon size from the application's own icon
        /// resource.
        /// </summary>
        private static Drawing.Icon CreateDefaultIcon()
        {
            return new Drawing.Icon(GetResourceStream("/Media/Tray/App.ico").Stream, SystemInformation.SmallIconSize);
        }

        /// <summary>
        /// Requests the system small-icon size from the .ico stream.
        /// </summary>
        private static Drawing.Icon CreateIconFromIco(Stream resourceStream)
        {
            return new Drawing.Icon(resourceStream, SystemInformation.SmallIconSize);
        }

        /// <summary>
        /// Builds a square canvas whose side is the source width, ignoring the height and
        /// stretching the image to fit; a 32×24 PNG is drawn into 32×32. The canvas is cleared to
        /// transparent first so uncovered areas stay see-through. The badge, if requested, is drawn
        /// over the image.
        /// </summary>
        private static Drawing.Icon CreateIconFromPng(Stream resourceStream, bool addBadge)
        {
            using var bitmap = new Drawing.Bitmap(resourceStream);
            var width = bitmap.Width;
            using var resultBitmap = new Drawing.Bitmap(width, width);
            using (var graphics = Graphics.FromImage(resultBitmap))
            {
                graphics.SmoothingMode = SmoothingMode.Default;
                graphics.Clear(Drawing.Color.Transparent);
                graphics.DrawImage(bitmap, new Rectangle(0, 0, width, width));
                if (addBadge)
                {
                    graphics.FillEllipse(BrushForBadge, GetRectangleForBadge(width));
                }
            }

            // Both bitmaps are disposed on return; the icon lives on through the separate handle
            // GetHicon creates.
            return Drawing.Icon.FromHandle(resultBitmap.GetHicon());
        }

        /// <summary>
        /// The badge is a square two fifths of the image side at the bottom-left corner, and
        /// decimal.ToInt32 truncates. For a 16-pixel image the side 6.4 becomes 6 and y = 16 − 6.4
        /// = 9.6 becomes 9, giving rectangle (0, 9, 6, 6).
        /// </summary>
        public static Rectangle GetRectangleForBadge(int imageSide) {
            var badgeSide = (new decimal(imageSide) * new decimal(2) / new decimal(5));
            var yPosition = new decimal(imageSide) - badgeSide;
            return new Rectangle(0, decimal.ToInt32(yPosition), decimal.ToInt32(badgeSide), decimal.ToInt32(badgeSide));
        }

        /// <summary>
        /// Builds a relative component URI, so the path is looked up among the tray assembly's
        /// resources.
        /// </summary>
        public static StreamResourceInfo GetResourceStream(string resource)
        {
            return Application.GetResourceStream(new Uri("Tobii.EyeX.Tray;component/" + resource, UriKind.Relative));
        }
    }

    public class TrayIcon : Tobii.EyeX.Common.DisposableBase, ITrayIcon
    {
        private readonly System.Windows.Forms.NotifyIcon _notifyIcon;
        private readonly ITrayIconRepository _trayIconRepository;
        private readonly Tobii.EyeX.Interaction.Core.Statistics.IStatisticsRecorder _statisticsRecorder;
        /// <summary>
        /// Last image requested through TrayIconImage; Run sets Icon directly and leaves this
        /// unchanged.
        /// </summary>
        private TrayIconImage _trayIconImage;
        private readonly Tobii.EyeX.Interaction.Tray.Vouchers.IVoucherManager _voucherManager;

        public TrayIcon(System.Windows.Forms.NotifyIcon notifyIcon, ITrayIconRepository trayIconRepository, Tobii.EyeX.Interaction.Core.Statistics.IStatisticsRecorder statisticsRecorder,
                        Tobii.EyeX.Interaction.Tray.Vouchers.IVoucherManager voucherManager)
        {
            _notifyIcon = notifyIcon;
            _trayIconRepository = trayIconRepository;
            _statisticsRecorder = statisticsRecorder;
            _voucherManager = voucherManager;
        }

        public event EventHandler MouseLeftClick;
        public event EventHandler MouseRightClick;
        public event EventHandler MouseDoubleClick;

        public string Text
        {
            get { return _notifyIcon.Text; }
            // Ignored while the icon is hidden, and otherwise queued on the UI thread without
            // waiting. The getter can therefore still return the old text right after a set.
            set
            {
                if (Visible)
                {
                    Caliburn.Micro.Execute.OnUIThreadAsync(async () => _notifyIcon.Text = value);
                }
            }
        }

        public Drawing.Icon Icon
        {
            get { return _notifyIcon.Icon; }
            // Same rules as Text: ignored while hidden, applied later on the UI thread.
            set
            {
                if (Visible)
                {
                    Caliburn.Micro.Execute.OnUIThreadAsync(async () => _notifyIcon.Icon = value);
                }
            }
        }

        public TrayIconImage TrayIconImage
        {
            get { return _trayIconImage; }
            // Stores the image and resolves its icon with the badge flag the voucher manager
            // reports now. A later badge change shows only after another assignment.
            set
            {
                _trayIconImage = value;
                Icon = _trayIconRepository.GetIconFor(_trayIconImage, _voucherManager.ShowBadgeForVoucher);
            }
        }

        public Tobii.EyeX.Interaction.Tray.TrayMenu.ITrayContextMenu TrayContextMenu
        {
            get { return (Tobii.EyeX.Interaction.Tray.TrayMenu.ITrayContextMenu)_notifyIcon.ContextMenuStrip; }
            // Only a ContextMenuStrip is accepted; other values, including null, leave the current
            // menu in place. Unlike Text and Icon, this assignment is not skipped while the icon
            // is hidden.
            set
            {
                var trayContextMenu = value as System.Windows.Forms.ContextMenuStrip;
                if (trayContextMenu != null)
                {
                    Caliburn.Micro.Execute.OnUIThread(() => _notifyIcon.ContextMenuStrip = trayContextMenu);
                }

            }
        }

        private void NotifyIconOnDoubleClick(object sender, EventArgs eventArgs)
        {
            MouseDoubleClick?.Invoke(this, null);
        }

        /// <summary>
        /// MouseButtons is a flags value, so right is handled before left, and a click carrying
        /// both raises both events. Only right clicks are recorded in statistics, and listeners get
        /// null event args.
        /// </summary>
        private void NotifyIconOnMouseClick(object sender, System.Windows.Forms.MouseEventArgs mouseEventArgs)
        {
            if ((mouseEventArgs.Button & System.Windows.Forms.MouseButtons.Right) != 0)
            {
                _statisticsRecorder.Record("usages.trayicon.rightclick");
                MouseRightClick?.Invoke(this, null);
            }

            if ((mouseEventArgs.Button & System.Windows.Forms.MouseButtons.Left) != 0)
            {
                MouseLeftClick?.Invoke(this, null);
            }
        }

        private bool Visible
        {
            get { return _notifyIcon.Visible; }
            set { _notifyIcon.Visible = value; }
        }

        /// <summary>
        /// Only detaches the click handlers; the icon stays visible, and the Text and Icon setters
        /// keep working.
        /// </summary>
        public void Halt()
        {
            _notifyIcon.MouseClick -= NotifyIconOnMouseClick;
            _notifyIcon.DoubleClick -= NotifyIconOnDoubleClick;
        }

        public void Run()
        {
            // Shown first because the Icon setter below is ignored while the icon is hidden.
            Visible = true;
            
            _notifyIcon.MouseClick += NotifyIconOnMouseClick;
            _notifyIcon.DoubleClick += NotifyIconOnDoubleClick;

            // Sets the attentive image through Icon, so _trayIconImage keeps whatever was assigned
            // before.
            Icon = _trayIconRepository.GetIconFor(TrayIconImage.Attentive, _voucherManager.ShowBadgeForVoucher);
        }

        public void ClearCache()
        {
            _trayIconRepository.ClearCache();
        }
    }

    public class TrayIconManager : TrayModuleBase
    {
        private readonly ITrayIcon _trayIcon;
        private readonly Tobii.EyeX.Interaction.Tray.TrayEdi.IEdiUpdater _trayEdiUpdater;
        private readonly ISpinnerIconUpdater _spinnerIconUpdater;
        private readonly Tobii.EyeX.Interaction.Tray.BlackBars.IBlackBarsSelectionManager _blackBarsSelectionManager;
        private readonly Tobii.EyeX.Interaction.Tray.Oob.IOobManager _oobManager;
        private readonly Tobii.EyeX.Interaction.Foundation.Device.ITrackingDeviceTypeProvider _deviceInformation;
        private readonly Tobii.EyeX.Interaction.Tray.Vouchers.IVoucherManager _voucherManager;
        /// <summary>
        /// Copy of the black-bars manager's NeedUserConfirmation, taken in Run and refreshed by its
        /// change event. While true, Tracking shows the attentive icon instead of starting
        /// _trayEdiUpdater.
        /// </summary>
        private bool _showConfirmScreenAdjustmentsMessage;

        public TrayIconManager(ITrayIcon trayIcon, Tobii.EyeX.Interaction.Tray.TrayEdi.IEdiUpdater trayEdiUpdater, ISpinnerIconUpdater spinnerIconUpdater,
            ITrayStateProvider trayStateProvider, Tobii.EyeX.Interaction.Tray.BlackBars.IBlackBarsSelectionManager blackBarsSelectionManager,
            Tobii.EyeX.Interaction.Tray.Oob.IOobManager oobManager, Tobii.EyeX.Interaction.Foundation.Device.ITrackingDeviceTypeProvider deviceInformation,
            Tobii.EyeX.Interaction.Tray.Vouchers.IVoucherManager voucherManager)
            : base(trayStateProvider)
        {
            _trayIcon = trayIcon;
            _trayEdiUpdater = trayEdiUpdater;
            _spinnerIconUpdater = spinnerIconUpdater;
            _blackBarsSelectionManager = blackBarsSelectionManager;
            _oobManager = oobManager;
            _deviceInformation = deviceInformation;
            // If the NotifyIcon is still hidden here, the resolved icon is dropped and only the
            // stored image remains.
            _trayIcon.TrayIconImage = TrayIconImage.TobiiApp;
            _voucherManager = voucherManager;
        }

        /// <summary>
        /// base.Run first, then the subscriptions and the confirmation snapshot. One forced update
        /// follows, so the icon reflects the current state without waiting for an event.
        /// </summary>
        public override void Run()
        {
            this.LogInfo("TrayIconManager Run");
            base.Run();
            _blackBarsSelectionManager.NeedUserConfirmationChanged += BlackBarsSelectionManagerOnNeedUserConfirmationChanged;
            _showConfirmScreenAdjustmentsMessage = _blackBarsSelectionManager.NeedUserConfirmation;
            _deviceInformation.DeviceTypeChanged += DeviceInformationOnDeviceTypeChanged;
            _oobManager.IsOobModeActiveChanged += OobManagerOnIsOobModeActiveChanged;
            _voucherManager.ActiveVoucherChanged += OnActiveVoucherChanged;
            UpdateTrayIconAndToolTipText();
        }

        /// <summary>
        /// Unsubscribes the four sources Run subscribed to and halts _trayEdiUpdater.
        /// </summary>
        public override void Halt()
        {
            base.Halt();
            _deviceInformation.DeviceTypeChanged -= DeviceInformationOnDeviceTypeChanged;
            _oobManager.IsOobModeActiveChanged -= OobManagerOnIsOobModeActiveChanged;
            _blackBarsSelectionManager.NeedUserConfirmationChanged -= BlackBarsSelectionManagerOnNeedUserConfirmationChanged;
            _voucherManager.ActiveVoucherChanged -= OnActiveVoucherChanged;

            _trayEdiUpdater.Halt();
        }

        /// <summary>
        /// Shows the spinner with the shutting-down tooltip, then calls only base.Halt; the other
        /// subscriptions stay until Halt.
        /// </summary>
        public void ShowShuttingDown()
        {
            ToLoading().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_ShuttingDown);
            base.Halt();
        }

        protected override void OnTrayStateChanged()
        {
            UpdateTrayIconAndToolTipText();
        }

        /// <summary>
        /// Caches are cleared first so icons are rebuilt with the new badge flag rather than served
        /// as cached.
        /// </summary>
        private void OnActiveVoucherChanged(object sender, Tobii.EyeX.Interaction.Tray.Vouchers.VoucherMessage e)
        {
            ClearIconCaches();
            UpdateTrayIconAndToolTipText();
        }

        private void ClearIconCaches()
        {
            _trayIcon.ClearCache();
            _trayEdiUpdater.ClearCache();
        }

        /// <summary>
        /// Each static-image transition calls Reset so neither updater keeps running, and returns
        /// this so a tooltip call can be chained.
        /// </summary>
        private TrayIconManager ToAttentive()
        {
            Reset();
            _trayIcon.TrayIconImage = TrayIconImage.Attentive;
            return this;
        }

        private TrayIconManager ToGreeting()
        {
            Reset();
            _trayIcon.TrayIconImage = TrayIconImage.Greeting;
            return this;
        }

        /// <summary>
        /// Stops _trayEdiUpdater and starts the spinner, without calling Reset.
        /// </summary>
        private TrayIconManager ToLoading()
        {
            _trayEdiUpdater.StopUpdating();
            _spinnerIconUpdater.StartUpdating();

            return this;
        }

        private TrayIconManager ToApp()
        {
            Reset();
            _trayIcon.TrayIconImage = TrayIconImage.TobiiApp;
            return this;
        }

        private void Reset()
        {
            _trayEdiUpdater.StopUpdating();
            _spinnerIconUpdater.StopUpdating();
        }

        /// <summary>
        /// Stops the spinner and starts _trayEdiUpdater with the current badge flag.
        /// </summary>
        private TrayIconManager StartUpdating()
        {
            _spinnerIconUpdater.StopUpdating();
            _trayEdiUpdater.StartUpdating(_voucherManager.ShowBadgeForVoucher);
            return this;
        }

        private void WithTooltip(string tooltipText)
        {
            _trayIcon.Text = tooltipText;
        }

        private void ClearTooltip()
        {
            _trayIcon.Text = string.Empty;
        }

        /// <summary>
        /// Precedence: the two device types checked first win, then out-of-box mode, and only then
        /// TrayState. A state missing from the switch leaves icon and tooltip unchanged. The lock
        /// is re-entrant on the same thread, so the call from the confirmation handler, which
        /// already holds it, does not block.
        /// </summary>
        private void UpdateTrayIconAndToolTipText()
        {
            lock (HandleStateChangedLock)
            {
                if (_deviceInformation.DeviceType == Tobii.EyeX.Interaction.Foundation.Device.TrackingDeviceType.PCEyeDisplay)
                {
                    ToApp().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_Tracking);
                    return;
                }

                if (_deviceInformation.DeviceType == Tobii.EyeX.Interaction.Foundation.Device.TrackingDeviceType.PCHeyeVRHeadset)
                {
                    ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_VRHeadsetConnected);
                    return;
                }

                if (_oobManager.IsOobModeActive)
                {
                    ToApp().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_Tracking);
                    return;
                }

                switch (TrayState)
                {
                    case Tobii.EyeX.Interaction.Tray.TrayState.Initializing:
                        ToLoading().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_Loading);
                        break;

                    case Tobii.EyeX.Interaction.Tray.TrayState.Tracking:
                        // Tracking starts _trayEdiUpdater only once screen adjustments need no
                        // confirmation. Until then it shows the attentive icon with the
                        // not-configured tooltip.
                        if (_showConfirmScreenAdjustmentsMessage)
                        {
                            ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured);
                        }
                        else
                        {
                            StartUpdating().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_Tracking);
                        }
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.Configuring:
                        ToLoading().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_Configuring);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.InvalidMonitorSetup:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.NoDisplaySetupAndNoCalibrationProfile:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.NoCalibrationProfile:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.InvalidCalibration:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_EyeTrackingNotConfigured);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.Disconnected:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_NoEyeTrackerConnected);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.TrackingPaused:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_NoClientConnected);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.TrackingDisabled:
                    case Tobii.EyeX.Interaction.Tray.TrayState.TrackedMonitorNotAvailableForBuiltInTracker:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_TrackingIsDisabled);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.Strobe:
                        // Strobe shows the greeting image and sets the tooltip to an empty string.
                        ToGreeting().ClearTooltip();
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.Error:
                        ToAttentive().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_Error);
                        break;
                    case Tobii.EyeX.Interaction.Tray.TrayState.FirmwareUpdateInProgress:
                        ToLoading().WithTooltip(Tobii.EyeX.Interaction.UI.Common.Localization.LanguageResources.TrayIcon_ToolTip_UpdatingFirmware);
                        break;
                }
            }
        }

        private void BlackBarsSelectionManagerOnNeedUserConfirmationChanged(object sender, bool needUserConfirmation)
        {
            // The flag update and the redraw happen under one lock, so no other state change runs
            // between them.
            lock (HandleStateChangedLock)
            {
                _showConfirmScreenAdjustmentsMessage = needUserConfirmation;
                UpdateTrayIconAndToolTipText();
            }
        }

        /// <summary>
        /// The new value in the args is not used; the update reads the current value back from the
        /// manager.
        /// </summary>
        private void OobManagerOnIsOobModeActiveChanged(object sender, bool isOobModeActive)
        {
            UpdateTrayIconAndToolTipText();
        }

        private void DeviceInformationOnDeviceTypeChanged(object sender, Tobii.EyeX.Interaction.Foundation.Device.TrackingDeviceType deviceType)
        {
            UpdateTrayIconAndToolTipText();
        }
    }
}
