/*
 * Sets up a brief yellow-to-white sparkle burst. It emits for 100 ms at 500 particles per second,
 * which is about fifty particles. The sparkles shoot out at 10–20 vertical and 1–4 horizontal
 * speed under gravity of −10 on Y and live half a second. Environment.ConsumeItem plays it where a
 * player picks up an item.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.Particles;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class SparkleBurstEffect : ParticleEffect
    {
        public SparkleBurstEffect()
            : base()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Sparkle");
            ColorMax = Color.White;
            ColorMin = Color.Yellow;
            DieAfterEmmision = true;
            EmmissionTime = TimeSpan.FromMilliseconds(100);
            EndSizeMax = 1f;
            EndSizeMin = 0.5f;
            Gravity = new Vector3(0, -10, 0);
            HorizontalVelocityMax = 4;
            HorizontalVelocityMin = 1;
            ParticleLifeTime = TimeSpan.FromMilliseconds(500);
            ParticlesPerSecond = 500;
            StartSizeMin = .01f;
            StartSizeMax = .5f;
            VelocityEnd = .75f;
            VerticalVelocityMax = 20;
            VerticalVelocityMin = 10;
            EmitterVelocitySensitivity = 0;
            DieAfterEmmision = true;
        }
    }
}
