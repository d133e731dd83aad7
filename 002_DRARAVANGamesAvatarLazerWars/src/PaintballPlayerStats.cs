/*
 * Holds one player's saved statistics: purchase and play timestamps, time spent in trial, full
 * game and menus, counts of kills, targets, points and shots, the last gun used and an unlock
 * flag. SaveData and LoadData write and read these as a binary stream with no field markers, so
 * both methods must keep exactly the same order and types. Version reports 1.
 */
#region Using Statements
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class PaintballPlayerStats : PlayerStats
    {
        public DateTime TimeOfPurchase;
        public int AbortedPurchases;

        public DateTime LastGameTime;
        public DateTime FirstPlayTime;

        public TimeSpan TimeInTrial;
        public TimeSpan TimeInFull;
        public TimeSpan TimeInMenu;

        public int GamesPlayed;

        public int Kills;
        public int TargetsDown;
        public int TotalPoints;

        public int ShotsFired;

        public Gun.GunTypes LastGun;
        
        public bool UnlockAll;

        public override int Version
        {
            get { return 1; }
        }

        /// <summary>
        /// Sorts highest TotalPoints first by comparing b against a. With a at 50 and b at 30,
        /// 30.CompareTo(50) is negative, so a sorts first.
        /// </summary>
        public static int CompareByScore(PaintballPlayerStats a, PaintballPlayerStats b)
        {
            return b.TotalPoints.CompareTo(a.TotalPoints);
        }

        protected override void SaveData(BinaryWriter writer)
        {

            // Dates are stored as raw ticks, so DateTimeKind is not kept and they load back as
            // Unspecified.
            writer.Write(TimeOfPurchase.Ticks);
            writer.Write(AbortedPurchases);

            writer.Write(LastGameTime.Ticks);
            writer.Write(FirstPlayTime.Ticks);

            // Durations are stored as float minutes, which keep only about seven significant
            // digits, so reloaded values lose precision.
            writer.Write((float)TimeInTrial.TotalMinutes);
            writer.Write((float)TimeInFull.TotalMinutes);
            writer.Write((float)TimeInMenu.TotalMinutes);

            writer.Write(GamesPlayed);

            writer.Write(Kills);
            writer.Write(TargetsDown);
            writer.Write(TotalPoints);

            writer.Write(ShotsFired);

            writer.Write((int)LastGun);
            writer.Write(UnlockAll);
        }

        protected override void LoadData(BinaryReader reader)
        {
            TimeOfPurchase = new DateTime(reader.ReadInt64());
            AbortedPurchases = reader.ReadInt32();

            LastGameTime = new DateTime(reader.ReadInt64());
            FirstPlayTime = new DateTime(reader.ReadInt64());

            TimeInTrial = TimeSpan.FromMinutes(reader.ReadSingle());
            TimeInFull = TimeSpan.FromMinutes(reader.ReadSingle());
            TimeInMenu = TimeSpan.FromMinutes(reader.ReadSingle());

            GamesPlayed = reader.ReadInt32();

            Kills = reader.ReadInt32();
            TargetsDown = reader.ReadInt32();
            TotalPoints = reader.ReadInt32();

            ShotsFired = reader.ReadInt32();

            // The gun type is cast back from the stored int without a range check.
            LastGun = (Gun.GunTypes)reader.ReadInt32();
            UnlockAll = reader.ReadBoolean();
        }
    }
}
