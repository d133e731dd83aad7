/*
 * Carries one shot event to the other players: the random seed, the number of shots and the point
 * aimed at. Send fills one shared static instance and passes it to DoSend, so each call overwrites
 * the values of the previous one. SendData and RecieveData must keep the same field order, Seed,
 * Shots, then ShootingAt, or the reading side will get mixed-up values.
 */
using DRARAVAN.Net;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class ShootMessage : Message
    {
        public int Seed;
        public int Shots;
        public Vector3 ShootingAt;

        public ShootMessage(int seed, int shots)
        {
            this.Seed = seed;
            this.Shots = shots;
        }
        private static ShootMessage Instance;

        /// <summary>
        /// Builds the shared instance only on the first call and reuses it after that.
        /// </summary>
        public static void Send(LocalNetworkGamer from, int seed, int shots, Vector3 shootingAt)
        {
            if (Instance == null)
                Instance = new ShootMessage();
            Instance.ShootingAt = shootingAt;
            Instance.Seed = seed;
            Instance.Shots = shots;
            Instance.DoSend(from);
        }
        private ShootMessage()
        {
        }

        public override SendDataOptions SendDataOptions
        {
            get { return (SendDataOptions.ReliableInOrder|SendDataOptions.InOrder); }
        }

        /// <summary>
        /// Reads the fields in the order SendData writes them.
        /// </summary>
        protected override void RecieveData(PacketReader reader)
        {
            Seed = reader.ReadInt32();
            Shots = reader.ReadInt32();
            ShootingAt = reader.ReadVector3();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(Seed);
            writer.Write(Shots);
            writer.Write(ShootingAt);
        }
    }
}
