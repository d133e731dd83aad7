/*
 * Implements a timed mode in which each scored hit counts as a kill for the shooter. The round is
 * complete once elapsed time passes the game length, and the remaining overrides just call the
 * base mode.
 */
using DRARAVAN.Net;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.GameModes
{
    public class DeathMatchGameMode : GameMode
    {
        public override void EndGame()
        {
            base.EndGame();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void ScoreHit(PlayerEntity shooter, PlayerEntity playHit)
        {
            shooter.Stats.Kills++;
            // A grenade kill earns a fixed 20 points, and any other gun type earns the mode's
            // PointsPerKill.
            if (shooter.Gun.GunType == Gun.GunTypes.Grenade)
                shooter.AddPoints(20);
            else
                shooter.AddPoints(PointsPerKill);
            base.ScoreHit(shooter, playHit);
        }
        
        public override bool GameComplete
        {
            get
            {
                // The comparison is strict, so time equal to GameLength does not yet end the game.
                return TimeElasped > GameLength;
            }
        }

        public override bool IsTimed
        {
            get { return true; }
        }

    }
}
