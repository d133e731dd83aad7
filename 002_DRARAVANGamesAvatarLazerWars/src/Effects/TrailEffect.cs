/*
 * Sets up white "MotionBall" particles with a fixed size of 0.1. They neither move nor fall and
 * each lasts only 50 ms.
 */
using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class TrailEffect : ParticleEffect
    {
        public TrailEffect()
            : base()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("MotionBall");

            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.White;
            ColorMax = Color.White;
            StartSizeMin = .1f;
            StartSizeMax = .1f;
            EndSizeMax = .1f;
            EndSizeMin = .1f;
            HorizontalVelocityMax = 0;
            HorizontalVelocityMin = 0;
            ParticleLifeTime = TimeSpan.FromMilliseconds(50);
            // At 2000 per second with a 50 ms lifetime, about 100 particles are alive at once
            // while the effect is emitting.
            ParticlesPerSecond = 2000f;
            VelocityEnd = 0f;
            VerticalVelocityMax = 0;
            VerticalVelocityMin = 0;
            EmitterVelocitySensitivity = 0f;
            DieAfterEmmision = false;
        }
    }
}
