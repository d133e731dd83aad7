/*
 * Speed power-up built on the second shared power-up model. Only a player without an active speed
 * boost is eligible, and applying it calls GiveSpeedPowerUp on that player. The model turns about
 * the down axis at one radian per second.
 */
using System;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarLazerWars.Powerups
{
    public class SpeedPowerUp : Powerup
    {
        public SpeedPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarLazerWarsGame.Instance._powerUpModels[1], id, lifeTime)
        {
            this.ModelEntity.EnableDefaultLighting();
        }


        public override void ApplyEffect(PlayerEntity player)
        {
            player.GiveSpeedPowerUp();
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Each frame multiplies in a small turn that scales with elapsed time, so the rotation
            // builds up steadily whatever the frame rate.
            this.LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down, (float)(gameTime.ElapsedGameTime.TotalSeconds * 1));
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            // Eligibility depends only on the speed flag. Ammo and other active power-ups play no
            // part.
            return !player.HasSpeedPowerUp;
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
            get { return GameItemTypes.PowerUpSpeed; }
        }

        public override string UIMessage
        {
            get { return "Hyper-Speed"; }
        }
    }
}
