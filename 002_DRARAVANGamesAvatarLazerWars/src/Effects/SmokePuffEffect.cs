/*
 * Sets up a short white-to-gray smoke burst. Every parameter matches the blue variant except the
 * color range, and the "Smoke" texture is loaded from the game's content manager at construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Particles;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class SmokePuffEffect : ParticleEffect
    {
        public SmokePuffEffect()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Smoke");

            ColorMax = Color.White;
            ColorMin = Color.Gray;
            EmitterVelocitySensitivity = 0.0f;
            EmmissionTime = TimeSpan.FromSeconds(.1);
            EndSizeMax = 8.0f;
            EndSizeMin = 3.0f;
            Gravity = new Vector3(0, 0, 0);
            HorizontalVelocityMax = 1.0f;
            HorizontalVelocityMin = 0.0f;
            ParticleLifeTime = TimeSpan.FromSeconds(2.0);
            ParticlesPerSecond = 400;
            StartSizeMin = 0.1f;
            StartSizeMax = 0.5f;
            VelocityEnd = 0.25f;
            VerticalVelocityMax = 2.0f;
            VerticalVelocityMin = 0.25f;
            // At 400 particles per second over a 0.1 second emission time, one puff is about 40
            // particles.
            DieAfterEmmision = true;
        }
    }
}
