/*
 * Tells other players that a game item, identified only by its integer ID, was consumed or not.
 * Send fills one reused instance from the item and the flag. The pair is written and read as an
 * int then a bool, reliably and in order.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class ItemConsumedMessage : Message
    {
        static ItemConsumedMessage Instance;

        public int ItemID;
        public bool Consumed;

        private ItemConsumedMessage()
        {
        }

        public static void Send(LocalNetworkGamer from, GameItemEntity item, bool consumed)
        {
            if (Instance == null)
                Instance = new ItemConsumedMessage();

            Instance.ItemID = item.ID;
            Instance.Consumed = consumed;
            Instance.DoSend(from);
        }

        protected override void RecieveData(PacketReader reader)
        {
            // The read order must mirror SendData: ID first, then the flag.
            ItemID = reader.ReadInt32();
            Consumed = reader.ReadBoolean();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(ItemID);
            writer.Write(Consumed);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }
    }
}
