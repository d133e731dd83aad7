/*
 * Half-transparent, alpha-sorted bubble model drawn at shield priority that spins steadily about
 * the vertical axis.
 */
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class ShieldBubble : ModelEntity
    {
        public ShieldBubble()
            : base(AvatarLazerWarsGame.Instance._shieldBubbleModel)
        {

            this.DrawPriority = (int)AvatarLazerWarsGame.DrawPriorities.Shield;
            this.LocalScale = new Vector3(1, 1, 1);
            this.AlphaSort = true;

            // Every effect is cast to BasicEffect, and the alpha is set on the shared model's
            // effects, so every bubble drawn with that model gets the same 0.5 alpha.
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    BasicEffect be = (BasicEffect)effect;
                    be.Alpha = 0.5f;
                }
            }

            BlendState = BlendState.AlphaBlend;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            // Turns 3 radians per second of game time about Y; multiplying on the left adds each
            // step to the rotation already built up.
            LocalRotation = Quaternion.CreateFromAxisAngle(Vector3.UnitY, (float)gameTime.ElapsedGameTime.TotalSeconds * 3f) * LocalRotation;

            base.OnUpdate(gameTime);
        }
    }
}
