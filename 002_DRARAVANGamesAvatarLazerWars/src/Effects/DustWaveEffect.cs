/*
 * Sets up a short burst of "Puff" particles with no gravity. The particles start at zero size,
 * grow to between 2 and 10, move outward at a fixed horizontal and vertical speed, and live two
 * seconds. The effect dies once emission ends.
 */
using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class DustWaveEffect : ParticleEffect
    {
        public DustWaveEffect() : base()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load< Microsoft.Xna.Framework.Graphics.Texture2D>("Puff");

            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.FromSeconds(.05f);
            ColorMin = Color.White;
            ColorMax = Color.White;
            EndSizeMax = 10f;
            EndSizeMin = 2f;
            HorizontalVelocityMax = 4.0f;
            HorizontalVelocityMin = 4.0f;
            ParticleLifeTime = TimeSpan.FromSeconds(2.0);
            // At 1500 particles per second over the 0.05 second emission window, one burst yields
            // about 75 particles.
            ParticlesPerSecond = 1500f;
            StartSizeMin = 0f;
            StartSizeMax = 0f;
            VelocityEnd = 0f;
            VerticalVelocityMax = 1.0f;
            VerticalVelocityMin = 1.0f;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = true;
        }
    }
}
