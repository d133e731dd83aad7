/*
 * Plays a ring that expands and fades, using the game's praxis model. Each update advances a timer
 * and maps it to a ratio from 0 to 1 over 0.75 seconds. The ratio scales the model exponentially
 * in X and Z and lowers the alpha of every mesh effect. The entity detaches itself once the ratio
 * reaches 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using DRARAVAN.Drawing;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class PraxisWave : ModelEntity
    {
        static float _endScale = 200.0f;
        static TimeSpan _expandTime = TimeSpan.FromSeconds(.75f);

        TimeSpan _timePlayed;

        public PraxisWave()
            : base(AvatarLazerWarsGame.Instance._praxisModel)
        {
            this.LocalScale = new Vector3(1, 1, 1);
            this.BlendState = BlendState.AlphaBlend;
            this.AlphaSort = true;
        }

        protected override void  OnUpdate(GameTime gameTime)
        {
            _timePlayed += gameTime.ElapsedGameTime;
            // Clamping makes the ratio land on exactly 1 at the end, so the equality check below
            // fires. Without the clamp the ratio would pass 1 and the wave would not be detached.
            if (_timePlayed > _expandTime)
                _timePlayed = _expandTime;

            float scaleRatio = (float)(_timePlayed.TotalSeconds / _expandTime.TotalSeconds);
            if (scaleRatio == 1)
            {
                this.RemoveFromParent();
                base.OnUpdate(gameTime);
                return;
            }

            // Scale is 200 raised to the ratio. At 0.375 seconds the ratio is 0.5, so the scale is
            // about 14.1 and the alpha is 0.5.
            float scale = (float)Math.Pow(_endScale, scaleRatio);
            this.LocalScale = new Vector3(scale, 1, scale);

            for (int mesh = 0; mesh < Model.Meshes.Count; mesh++)
            {
                for (int effect = 0; effect < Model.Meshes[mesh].Effects.Count; effect++)
                {
                    // This cast throws InvalidCastException for any mesh effect that is not a
                    // BasicEffect.
                    BasicEffect be = (BasicEffect)Model.Meshes[mesh].Effects[effect];
                    be.Alpha = (1.0f - scaleRatio);
                }
            }

            base.OnUpdate(gameTime);
        }
    }
}
