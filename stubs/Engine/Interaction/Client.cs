// Stand-in for the eye-tracking engine client library (Tobii.Interaction.Client): the connection
// state of the engine context.
namespace Tobii.Interaction.Client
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
