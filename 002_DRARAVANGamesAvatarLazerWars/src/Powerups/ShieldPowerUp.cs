/*
 * A full-version-only pickup that spins and gives a player the shield power-up. It uses the fifth
 * model (index 4) of the game's power-up models with per-pixel lighting. Environment offers it
 * only to players without a shield and shows trial players a buy prompt instead.
 */
using System;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Powerups
{
    public class ShieldPowerUp: Powerup
    {
        public override bool FullOnly
        {
            get
            {
                return true;
            }
        }

        public ShieldPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarLazerWarsGame.Instance._powerUpModels[4], id, lifeTime)
        {
            ModelEntity.EnableDefaultLighting();
            ModelEntity.EnablePerPixelLighting();
        }
        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveShieldPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // The model turns π/2 radians per second about the down axis, scaled by frame time.
            // That is a quarter turn per second and a full turn every four seconds; at 60 frames
            // per second each frame adds about 0.026 rad.
            LocalRotation = LocalRotation * Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * (Math.PI / 2)));
            base.OnUpdate(gameTime);
        }
        

        public override bool Eligible(PlayerEntity player)
        {
            return (!player.HasShieldPowerUp);
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpShield; }
        }
        public override string UIMessage
        {
            get { return "Sheild Powerup"; }
        }
    }
}
