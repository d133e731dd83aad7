/*
 * Sends a snapshot of a player's movement and animation input. Send copies position, world
 * velocity, rotation, speed multiplier and torso pitch from the player, plus the left thumbstick
 * from the controller, into a shared instance and sends it. Receivers read the fields in the order
 * they were written. Apply then writes them onto the remote player and drives its animation.
 */
namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    using DRARAVAN.Input;
    using DRARAVAN.Net;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Net;
    using Microsoft.Xna.Framework.Graphics;

    public class PlayerUpdateMessage : Message
    {
        public Vector3 LocalPosition;
        public Vector3 WorldVelocity;
        public Quaternion LocalRotation;
        public float WalkAmount;
        public float StrafeAmount;
        public float SpeedMult;
        public float TorsoPitch;

        /// <summary>
        /// One instance reused for every Send, holding the last snapshot.
        /// </summary>
        static PlayerUpdateMessage Instance;

        private PlayerUpdateMessage()
        {
        }

        public void Apply(PlayerEntity netplayer)
        {
            netplayer.LocalPosition = LocalPosition;
            netplayer.PlayerPhysics.WorldVelocity = WorldVelocity;
            netplayer.LocalRotation = LocalRotation;
            netplayer.SpeedMult = SpeedMult;
            // Animation is driven by the stick values that were sent, not by the applied velocity.
            netplayer.UpdateAnimation(WalkAmount, StrafeAmount, TorsoPitch);
        }

        public static void Send(LocalNetworkGamer from, PlayerEntity player, GameController controller)
        {
            if (Instance == null)
            {
                Instance = new PlayerUpdateMessage();
            }

            Instance.LocalPosition = player.LocalPosition;
            Instance.WorldVelocity = player.PlayerPhysics.WorldVelocity;
            Instance.LocalRotation = player.LocalRotation;
            Instance.SpeedMult = player.SpeedMult;

            // Left stick Y becomes the walk amount and X the strafe amount, each in the stick's -1
            // to 1 range.
            Instance.WalkAmount = controller.CurrentState.ThumbSticks.Left.Y;
            Instance.StrafeAmount = controller.CurrentState.ThumbSticks.Left.X;
            Instance.TorsoPitch = player.torsoPitch;
            Instance.DoSend(from);
        }


        public override SendDataOptions SendDataOptions
        {
            // In order but not reliable, so a lost update is not resent and the next snapshot
            // takes its place.
            get { return SendDataOptions.InOrder; }
        }

        /// <summary>
        /// Must mirror SendData: two Vector3 values, a Quaternion, then four floats.
        /// </summary>
        protected override void RecieveData(PacketReader read)
        {
            LocalPosition = read.ReadVector3();
            WorldVelocity = read.ReadVector3();
            LocalRotation = read.ReadQuaternion();
            WalkAmount = read.ReadSingle();
            StrafeAmount = read.ReadSingle();
            SpeedMult = read.ReadSingle();
            TorsoPitch = read.ReadSingle();
        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(LocalPosition);
            writer.Write(WorldVelocity);
            writer.Write(LocalRotation);
            writer.Write(WalkAmount);
            writer.Write(StrafeAmount);
            writer.Write(SpeedMult);
            writer.Write(TorsoPitch);
        }
    }
}
