/*
 * Carries a local gamer's avatar description bytes to other machines, reliably and in order, as an
 * Int32 length followed by the bytes. Send reuses one shared instance, fetches the description
 * asynchronously and sends from the completion callback.
 */
using System;
using DRARAVAN.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Avatars
{
    /// <summary>
    /// Sends a gamer's avatar description so other machines can draw that gamer's avatar.
    /// </summary>
    public class AvatarDescriptionMessage : Message
    {
        /// <summary>
        /// Shared by every Send call; the callback fills it in and then sends it.
        /// </summary>
        private static AvatarDescriptionMessage Instance;

        public byte[] AvatarDescriptionData;

        private AvatarDescriptionMessage()
        {
        }

        public static void Send(LocalNetworkGamer from)
        {
            if (Instance == null)
            {
                Instance = new AvatarDescriptionMessage();
            }
            AvatarDescription.BeginGetFromGamer(from.SignedInGamer, delegate(IAsyncResult result)
            {
                Instance.AvatarDescriptionData = AvatarDescription.EndGetFromGamer(result).Description;
                Instance.DoSend(from);
            }, null);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return SendDataOptions.ReliableInOrder; }
        }

        protected override void RecieveData(PacketReader reader)
        {
            // Reads the Int32 length written by SendData, then that many bytes.
            AvatarDescriptionData = reader.ReadBytes(reader.ReadInt32());
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(AvatarDescriptionData.Length);
            writer.Write(AvatarDescriptionData);
        }
    }
}
