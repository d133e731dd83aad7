/*
 * Base for per-phase game logic. Each update counts down a one-second timer, and when it runs out,
 * the host broadcasts the game state. A non-host, or a player whose Gamer is not yet set, skips
 * the send but still resets the timer.
 */
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public abstract class GameState
    {
        static TimeSpan sendStateDelay = TimeSpan.FromSeconds(1);

        protected AvatarLazerWarsGame Game;
        
        TimeSpan lastGameStateSend = TimeSpan.Zero;
        
        public GameState(AvatarLazerWarsGame game)
        {
            Game = game;        
        }

        public virtual void Update(GameTime gameTime)
        {
            // Because the timer starts at zero, the first Update triggers a send at once. After
            // that, sends come roughly once per second of game time.
            lastGameStateSend -= gameTime.ElapsedGameTime;
            
            if (lastGameStateSend <= TimeSpan.Zero)
            {
                lastGameStateSend = sendStateDelay;

                //only send if the player has loaded
                if (this.Game._player.Gamer != null)
                {
                    if (Game._player.Gamer.IsHost)
                    {
                        Game.SendGameState();
                    }
                }
            }
        }
    }
}
