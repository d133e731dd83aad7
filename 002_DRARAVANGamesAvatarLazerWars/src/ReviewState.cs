/*
 * Counts down a ten-second review after a round. Once the time has run out, only the host starts
 * the next round and sends the game state, so the other players wait for that.
 */
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class ReviewState : GameState
    {
        /// <summary>
        /// Reduced by each frame's elapsed time in Update and can fall below zero.
        /// </summary>
        public TimeSpan reviewTime = TimeSpan.FromSeconds(10);

        public ReviewState(AvatarLazerWarsGame game) : base(game)
        {

        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            this.reviewTime -= gameTime.ElapsedGameTime;
            if (this.reviewTime <= TimeSpan.Zero)
            {
                if (Game._player.Gamer.IsHost)
                {
                    Game.StartRound();
                    Game.SendGameState();
                }
            }

            base.Update(gameTime);
        }
    }
}
