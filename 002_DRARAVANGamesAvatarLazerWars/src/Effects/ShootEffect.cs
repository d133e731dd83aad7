/*
 * Sets up a stationary flash effect from the "Flash2" texture, with no gravity and no particle
 * velocity. Particles shrink over their 100 ms life, and emission also lasts 100 ms.
 */
using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class ShootEffect : ParticleEffect
    {
        public ShootEffect():base()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load< Microsoft.Xna.Framework.Graphics.Texture2D>("Flash2");

            Gravity = new Vector3(0, 0, 0);
            EmitterVelocitySensitivity = 0f;
            EmmissionTime = TimeSpan.FromMilliseconds(100);
            EndSizeMax = 0.5f;
            EndSizeMin = 0.25f;
            HorizontalVelocityMax = 0f;
            HorizontalVelocityMin = 0f;
            ParticleLifeTime = TimeSpan.FromMilliseconds(100);
            // At 50 per second over the 100 ms emission time, this gives about 5 particles per
            // burst.
            ParticlesPerSecond = 50f;
            StartSizeMin = .5f;
            StartSizeMax = .25f;
            VelocityEnd = 0f;
            VerticalVelocityMax = 0f;
            VerticalVelocityMin = 0f;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = false;
        }
    }
}
