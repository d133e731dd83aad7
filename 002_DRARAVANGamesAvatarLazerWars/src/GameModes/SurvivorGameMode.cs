/*
 * A game mode that never reports itself complete and scores nothing for a hit; its reset and
 * update only defer to the GameMode base.
 */
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Net;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;

namespace DRARAVAN.Games.AvatarLazerWars.GameModes
{
    public class SurvivorGameMode: GameMode
    {
        public override void Reset()
        {
            base.Reset();
        }
        public override void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
        }

        public override bool GameComplete
        {
            get { 
                return false;
            }
        }
        public override bool IsTimed
        {
            get { return false; }
        }
        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }
    }
}
