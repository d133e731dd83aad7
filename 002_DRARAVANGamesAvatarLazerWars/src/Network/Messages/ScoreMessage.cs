/*
 * Carries one player's score and power-up timers between peers. Send fills a single shared
 * instance from the player and sends it. On arrival, RecieveData reads the fields back in the
 * order SendData wrote them, and ApplyScore copies them onto a player. Timers travel as float
 * seconds and are rebuilt into TimeSpans.
 */
namespace DRARAVAN.Games.AvatarLazerWars.Network.Messages
{
    using DRARAVAN.Net;
    using Microsoft.Xna.Framework.Net;
    using System;

    public class ScoreMessage : Message
    {
        private int totalKills;
        private int totalPoints;
        private int points;
        private TimeSpan AccuracyTime;
        private TimeSpan SpeedTime;
        private TimeSpan StealthTime;
        private TimeSpan ShieldTime;

        /// <summary>
        /// Reused by every Send, so its fields hold the values most recently sent.
        /// </summary>
        private static ScoreMessage Instance;

        private ScoreMessage()
        {
        }


        public static void Send(LocalNetworkGamer from, PlayerEntity player)
        {
            if (Instance == null)
            {
                Instance = new ScoreMessage();
            }

            Instance.totalKills = player.Stats.Kills;
            Instance.totalPoints = player.Stats.TotalPoints;
            Instance.points = player.Points;
            Instance.AccuracyTime = player.AccuracyPowerUpTimer;
            Instance.SpeedTime = player.SpeedPowerUpTimer;
            Instance.StealthTime = player.StealthPowerUpTimer;
            Instance.ShieldTime = player.ShieldPowerUpTimer;

            Instance.DoSend(from);
        }

        public override SendDataOptions SendDataOptions
        {
            // Reliable and in order, so score updates are neither lost nor applied out of
            // sequence, unlike the movement updates.
            get { return SendDataOptions.InOrder | SendDataOptions.Reliable; }
        }

        /// <summary>
        /// Overwrites the player's values outright rather than adding to them, so the last message
        /// received wins.
        /// </summary>
        public void ApplyScore(PlayerEntity player)
        {
            player.Points = points;
            player.Stats.TotalPoints = totalPoints;
            player.Stats.Kills = totalKills;
            player.AccuracyPowerUpTimer = AccuracyTime;
            player.SpeedPowerUpTimer = SpeedTime;
            player.StealthPowerUpTimer = StealthTime;
            player.ShieldPowerUpTimer = ShieldTime;
        }

        /// <summary>
        /// Reads must follow the exact order and types of SendData: three Int32 values, then four
        /// Single values in seconds.
        /// </summary>
        protected override void RecieveData(PacketReader reader)
        {
            totalKills = reader.ReadInt32();
            totalPoints = reader.ReadInt32();
            points = reader.ReadInt32();
            AccuracyTime = TimeSpan.FromSeconds(reader.ReadSingle());
            SpeedTime = TimeSpan.FromSeconds(reader.ReadSingle());
            StealthTime = TimeSpan.FromSeconds(reader.ReadSingle());
            ShieldTime = TimeSpan.FromSeconds(reader.ReadSingle());

        }

        protected override void SendData(PacketWriter writer)
        {
            writer.Write(totalKills);
            writer.Write(totalPoints);
            writer.Write(points);
            // Sent as float seconds. A value such as 12.5 s comes back exactly, but very fine
            // fractions of a second may be rounded.
            writer.Write((float)AccuracyTime.TotalSeconds);
            writer.Write((float)SpeedTime.TotalSeconds);
            writer.Write((float)StealthTime.TotalSeconds);
            writer.Write((float)ShieldTime.TotalSeconds);
        }
    }
}
