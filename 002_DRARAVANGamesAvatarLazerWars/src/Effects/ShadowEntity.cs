/*
 * Alpha-blended model entity that shows the game's shared shadow model and does nothing beyond
 * that setup.
 */
#region Using Statements
using DRARAVAN.Drawing;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class ShadowEntity: ModelEntity
    {
        public ShadowEntity()
            : base(AvatarLazerWarsGame.Instance._shadowModel)
        {
            BlendState = BlendState.AlphaBlend;
        }
    }
}
