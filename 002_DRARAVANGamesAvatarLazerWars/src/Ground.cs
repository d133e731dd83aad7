/*
 * Ground is a model entity whose texture repeats across its surface. Wrap addressing on U and V
 * tiles the texture, and anisotropic filtering keeps it sharp at shallow viewing angles.
 */
namespace DRARAVAN.Games.AvatarLazerWars
{
    using DRARAVAN.Drawing;
    using Microsoft.Xna.Framework.Graphics;

    public class Ground : DRARAVAN.Drawing.ModelEntity
    {
        public Ground(Model model) : base(model)
        {
            this.SamplerState = new SamplerState();
            this.SamplerState.AddressU = TextureAddressMode.Wrap;
            this.SamplerState.AddressV = TextureAddressMode.Wrap;
            this.SamplerState.Filter = TextureFilter.Anisotropic;
        }
    }
}
