/*
 * Works out, for each tray feature, whether it is NotAvailable, Disabled or Enabled. It judges
 * from the gaze constraint levels reported by the availability controller, the eye tracker's
 * integration type and generation, and the tray state. Run subscribes to these sources and reads
 * their starting values. Each change handler then stores the new value and calls Refresh, which
 * turns three constraint levels into feature-set flags, rebuilds the state dictionary from the
 * required-set mapping and raises TrayFeatureAvailabilityChanged. GetTrayFeatureState reads that
 * dictionary under the same lock, so it works only after Run's first Refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tobii.Common.Logging;
using Tobii.EyeX.Interaction.Core;
using Tobii.EyeX.Interaction.Core.Constraints;
using Tobii.EyeX.Interaction.Core.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.EyeX.Interaction.Settings.AvailabilityControl;
using Tobii.EyeX.Interaction.Settings.Configuration;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.TrayFeatures
{
	public class TrayFeatureAvailabilityManager : TrayModuleBase, ITrayFeatureAvailabilityManager
	{
		private readonly IAvailabilityController _availabilityController;
		private readonly IEyeTrackerInfoGenerationObserver _eyeTrackerInfoGenerationObserver;
		private readonly IEyeTrackerIntegrationTypeStateObserver _eyeTrackerIntegrationTypeStateObserver;
		private readonly IGazeTrackingCapabilityEnabledObserver _gazeTrackingCapabilityEnabledObserver;
		/// <summary>
		/// Constraint levels start as Blocked, so until Run reads the real values, every set built
		/// from them lacks Gaze.
		/// </summary>
		private ConstraintLevel _availableDeviceGazeConstraintLevel = ConstraintLevel.Blocked;
		private ConstraintLevel _currentDeviceGazeConstraintLevel = ConstraintLevel.Blocked;
		private string _eyeTrackerGeneration;
		private string _eyeTrackerIntegrationType;
		/// <summary>
		/// Latched true the first time the integration type is peripheral and never cleared. It
		/// feeds the highest-ever set, so features that need Peripheral for visibility stay visible
		/// after that tracker is gone.
		/// </summary>
		private bool _hasHadPeripheralTrackerConnected;
		private ConstraintLevel _highestEverDeviceGazeConstraintLevel = ConstraintLevel.Blocked;
		/// <summary>
		/// Read once in the constructor. When true, Beta is added to every set built by
		/// GetTrayFeatureSet.
		/// </summary>
		private readonly bool _isBetaVersion;

		/// <summary>
		/// Cleared and refilled on every Refresh. It is empty until Run's first Refresh, so
		/// GetTrayFeatureState throws KeyNotFoundException before then.
		/// </summary>
		private readonly Dictionary<TrayFeature, TrayFeatureState> _currentTrayFeatureStates =
			new Dictionary<TrayFeature, TrayFeatureState>();

		/// <summary>
		/// Each feature's RequiredFeatureSet supplies two masks. EnabledFeatures must be contained
		/// in the highest-ever set for the feature to be visible and in the current set for it to
		/// be enabled. AvailableFeatures must be contained in the available set for both.
		/// </summary>
		private readonly Dictionary<TrayFeature, RequiredFeatureSet> _trayFeatureToRequiredFeatureSetMapping =
			new Dictionary<TrayFeature, RequiredFeatureSet>
			{
				{
					TrayFeature.CreateNewProfile,
					new RequiredFeatureSet(TrayFeatureSet.Gaze, TrayFeatureSet.None)
				},
				{
					TrayFeature.ChangeCalibrationProfile,
					new RequiredFeatureSet(TrayFeatureSet.Gaze, TrayFeatureSet.None)
				},
				{
					TrayFeature.ImproveCalibration,
					new RequiredFeatureSet(TrayFeatureSet.Gaze, TrayFeatureSet.None)
				},
				{TrayFeature.GuestCalibration, new RequiredFeatureSet(TrayFeatureSet.Gaze, TrayFeatureSet.None)},
				{TrayFeature.TestEyeTracking, new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Gaze)},
				{
					TrayFeature.EnableDisableEyeTracker,
					new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Presence)
				},
				{TrayFeature.GazeTrace, new RequiredFeatureSet(TrayFeatureSet.Gaze, TrayFeatureSet.None)},
				{
					TrayFeature.SetupDisplay,
					new RequiredFeatureSet(TrayFeatureSet.Gaze | TrayFeatureSet.Peripheral, TrayFeatureSet.None)
				},
				{TrayFeature.Intro, new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Gaze)},
				{TrayFeature.ProductOverview, new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Gaze)},
				{TrayFeature.GamesAndApps, new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Presence)},
				{TrayFeature.Extensions, new RequiredFeatureSet(TrayFeatureSet.Presence, TrayFeatureSet.Gaze)},
				{TrayFeature.Settings, new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Presence)},
				{TrayFeature.GazeEdi, new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Gaze)},
				{TrayFeature.PresenceEdi, new RequiredFeatureSet(TrayFeatureSet.None, TrayFeatureSet.Presence)}
			};

		public TrayFeatureAvailabilityManager(IUserSettings userSettings,
			IAvailabilityController availabilityController,
			ITrayStateProvider trayStateProvider,
			IEyeTrackerIntegrationTypeStateObserver eyeTrackerIntegrationTypeStateObserver,
			IEyeTrackerInfoGenerationObserver eyeTrackerInfoGenerationObserver,
			IGazeTrackingCapabilityEnabledObserver gazeTrackingCapabilityEnabledObserver)
			: base(trayStateProvider)
		{
			_availabilityController = availabilityController;
			_eyeTrackerIntegrationTypeStateObserver = eyeTrackerIntegrationTypeStateObserver;
			_eyeTrackerInfoGenerationObserver = eyeTrackerInfoGenerationObserver;
			// Compared only here, so a later change of release maturity level has no effect on
			// this instance.
			_isBetaVersion = userSettings.ReleaseMaturityLevel == ConstraintAttributes.ReleaseMaturity.Beta;
			_eyeTrackerInfoGenerationObserver = eyeTrackerInfoGenerationObserver;
			_gazeTrackingCapabilityEnabledObserver = gazeTrackingCapabilityEnabledObserver;
		}

		private void EyeTrackerInfoGenerationChanged(object sender, EngineStateValue<string> e)
		{
			// Invalid values are ignored and the last generation is kept. A valid one triggers a
			// full Refresh, which reapplies the per-generation override.
			if (e.IsValid)
			{
				_eyeTrackerGeneration = e.Value;
				Refresh();
			}
		}

		public event EventHandler TrayFeatureAvailabilityChanged;

		public TrayFeatureState GetTrayFeatureState(TrayFeature trayFeature)
		{
			// Holding the shared lock means the dictionary is never read while half rebuilt. An
			// unknown feature, or a call before the first Refresh, throws KeyNotFoundException.
			lock (HandleStateChangedLock)
			{
				return _currentTrayFeatureStates[trayFeature];
			}
		}

		public override void Run()
		{
			base.Run();

			this.LogInfo("TrayFeatureAvailabilityManager run");

			// Each source is subscribed before its starting value is read, so a change that lands
			// in between still reaches a handler and refreshes. A level the controller has no
			// value for defaults to Blocked.
			_availabilityController.Subscribe(typeof(CurrentDeviceGazeCapability),
				OnCurrentDeviceGazeCapabilityChanged);
			_currentDeviceGazeConstraintLevel = _availabilityController.GetConstraintLevel(
				typeof(CurrentDeviceGazeCapability)).GetValueOrDefault(ConstraintLevel.Blocked);
			_availabilityController.Subscribe(typeof(HighestEverDeviceGazeCapability),
				OnHighestEverDeviceGazeCapabilityChanged);
			_highestEverDeviceGazeConstraintLevel = _availabilityController.GetConstraintLevel(
				typeof(HighestEverDeviceGazeCapability)).GetValueOrDefault(ConstraintLevel.Blocked);
			_availabilityController.Subscribe(typeof(AvailableDeviceGazeCapability),
				OnAvailableDeviceGazeCapabilityChanged);
			_availableDeviceGazeConstraintLevel = _availabilityController.GetConstraintLevel(
				typeof(AvailableDeviceGazeCapability)).GetValueOrDefault(ConstraintLevel.Blocked);

			_eyeTrackerIntegrationTypeStateObserver.Changed += EyeTrackerIntegrationTypeStateObserverOnChanged;
			// Integration type and generation default to an empty string when the observers have
			// no value yet.
			_eyeTrackerIntegrationType =
				_eyeTrackerIntegrationTypeStateObserver.GetValueOrDefault(string.Empty);

			_eyeTrackerInfoGenerationObserver.Changed += EyeTrackerInfoGenerationChanged;
			_eyeTrackerGeneration = _eyeTrackerInfoGenerationObserver.GetValueOrDefault(string.Empty);

			// No starting value is read for this observer, because its handler only recomputes.
			_gazeTrackingCapabilityEnabledObserver.Changed += OnGazeTrackingCapabilityEnabledChanged;

			// First Refresh, which fills the state dictionary and raises the change event.
			Refresh();
		}

		public override void Halt()
		{
			// Detaches the same handlers that Run attached, and calls base.Halt last, just as
			// base.Run comes first in Run.
			_availabilityController.Unsubscribe(typeof(CurrentDeviceGazeCapability),
				OnCurrentDeviceGazeCapabilityChanged);
			_availabilityController.Unsubscribe(typeof(HighestEverDeviceGazeCapability),
				OnHighestEverDeviceGazeCapabilityChanged);
			_availabilityController.Unsubscribe(typeof(AvailableDeviceGazeCapability),
				OnAvailableDeviceGazeCapabilityChanged);

			_eyeTrackerInfoGenerationObserver.Changed -= EyeTrackerInfoGenerationChanged;
			_eyeTrackerIntegrationTypeStateObserver.Changed -= EyeTrackerIntegrationTypeStateObserverOnChanged;
			_gazeTrackingCapabilityEnabledObserver.Changed -= OnGazeTrackingCapabilityEnabledChanged;

			base.Halt();
		}

		protected override void OnTrayStateChanged()
		{
			// A tray state change affects only the per-feature checks in FeatureIsEnabled, but the
			// whole table is rebuilt.
			Refresh();
		}

		private void OnAvailableDeviceGazeCapabilityChanged(ConstraintChangedEventArgs constraintChangedEventArgs)
		{
			lock (HandleStateChangedLock)
			{
				// A null argument or a null level counts as Blocked, which drops Gaze from the
				// available set.
				_availableDeviceGazeConstraintLevel = constraintChangedEventArgs?.NewConstraintLevel ?? ConstraintLevel.Blocked;
				this.LogInfo(
					$"OnAvailableDeviceGazeCapabilityChanged: Connected device available capability {_availableDeviceGazeConstraintLevel}");
				Refresh();
			}
		}

		private void OnCurrentDeviceGazeCapabilityChanged(ConstraintChangedEventArgs constraintChangedEventArgs)
		{
			lock (HandleStateChangedLock)
			{
				// Feeds the current set, which decides only between Enabled and Disabled for a
				// visible feature.
				_currentDeviceGazeConstraintLevel = constraintChangedEventArgs?.NewConstraintLevel ?? ConstraintLevel.Blocked;
				this.LogInfo(
					$"OnCurrentDeviceGazeCapabilityChanged: Connected device capability {_currentDeviceGazeConstraintLevel}");
				Refresh();
			}
		}

		private void OnHighestEverDeviceGazeCapabilityChanged(ConstraintChangedEventArgs constraintChangedEventArgs)
		{
			lock (HandleStateChangedLock)
			{
				// Feeds the highest-ever set, which together with the available set decides
				// visibility.
				_highestEverDeviceGazeConstraintLevel = constraintChangedEventArgs?.NewConstraintLevel ?? ConstraintLevel.Blocked;
				this.LogInfo(
					$"OnHighestEverDeviceGazeCapabilityChanged: Highest ever device capability {_highestEverDeviceGazeConstraintLevel}");
				Refresh();
			}
		}

		private void OnGazeTrackingCapabilityEnabledChanged(object sender, EngineStateValue<bool> e)
		{
			lock (HandleStateChangedLock)
			{
				// The event value is not read; this handler only forces a recompute of every
				// state.
				this.LogInfo("OnGazeTrackingCapabilityEnabledChanged");
				Refresh();
			}
		}

		private void Refresh()
		{
			// Handlers call this while already holding the lock. C# lock is re-entrant on the same
			// thread, so taking it again here does not deadlock.
			lock (HandleStateChangedLock)
			{
				// Latched before the sets are built, so the highest-ever set already includes
				// Peripheral on the refresh where a peripheral tracker first appears.
				if (!_hasHadPeripheralTrackerConnected && _eyeTrackerIntegrationType.IsPeripheral())
				{
					_hasHadPeripheralTrackerConnected = true;
				}

				// The current and available sets use the integration type as it is now, while the
				// highest-ever set uses the latched flag. Example: after a peripheral tracker is
				// replaced by a non-peripheral one, a feature whose EnabledFeatures include
				// Peripheral stays visible but becomes Disabled.
				TrayFeatureSet currentTrayFeatureSet = GetTrayFeatureSet(_currentDeviceGazeConstraintLevel,
					_eyeTrackerIntegrationType.IsPeripheral());

				TrayFeatureSet availableTrayFeatureSet = GetTrayFeatureSet(_availableDeviceGazeConstraintLevel,
					_eyeTrackerIntegrationType.IsPeripheral());

				TrayFeatureSet highestEverTrayFeatureSet = GetTrayFeatureSet(_highestEverDeviceGazeConstraintLevel,
					_hasHadPeripheralTrackerConnected);

				this.LogInfo(
					$"Refresh: hasHadPeripheralTrackerConnected {_hasHadPeripheralTrackerConnected}, eyeTrackerIntegrationType {_eyeTrackerIntegrationType}, highestEverTrayFeatureSet {highestEverTrayFeatureSet}, currentTrayFeatureSet {currentTrayFeatureSet}, availableTrayFeatureSet {availableTrayFeatureSet}");

				RefreshTrayFeatureAvailabilities(currentTrayFeatureSet, highestEverTrayFeatureSet,
					availableTrayFeatureSet);
			}

			// Raised after this method's lock block, with null event args. Subscribers must call
			// GetTrayFeatureState to learn the new states.
			TrayFeatureAvailabilityChanged?.Invoke(this, null);
		}

		private void RefreshTrayFeatureAvailabilities(TrayFeatureSet currentTrayFeatureSet,
			TrayFeatureSet highestEverTrayFeatureSet,
			TrayFeatureSet availableFeatureSet)
		{
			var stringBuilder = new StringBuilder();

			// Finds the longest feature name by string length, starting from an empty seed.
			// Example: ChangeCalibrationProfile (24 characters) beats EnableDisableEyeTracker
			// (23), so the name column is 24 wide.
			var maxTrayFeatureLength =
				_trayFeatureToRequiredFeatureSetMapping.Keys.Aggregate("", (max, cur) => max.ToString().Length > cur.ToString().Length ? max.ToString() : cur.ToString()).Length;
			stringBuilder.AppendLine("TrayFeature".PadRight(maxTrayFeatureLength)+ " TrayFeatureState");
			// Underlines the header with one dash per header character. With a 24-wide column plus
			// " TrayFeatureState" that is 41 dashes, because the newline length is subtracted.
			stringBuilder.AppendLine(new string('-', stringBuilder.ToString().Length - Environment.NewLine.Length));

			// Rebuilt from the mapping, so the dictionary's keys are exactly the mapping's keys,
			// and Add cannot meet a duplicate.
			_currentTrayFeatureStates.Clear();
			foreach (var mapping in _trayFeatureToRequiredFeatureSetMapping)
			{
				var trayFeature = mapping.Key;

				TrayFeatureState trayFeatureState;
				// Visibility is checked first. A hidden feature is NotAvailable whatever the tray
				// state; only a visible one goes on to the Enabled or Disabled check.
				if (!FeatureIsVisible(trayFeature, highestEverTrayFeatureSet, availableFeatureSet))
				{
					trayFeatureState = TrayFeatureState.NotAvailable;
				}
				else if (FeatureIsEnabled(trayFeature, currentTrayFeatureSet, availableFeatureSet))
				{
					trayFeatureState = TrayFeatureState.Enabled;
				}
				else
				{
					trayFeatureState = TrayFeatureState.Disabled;
				}

				// Applied after the visibility and enabled checks, so for this generation the
				// three listed features end as NotAvailable even when they would otherwise be
				// Enabled.
				if (_eyeTrackerGeneration == "G5")
				{
					// calibration is not supported on g5
					switch (trayFeature)
					{
						case TrayFeature.CreateNewProfile:
						case TrayFeature.GuestCalibration:
						case TrayFeature.ImproveCalibration:
							trayFeatureState = TrayFeatureState.NotAvailable;
							break;
					}
				}

				stringBuilder.AppendLine($"{trayFeature.ToString().PadRight(maxTrayFeatureLength)} {trayFeatureState}");
				_currentTrayFeatureStates.Add(trayFeature, trayFeatureState);
			}

			this.LogDebug($"RefreshTrayFeatureAvailabilities:{Environment.NewLine}{stringBuilder}");
		}

		/// <summary>
		/// Example: if EnabledFeatures is Gaze|Peripheral and the highest-ever set is
		/// Presence|Gaze, the AND gives Gaze, which differs from the requirement, so the feature is
		/// hidden.
		/// </summary>
		private bool FeatureIsVisible(TrayFeature feature, TrayFeatureSet highestEverSet, TrayFeatureSet availableSet)
		{
			var requiredFeatureSet = _trayFeatureToRequiredFeatureSetMapping[feature];
			return (highestEverSet & requiredFeatureSet.EnabledFeatures) == requiredFeatureSet.EnabledFeatures &&
				   (availableSet & requiredFeatureSet.AvailableFeatures) == requiredFeatureSet.AvailableFeatures;
		}

		private bool FeatureIsEnabled(TrayFeature feature, TrayFeatureSet currentTrayFeatureSet,
			TrayFeatureSet availableTrayFeatureSet)
		{
			// Applies the same two mask tests as FeatureIsVisible, but against the current set
			// instead of the highest-ever set. A tray-state rule for each feature follows.
			var requiredFeatureSet = _trayFeatureToRequiredFeatureSetMapping[feature];

			if ((currentTrayFeatureSet & requiredFeatureSet.EnabledFeatures) !=
				requiredFeatureSet.EnabledFeatures)
			{
				return false;
			}

			if ((availableTrayFeatureSet & requiredFeatureSet.AvailableFeatures) !=
				requiredFeatureSet.AvailableFeatures)
			{
				return false;
			}

			// Every feature in the mapping has a case here. A feature added to the mapping without
			// one would be Disabled whenever it is visible.
			switch (feature)
			{
				case TrayFeature.ChangeCalibrationProfile:
					return CanChangeUserProfile(TrayState);
				case TrayFeature.CreateNewProfile:
				case TrayFeature.GuestCalibration:
					return CanCreateNewProfile(TrayState);
				case TrayFeature.EnableDisableEyeTracker:
					return CanEnableDisableEyeTracking(TrayState);
				case TrayFeature.ImproveCalibration:
					return CanImproveCalibration(TrayState);
				case TrayFeature.GazeTrace:
					return TrayState == TrayState.Tracking || TrayState == TrayState.TrackingPaused;
				case TrayFeature.TestEyeTracking:
					return TrayState == TrayState.Tracking || TrayState == TrayState.TrackingPaused;
				case TrayFeature.SetupDisplay:
					return CanSetupDisplay(TrayState);
				case TrayFeature.Intro:
				case TrayFeature.ProductOverview:
					return TrayState == TrayState.Tracking || TrayState == TrayState.TrackingPaused;
				case TrayFeature.GazeEdi:
				case TrayFeature.PresenceEdi:
					return TrayState == TrayState.Tracking || TrayState == TrayState.TrackingPaused;
				case TrayFeature.GamesAndApps:
				// These depend only on the required sets, never on the tray state.
				case TrayFeature.Extensions:
				case TrayFeature.Settings:
					return true;
				default:
					return false;
			}
		}

		private TrayFeatureSet GetTrayFeatureSet(ConstraintLevel gazeConstraintLevel, bool isPeripheral)
		{
			// Presence is always included. Gaze is added only for Unconstrained, so every other
			// level omits it. Example: Unconstrained, not peripheral and not beta gives
			// Presence|Gaze, while Blocked and peripheral gives Presence|Peripheral.
			var trayFeatureSet = TrayFeatureSet.Presence;

			if (gazeConstraintLevel == ConstraintLevel.Unconstrained)
			{
				trayFeatureSet |= TrayFeatureSet.Gaze;
			}

			if (isPeripheral)
			{
				trayFeatureSet |= TrayFeatureSet.Peripheral;
			}

			if (_isBetaVersion)
			{
				trayFeatureSet |= TrayFeatureSet.Beta;
			}

			return trayFeatureSet;
		}

		private void EyeTrackerIntegrationTypeStateObserverOnChanged(object sender,
			EngineStateValue<string> engineStateValue)
		{
			lock (HandleStateChangedLock)
			{
				// Reads the observer instead of the event argument. A null or empty type is
				// ignored and the last known type is kept, so a brief empty value does not remove
				// Peripheral from the current and available sets.
				var newIntegrationType = _eyeTrackerIntegrationTypeStateObserver.GetValueOrDefault(string.Empty);

				if (string.IsNullOrEmpty(newIntegrationType))
				{
					return;
				}

				_eyeTrackerIntegrationType = newIntegrationType;
				Refresh();
			}
		}

		/// <summary>
		/// Unlike CanImproveCalibration, this also passes for NoCalibrationProfile, so it holds
		/// when no profile exists yet. It also serves GuestCalibration.
		/// </summary>
		private static bool CanCreateNewProfile(TrayState trayState)
		{
			return trayState == TrayState.Tracking || trayState == TrayState.TrackingPaused ||
				   trayState == TrayState.NoCalibrationProfile || trayState == TrayState.InvalidCalibration;
		}

		private static bool CanImproveCalibration(TrayState trayState)
		{
			return trayState == TrayState.Tracking || trayState == TrayState.TrackingPaused ||
				   trayState == TrayState.InvalidCalibration;
		}

		/// <summary>
		/// Passes in the display and calibration error states as well as the two tracking states.
		/// </summary>
		private static bool CanSetupDisplay(TrayState trayState)
		{
			return trayState == TrayState.Tracking || trayState == TrayState.TrackingPaused ||
				   trayState == TrayState.InvalidMonitorSetup ||
				   trayState == TrayState.NoDisplaySetupAndNoCalibrationProfile ||
				   trayState == TrayState.InvalidCalibration || trayState == TrayState.NoCalibrationProfile;
		}

		private static bool CanChangeUserProfile(TrayState trayState)
		{
			return trayState == TrayState.Tracking || trayState == TrayState.TrackingPaused ||
				   trayState == TrayState.InvalidCalibration;
		}

		/// <summary>
		/// Passes for TrackingDisabled and Disconnected as well, so the toggle stays enabled while
		/// tracking is off.
		/// </summary>
		private static bool CanEnableDisableEyeTracking(TrayState trayState)
		{
			return trayState == TrayState.Tracking || trayState == TrayState.TrackingPaused ||
				   trayState == TrayState.TrackingDisabled ||
				   trayState == TrayState.InvalidMonitorSetup ||
				   trayState == TrayState.NoDisplaySetupAndNoCalibrationProfile ||
				   trayState == TrayState.InvalidCalibration || trayState == TrayState.NoCalibrationProfile ||
				   trayState == TrayState.TrackingDisabled ||
				   trayState == TrayState.Disconnected ||
				   trayState == TrayState.TrackedMonitorNotAvailableForBuiltInTracker;
		}
	}
}
