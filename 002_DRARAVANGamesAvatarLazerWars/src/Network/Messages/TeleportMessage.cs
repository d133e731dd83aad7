/*
 * Network message that moves a player's entity to a new place. Send loads one shared instance with
 * position, rotation and a leave-effect flag and sends it reliably and in order. A receiver then
 * calls Apply with the matching player. Apply may play the teleport effect at the old spot, then
 * sets position and rotation and plays the effect again at the new spot.
 */
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.UI;
using DRARAVAN;
using DRARAVAN.Drawing;

namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    public class TeleportMessage : DRARAVAN.Net.Message
    {
        /// <summary>
        /// Every Send call reuses this single instance, so its fields always hold the values from
        /// the most recent send.
        /// </summary>
        private static TeleportMessage Instance;
        private TeleportMessage()
        {
        }

        public void Apply(PlayerEntity netplayer)
        {
            // This runs before the position changes, so with the flag set the effect appears at
            // both the departure and the arrival point.
            if (this.PlayLeaveEffect)
                netplayer.PlayTeleportEffect(AvatarLazerWarsGame.Instance._environment);
            
            netplayer.LocalPosition = this.LocalPosition;
            netplayer.LocalRotation = this.LocalRotation;
            netplayer.PlayTeleportEffect(AvatarLazerWarsGame.Instance._environment);
        }

        public bool PlayLeaveEffect;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;

        public static void Send(LocalNetworkGamer gamer, Vector3 pos, Quaternion rot, bool playLeaveEffect)
        {
            if (Instance == null)
                Instance = new TeleportMessage();

            Instance.LocalPosition = pos;
            Instance.LocalRotation = rot;
            Instance.PlayLeaveEffect = playLeaveEffect;
            Instance.DoSend(gamer);
        }

        public override SendDataOptions SendDataOptions
        {
            get { return Microsoft.Xna.Framework.Net.SendDataOptions.InOrder | Microsoft.Xna.Framework.Net.SendDataOptions.ReliableInOrder; }
        }

        /// <summary>
        /// Fields are read in the same order SendData writes them: vector, then quaternion, then
        /// boolean. Changing the order on one side only would misread the packet.
        /// </summary>
        protected override void RecieveData(Microsoft.Xna.Framework.Net.PacketReader reader)
        {
            this.LocalPosition = reader.ReadVector3();
            this.LocalRotation = reader.ReadQuaternion();
            this.PlayLeaveEffect = reader.ReadBoolean();
        }

        protected override void SendData(Microsoft.Xna.Framework.Net.PacketWriter writer)
        {
            writer.Write(this.LocalPosition);
            writer.Write(this.LocalRotation);
            writer.Write(this.PlayLeaveEffect);
        }
    }
}
