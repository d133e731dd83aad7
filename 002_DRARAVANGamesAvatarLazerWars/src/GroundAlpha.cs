/*
 * Draws the alpha-blended ground overlay with anisotropic wrapped sampling; Environment gives it a
 * draw priority just above the opaque ground.
 */
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;

namespace DRARAVAN.Games.AvatarLazerWars
{
    public class GroundAlpha: ModelEntity
    {
        public GroundAlpha(Model model)
            : base(model)
        {
            this.SamplerState = SamplerState.AnisotropicWrap;
            BlendState = BlendState.AlphaBlend;
        }        
    }
}
