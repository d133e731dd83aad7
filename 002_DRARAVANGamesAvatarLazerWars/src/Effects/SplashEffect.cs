/*
 * Sets up a short white flash that emits for 50 ms and then removes itself.
 */
using System;
using DRARAVAN.Drawing.Particles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class SplashEffect : ParticleEffect
    {
        public SplashEffect()
        {
 
            // Gets its texture through the game's static instance, so the game and its content
            // must exist before this is built.
            Texture = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Flash2");
            Gravity = new Vector3(0, 0, 0);
            EmmissionTime = TimeSpan.FromMilliseconds(50);
            ColorMin = Color.White;
            ColorMax = Color.White;
            EndSizeMax = 1f;
            EndSizeMin = .5f;
            HorizontalVelocityMax = .5f;
            HorizontalVelocityMin = .5f;
            ParticleLifeTime = TimeSpan.FromMilliseconds(100);
            // At 100 particles per second over a 50 ms emission, about five particles appear, and
            // each lasts 100 ms.
            ParticlesPerSecond = 100;
            StartSizeMin = 1;
            StartSizeMax = .5f;
            VelocityEnd = .75f;
            VerticalVelocityMax = 5;
            VerticalVelocityMin = 2.5f;
            EmitterVelocitySensitivity = 0;
            DieAfterEmmision = true;
        } 
    }
}
