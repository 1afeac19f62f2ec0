/*
 * Generic in-memory engine state that the simulated observers derive from. Setting CurrentValue
 * stores the value, then notifies the Changed event and then the single callback registered
 * through WhenChanged.
 */
using System;
using Tobii.EyeX.Common;
using Tobii.EyeX.Interaction.Foundation.States;
using Tobii.Interaction;

namespace Tobii.EyeX.Interaction.Tray.Simulator
{
    public class SimulatedStateObserver<T> : DisposableBase, IEngineStateObserver<T>
    {
        private EngineStateValue<T> _currentValue;
        private Action<EngineStateValue<T>> _callback;

        public SimulatedStateObserver(T initialValue)
        {
            _currentValue = new EngineStateValue<T>(initialValue);
        }

        public virtual event EventHandler<EngineStateValue<T>> Changed;

        public virtual EngineStateValue<T> CurrentValue
        {
            get { return _currentValue; }
            set
            {
                // An equal value is skipped only when both the stored value and its Value are
                // non-null. If the stored Value is null, even the same value is stored again and
                // notified.
                if (_currentValue != null && _currentValue.Value != null && _currentValue.Equals(value))
                    return;

                _currentValue = value;

                Changed?.Invoke(this, _currentValue);
                _callback?.Invoke(CurrentValue);
            }
        }

        public virtual void WhenChanged(Action<EngineStateValue<T>> callback)
        {
            // Replaces any earlier callback without calling it, so it fires only on later changes.
            _callback = callback;
        }
    }
}
