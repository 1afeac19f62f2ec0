/*
 * Decides when the user must confirm black bars mode because the engine is adapting to a
 * non-native aspect ratio, and drives a tray notification from that decision. Run subscribes to
 * adaptation, tray state and out-of-box mode changes, each of which recomputes
 * NeedUserConfirmation under one lock, and to screen bound changes, which only reset the
 * resolution check. A change of the flag shows the duplicate-display notification after a delay or
 * withdraws it. The user's response returns through HandleNotification, which confirms the
 * selection and so clears the flag. Halt removes the subscriptions Run added.
 */
using System;
using System.Threading.Tasks;
using Caliburn.Micro;
using Tobii.Common.Logging;
using Tobii.EyeX.Common;
using Tobii.EyeX.Common.Mathematics;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.Oob;
using Tobii.EyeX.Interaction.Tray.TrayNotifications;
using Tobii.EyeX.Interaction.Tray.ViewModels;
using Tobii.EyeX.Interaction.UI.Common.Localization;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.BlackBars
{
    public class BlackBarsSelectionManager : IBlackBarsSelectionManager, INotificationProvider, ITrayModule
    {
        private readonly INonNativeAspectRatioAdaptionActiveStateObserver _nonNativeAspectRatioAdaptionActiveStateObserver;
        private readonly IBlackBarsModeSelector _blackBarsModeSelector;
        private readonly ITrayStateProvider _trayStateProvider;
        private readonly IOobManager _oobManager;
        private readonly EyeTrackingScreenManager _screenManager;

        /// <summary>
        /// Guards _confirmed, _adaptionActive and the recompute. Monitor locks are reentrant, so
        /// RefreshNeedUserConfirmation can lock again inside callers that already hold it.
        /// </summary>
        private readonly object _handleStateChangedLock = new object();
        private bool _needUserConfirmation;
        /// <summary>
        /// Set when the user answers the notification or confirmation is requested; cleared on each
        /// report of active adaptation, so every new activation needs a fresh confirmation.
        /// </summary>
        private bool _confirmed;
        private bool _adaptionActive;
        /// <summary>
        /// Size of the tracked screen when the notification was last sent; reset to Empty on a
        /// bounds change so the next check counts as new.
        /// </summary>
        private Rectangle _checkResolutionRectangle = Rectangle.Empty;

        public BlackBarsSelectionManager(INonNativeAspectRatioAdaptionActiveStateObserver nonNativeAspectRatioAdaptionActiveStateObserver,
                                         IBlackBarsModeSelector blackBarsModeSelector,
                                         ITrayStateProvider trayStateProvider,
                                         IOobManager oobManager,
                                         EyeTrackingScreenManager screenManager)
        {
            _nonNativeAspectRatioAdaptionActiveStateObserver = nonNativeAspectRatioAdaptionActiveStateObserver;
            _blackBarsModeSelector = blackBarsModeSelector;
            _trayStateProvider = trayStateProvider;
            _oobManager = oobManager;
            _screenManager = screenManager;

            // Five seconds pass between the flag turning on and the notification appearing; if the
            // flag clears within that wait, the deferred check suppresses it.
            DelayTimeMsBeforeShowingDuplicateDisplayNotification = 5000f;
        }

        public event EventHandler<bool> NeedUserConfirmationChanged;

        public double DelayTimeMsBeforeShowingDuplicateDisplayNotification { get; set; }

        public void Run()
        {
            // Writing the field directly bypasses the setter, so this reset raises no change
            // event.
            _needUserConfirmation = false;
            _nonNativeAspectRatioAdaptionActiveStateObserver.Changed += NonNativeAspectRatioAdaptionActiveStateObserverOnChanged;
            _adaptionActive = _nonNativeAspectRatioAdaptionActiveStateObserver.GetValueOrDefault(false);
            _trayStateProvider.TrayStateChanged += TrayStateProviderOnTrayStateChanged;
            _oobManager.IsOobModeActiveChanged += OobManagerOnIsOobModeActiveChanged;
            _screenManager.TrackedScreenBoundsChanged += OnTrackedScreenBoundsChanged;

            RefreshNeedUserConfirmation();

            // The handler is attached only after the first recompute, so that recompute does not
            // reach it; Run then shows the notification explicitly if confirmation is already
            // needed.
            NeedUserConfirmationChanged += BlackBarsSelectionManagerOnNeedUserConfirmationChanged;

            if (NeedUserConfirmation)
            {
                DisplayDuplicateDisplayAdaptionActiveNotification();
            }
        }

        public void Halt()
        {
            _nonNativeAspectRatioAdaptionActiveStateObserver.Changed -= NonNativeAspectRatioAdaptionActiveStateObserverOnChanged;
            _trayStateProvider.TrayStateChanged -= TrayStateProviderOnTrayStateChanged;
            _oobManager.IsOobModeActiveChanged -= OobManagerOnIsOobModeActiveChanged;
            _screenManager.TrackedScreenBoundsChanged -= OnTrackedScreenBoundsChanged;

            NeedUserConfirmationChanged -= BlackBarsSelectionManagerOnNeedUserConfirmationChanged;
        }

        public bool NeedUserConfirmation
        {
            get
            {
                return _needUserConfirmation;
            }
            private set
            {
                // Because of this guard, the change event fires only on a real transition, so
                // repeated recomputes with the same result neither resend nor remove the
                // notification.
                if (value == _needUserConfirmation)
                {
                    return;
                }
                _needUserConfirmation = value;
                // The setter is called only from RefreshNeedUserConfirmation, so subscribers
                // always run while the lock is held.
                NeedUserConfirmationChanged?.Invoke(this, value);
            }
        }

        /// <summary>
        /// showView true opens the selection window first. Either way the selection counts as
        /// confirmed and the recompute clears the flag, which withdraws the notification through
        /// the change handler.
        /// </summary>
        public void ConfirmBlackBarsSelection(bool showView = true)
        {
            if (showView)
            {
                _blackBarsModeSelector.Show();
            }
            lock (_handleStateChangedLock)
            {
                _confirmed = true;
                RefreshNeedUserConfirmation();
            }
        }

        private void NonNativeAspectRatioAdaptionActiveStateObserverOnChanged(object sender, EngineStateValue<bool> engineStateValue)
        {
            lock (_handleStateChangedLock)
            {
                // An unknown adaptation state counts as inactive.
                _adaptionActive = engineStateValue.GetValueOrDefault(false);

                // A report of active adaptation resets confirmation; an inactive report leaves
                // _confirmed unchanged.
                if (_adaptionActive)
                {
                    _confirmed = false;
                }

                RefreshNeedUserConfirmation();
            }
        }

        private void TrayStateProviderOnTrayStateChanged(object sender, TrayState trayState)
        {
            RefreshNeedUserConfirmation();
        }

        private void OobManagerOnIsOobModeActiveChanged(object sender, bool isOobModeActive)
        {
            RefreshNeedUserConfirmation();
        }

        private void RefreshNeedUserConfirmation()
        {
            lock (_handleStateChangedLock)
            {
                var trayState = _trayStateProvider.TrayState;

                // Example: adaptation active, not confirmed, out-of-box mode off and tray in
                // InvalidCalibration gives true; the same with the tray in any state other than
                // the three listed gives false.
                NeedUserConfirmation = _adaptionActive && !_confirmed && !_oobManager.IsOobModeActive && (trayState == TrayState.Tracking ||
                                                                                                          trayState == TrayState.NoCalibrationProfile ||
                                                                                                          trayState == TrayState.InvalidCalibration);
            }
        }

        private void DisplayDuplicateDisplayAdaptionActiveNotification()
        {
            this.LogInfo("Non native aspect ratio detected");
            // The continuation runs after the delay and rechecks the flag, so a confirmation or
            // state change during the wait cancels the notification.
            Task.Delay(TimeSpan.FromMilliseconds(DelayTimeMsBeforeShowingDuplicateDisplayNotification)).ContinueWith(task =>
                                                                                                                      {
                                                                                                                          // SameResolutionAsPrevious also records the current
                                                                                                                          // size, so the notification is sent at most once per
                                                                                                                          // screen size until the bounds change.
                                                                                                                          if (NeedUserConfirmation && !SameResolutionAsPrevious())
                                                                                                                          {
                                                                                                                              var unsupportedAspectRatioNotification = new UserNotification(
                                                                                    NotificationIdentity.DuplicatedDisplay,
                                                                                    LanguageResources.TrayNotifiationManagerStatusChanged_MessageHeading_DuplicateScreenMessage,
                                                                                    LanguageResources.TrayNotifiationManagerStatusChanged_MessageBody_DuplicateScreenMessage,
                                                                                    null,
                                                                                    NotificationType.Info,
                                                                                    "",
                                                                                    false,
                                                                                    NotificationResponseType.ActedOn | NotificationResponseType.Dissmissed,
                                                                                    "");
                                                                                              SendNotification(unsupportedAspectRatioNotification);
                                                                                    }
                                                                               });
        }

        private void OnTrackedScreenBoundsChanged(object sender, ScreenBoundsChangedEventArgs e)
        {
            // Forgetting the recorded size lets the next delayed check send the notification
            // again.
            _checkResolutionRectangle = Rectangle.Empty;
        }

        /// <summary>
        /// Sizes match when width and height each differ by less than half a unit. Example:
        /// recorded 1920×1080 and current 1920×1080 returns true; current 2560×1440 returns false
        /// and records 2560×1440.
        /// </summary>
        private bool SameResolutionAsPrevious()
        {
            var newResolution = _screenManager.TrackedScreen.DeviceBounds;
            if (Math.Abs(_checkResolutionRectangle.Width - newResolution.Width) < 0.5 &&
                Math.Abs(_checkResolutionRectangle.Height - newResolution.Height) < 0.5)
            {
                this.LogDebug("Notification about the changed the same resolution again");

                return true;
            }

            _checkResolutionRectangle = newResolution;
            return false;
        }

        /// <summary>
        /// True schedules the delayed notification; false removes any shown one at once.
        /// </summary>
        private void BlackBarsSelectionManagerOnNeedUserConfirmationChanged(object sender, bool needUserConfirmation)
        {
            if (needUserConfirmation)
            {
                DisplayDuplicateDisplayAdaptionActiveNotification();
            }
            else
            {
                RemoveNotification(NotificationIdentity.DuplicatedDisplay);
            }
        }

        public event EventHandler<UserNotification> NotificationSent;
        public event EventHandler<NotificationIdentity> NotificationRemoved;
        /// <summary>
        /// Only the duplicate-display notification is routed to this provider.
        /// </summary>
        public bool CanHandleNotifications(NotificationIdentity notificationIdentity)
        {
            return notificationIdentity == NotificationIdentity.DuplicatedDisplay;
        }

        /// <summary>
        /// A timeout leaves the flag set so confirmation is still pending. Any other response
        /// confirms the selection, and only ActedOn also opens the window.
        /// </summary>
        public void HandleNotification(NotificationResponseEventArgs notificationArgs)
        {
            if (notificationArgs.ResponseType != NotificationResponseType.TimedOut)
            {
                bool showBlackBarsState = notificationArgs.ResponseType == NotificationResponseType.ActedOn;
                ConfirmBlackBarsSelection(showBlackBarsState);
            }
        }

        public void SendNotification(UserNotification notification)
        {
            NotificationSent?.Invoke(this, notification);
        }

        public void RemoveNotification(NotificationIdentity identity)
        {
            NotificationRemoved?.Invoke(this, identity);
        }
    }
}
