// Stand-in for the eye-tracking engine client library (Tobii.Interaction.Model): the engine context
// interface, asynchronous results, state bags and property bags. Members are the ones the tray
// calls, plus the state get/register calls that the state observers stand on.
namespace Tobii.Interaction.Model
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Tobii.Interaction.Client;
    using Tobii.Interaction.Framework;

    /// <summary>
    /// The engine context: connection state, engine states by path, profiles and action commands.
    /// </summary>
    public interface IContext
    {
        ConnectionState ConnectionState { get; }

        event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        /// <summary>Sets the engine state at the path; registered handlers are called.</summary>
        Task SetStateAsync(string statePath, object value);

        /// <summary>Reads the engine state at the path; the handler gets a StateBag.</summary>
        void GetStateAsync(string statePath, Action<IAsyncData> handler);

        /// <summary>Calls the handler with a StateBag each time the state at the path is set.</summary>
        int RegisterStateChangedHandler(string statePath, Action<IAsyncData> handler);

        void UnregisterStateChangedHandler(int ticket);

        void SetCurrentProfileAsync(string profileName, Action<IAsyncData> completion);

        void DeleteProfileAsync(string profileName, Action<IAsyncData> completion);

        IActionCommand CreateActionCommand(ActionType actionType);
    }

    /// <summary>
    /// An action command to the engine.
    /// </summary>
    public interface IActionCommand
    {
        Task ExecuteAsync();
    }

    /// <summary>
    /// The result of an asynchronous engine call.
    /// </summary>
    public interface IAsyncData : IDisposable
    {
        bool TryGetResultCode(out ResultCode resultCode);

        bool TryGetErrorMessage(out string errorMessage);

        T GetDataAs<T>() where T : class;
    }

    /// <summary>
    /// Named values with conversion on read. Nested objects given to Populate become nested bags.
    /// </summary>
    public class PropertyBag : IDisposable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly object _lock = new object();

        public bool TryGetPropertyValue<T>(string name, out T value)
        {
            object raw;
            lock (_lock)
            {
                if (name == null || !_values.TryGetValue(name, out raw))
                {
                    value = default(T);
                    return false;
                }
            }

            return EngineValueConverter.TryConvert(raw, out value);
        }

        /// <summary>Returns the default value when the property is missing or of another kind.</summary>
        public T GetPropertyValue<T>(string name)
        {
            T value;
            return TryGetPropertyValue(name, out value) ? value : default(T);
        }

        /// <summary>
        /// Copies the public properties of the object (an anonymous object, say) into the bag.
        /// </summary>
        public void Populate(object source)
        {
            if (source == null)
            {
                return;
            }

            foreach (var property in source.GetType().GetProperties())
            {
                if (property.GetIndexParameters().Length != 0 || !property.CanRead)
                {
                    continue;
                }

                SetPropertyValue(property.Name, ToBagValue(property.GetValue(source, null)));
            }
        }

        internal void SetPropertyValue(string name, object value)
        {
            lock (_lock)
            {
                _values[name] = value;
            }
        }

        internal void CopyFrom(PropertyBag other)
        {
            if (other == null || ReferenceEquals(other, this))
            {
                return;
            }

            KeyValuePair<string, object>[] entries;
            lock (other._lock)
            {
                entries = new KeyValuePair<string, object>[other._values.Count];
                ((ICollection<KeyValuePair<string, object>>)other._values).CopyTo(entries, 0);
            }

            foreach (var entry in entries)
            {
                SetPropertyValue(entry.Key, entry.Value);
            }
        }

        private object ToBagValue(object value)
        {
            if (value == null || value is string || value is PropertyBag || value is System.Collections.IEnumerable)
            {
                return value;
            }

            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType || type == typeof(decimal))
            {
                return value;
            }

            var nested = (PropertyBag)Activator.CreateInstance(GetType(), true);
            nested.Populate(value);
            return nested;
        }

        public void Dispose()
        {
        }

        public override string ToString()
        {
            lock (_lock)
            {
                var parts = new List<string>();
                foreach (var entry in _values)
                {
                    parts.Add(entry.Key + "=" + entry.Value);
                }

                return "{" + string.Join(", ", parts) + "}";
            }
        }
    }

    /// <summary>
    /// Engine state values by path, as delivered to state handlers.
    /// </summary>
    public class StateBag : IDisposable
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.Ordinal);

        internal void SetStateValue(string statePath, object value)
        {
            _values[statePath] = value;
        }

        public bool TryGetStateValue<T>(string statePath, out T value)
        {
            object raw;
            if (statePath == null || !_values.TryGetValue(statePath, out raw))
            {
                value = default(T);
                return false;
            }

            return EngineValueConverter.TryConvert(raw, out value);
        }

        public void Dispose()
        {
        }
    }
}
