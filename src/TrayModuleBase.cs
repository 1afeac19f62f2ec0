/*
 * Base class for tray modules that track the shared tray state and, optionally, an
 * eye-tracking-enabled flag. Run subscribes to the state provider and copies its current state;
 * when an observer is given, Run also subscribes to it and seeds the flag from it. Change events
 * update the cached value under HandleStateChangedLock and then call a virtual hook. Subclasses
 * override OnTrayStateChanged or OnEyeTrackingEnabledChanged, and can take the same lock to read
 * consistent state. Halt removes both subscriptions.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Interaction.Core.EngineStates;
using Tobii.EyeX.Interaction.Foundation.States;

namespace Tobii.EyeX.Interaction.Tray
{
    using System.Windows;
    using System.Windows.Controls;

    public abstract class TrayModuleBase : ITrayModule
    {
        private readonly ITrayStateProvider _trayStateProvider;
        private readonly IEyeTrackingEnabledStateObserver _eyeTrackingEnabledStateObserver;
        protected TrayState TrayState;

        private bool _eyeTrackingEnabled;

        /// <summary>
        /// Protected so that subclasses can serialize their own reads against the two change
        /// handlers.
        /// </summary>
        protected readonly object HandleStateChangedLock = new object();

        protected TrayModuleBase(ITrayStateProvider trayStateProvider, IEyeTrackingEnabledStateObserver eyeTrackingEnabledStateObserver = null) {
            _trayStateProvider = trayStateProvider;
            _eyeTrackingEnabledStateObserver = eyeTrackingEnabledStateObserver;
        }

        public virtual void Run() {
            _trayStateProvider.TrayStateChanged += TrayStateProviderOnTrayStateChanged;
            TrayState = _trayStateProvider.TrayState;
            
            if (_eyeTrackingEnabledStateObserver != null) {
                _eyeTrackingEnabledStateObserver.Changed += EyeTrackingEnabledStateObserverOnChanged;
                // Seeding goes through the property setter, so the value is also written back to
                // the observer with SetValue, with true as the default.
                EyeTrackingEnabled = _eyeTrackingEnabledStateObserver.GetValueOrDefault(true);
            }
        }

        public virtual void Halt() {
            _trayStateProvider.TrayStateChanged -= TrayStateProviderOnTrayStateChanged;

            if (_eyeTrackingEnabledStateObserver != null) {
                _eyeTrackingEnabledStateObserver.Changed -= EyeTrackingEnabledStateObserverOnChanged;
            }
        }

        /// <summary>
        /// Needs an observer: the getter throws InvalidOperationException without one, and the
        /// setter forwards each value to the observer.
        /// </summary>
        protected bool EyeTrackingEnabled {
            get {
                if (_eyeTrackingEnabledStateObserver == null) {
                    throw new InvalidOperationException("No state observer for this property was assigned");
                }
                return _eyeTrackingEnabled;
            }
            set {
                _eyeTrackingEnabled = value;
                _eyeTrackingEnabledStateObserver.SetValue(value);
            }
        }

        protected virtual void OnTrayStateChanged() {
        }

        protected virtual void OnEyeTrackingEnabledChanged() {
        }

        private void TrayStateProviderOnTrayStateChanged(object sender, TrayState trayState) {
            lock (HandleStateChangedLock) {
                TrayState = trayState;
                OnTrayStateChanged();
            }
        }

        /// <summary>
        /// Writes the field directly rather than the property, so a value that comes from the
        /// observer is not sent back to it.
        /// </summary>
        private void EyeTrackingEnabledStateObserverOnChanged(object sender, Tobii.Interaction.EngineStateValue<bool> engineStateValue) {
            lock (HandleStateChangedLock) {
                _eyeTrackingEnabled = engineStateValue.Value;
                OnEyeTrackingEnabledChanged();
            }
        }
    }
}
