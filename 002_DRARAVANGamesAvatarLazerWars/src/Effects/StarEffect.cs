/*
 * Sets up star sparkles at 100 particles per second. The particles launch upward at 3 to 7 and
 * sideways at up to 1.5, then a gravity of -10 on Y pulls them down over a 3 second lifetime.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Particles;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class StarEffect : ParticleEffect
    {
        public StarEffect()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Star");

            // Among these effects only this one has nonzero gravity, which curves the sparks into
            // an arc instead of a straight drift.
            Gravity = new Vector3(0, -10, 0);
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.White;
            ColorMax = Color.White;
            StartSizeMin = 0.01f;
            StartSizeMax = 0.5f;

            EndSizeMax = 0.1f;
            EndSizeMin = 0.5f;

            HorizontalVelocityMax = 1.5f;
            HorizontalVelocityMin = 0;
            ParticleLifeTime = TimeSpan.FromSeconds(3);
            ParticlesPerSecond = 100;
            VelocityEnd = 0.75f;
            VerticalVelocityMax = 7;
            VerticalVelocityMin = 3;
            EmitterVelocitySensitivity = 0;
            DieAfterEmmision = false;
        }
    }
}
