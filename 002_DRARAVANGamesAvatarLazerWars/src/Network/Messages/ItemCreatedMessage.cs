/*
 * Copies item spawns to other machines. Send records an item's type, ID, position and lifetime,
 * and the receiver calls CreateItem to build a matching local entity. The item type chooses
 * between a dummy avatar and a powerup. The fields travel reliably and in order as int, int,
 * Vector3 and seconds as a double.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;
using System.IO;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class ItemCreatedMessage : Message
    {
        static ItemCreatedMessage Instance;

        public GameItemTypes ItemType;
        public int ItemID;
        public Vector3 Location;
        public TimeSpan LifeTime;


        public static void Send(LocalNetworkGamer from, GameItemEntity item)
        {
            if (Instance == null)
                Instance = new ItemCreatedMessage();

            Instance.ItemType = item.ItemType;
            Instance.ItemID = item.ID;
            Instance.Location = item.LocalPosition;
            Instance.LifeTime = item.LifeTime;
            Instance.DoSend(from);
        }

        private ItemCreatedMessage()
        {
        }

        public GameItemEntity CreateItem()
        {
            GameItemEntity item = null;
            // Any type other than DummyAvatar is treated as a powerup, and its type value goes
            // straight to Powerup.Create.
            if (ItemType == GameItemTypes.DummyAvatar)
            { // add a dummy avatar
                // Builds the dummy from the game's shared random generator together with the
                // received ID and lifetime.
                item = DummyAvatar.Create(AvatarLazerWarsGame.Instance._rand, ItemID, LifeTime);
            }
            else
            { // powerup
                item = Powerup.Create(ItemType, ItemID, LifeTime);
            }

            item.LocalPosition = Location;            
            item.OnCreated();

            return item;
        }

        protected override void RecieveData(PacketReader reader)
        {
            ItemType = (GameItemTypes)reader.ReadInt32();
            ItemID = reader.ReadInt32();
            Location = reader.ReadVector3();
            LifeTime = TimeSpan.FromSeconds(reader.ReadDouble());
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)ItemType);
            writer.Write(ItemID);
            writer.Write(Location);
            // Lifetime goes out as total seconds and is read back through TimeSpan.FromSeconds,
            // which rounds to the nearest millisecond.
            writer.Write( LifeTime.TotalSeconds );
        }

        public override Microsoft.Xna.Framework.Net.SendDataOptions SendDataOptions
	    {
            get { return Microsoft.Xna.Framework.Net.SendDataOptions.ReliableInOrder; }
	    }
    }
}
