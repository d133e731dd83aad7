/*
 * Powerup that grants bounce shots, shown with the seventh shared powerup model and spinning about
 * the vertical axis. Only a player who does not already have bounce shots can take it.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars.Powerups
{
    public class BouncePowerUp: Powerup
    {
        public override bool FullOnly
        {
            get { return true; }
        }

        public BouncePowerUp(int id, TimeSpan lifeTime)
            : base(AvatarLazerWarsGame.Instance._powerUpModels[6], id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveBouncePowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Turns one radian per second of game time; multiplying on the right applies each step
            // in the item's own frame.
            LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1.0f));

            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return !player.HasBouncePowerUp;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpBounce; }
        }

        public override string UIMessage
        {
            get { return "Bounce Shots"; }
        }
    }
}
