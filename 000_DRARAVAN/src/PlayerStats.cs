using System;
using System.IO;

namespace DRARAVAN
{
    /// <summary>
    /// A player's saved statistics: the version, gamertag and recording date are written before the
    /// derived data.
    /// </summary>
    public abstract class PlayerStats
    {
        public string GamerTag = "";

        /// <summary>
        /// When these stats were first recorded.
        /// </summary>
        public DateTime DateRecorded;

        public abstract int Version { get; }

        protected abstract void SaveData(BinaryWriter writer);

        protected abstract void LoadData(BinaryReader reader);

        public void Save(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(GamerTag ?? "");
            writer.Write(DateRecorded.Ticks);
            SaveData(writer);
        }

        public void Load(BinaryReader reader)
        {
            reader.ReadInt32();
            GamerTag = reader.ReadString();
            DateRecorded = new DateTime(reader.ReadInt64());
            LoadData(reader);
        }
    }
}
