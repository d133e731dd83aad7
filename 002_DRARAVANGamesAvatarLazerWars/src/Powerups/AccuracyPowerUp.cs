/*
 * A full-version-only pickup that spins and gives a player the accuracy power-up. It uses the
 * third model (index 2) of the game's power-up models with default lighting. Environment offers it
 * only to players who lack the power-up and shows trial players a buy prompt instead.
 */
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Powerups
{
    public class AccuracyPowerUp: Powerup
    {
        public override bool FullOnly
        {
            get
            {
                return true;
            }
        }

        public AccuracyPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarLazerWarsGame.Instance._powerUpModels[2], id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
        }
        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveAccuracyPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // The pickup rotates at π/2 radians per second of elapsed game time about the down
            // axis, so it spins at a steady speed whatever the frame rate and completes a turn
            // every four seconds.
            LocalRotation = LocalRotation * Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * (Math.PI / 2)));
            base.OnUpdate(gameTime);
        }
        

        public override bool Eligible(PlayerEntity player)
        {
            return (!player.HasAccuracyPowerUp);
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpAccuracy; }
        }
        public override string UIMessage
        {
            get { return "Locator Powerup"; }
        }
    }
}
