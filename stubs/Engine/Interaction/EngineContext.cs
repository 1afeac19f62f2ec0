// Stand-in for the eye-tracking engine's context (the client library's connection to the engine
// service), shared by both client generations (Tobii.Interaction.Model.IContext and the older
// Tobii.EyeX.Model.IContext). Plain: it starts Connected, keeps engine state values by path in
// memory, calls the registered state handlers when a value is set, keeps the profile list and the
// current profile that are set, and completes action commands. It invents no states: a path that
// was never set reads as invalid.
namespace Tobii.Interaction.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading.Tasks;
    using Tobii.Interaction.Framework;
    using Tobii.Interaction.Model;

    public class EngineContext : Tobii.EyeX.Model.IContext, IDisposable
    {
        private readonly object _lock = new object();
        private readonly Dictionary<string, object> _states = new Dictionary<string, object>(StringComparer.Ordinal);
        private readonly Dictionary<int, KeyValuePair<string, Action<IAsyncData>>> _handlers =
            new Dictionary<int, KeyValuePair<string, Action<IAsyncData>>>();
        private int _lastTicket;
        private ConnectionState _connectionState = ConnectionState.Connected;
        private EventHandler<Tobii.EyeX.Client.ConnectionStateChangedEventArgs> _olderConnectionStateChanged;

        public ConnectionState ConnectionState
        {
            get { lock (_lock) { return _connectionState; } }
        }

        Tobii.EyeX.Client.ConnectionState Tobii.EyeX.Model.IContext.ConnectionState
        {
            get { return (Tobii.EyeX.Client.ConnectionState)(int)ConnectionState; }
        }

        public event EventHandler<ConnectionStateChangedEventArgs> ConnectionStateChanged;

        event EventHandler<Tobii.EyeX.Client.ConnectionStateChangedEventArgs> Tobii.EyeX.Model.IContext.ConnectionStateChanged
        {
            add { lock (_lock) { _olderConnectionStateChanged += value; } }
            remove { lock (_lock) { _olderConnectionStateChanged -= value; } }
        }

        /// <summary>
        /// Changes the connection state (the engine service coming or going) and raises
        /// ConnectionStateChanged for both client generations.
        /// </summary>
        public void SetConnectionState(ConnectionState connectionState)
        {
            EventHandler<Tobii.EyeX.Client.ConnectionStateChangedEventArgs> older;
            lock (_lock)
            {
                if (_connectionState == connectionState)
                {
                    return;
                }

                _connectionState = connectionState;
                older = _olderConnectionStateChanged;
            }

            ConnectionStateChanged?.Invoke(this, new ConnectionStateChangedEventArgs(connectionState));
            older?.Invoke(this, new Tobii.EyeX.Client.ConnectionStateChangedEventArgs((Tobii.EyeX.Client.ConnectionState)(int)connectionState));
        }

        public Task SetStateAsync(string statePath, object value)
        {
            if (statePath == null)
            {
                throw new ArgumentNullException("statePath");
            }

            List<Action<IAsyncData>> handlers;
            lock (_lock)
            {
                _states[statePath] = value;
                handlers = _handlers.Values.Where(h => h.Key == statePath).Select(h => h.Value).ToList();
            }

            Trace.WriteLine(string.Format("Engine stand-in: state {0} set to {1}", statePath, value));
            foreach (var handler in handlers)
            {
                Call(handler, AsyncData.ForState(statePath, true, value));
            }

            return Task.FromResult(true);
        }

        public void GetStateAsync(string statePath, Action<IAsyncData> handler)
        {
            object value;
            bool isSet;
            lock (_lock)
            {
                isSet = statePath != null && _states.TryGetValue(statePath, out value);
                if (!isSet)
                {
                    value = null;
                }
                else
                {
                    value = _states[statePath];
                }
            }

            Call(handler, AsyncData.ForState(statePath, isSet, value));
        }

        public int RegisterStateChangedHandler(string statePath, Action<IAsyncData> handler)
        {
            if (statePath == null || handler == null)
            {
                throw new ArgumentNullException(statePath == null ? "statePath" : "handler");
            }

            lock (_lock)
            {
                var ticket = ++_lastTicket;
                _handlers[ticket] = new KeyValuePair<string, Action<IAsyncData>>(statePath, handler);
                return ticket;
            }
        }

        int Tobii.EyeX.Model.IContext.RegisterStateChangedHandler(string statePath, Action<Tobii.EyeX.Model.IAsyncData> handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            return RegisterStateChangedHandler(statePath, data => handler((Tobii.EyeX.Model.IAsyncData)data));
        }

        public void UnregisterStateChangedHandler(int ticket)
        {
            lock (_lock)
            {
                _handlers.Remove(ticket);
            }
        }

        public void SetCurrentProfileAsync(string profileName, Action<IAsyncData> completion)
        {
            if (!GetProfiles().Contains(profileName))
            {
                Call(completion, AsyncData.ForFailure("There is no profile named '" + profileName + "'."));
                return;
            }

            SetStateAsync(StatePaths.CurrentProfileName, profileName);
            Call(completion, AsyncData.ForSuccess());
        }

        public void DeleteProfileAsync(string profileName, Action<IAsyncData> completion)
        {
            var profiles = GetProfiles();
            if (!profiles.Remove(profileName))
            {
                Call(completion, AsyncData.ForFailure("There is no profile named '" + profileName + "'."));
                return;
            }

            SetStateAsync(StatePaths.Profiles, profiles);
            Call(completion, AsyncData.ForSuccess());
        }

        public IActionCommand CreateActionCommand(ActionType actionType)
        {
            return new ActionCommand(actionType);
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _handlers.Clear();
            }
        }

        private List<string> GetProfiles()
        {
            lock (_lock)
            {
                object value;
                List<string> profiles;
                if (_states.TryGetValue(StatePaths.Profiles, out value) && EngineValueConverter.TryConvert(value, out profiles) && profiles != null)
                {
                    return profiles.ToList();
                }

                return new List<string>();
            }
        }

        private static void Call(Action<IAsyncData> handler, IAsyncData data)
        {
            if (handler == null)
            {
                data.Dispose();
                return;
            }

            try
            {
                handler(data);
            }
            catch (Exception exception)
            {
                Trace.WriteLine("Engine stand-in: a state handler threw: " + exception);
            }
        }

        private sealed class ActionCommand : IActionCommand
        {
            public ActionCommand(ActionType actionType)
            {
                ActionType = actionType;
            }

            public ActionType ActionType { get; private set; }

            /// <summary>
            /// In this stub, executing an action command only writes a trace line and returns an
            /// already completed task; the real client library sends the command to the
            /// eye-tracking engine to be carried out.
            /// </summary>
            public Task ExecuteAsync()
            {
                Trace.WriteLine("Engine stand-in: action command " + ActionType + " executed");
                return Task.FromResult(true);
            }
        }
    }

    /// <summary>
    /// The result of an engine call, for both client generations.
    /// </summary>
    internal sealed class AsyncData : Tobii.EyeX.Model.IAsyncData
    {
        private readonly ResultCode _resultCode;
        private readonly string _errorMessage;
        private readonly object _data;

        private AsyncData(ResultCode resultCode, string errorMessage, object data)
        {
            _resultCode = resultCode;
            _errorMessage = errorMessage;
            _data = data;
        }

        public static AsyncData ForSuccess()
        {
            return new AsyncData(ResultCode.Ok, null, null);
        }

        public static AsyncData ForFailure(string errorMessage)
        {
            return new AsyncData(ResultCode.Unknown, errorMessage, null);
        }

        public static AsyncData ForState(string statePath, bool isSet, object value)
        {
            var bag = new Tobii.EyeX.Model.StateBag();
            if (isSet)
            {
                bag.SetStateValue(statePath, value);
            }

            return new AsyncData(ResultCode.Ok, null, bag);
        }

        public bool TryGetResultCode(out ResultCode resultCode)
        {
            resultCode = _resultCode;
            return true;
        }

        public bool TryGetResultCode(out Tobii.EyeX.Framework.ResultCode resultCode)
        {
            resultCode = (Tobii.EyeX.Framework.ResultCode)(int)_resultCode;
            return true;
        }

        public bool TryGetErrorMessage(out string errorMessage)
        {
            errorMessage = _errorMessage;
            return _errorMessage != null;
        }

        public T GetDataAs<T>() where T : class
        {
            var data = _data as T;
            if (data != null || _data == null)
            {
                return data;
            }

            object converted;
            return EngineValueConverter.TryConvert(_data, typeof(T), out converted) ? (T)converted : null;
        }

        public void Dispose()
        {
        }
    }
}
