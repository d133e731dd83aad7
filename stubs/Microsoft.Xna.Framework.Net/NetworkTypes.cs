// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// The option and reason enums and the session event arguments of the session service.
using System;

namespace Microsoft.Xna.Framework.Net
{
    /// <summary>
    /// Unlike XNA's SendDataOptions, which also has None (0), this stub has no member for sending
    /// with neither reliability nor ordering.
    /// </summary>
    [Flags]
    public enum SendDataOptions
    {
        Reliable = 1,
        InOrder = 2,
        ReliableInOrder = 3,
    }

    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
    }

    public enum NetworkSessionEndReason
    {
        ClientSignedOut,
        HostEndedSession,
        RemovedByHost,
        Disconnected,
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        private readonly NetworkGamer _gamer;

        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            _gamer = gamer;
        }

        public NetworkGamer Gamer { get { return _gamer; } }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        private readonly NetworkGamer _gamer;

        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            _gamer = gamer;
        }

        public NetworkGamer Gamer { get { return _gamer; } }
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        private readonly NetworkSessionEndReason _endReason;

        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            _endReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get { return _endReason; } }
    }
}
