/*
 * Network message that reports which gamer was hit. Send fills one shared instance with the hit
 * gamer's Id and sends it from the local gamer. The payload is that single byte, read back into
 * HitGamerID on receipt. Delivery is reliable and in order.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.UI;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class PlayerHitMessage : DRARAVAN.Net.Message
    {
        private static PlayerHitMessage Instance;
        public byte HitGamerID;

        public override SendDataOptions SendDataOptions
        {
            get
            {
                return Microsoft.Xna.Framework.Net.SendDataOptions.InOrder | Microsoft.Xna.Framework.Net.SendDataOptions.ReliableInOrder;
            }
        }

        private PlayerHitMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, NetworkGamer gamer)
        {
            if (Instance == null)
                Instance = new PlayerHitMessage();

            // Only the one-byte Id travels, so the receiving side has to match it against gamers
            // in its own session to find the player.
            Instance.HitGamerID = gamer.Id;

            Instance.DoSend(from);
        }

        protected override void RecieveData(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            this.HitGamerID = reader.ReadByte();
        }

        protected override void SendData(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
            writer.Write(this.HitGamerID);
        }
    }
}
