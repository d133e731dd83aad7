using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRARAVAN.Drawing.Framework
{
    /// <summary>
    /// A high-score table: at most maxScores entries, one per gamertag, kept in the order of the
    /// comparison (best first).
    /// </summary>
    public class HighScoreManager<T> where T : PlayerStats, new()
    {
        private int _maxScores;
        private Comparison<T> _comparison;

        public List<T> Scores = new List<T>();

        public HighScoreManager(int maxScores, Comparison<T> comparison)
        {
            _maxScores = maxScores;
            _comparison = comparison;
        }

        /// <summary>
        /// Merges other players' stats (an existing entry of the same gamertag is replaced only
        /// by a better one) and then the local player's (which always replaces its own entry).
        /// </summary>
        public void UpdateScores(IList<T> others, T local)
        {
            foreach (T stats in others)
            {
                int index = Scores.FindIndex(s => s.GamerTag == stats.GamerTag);
                if (index < 0)
                {
                    Scores.Add(stats);
                }
                else if (_comparison(stats, Scores[index]) < 0)
                {
                    Scores[index] = stats;
                }
            }
            if (local != null)
            {
                Scores.RemoveAll(s => s.GamerTag == local.GamerTag);
                Scores.Add(local);
            }

            // OrderBy is a stable sort: equal entries keep the order they were in.
            Scores = Scores.OrderBy(s => s, Comparer<T>.Create(_comparison)).ToList();
            if (Scores.Count > _maxScores)
            {
                Scores.RemoveRange(_maxScores, Scores.Count - _maxScores);
            }
        }

        public void Save(BinaryWriter writer)
        {
            writer.Write(Scores.Count);
            foreach (T stats in Scores)
            {
                stats.Save(writer);
            }
        }

        public void Load(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            Scores.Clear();
            for (int i = 0; i < count; i++)
            {
                T stats = new T();
                stats.Load(reader);
                Scores.Add(stats);
            }
        }
    }
}
