/*
 * Sets up a slow white dust plume with no gravity from the "Puff" texture. It emits only 10
 * particles per second, which rise at 0.8 to 1.0 and drift sideways by up to 0.25.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Particles;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class DustEffect : ParticleEffect
    {
        public DustEffect()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Puff");

            Gravity = new Vector3(0, 0, 0);
            // The smoke puffs set DieAfterEmmision to true and a 0.1 second emission time. This
            // effect does neither.
            EmmissionTime = TimeSpan.Zero;
            ColorMin = Color.White;
            ColorMax = Color.White;

            EndSizeMax = 1f;
            EndSizeMin = 0.5f;

            HorizontalVelocityMax = 0.25f;
            HorizontalVelocityMin = 0;
            ParticleLifeTime = TimeSpan.FromSeconds(1);
            ParticlesPerSecond = 10;
            StartSizeMin = 0.1f;
            StartSizeMax = 0.3f;
            VelocityEnd = 0.5f;
            VerticalVelocityMax = 1.0f;
            VerticalVelocityMin = 0.8f;
            EmitterVelocitySensitivity = 0;
            DieAfterEmmision = false;
        }
    }
}
