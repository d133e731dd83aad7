/*
 * Game phase for active play. Each update advances the game mode's clock, and once the mode
 * reports completion, the host ends the round and sends the state at once. The base class's
 * periodic broadcast then runs as usual.
 */
using Microsoft.Xna.Framework;
using DRARAVAN.Games.AvatarLazerWars.Network.Messages;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class PlayingState : GameState
    {
        public PlayingState(AvatarLazerWarsGame game)
            : base(game)
        {
        }

        public override void Update(GameTime gameTime)
        {
            this.Game._gameMode.Update(gameTime);

            if (Game._gameMode.GameComplete && Game._player.Gamer.IsHost)
            {
                Game.EndRound();
                Game.SendGameState();
            }

            base.Update(gameTime);
        }
    }
}
