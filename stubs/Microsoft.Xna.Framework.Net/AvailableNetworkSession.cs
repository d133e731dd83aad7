// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// A session found by NetworkSession.BeginFind, remembering the local gamers that searched so that
// NetworkSession.BeginJoin can join with them.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class AvailableNetworkSession
    {
        private readonly SharedSession _session;
        private readonly List<SignedInGamer> _localGamers;

        internal AvailableNetworkSession(SharedSession session, List<SignedInGamer> localGamers)
        {
            _session = session;
            _localGamers = localGamers;
        }

        internal SharedSession Session { get { return _session; } }

        internal List<SignedInGamer> LocalGamers { get { return _localGamers; } }
    }

    public sealed class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>, IDisposable
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions)
            : base(sessions)
        {
        }

        /// <summary>
        /// Holds nothing that needs releasing.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
