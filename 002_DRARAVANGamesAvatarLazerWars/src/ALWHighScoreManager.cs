/*
 * Configures the shared high-score table for PaintballPlayerStats, keeping at most 100 entries
 * ordered by PaintballPlayerStats.CompareByScore.
 */
using DRARAVAN.Drawing.UI;
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using DRARAVAN.Input;
using DRARAVAN.Drawing.Framework;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class ALWHighScoreManager : HighScoreManager<PaintballPlayerStats>
    {
        private const int MaxHighScores = 100;
        public ALWHighScoreManager() : base(MaxHighScores, PaintballPlayerStats.CompareByScore)
        {
        }
    }
}
