// Stand-in for the older eye-tracking engine client library (Tobii.EyeX.Client, Tobii.EyeX.Framework):
// connection state and result codes as the older client names them. The engine context behind both
// client generations is one object (Tobii.Interaction.Client.EngineContext).
namespace Tobii.EyeX.Client
{
    using System;

    public enum ConnectionState
    {
        Disconnected,
        Connected
    }

    public class ConnectionStateChangedEventArgs : EventArgs
    {
        public ConnectionStateChangedEventArgs(ConnectionState state)
        {
            State = state;
        }

        public ConnectionState State { get; private set; }
    }
}

namespace Tobii.EyeX.Framework
{
    public enum ResultCode
    {
        Ok,
        Unknown
    }
}
