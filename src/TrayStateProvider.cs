/*
 * Combines the latest engine, interaction, firmware, device, configuration, profile and
 * enabled-tracking states into one TrayState, and raises TrayStateChanged whenever that value
 * changes. Run subscribes to every observer and seeds each snapshot field before the first
 * evaluation. Halt disposes the reboot timer and unsubscribes. Each change handler stores its
 * value under a shared lock and calls UpdateState, which walks a fixed priority order to pick the
 * state. A reboot-wait timer starts after a finished firmware update or when tracking is enabled,
 * and while it runs, disconnect and tracking states are shown as Initializing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Tobii.Common.Logging;
using Tobii.EyeX.Common.FirmwareUpdateContract;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Tray.Applications;
using Tobii.EyeX.Interaction.Tray.Foundation;
using Tobii.EyeX.Interaction.Tray.Timers;
using Tobii.Interaction;
using Tobii.Interaction.Framework;

namespace Tobii.EyeX.Interaction.Tray
{
	public class TrayStateProvider : ITrayStateProvider, ITrayModule
	{
		/// <summary>
		/// Milliseconds: a 15 second window after a firmware update or re-enabling tracking during
		/// which disconnect errors are shown as Initializing.
		/// </summary>
		private readonly int WaitForRebootTimeout = 15000;

		private readonly IApplicationManager _applicationManager;
		private readonly IEyeTrackingDeviceStatusObserver _eyeTrackingDeviceStatusObserver;
		private readonly IEyetrackingConfigurationStatusObserver _eyetrackingConfigurationStatusObserver;
		private readonly IProfileNameStateObserver _profileNameStateObserver;
		private readonly IFirmwareUpdateStateObserver _firmwareUpdateStateObserver;
		private readonly IEyeTrackingEnabledStateObserver _eyeTrackingEnabledStateObserver;
		private readonly ITimerFactory _timerFactory;
		private readonly IProfilesStateObserver _profilesStateObserver;

		/// <summary>
		/// Guards every snapshot field and the TrayState setter. UpdateState takes it again while
		/// callers already hold it, which works because Monitor locks are reentrant.
		/// </summary>
		private readonly object _handleStateChangedLock = new object();
		/// <summary>
		/// Guards only _waitForRebootTimer. It is always taken inside or after the state lock,
		/// never around it, so the two locks cannot deadlock each other.
		/// </summary>
		private readonly object _timerLock = new object();

		private EyeTrackingDeviceStatus _eyeTrackingDeviceStatus;
		private EyeTrackingConfigurationStatus _eyeTrackingConfigurationStatus;
		private List<string> _profiles = new List<string>();
		private TrayState _trayState;

		private string _profileName;
		private ApplicationState _eyeXInteractionState;
		private ApplicationState _eyeXEngineState;
		private FirmwareUpdateInformation.UpdateState _firmwareUpdateState;
		private bool _eyeTrackingEnabled;
		/// <summary>
		/// Created lazily on the first wait and reused after that. It is null before then and again
		/// after Halt.
		/// </summary>
		private ITimer _waitForRebootTimer;

		public event EventHandler<TrayState> TrayStateChanged;

		public TrayState TrayState
		{
			get { return _trayState; }
			// The setter is only reached from UpdateState, so TrayStateChanged fires while the
			// state lock is held, on whichever thread delivered the triggering change.
			private set
			{
				// Setting the same value is a no-op, so repeated evaluations with unchanged inputs
				// raise no event.
				if (_trayState == value)
				{
					return;
				}
				this.LogInfo("TrayManager: TrayState changed from " + _trayState + " to " + value);
				_trayState = value;
				TrayStateChanged?.Invoke(this, _trayState);
			}
		}

		public TrayStateProvider(
			IApplicationManager applicationManager,
			IEyeTrackingDeviceStatusObserver eyeTrackingDeviceStatusObserver,
			IEyetrackingConfigurationStatusObserver eyetrackingConfigurationStatusObserver,
			IProfileNameStateObserver profileNameStateObserver,
			IFirmwareUpdateStateObserver firmwareUpdateStateObserver,
			IEyeTrackingEnabledStateObserver eyeTrackingEnabledStateObserver,
			ITimerFactory timerFactory,
			IProfilesStateObserver profilesStateObserver)
		{
			_applicationManager = applicationManager;
			_eyeTrackingDeviceStatusObserver = eyeTrackingDeviceStatusObserver;
			_eyetrackingConfigurationStatusObserver = eyetrackingConfigurationStatusObserver;
			_profileNameStateObserver = profileNameStateObserver;
			_firmwareUpdateStateObserver = firmwareUpdateStateObserver;
			_eyeTrackingEnabledStateObserver = eyeTrackingEnabledStateObserver;
			_timerFactory = timerFactory;
			_profilesStateObserver = profilesStateObserver;
			// Starts as Initializing, so the first UpdateState in Run raises an event only if the
			// computed state differs.
			_trayState = TrayState.Initializing;
		}

		public void Run()
		{
			this.LogInfo("Tray state provider run started");

			// Each subscribe comes before its read, all under the lock. A change that arrives
			// meanwhile blocks on the lock and is applied after seeding, so it overwrites the
			// seeded value instead of being lost.
			lock (_handleStateChangedLock)
			{
				_eyeTrackingDeviceStatusObserver.Changed += EyeTrackingDeviceStatusObserverOnChanged;
				// When an observer has no value yet, the fallbacks are Pending, Unknown, an empty
				// name, tracking enabled, no profiles and firmware Done.
				_eyeTrackingDeviceStatus = _eyeTrackingDeviceStatusObserver.GetValueOrDefault(EyeTrackingDeviceStatus.Pending);

				_eyetrackingConfigurationStatusObserver.Changed += EyetrackingConfigurationStatusObserverOnChanged;
				_eyeTrackingConfigurationStatus = _eyetrackingConfigurationStatusObserver.GetValueOrDefault(EyeTrackingConfigurationStatus.Unknown);

				_profileNameStateObserver.Changed += ProfileNameStateObserverOnChanged;
				_profileName = _profileNameStateObserver.GetValueOrDefault("");

				_applicationManager.EyeXEngineStateChanged += ApplicationManagerOnEyeXEngineStateChanged;
				_eyeXEngineState = _applicationManager.EyeXEngineState;
				_applicationManager.EyeXInteractionStateChanged += ApplicationManagerOnEyeXInteractionStateChanged;
				_eyeXInteractionState = _applicationManager.EyeXInteractionState;
				_eyeTrackingEnabledStateObserver.Changed += EyeTrackingEnabledStateObserverOnChanged;
				_eyeTrackingEnabled = _eyeTrackingEnabledStateObserver.GetValueOrDefault(true);

				_profilesStateObserver.Changed += OnProfilesStateChanged;
				_profiles = _profilesStateObserver.GetValueOrDefault(new List<string>());

				_firmwareUpdateStateObserver.Changed += FirmwareUpdateStateObserverOnChanged;
				var state = _firmwareUpdateStateObserver.GetValueOrDefault(FirmwareUpdateInformation.UpdateState.Done);
				// The firmware state goes through the same handler as live changes, so it also
				// runs the reboot-wait transition check and an evaluation.
				HandleFirmwareUpdateState(state);
				
				UpdateState();
			}
			this.LogInfo("Tray state provider run done");
		}

		public void Halt()
		{
			// The timer is disposed before the observers are detached, which removes its Tick
			// handler so no timeout evaluation runs afterwards.
			DisposeWaitForRebootTimer();

			_eyeTrackingDeviceStatusObserver.Changed -= EyeTrackingDeviceStatusObserverOnChanged;
			_eyetrackingConfigurationStatusObserver.Changed -= EyetrackingConfigurationStatusObserverOnChanged;
			_profileNameStateObserver.Changed -= ProfileNameStateObserverOnChanged;
			_applicationManager.EyeXEngineStateChanged -= ApplicationManagerOnEyeXEngineStateChanged;
			_applicationManager.EyeXInteractionStateChanged -= ApplicationManagerOnEyeXInteractionStateChanged;
			_eyeTrackingEnabledStateObserver.Changed -= EyeTrackingEnabledStateObserverOnChanged;
			_firmwareUpdateStateObserver.Changed -= FirmwareUpdateStateObserverOnChanged;
			_profilesStateObserver.Changed -= OnProfilesStateChanged;
		}

		private void ApplicationManagerOnEyeXInteractionStateChanged(object sender, ApplicationState applicationState)
		{
			lock (_handleStateChangedLock)
			{
				_eyeXInteractionState = applicationState;
				this.LogInfo("EyeX Interaction state changed to " + _eyeXInteractionState);

				UpdateState();
			}
		}

		private void ApplicationManagerOnEyeXEngineStateChanged(object sender, ApplicationState applicationState)
		{
			lock (_handleStateChangedLock)
			{
				this.LogInfo("EyeX Engine state change " + applicationState);

				_eyeXEngineState = applicationState;

				UpdateState();
			}
		}

		/// <summary>
		/// Invalid values are ignored and the last known value is kept; the same applies in every
		/// other observer handler.
		/// </summary>
		private void EyeTrackingEnabledStateObserverOnChanged(object sender, EngineStateValue<bool> engineStateValue)
		{
			if (!engineStateValue.IsValid)
			{
				return;
			}

			lock (_handleStateChangedLock)
			{
				_eyeTrackingEnabled = engineStateValue.Value;
				this.LogInfo($"Eye tracking enabled state change {_eyeTrackingEnabled}");

				// Only enabling restarts the wait. For 15 s afterwards a temporary
				// DeviceNotConnected or TrackingOtherApp shows Initializing instead of Error.
				if (_eyeTrackingEnabled)
				{
					StartWaitingForReboot();
				}

				UpdateState();
			}
		}

		private void OnProfilesStateChanged(object sender, EngineStateValue<List<string>> e)
		{
			lock (_handleStateChangedLock)
			{
				// The null and validity checks happen inside the lock; an invalid value leaves the
				// previous profile list in place.
				if (e == null || !e.IsValid) return;

				_profiles = e.Value;
				UpdateState();
			}
		}

		private bool IsWaitingForReboot()
		{
			lock (_timerLock)
			{
				// False when no timer has been created yet or when it has been stopped.
				return _waitForRebootTimer?.IsEnabled == true;
			}
		}

		private bool IsFirmwareUpdateInProgress => _firmwareUpdateState == FirmwareUpdateInformation.UpdateState.UpdateInProgress;

		private bool IsTrackerInMalFunctioningState => _firmwareUpdateState == FirmwareUpdateInformation.UpdateState.Error;

		/// <summary>
		/// Each call gives a full interval counted from the latest trigger: an existing timer is
		/// stopped and started again to reset it. Tick is subscribed only when the timer is
		/// created, so repeated calls never add duplicate handlers.
		/// </summary>
		private void StartWaitingForReboot()
		{
			lock (_timerLock)
			{
				if (_waitForRebootTimer == null)
				{
					_waitForRebootTimer = _timerFactory.CreateSystemTimer();
					_waitForRebootTimer.Interval = TimeSpan.FromMilliseconds(WaitForRebootTimeout);
					_waitForRebootTimer.Tick += WaitForRebootTimerOnElapsed;
				}
				else
				{
					_waitForRebootTimer.StopTimer();
				}
				_waitForRebootTimer.StartTimer();
			}
		}

		private void StopWaitingForReboot()
		{
			this.LogInfo("Stop waiting for reboot");
			lock (_timerLock)
			{
				_waitForRebootTimer?.StopTimer();
			}
		}

		private void DisposeWaitForRebootTimer()
		{
			lock (_timerLock)
			{
				if (_waitForRebootTimer == null)
				{
					return;
				}

				_waitForRebootTimer.Tick -= WaitForRebootTimerOnElapsed;
				_waitForRebootTimer.Dispose();
				_waitForRebootTimer = null;
			}
		}

		/// <summary>
		/// Runs on the timer's thread. Stopping first makes IsWaitingForReboot false, so the
		/// following evaluation turns a still-disconnected device from Initializing into Error.
		/// </summary>
		private void WaitForRebootTimerOnElapsed(object sender, EventArgs eventArgs)
		{
			this.LogInfo("Timeout waiting for reboot");
			StopWaitingForReboot();

			UpdateState();
		}

		private void ProfileNameStateObserverOnChanged(object sender, EngineStateValue<string> engineStateValue)
		{
			if (!engineStateValue.IsValid)
			{
				return;
			}

			lock (_handleStateChangedLock)
			{
				_profileName = engineStateValue.Value;
				this.LogInfo("Profile name state change " + _profileName);

				UpdateState();
			}
		}

		private void EyeTrackingDeviceStatusObserverOnChanged(object sender, EngineStateValue<EyeTrackingDeviceStatus> engineStateValue)
		{
			if (!engineStateValue.IsValid)
			{
				return;
			}

			lock (_handleStateChangedLock)
			{
				_eyeTrackingDeviceStatus = engineStateValue.Value;
				this.LogInfo($"EyeTrackingDeviceStatus state change {_eyeTrackingDeviceStatus}");

				UpdateState();
			}
		}

		private void EyetrackingConfigurationStatusObserverOnChanged(object sender, EngineStateValue<EyeTrackingConfigurationStatus> engineStateValue)
		{
			if (!engineStateValue.IsValid)
			{
				return;
			}

			lock (_handleStateChangedLock)
			{
				_eyeTrackingConfigurationStatus = engineStateValue.Value;
				this.LogInfo($"EyeTrackingConfigurationStatus state change {_eyeTrackingConfigurationStatus}");

				UpdateState();
			}
		}

		private void FirmwareUpdateStateObserverOnChanged(object sender, EngineStateValue<FirmwareUpdateInformation.UpdateState> value)
		{
			// Logs before the validity check, so invalid values are recorded even though they are
			// ignored.
			this.LogInfo("FirmwareUpdateStateObserverOnChanged state: " + value);
			if (!value.IsValid)
			{
				return;
			}

			HandleFirmwareUpdateState(value.Value);
		}

		/// <summary>
		/// The wait starts only on the transition from UpdateInProgress to Done. For example, with
		/// DeviceNotConnected reported after the update finishes, the tray shows Initializing for
		/// 15 s, then Error if the device has not come back.
		/// </summary>
		private void HandleFirmwareUpdateState(FirmwareUpdateInformation.UpdateState state)
		{
			lock (_handleStateChangedLock)
			{
				var wasFirmwareUpdateInprogress = IsFirmwareUpdateInProgress;
				_firmwareUpdateState = state;
				if (wasFirmwareUpdateInprogress && _firmwareUpdateState == FirmwareUpdateInformation.UpdateState.Done)
				{
					StartWaitingForReboot();
				}
				UpdateState();
			}
		}

		/// <summary>
		/// Callers already hold the lock except the timer handler, which enters it here.
		/// </summary>
		private void UpdateState()
		{
			lock (_handleStateChangedLock)
			{
				this.LogInfo($"Update state: eyeTrackingDeviceStatus {_eyeTrackingDeviceStatus}, eyeTrackingEnabled {_eyeTrackingEnabled}, configurationStatus {_eyeTrackingConfigurationStatus}, EyeX Engine state {_eyeXEngineState}, EyeX Interaction state {_eyeXInteractionState}");

				// Engine and interaction services take priority over all tracker state: NotRunning
				// shows Error, any other non-running state shows Initializing.
				if (_eyeXEngineState != ApplicationState.Running)
				{
					TrayState = _eyeXEngineState == ApplicationState.NotRunning ? TrayState.Error : TrayState.Initializing;
					return;
				}

				if (_eyeXInteractionState != ApplicationState.Running)
				{
					TrayState = _eyeXInteractionState == ApplicationState.NotRunning ? TrayState.Error : TrayState.Initializing;
					return;
				}

				// A firmware update outranks every device status, and a firmware Error outranks
				// them too.
				if (IsFirmwareUpdateInProgress)
				{
					TrayState = TrayState.FirmwareUpdateInProgress;
					return;
				}

				if (IsTrackerInMalFunctioningState)
				{
					TrayState = TrayState.Error;
					return;
				}

				// Most statuses map to TrackingDisabled when tracking is switched off.
				// BackgroundMode and Pending ignore that flag, and DeviceNotConnected and
				// TrackingOtherApp depend only on the reboot wait.
				switch (_eyeTrackingDeviceStatus)
				{
					case EyeTrackingDeviceStatus.Tracking:
						if (_eyeTrackingEnabled)
						{
							// Tracking right after a reboot is still Initializing until the wait
							// ends, rather than flashing Tracking.
							TrayState = IsWaitingForReboot() ? TrayState.Initializing : TrayState.Tracking;
						}
						else
						{
							TrayState = TrayState.TrackingDisabled;
						}

						break;
					case EyeTrackingDeviceStatus.DeviceValid:
						TrayState = _eyeTrackingEnabled ? TrayState.Initializing : TrayState.TrackingDisabled;
						break;
					case EyeTrackingDeviceStatus.Pending:
						TrayState = TrayState.Initializing;
						break;
					case EyeTrackingDeviceStatus.ConfigurationRequired:
						// An enabled tracker that needs configuration is resolved from the
						// configuration status and profiles.
						if (_eyeTrackingEnabled)
						{
							HandleInvalidConfiguration();
						}
						else
						{
							TrayState = TrayState.TrackingDisabled;
						}

						break;
					case EyeTrackingDeviceStatus.ConfiguringDevice:
						TrayState = _eyeTrackingEnabled ? TrayState.Configuring : TrayState.TrackingDisabled;
						break;
					case EyeTrackingDeviceStatus.ColdStart:
						TrayState = _eyeTrackingEnabled ? TrayState.Initializing : TrayState.TrackingDisabled;
						break;
					case EyeTrackingDeviceStatus.Recovery:
						TrayState = _eyeTrackingEnabled ? TrayState.Initializing : TrayState.TrackingDisabled;
						break;
					case EyeTrackingDeviceStatus.DeviceNotConnected:
					case EyeTrackingDeviceStatus.TrackingOtherApp:
						// Expected while the tracker restarts, so these show Initializing during
						// the reboot wait and Error afterwards.
						TrayState = IsWaitingForReboot() ? TrayState.Initializing : TrayState.Error;
						break;
					case EyeTrackingDeviceStatus.BackgroundMode:
						TrayState = TrayState.Strobe;
						break;
					// A status missing from the switch leaves TrayState at its previous value.
					default:
						this.LogInfo($"Unhandled eye tracking device status {_eyeTrackingDeviceStatus}");
						break;
				}

				// Any settled state other than Initializing ends the wait early; a device that is
				// still pending, gone or restarting keeps it running until the timer fires.
				if (IsWaitingForReboot() && TrayState != TrayState.Initializing)
				{
					// Only reached when the computed state is settled. For example, Tracking after
					// the wait has begun still maps to Initializing and does not end the wait.
					StopWaitingForReboot();
				}
			}
		}

		/// <summary>
		/// Sets TrayState only for the listed configuration statuses. Ok, Unknown and any other
		/// value leave it at the previous state. It runs under the state lock because UpdateState
		/// is its only caller.
		/// </summary>
		private void HandleInvalidConfiguration()
		{
			this.LogInfo($"Invalid configuration {_eyeTrackingConfigurationStatus}");
			switch (_eyeTrackingConfigurationStatus)
			{
				case EyeTrackingConfigurationStatus.UserNotPresent:
					// With no user present, any stored profile means a calibration exists but is
					// not valid; with none stored, the user is asked to create a profile.
					TrayState = _profiles.Any() ? TrayState.InvalidCalibration : TrayState.NoCalibrationProfile;
					break;
				case EyeTrackingConfigurationStatus.UserNotCalibrated:
					// A null or empty current profile name counts as having no calibration
					// profile.
					TrayState = string.IsNullOrEmpty(_profileName) ? TrayState.NoCalibrationProfile : TrayState.InvalidCalibration;
					break;
				case EyeTrackingConfigurationStatus.WrongTrackerCalibrationState:
					TrayState = TrayState.Error;
					break;
				case EyeTrackingConfigurationStatus.TrackedMonitorNotAvailableForBuiltInTracker:
					TrayState = TrayState.TrackedMonitorNotAvailableForBuiltInTracker;
					break;
				case EyeTrackingConfigurationStatus.Ok:
					break;
			}
		}
	}
}
