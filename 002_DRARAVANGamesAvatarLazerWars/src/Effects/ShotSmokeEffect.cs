/*
 * Sets up a short white smoke puff for shots, with no gravity. It emits for 250 ms at 30 particles
 * per second, which is about seven or eight particles. Each particle lives two seconds and grows
 * from a speck of 0.01–0.02 to 2–5 units.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Particles;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class ShotSmokeEffect : ParticleEffect
    {
        public ShotSmokeEffect()
            : base()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Smoke");
            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.FromMilliseconds(250);

            ColorMin = Color.White;
            ColorMax = Color.White;

            EndSizeMax = 5;
            EndSizeMin = 2;
            HorizontalVelocityMax = 2;
            HorizontalVelocityMin = 0;

            ParticleLifeTime = TimeSpan.FromMilliseconds(2000);
            ParticlesPerSecond = 30;
            StartSizeMin = 0.01f;
            StartSizeMax = 0.02f;
            VelocityEnd = 0f;
            VerticalVelocityMax = 2;
            VerticalVelocityMin = 0;

            EmitterVelocitySensitivity = 0;
            // Together with the 250 ms emission time, this makes each emitter a single puff rather
            // than a steady stream.
            DieAfterEmmision = true;
        }
    }
}
