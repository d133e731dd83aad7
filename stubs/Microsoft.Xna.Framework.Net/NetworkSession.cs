// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// An in-process session service. Create hosts a session that Find lists to other "machines" of the
// same process; each create or join makes its own NetworkSession object, in which its own gamers
// are local and everyone else is remote. Every Begin* call completes before it returns (callback
// included) and errors are thrown by the matching End*. Events are raised only from Update: the
// first Update after a create or join announces every gamer already there, its own included;
// later arrivals and departures of other machines are announced on the next Update; when the host
// leaves, the others get SessionEnded (HostEndedSession) on their next Update and are disposed.
// Invitations do not exist: BeginJoinInvited always fails and InviteAccepted is never raised.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public sealed class NetworkSession : IDisposable
    {
        private enum PendingEventKind
        {
            GamerJoined,
            GamerLeft,
            SessionEnded,
        }

        private struct PendingEvent
        {
            public PendingEventKind Kind;
            public NetworkGamer Gamer;
            public NetworkSessionEndReason EndReason;

            public PendingEvent(PendingEventKind kind, NetworkGamer gamer, NetworkSessionEndReason endReason)
            {
                Kind = kind;
                Gamer = gamer;
                EndReason = endReason;
            }
        }

        private readonly SharedSession _shared;
        private readonly bool _isHost;
        private readonly List<NetworkGamer> _allGamers = new List<NetworkGamer>();
        private readonly List<LocalNetworkGamer> _localGamers = new List<LocalNetworkGamer>();
        private readonly GamerCollection<NetworkGamer> _allGamersView;
        private readonly GamerCollection<LocalNetworkGamer> _localGamersView;
        private readonly Queue<PendingEvent> _pendingEvents = new Queue<PendingEvent>();
        private bool _isDisposed;

        public event EventHandler<GamerJoinedEventArgs> GamerJoined;
        public event EventHandler<GamerLeftEventArgs> GamerLeft;
        public event EventHandler<NetworkSessionEndedEventArgs> SessionEnded;

#pragma warning disable 0067
        public static event EventHandler<InviteAcceptedEventArgs> InviteAccepted;
#pragma warning restore 0067

        /// <summary>
        /// Joins this machine to the shared session. The caller holds SharedSession.Sync.
        /// </summary>
        private NetworkSession(SharedSession shared, bool isHost, List<SignedInGamer> signedInGamers)
        {
            _shared = shared;
            _isHost = isHost;
            _allGamersView = new GamerCollection<NetworkGamer>(_allGamers);
            _localGamersView = new GamerCollection<LocalNetworkGamer>(_localGamers);

            // The gamers already there, as remote gamers of this machine, in the order they came.
            foreach (NetworkSession machine in shared.Machines)
            {
                foreach (LocalNetworkGamer gamer in machine._localGamers)
                    _allGamers.Add(new NetworkGamer(gamer.Gamertag, gamer.Id, gamer.IsHost, this));
            }

            // This machine's gamers; the host is the host machine's first gamer. The other machines
            // list them at once and announce them on their next Update.
            for (int i = 0; i < signedInGamers.Count; i++)
            {
                LocalNetworkGamer local = new LocalNetworkGamer(signedInGamers[i], shared.NextGamerId(), isHost && i == 0, this);
                _localGamers.Add(local);
                _allGamers.Add(local);

                foreach (NetworkSession machine in shared.Machines)
                {
                    NetworkGamer remote = new NetworkGamer(local.Gamertag, local.Id, local.IsHost, machine);
                    machine._allGamers.Add(remote);
                    machine._pendingEvents.Enqueue(new PendingEvent(PendingEventKind.GamerJoined, remote, 0));
                }
            }

            shared.Machines.Add(this);

            foreach (NetworkGamer gamer in _allGamers)
                _pendingEvents.Enqueue(new PendingEvent(PendingEventKind.GamerJoined, gamer, 0));
        }

        public GamerCollection<NetworkGamer> AllGamers { get { return _allGamersView; } }

        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return _localGamersView; } }

        public bool IsHost { get { return _isHost; } }

        public int MaxGamers { get { return _shared.MaxGamers; } }

        public bool IsDisposed { get { return _isDisposed; } }

        #region Create, find and join

        /// <summary>
        /// Hosts a new session. privateGamerSlots is not used: the stand-in keeps no slots for
        /// invitees (its one caller passes 0).
        /// </summary>
        public static IAsyncResult BeginCreate(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            int maxGamers, int privateGamerSlots, NetworkSessionProperties sessionProperties, AsyncCallback callback, object asyncState)
        {
            return StandInAsyncResult.Run(delegate
            {
                List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);

                lock (SharedSession.Sync)
                {
                    SharedSession shared = new SharedSession(sessionType, sessionProperties, maxGamers);
                    return new NetworkSession(shared, true, gamers);
                }
            }, callback, asyncState);
        }

        public static NetworkSession EndCreate(IAsyncResult result)
        {
            return StandInAsyncResult.End<NetworkSession>(result);
        }

        /// <summary>
        /// Lists the sessions hosted in this process that have not ended, are of the given type,
        /// have every property the search sets, and have room for the searching gamers.
        /// </summary>
        public static IAsyncResult BeginFind(NetworkSessionType sessionType, IEnumerable<SignedInGamer> localGamers,
            NetworkSessionProperties searchProperties, AsyncCallback callback, object asyncState)
        {
            return StandInAsyncResult.Run(delegate
            {
                List<SignedInGamer> gamers = new List<SignedInGamer>(localGamers);
                List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();

                lock (SharedSession.Sync)
                {
                    foreach (SharedSession shared in SharedSession.OpenSessions)
                    {
                        if (!shared.Ended && shared.Type == sessionType && shared.Properties.Matches(searchProperties)
                            && shared.OpenSlots >= gamers.Count)
                        {
                            found.Add(new AvailableNetworkSession(shared, gamers));
                        }
                    }
                }

                return new AvailableNetworkSessionCollection(found);
            }, callback, asyncState);
        }

        public static AvailableNetworkSessionCollection EndFind(IAsyncResult result)
        {
            return StandInAsyncResult.End<AvailableNetworkSessionCollection>(result);
        }

        /// <summary>
        /// Joins with the local gamers that searched. Fails at EndJoin when the session has ended
        /// or is full.
        /// </summary>
        public static IAsyncResult BeginJoin(AvailableNetworkSession availableSession, AsyncCallback callback, object asyncState)
        {
            return StandInAsyncResult.Run(delegate
            {
                lock (SharedSession.Sync)
                {
                    SharedSession shared = availableSession.Session;
                    if (shared.Ended)
                        throw new Exception("The session has ended.");
                    if (shared.OpenSlots < availableSession.LocalGamers.Count)
                        throw new Exception("The session is full.");

                    return new NetworkSession(shared, false, availableSession.LocalGamers);
                }
            }, callback, asyncState);
        }

        public static NetworkSession EndJoin(IAsyncResult result)
        {
            return StandInAsyncResult.End<NetworkSession>(result);
        }

        /// <summary>
        /// Always fails at EndJoinInvited: the stand-in has no invitations.
        /// </summary>
        public static IAsyncResult BeginJoinInvited(IEnumerable<SignedInGamer> localGamers, AsyncCallback callback, object asyncState)
        {
            return StandInAsyncResult.Run(delegate
            {
                throw new Exception("There is no invitation to accept.");
            }, callback, asyncState);
        }

        public static NetworkSession EndJoinInvited(IAsyncResult result)
        {
            return StandInAsyncResult.End<NetworkSession>(result);
        }

        #endregion

        /// <summary>
        /// The stand-in has no lobby: gamers may join at any time, before or after this.
        /// </summary>
        public void StartGame()
        {
        }

        /// <summary>
        /// Raises the events that have come in since the last Update, in the order they happened.
        /// Does nothing once the session is disposed.
        /// </summary>
        public void Update()
        {
            while (true)
            {
                PendingEvent pending;
                lock (SharedSession.Sync)
                {
                    if (_isDisposed || _pendingEvents.Count == 0)
                        return;

                    pending = _pendingEvents.Dequeue();
                    if (pending.Kind == PendingEventKind.GamerLeft)
                    {
                        // Gone from the list before the event, and nothing of it is left to read.
                        _allGamers.Remove(pending.Gamer);
                        DropPacketsFrom(pending.Gamer.Id);
                    }
                }

                switch (pending.Kind)
                {
                    case PendingEventKind.GamerJoined:
                        if (GamerJoined != null)
                            GamerJoined(this, new GamerJoinedEventArgs(pending.Gamer));
                        break;
                    case PendingEventKind.GamerLeft:
                        if (GamerLeft != null)
                            GamerLeft(this, new GamerLeftEventArgs(pending.Gamer));
                        break;
                    case PendingEventKind.SessionEnded:
                        if (SessionEnded != null)
                            SessionEnded(this, new NetworkSessionEndedEventArgs(pending.EndReason));
                        Dispose();
                        return;
                }
            }
        }

        public NetworkGamer FindGamerById(byte gamerId)
        {
            lock (SharedSession.Sync)
            {
                foreach (NetworkGamer gamer in _allGamers)
                {
                    if (gamer.Id == gamerId)
                        return gamer;
                }
            }
            return null;
        }

        /// <summary>
        /// Leaves the session. When the host leaves, the session ends for everyone.
        /// </summary>
        public void Dispose()
        {
            lock (SharedSession.Sync)
            {
                if (_isDisposed)
                    return;

                _isDisposed = true;
                _pendingEvents.Clear();
                foreach (LocalNetworkGamer local in _localGamers)
                    local.Inbox.Clear();
                _shared.Machines.Remove(this);

                if (_shared.Ended)
                    return;

                if (_isHost || _shared.Machines.Count == 0)
                {
                    _shared.End();
                    foreach (NetworkSession machine in _shared.Machines)
                        machine._pendingEvents.Enqueue(new PendingEvent(PendingEventKind.SessionEnded, null, NetworkSessionEndReason.HostEndedSession));
                }
                else
                {
                    foreach (NetworkSession machine in _shared.Machines)
                    {
                        foreach (LocalNetworkGamer local in _localGamers)
                        {
                            NetworkGamer remote = machine.FindGamerById(local.Id);
                            if (remote != null)
                                machine._pendingEvents.Enqueue(new PendingEvent(PendingEventKind.GamerLeft, remote, 0));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delivers a packet to every local gamer of every machine, the sender's own included.
        /// A disposed session sends nothing.
        /// </summary>
        internal void Send(LocalNetworkGamer sender, byte[] data)
        {
            lock (SharedSession.Sync)
            {
                if (_isDisposed)
                    return;

                foreach (NetworkSession machine in _shared.Machines)
                {
                    foreach (LocalNetworkGamer local in machine._localGamers)
                        local.Inbox.Enqueue(new Packet(sender.Id, data));
                }
            }
        }

        private void DropPacketsFrom(byte gamerId)
        {
            foreach (LocalNetworkGamer local in _localGamers)
            {
                Packet[] waiting = local.Inbox.ToArray();
                local.Inbox.Clear();
                foreach (Packet packet in waiting)
                {
                    if (packet.SenderId != gamerId)
                        local.Inbox.Enqueue(packet);
                }
            }
        }
    }
}
