// Stand-in for XNA's Microsoft.Xna.Framework.Net assembly (Xbox LIVE service, not rebuilt).
// A gamer in a session as one machine sees it. The machine's own gamers are LocalNetworkGamer
// objects that send and receive packets; everyone else is a plain NetworkGamer. A gamer has the
// same Id on every machine.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        private readonly byte _id;
        private readonly bool _isHost;
        private readonly NetworkSession _session;

        internal NetworkGamer(string gamertag, byte id, bool isHost, NetworkSession session)
            : base(gamertag)
        {
            _id = id;
            _isHost = isHost;
            _session = session;
        }

        public byte Id { get { return _id; } }

        public bool IsHost { get { return _isHost; } }

        public bool IsLocal { get { return this is LocalNetworkGamer; } }

        internal NetworkSession Session { get { return _session; } }
    }

    public sealed class LocalNetworkGamer : NetworkGamer
    {
        private readonly SignedInGamer _signedInGamer;
        private readonly Queue<Packet> _inbox = new Queue<Packet>();

        internal LocalNetworkGamer(SignedInGamer signedInGamer, byte id, bool isHost, NetworkSession session)
            : base(signedInGamer.Gamertag, id, isHost, session)
        {
            _signedInGamer = signedInGamer;
        }

        public SignedInGamer SignedInGamer { get { return _signedInGamer; } }

        public bool IsDataAvailable
        {
            get
            {
                lock (SharedSession.Sync)
                    return _inbox.Count > 0;
            }
        }

        internal Queue<Packet> Inbox { get { return _inbox; } }

        /// <summary>
        /// Sends the writer's bytes, in order, to every local gamer of every machine in the session,
        /// this one included, and empties the writer. Every packet arrives whatever the options.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            Session.Send(this, data.TakeData());
        }

        /// <summary>
        /// Puts the next waiting packet into the reader (position 0) and gives its sender as this
        /// machine's session sees it. Returns the packet's length in bytes.
        /// </summary>
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            Packet packet;
            lock (SharedSession.Sync)
            {
                if (_inbox.Count == 0)
                    throw new InvalidOperationException("No packet is waiting: check IsDataAvailable first.");
                packet = _inbox.Dequeue();
                sender = Session.FindGamerById(packet.SenderId);
            }

            data.SetData(packet.Data);
            return packet.Data.Length;
        }
    }

    internal struct Packet
    {
        public byte SenderId;
        public byte[] Data;

        public Packet(byte senderId, byte[] data)
        {
            SenderId = senderId;
            Data = data;
        }
    }
}
