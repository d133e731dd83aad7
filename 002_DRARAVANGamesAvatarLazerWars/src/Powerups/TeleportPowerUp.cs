/*
 * Teleport power-up built on the fourth shared model, index 3. It is drawn alpha-blended with no
 * back-face culling and an alpha test at 128 or above, and the model is raised one unit. Every
 * player is eligible, but applying it teleports only a local player to a random spawn. A remote
 * player's entity is not moved here. Each update tumbles the model about X at 4 radians per second
 * and turns it about the down axis at 1, keeping both angles normalized.
 */
using System;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.Animation;
using DRARAVAN.Drawing;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Games.AvatarLazerWars.Powerups
{
    public class TeleportPowerUp : Powerup
    {
        public TeleportPowerUp(int id, TimeSpan lifeTime)
            : base(AvatarLazerWarsGame.Instance._powerUpModels[3], id, lifeTime)
        {
            this.BlendState = BlendState.AlphaBlend;
            this.RasterizerState = RasterizerState.CullNone;

            this.ModelEntity.LocalPosition = new Vector3(0f, 1f, 0f);
            this.ModelEntity.SetAlphaTest(128, CompareFunction.GreaterEqual);
        }

        public override void ApplyEffect(PlayerEntity player)
        {
            if (player.IsLocal)
                AvatarLazerWarsGame.Instance.TeleportToRandomSpawn(player, true, false);
        }

        private Angle rotZ;
        private Angle rotY;

        protected override void OnUpdate(GameTime gameTime)
        {
            // The model's height is captured here and written back below, so this update changes
            // only the rotation and the model stays at its raised Y.
            float z = this.ModelEntity.LocalPosition.Y;

            rotZ -= Angle.FromRadians((float)gameTime.ElapsedGameTime.TotalSeconds * 4);
            // Normalizing keeps the accumulating angle within one turn instead of letting it grow
            // through a long round.
            this.rotZ.Normalize();

            rotY += Angle.FromRadians((float)gameTime.ElapsedGameTime.TotalSeconds * 1);
            this.rotY.Normalize();

            // With this product, the X-axis tumble is applied first and the turn about the down
            // axis second, so the spinning model is also carried slowly around the vertical.
            this.ModelEntity.LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.Down, rotY.Radians) * 
                                                Quaternion.CreateFromAxisAngle(Vector3.UnitX, rotZ.Radians) 
                                                ;

            Vector3 newPos = this.ModelEntity.LocalPosition;
            newPos.Y = z;
            this.ModelEntity.LocalPosition = newPos;

            base.OnUpdate(gameTime);
        }

        public override bool Eligible(PlayerEntity player)
        {
            return true;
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
            get { return GameItemTypes.PowerUpTeleport; }
        }

        public override string UIMessage
        {
            get { return "Teleported"; }
        }
    }
}
