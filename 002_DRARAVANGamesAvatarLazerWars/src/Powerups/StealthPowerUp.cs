/*
 * Stealth power-up built on the sixth shared power-up model, index 5, lit per pixel. Only a player
 * not already in stealth is eligible. Applying it plays the stealth effect against the game's
 * environment and then grants stealth. The model turns about the down axis at one radian per
 * second.
 */
using System;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarLazerWars.Powerups
{
    public class StealthPowerUp : Powerup
    {
        public StealthPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarLazerWarsGame.Instance._powerUpModels[5], id, lifeTime)
        {
            this.ModelEntity.EnableDefaultLighting();
            this.ModelEntity.EnablePerPixelLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            // The visual effect is played first, then the stealth state is granted. Neither call
            // checks Eligible.
            player.PlayStealthEffect(AvatarLazerWarsGame.Instance._environment);
            player.GiveStealthPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            this.LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1));
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            // Being eligible depends only on whether the player already has stealth.
            return !player.HasStealthPowerUp;
        }

        public override bool FullOnly
        {
            get
            {
                return true;
            }
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpStealth; }
        }

        public override string UIMessage
        {
            get { return "Stealth Mode"; }
        }
    }
}
