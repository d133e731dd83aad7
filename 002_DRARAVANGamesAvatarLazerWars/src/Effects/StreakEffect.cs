/*
 * Particle settings for a thin white streak: particles of size 0.05 with end size 0, no gravity,
 * no random velocity and no response to emitter motion, emitted at 800 per second and each living
 * a quarter second.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using DRARAVAN.Drawing.Particles;
#endregion

namespace DRARAVAN.Games.AvatarLazerWars.Effects
{
    public class StreakEffect: ParticleEffect
    {
        public StreakEffect()
        {
            this.Texture = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Puff");
            this.Gravity = new Vector3(0, 0, 0);
            this.EmmissionTime = TimeSpan.Zero;
            this.ColorMin = Color.White;
            this.ColorMax = Color.White;
            this.EndSizeMax = 0;
            this.EndSizeMin = 0;
            this.HorizontalVelocityMax = 0;
            this.HorizontalVelocityMin = 0;
            this.ParticleLifeTime = TimeSpan.FromSeconds(0.25f);
            // At 800 per second with a 0.25 second life, a streak that keeps emitting holds about
            // 200 particles at once.
            this.ParticlesPerSecond = 800;
            this.StartSizeMin = 0.05f;
            this.StartSizeMax = 0.05f;
            this.VelocityEnd = 0.75f;
            this.VerticalVelocityMax= 0;
            this.VerticalVelocityMin= 0f;
            this.EmitterVelocitySensitivity = 0f;
            this.DieAfterEmmision = false;
        }
     }
}
