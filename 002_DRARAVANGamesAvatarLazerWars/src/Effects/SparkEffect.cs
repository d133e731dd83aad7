/*
 * Configures a short spark burst. Particles start small and white to orange, fly out at 1 to 5
 * units per second both horizontally and vertically, fall under a gravity of 10 and live for one
 * second.
 */
using System;
using DRARAVAN.Drawing.Particles;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class SparkEffect : ParticleEffect
    {
        public SparkEffect()
        {
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>("Seg");
            Gravity = new Microsoft.Xna.Framework.Vector3(0, -10, 0);
            // At 1000 particles per second over 50 ms, one burst emits about 50 sparks.
            EmmissionTime = TimeSpan.FromMilliseconds(50);
            ColorMin = Microsoft.Xna.Framework.Color.White;
            ColorMax = new Microsoft.Xna.Framework.Color(255, 180, 100);
            EndSizeMax = 0.2f;
            EndSizeMin = 0.1f;
            HorizontalVelocityMax = 5.0f;
            HorizontalVelocityMin = 1f;
            ParticleLifeTime = TimeSpan.FromMilliseconds(1000);
            ParticlesPerSecond = 1000.0f;
            StartSizeMin = 0.05f;
            StartSizeMax = 0.1f;
            VelocityEnd = 0.75f;
            VerticalVelocityMax = 5.0f;
            VerticalVelocityMin = 1;
            EmitterVelocitySensitivity = 0.0f;
            DieAfterEmmision = true;
            RandomizeRotations = false;
        }
    }
}
