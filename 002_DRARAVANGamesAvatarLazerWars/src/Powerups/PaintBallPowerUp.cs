/*
 * Ammo power-up built on the first shared power-up model. A player whose gun holds less than
 * maximum ammo is eligible. Applying it plays the "Cock" sound at the power-up's emitter and
 * refills the gun. The model spins about the down axis at one radian per second. FullOnly is false
 * here, while the speed, stealth and teleport power-ups return true.
 */
using System;
using Microsoft.Xna.Framework;

using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using DRARAVAN;

namespace DRARAVAN.Games.AvatarLazerWars.Powerups
{
    public class PaintBallPowerUp : Powerup
    {
        public PaintBallPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarLazerWarsGame.Instance._powerUpModels[0], id, lifeTime)
        {
            this.ModelEntity.EnableDefaultLighting();
            this.ModelEntity.EnablePerPixelLighting();
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            DRARAVAN.Audio.SoundManager.Instance.PlayInstance("Cock", AvatarLazerWarsGame.Instance.Listener, this.Emitter);
            player.Gun.Ammo = player.Gun.MaxAmmo;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Scaling by elapsed seconds keeps the spin rate independent of frame rate. At 60
            // frames per second, each frame adds about 0.0167 radians, and a full turn takes about
            // 6.28 seconds.
            this.LocalRotation *= Quaternion.CreateFromAxisAngle(Vector3.Down,(float)(gameTime.ElapsedGameTime.TotalSeconds * 1));
            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            // A player whose ammo is already at MaxAmmo is not eligible.
            return player.Gun.Ammo < player.Gun.MaxAmmo;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.PowerUpAmmo; }
        }

        public override bool FullOnly
        {
            get
            {
                return false;
            }
        }

        public override string UIMessage
        {
            get { return "Ammo Refilled"; }
        }
    }
}
