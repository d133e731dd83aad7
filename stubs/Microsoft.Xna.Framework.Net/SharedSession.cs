// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// One hosted session as the whole process sees it: the machines (one NetworkSession object per
// create or join) in the order they came, and the list of open sessions that Find searches.
// Everything is guarded by one lock; the game itself runs on one thread.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Net
{
    internal sealed class SharedSession
    {
        internal static readonly object Sync = new object();

        private static readonly List<SharedSession> _openSessions = new List<SharedSession>();

        private readonly NetworkSessionType _type;
        private readonly NetworkSessionProperties _properties;
        private readonly int _maxGamers;
        private readonly List<NetworkSession> _machines = new List<NetworkSession>();
        private byte _nextId;
        private bool _ended;

        internal SharedSession(NetworkSessionType type, NetworkSessionProperties properties, int maxGamers)
        {
            _type = type;
            _properties = properties == null ? new NetworkSessionProperties() : properties.Copy();
            _maxGamers = maxGamers;
            _openSessions.Add(this);
        }

        internal static List<SharedSession> OpenSessions { get { return _openSessions; } }

        internal NetworkSessionType Type { get { return _type; } }

        internal NetworkSessionProperties Properties { get { return _properties; } }

        internal int MaxGamers { get { return _maxGamers; } }

        internal List<NetworkSession> Machines { get { return _machines; } }

        internal bool Ended { get { return _ended; } }

        internal int GamerCount
        {
            get
            {
                int count = 0;
                foreach (NetworkSession machine in _machines)
                    count += machine.LocalGamers.Count;
                return count;
            }
        }

        /// <summary>
        /// Slots left for gamers who find the session.
        /// </summary>
        internal int OpenSlots
        {
            get { return _maxGamers - GamerCount; }
        }

        /// <summary>
        /// A gamer id not held by anyone in the session.
        /// </summary>
        internal byte NextGamerId()
        {
            while (true)
            {
                byte id = _nextId++;
                bool used = false;
                foreach (NetworkSession machine in _machines)
                {
                    foreach (NetworkGamer gamer in machine.AllGamers)
                    {
                        if (gamer.Id == id)
                            used = true;
                    }
                }
                if (!used)
                    return id;
            }
        }

        internal void End()
        {
            _ended = true;
            _openSessions.Remove(this);
        }
    }
}
