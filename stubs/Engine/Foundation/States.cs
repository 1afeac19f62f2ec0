// Stand-in for the interaction platform's engine state observers
// (Tobii.EyeX.Interaction.Foundation.States): an observer follows one engine state path on the
// engine context and raises Changed whenever the value at that path is set.
namespace Tobii.EyeX.Interaction.Foundation.States
{
    using System;
    using System.Threading.Tasks;
    using Tobii.Interaction;
    using Tobii.Interaction.Model;

    public interface IEngineStateObserver<T> : IDisposable
    {
        event EventHandler<EngineStateValue<T>> Changed;

        EngineStateValue<T> CurrentValue { get; }

        void WhenChanged(Action<EngineStateValue<T>> callback);
    }

    public static class EngineStateObserverExtensions
    {
        public static T GetValueOrDefault<T>(this IEngineStateObserver<T> observer, T defaultValue = default(T))
        {
            var value = observer.CurrentValue;
            return value != null && value.IsValid ? value.Value : defaultValue;
        }
    }

    /// <summary>
    /// Follows the engine state at one path. CurrentValue is invalid until the state has a value.
    /// WhenChanged callbacks are called with every later value, and at once when a value is there.
    /// </summary>
    public class EngineStateObserver<T> : IEngineStateObserver<T>
    {
        private readonly object _lock = new object();
        private readonly IContext _context;
        private readonly string _statePath;
        private int _ticket;
        private EngineStateValue<T> _currentValue = new EngineStateValue<T>();
        private Action<EngineStateValue<T>> _callbacks;

        public EngineStateObserver(IContext context, string statePath)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            _context = context;
            _statePath = statePath;
            _ticket = _context.RegisterStateChangedHandler(statePath, OnStateChanged);
            _context.GetStateAsync(statePath, OnStateRead);
        }

        public event EventHandler<EngineStateValue<T>> Changed;

        protected IContext Context
        {
            get { return _context; }
        }

        protected string StatePath
        {
            get { return _statePath; }
        }

        public EngineStateValue<T> CurrentValue
        {
            get { lock (_lock) { return _currentValue; } }
        }

        public void WhenChanged(Action<EngineStateValue<T>> callback)
        {
            if (callback == null)
            {
                return;
            }

            EngineStateValue<T> current;
            lock (_lock)
            {
                _callbacks += callback;
                current = _currentValue;
            }

            if (current.IsValid)
            {
                callback(current);
            }
        }

        public void Dispose()
        {
            int ticket;
            lock (_lock)
            {
                ticket = _ticket;
                _ticket = 0;
                _callbacks = null;
            }

            if (ticket != 0)
            {
                _context.UnregisterStateChangedHandler(ticket);
            }
        }

        private void OnStateRead(IAsyncData data)
        {
            var value = ReadValue(data);
            lock (_lock)
            {
                // A value set between registering and reading has already been taken.
                if (!_currentValue.IsValid)
                {
                    _currentValue = value;
                }
            }
        }

        private void OnStateChanged(IAsyncData data)
        {
            var value = ReadValue(data);
            Action<EngineStateValue<T>> callbacks;
            lock (_lock)
            {
                _currentValue = value;
                callbacks = _callbacks;
            }

            Changed?.Invoke(this, value);
            callbacks?.Invoke(value);
        }

        private EngineStateValue<T> ReadValue(IAsyncData data)
        {
            using (data)
            {
                Tobii.Interaction.Framework.ResultCode resultCode;
                if (!data.TryGetResultCode(out resultCode) || resultCode != Tobii.Interaction.Framework.ResultCode.Ok)
                {
                    return new EngineStateValue<T>();
                }

                using (var stateBag = data.GetDataAs<StateBag>())
                {
                    T value;
                    if (stateBag != null && stateBag.TryGetStateValue(_statePath, out value))
                    {
                        return new EngineStateValue<T>(value);
                    }
                }

                return new EngineStateValue<T>();
            }
        }
    }

    /// <summary>
    /// An observer that can also set the engine state it follows.
    /// </summary>
    public class ExtendedEngineStateObserver<T> : EngineStateObserver<T>
    {
        public ExtendedEngineStateObserver(IContext context, string statePath)
            : base(context, statePath)
        {
        }

        public Task SetValue(T value)
        {
            return Context.SetStateAsync(StatePath, value);
        }
    }
}
