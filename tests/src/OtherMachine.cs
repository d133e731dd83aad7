using System.Collections.Generic;
using DRARAVAN.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Tests
{
    /// <summary>
    /// A second machine in this process, joined to the game's session through the network stand-in.
    /// </summary>
    public class OtherMachine
    {
        private PacketReader _reader = new PacketReader();

        public NetworkSession Session;

        public LocalNetworkGamer Gamer
        {
            get { return Session.LocalGamers[0]; }
        }

        /// <summary>
        /// Finds the game's session (version 3, game type 0, as the game asks) and joins it.
        /// </summary>
        public static OtherMachine Join(NetworkSessionType type)
        {
            SignedInGamer profile = GameFixture.SecondProfile("SecondMachine");
            AvailableNetworkSessionCollection found = NetworkSession.EndFind(
                NetworkSession.BeginFind(type, new[] { profile }, Properties(), null, null));
            OtherMachine machine = new OtherMachine();
            machine.Session = NetworkSession.EndJoin(NetworkSession.BeginJoin(found[0], null, null));
            return machine;
        }

        public static NetworkSessionProperties Properties()
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = 3;
            properties[1] = 0;
            return properties;
        }

        /// <summary>
        /// Every message waiting for this machine.
        /// </summary>
        public List<Message> Receive()
        {
            List<Message> messages = new List<Message>();
            Session.Update();
            while (Gamer.IsDataAvailable)
            {
                NetworkGamer sender;
                Gamer.ReceiveData(_reader, out sender);
                messages.Add(Message.Receive(_reader, sender));
            }
            return messages;
        }
    }
}
