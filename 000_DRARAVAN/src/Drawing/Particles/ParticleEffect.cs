using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.Particles
{
    /// <summary>
    /// The settings of a particle effect; CreateEmitter makes an emitter entity that plays it.
    /// Velocities are given as "vertical" (along the emitter's local +Z) and "horizontal" (a random
    /// direction across it); sizes and colours are picked between their minimum and maximum.
    /// </summary>
    public class ParticleEffect
    {
        public Texture2D Texture;

        public Color ColorMin = Color.White;
        public Color ColorMax = Color.White;

        public float StartSizeMin = 1;
        public float StartSizeMax = 1;
        public float EndSizeMin = 1;
        public float EndSizeMax = 1;

        public float HorizontalVelocityMin;
        public float HorizontalVelocityMax;
        public float VerticalVelocityMin;
        public float VerticalVelocityMax;

        /// <summary>
        /// The share of its starting speed a particle keeps at the end of its life.
        /// </summary>
        public float VelocityEnd = 1;

        /// <summary>
        /// How much of the emitter's own velocity the particles take with them.
        /// </summary>
        public float EmitterVelocitySensitivity;

        public Vector3 Gravity;

        public TimeSpan ParticleLifeTime = TimeSpan.FromSeconds(1);
        public float ParticlesPerSecond = 10;

        /// <summary>
        /// How long an emitter emits once started; zero emits for as long as it is emitting.
        /// </summary>
        public TimeSpan EmmissionTime;

        /// <summary>
        /// An emitter of this effect removes itself once it has emitted and its last particle is gone.
        /// </summary>
        public bool DieAfterEmmision;

        public bool RandomizeRotations = true;

        public ParticleEmitter CreateEmitter(TASGame game)
        {
            return new ParticleEmitter(this);
        }
    }
}
