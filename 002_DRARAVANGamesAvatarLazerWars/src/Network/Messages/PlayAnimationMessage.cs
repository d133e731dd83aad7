/*
 * Sends an avatar animation ID to other players. Send stores the ID in one reused instance and
 * sends it reliably and in order as a single int. RecieveData restores AnimID from that int.
 */
using System.Linq;
using DRARAVAN.Avatars;
using DRARAVAN.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class PlayAnimationMessage : Message
    {
        public override SendDataOptions SendDataOptions
        {
            get
            {
                return SendDataOptions.ReliableInOrder;
            }
        }

        public AnimationID AnimID;

        static private PlayAnimationMessage Instance;

        public static void Send(LocalNetworkGamer from, AnimationID animID)
        {
            if (Instance == null)
                Instance = new PlayAnimationMessage();

            Instance.AnimID = animID;
            Instance.DoSend(from);
        }

        private PlayAnimationMessage()
        {
        }

        protected override void RecieveData(PacketReader reader)
        {
            // Any int converts to AnimationID without a check, so an ID the receiver does not
            // define still becomes an enum value.
            AnimID = (AnimationID)reader.ReadInt32();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)AnimID);
        }
    }
}
