/*
 * Tells other players in the session which gun a local gamer switched to. The gun type is written
 * as a 32-bit integer and cast back on receipt. It is sent reliably and in order, so the last
 * change sent is the one peers end with.
 */
using System.Linq;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class GunChangeMessage: Message
    {
        public Gun.GunTypes GunType;
        /// <summary>
        /// Send reuses this one instance, so its GunType always holds the most recently sent value.
        /// </summary>
        private static GunChangeMessage Instance = null;

        public static void Send(LocalNetworkGamer from, Gun.GunTypes gunType)
        {
            if (Instance == null)
            {
                Instance = new GunChangeMessage();
            }
            Instance.GunType = gunType;
            Instance.DoSend(from);
        }
       

        private GunChangeMessage():base()
        {
        }
        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.Reliable | SendDataOptions.InOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            GunType = (Gun.GunTypes)reader.ReadInt32();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write((int)GunType);
        }
    }
}
