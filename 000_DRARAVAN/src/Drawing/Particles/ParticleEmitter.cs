/*
 * Simulates and draws the particles of one ParticleEffect. Each OnUpdate first ages, accelerates
 * and moves the living particles. While Emitting is on, Emit then spawns new ones along the path
 * the emitter travelled since the last frame, and the effect's emission time counts down.
 * Particles are kept in world space, so moving the emitter later does not drag them along. Draw
 * rebuilds six camera-facing vertices per particle every frame and sends them through a
 * BasicEffect that all emitters share.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.Particles
{
    /// <summary>
    /// An entity that emits the particles of an effect in world space, so they stay behind when
    /// it moves, and draws them as camera-facing textured quads tinted by its EntityColor.
    /// </summary>
    public class ParticleEmitter : Entity
    {
        /// <summary>
        /// Stored by value in the list, so every change must be written back into its slot. Age is
        /// in seconds, and the sizes are full quad widths.
        /// </summary>
        private struct Particle
        {
            public Vector3 Position;
            public Vector3 Velocity;
            public float Age;
            public float StartSize;
            public float EndSize;
            public float Rotation;
            public Color Color;
        }

        /// <summary>
        /// Once the list holds this many, Emit adds no more, and the particles it would have made
        /// are not carried over to later frames.
        /// </summary>
        private const int MaxParticles = 2000;

        /// <summary>
        /// One generator for every emitter; all random picks go through Next.
        /// </summary>
        private static Random _random = new Random();

        /// <summary>
        /// Created on the first draw and again whenever a different device is passed. Each emitter
        /// sets its own texture and matrices on it before drawing.
        /// </summary>
        private static BasicEffect _basicEffect;

        private ParticleEffect _effect;
        private List<Particle> _particles = new List<Particle>();
        /// <summary>
        /// Grows to six vertices per living particle when needed and never shrinks.
        /// </summary>
        private VertexPositionColorTexture[] _vertices = new VertexPositionColorTexture[0];
        private bool _emitting;
        /// <summary>
        /// Counts down only when the effect's EmmissionTime is positive; the Emitting setter and
        /// Reset reload it.
        /// </summary>
        private TimeSpan _emitTimeLeft;
        /// <summary>
        /// The fraction of a particle left over from earlier frames, so rates below one per frame
        /// still emit.
        /// </summary>
        private float _toEmit;
        /// <summary>
        /// World position at the end of the previous update. When _hasLastPosition is false, the
        /// current position is used instead, which gives an emitter velocity of zero.
        /// </summary>
        private Vector3 _lastPosition;
        private bool _hasLastPosition;

        public ParticleEmitter(ParticleEffect effect)
        {
            _effect = effect;
            // Not opaque, so Scene draws the emitter with depth testing but without depth writes.
            BlendState = BlendState.AlphaBlend;
        }

        /// <summary>
        /// Setting it true (re)starts the emission.
        /// </summary>
        public bool Emitting
        {
            get { return _emitting; }
            set
            {
                _emitting = value;
                // Turning it on reloads the emission time even if it was already on. Turning it
                // off keeps the remaining time.
                if (value)
                {
                    _emitTimeLeft = _effect.EmmissionTime;
                }
            }
        }

        /// <summary>
        /// Drops every particle and restarts the emission from where the emitter is.
        /// </summary>
        public void Reset()
        {
            _particles.Clear();
            _toEmit = 0;
            _emitTimeLeft = _effect.EmmissionTime;
            // Emitting is left as it is, and the next update spawns from the current position
            // only.
            _hasLastPosition = false;
        }

        /// <summary>
        /// Where the emitter was before its first update, so the first emission spreads from there.
        /// </summary>
        public void SetInitalPosition(Vector3 position)
        {
            // Holds only until the next update, which overwrites _lastPosition with the current
            // position.
            _lastPosition = position;
            _hasLastPosition = true;
        }

        protected override void OnUpdate(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            float life = (float)_effect.ParticleLifeTime.TotalSeconds;

            // Runs backwards so that RemoveAt does not shift particles still to be visited.
            for (int i = _particles.Count - 1; i >= 0; i--)
            {
                Particle p = _particles[i];
                p.Age += dt;
                if (p.Age >= life)
                {
                    _particles.RemoveAt(i);
                    continue;
                }
                // The speed scale runs linearly from 1 at birth to VelocityEnd at death. For
                // example, with VelocityEnd 0.5, a particle at half its life moves at 0.75 of its
                // velocity.
                float speed = MathHelper.Lerp(1, _effect.VelocityEnd, p.Age / life);
                p.Velocity += _effect.Gravity * dt;
                // Gravity builds up in the stored velocity, while the speed scale is not stored
                // and also slows the gravity-driven part.
                p.Position += p.Velocity * speed * dt;
                _particles[i] = p;
            }

            Matrix world = LocalToWorld;
            Vector3 position = world.Translation;
            Vector3 from = _hasLastPosition ? _lastPosition : position;
            if (_emitting)
            {
                // New particles are added after the aging pass, so the next Draw shows them at age
                // zero.
                Emit(world, from, position, dt);
                // An EmmissionTime of zero emits until Emitting is set false. Otherwise the
                // elapsed time is subtracted each frame; at 60 updates per second, 0.5 s stops
                // emission after about 30 updates.
                if (_effect.EmmissionTime > TimeSpan.Zero)
                {
                    _emitTimeLeft -= gameTime.ElapsedGameTime;
                    if (_emitTimeLeft <= TimeSpan.Zero)
                    {
                        _emitting = false;
                    }
                }
            }
            else if (_effect.DieAfterEmmision && _particles.Count == 0)
            {
                // Reached only while not emitting, so a DieAfterEmmision emitter that is never
                // switched on calls RemoveFromParent on its first update.
                RemoveFromParent();
            }
            // Recorded whether emitting or not, so emission that starts later spreads from last
            // frame's position.
            _lastPosition = position;
            _hasLastPosition = true;

            base.OnUpdate(gameTime);
        }

        private void Emit(Matrix world, Vector3 from, Vector3 to, float dt)
        {
            // At 10 particles per second and a dt of 1/60 s, this adds about 0.167 per frame,
            // giving roughly one particle every sixth frame.
            _toEmit += _effect.ParticlesPerSecond * dt;
            int count = (int)_toEmit;
            _toEmit -= count;

            // Backward is the emitter's local +Z axis, the effect's vertical. Right and Up span
            // the plane of the horizontal velocity, and normalizing removes the emitter's scale.
            Vector3 vertical = Vector3.Normalize(world.Backward);
            Vector3 right = Vector3.Normalize(world.Right);
            Vector3 up = Vector3.Normalize(world.Up);
            // The distance moved this frame divided by dt, scaled by the effect's sensitivity. A
            // dt of zero gives no velocity instead of dividing by zero.
            Vector3 emitterVelocity = dt > 0 ? (to - from) / dt * _effect.EmitterVelocitySensitivity : Vector3.Zero;

            for (int i = 0; i < count && _particles.Count < MaxParticles; i++)
            {
                float angle = Next(0, MathHelper.TwoPi);
                Vector3 across = right * (float)Math.Cos(angle) + up * (float)Math.Sin(angle);
                Particle p = new Particle();
                // Spreads the frame's particles evenly from the previous to the current position.
                // Three particles land at t = 0, 0.5 and 1; a single particle lands at the current
                // position.
                p.Position = Vector3.Lerp(from, to, count == 1 ? 1 : (float)i / (count - 1));
                p.Velocity = vertical * Next(_effect.VerticalVelocityMin, _effect.VerticalVelocityMax)
                    + across * Next(_effect.HorizontalVelocityMin, _effect.HorizontalVelocityMax)
                    + emitterVelocity;
                p.StartSize = Next(_effect.StartSizeMin, _effect.StartSizeMax);
                p.EndSize = Next(_effect.EndSizeMin, _effect.EndSizeMax);
                p.Rotation = _effect.RandomizeRotations ? Next(0, MathHelper.TwoPi) : 0;
                // One random fraction blends all channels at once, so colours lie on the line
                // between ColorMin and ColorMax.
                p.Color = Color.Lerp(_effect.ColorMin, _effect.ColorMax, Next(0, 1));
                _particles.Add(p);
            }
        }

        private static float Next(float min, float max)
        {
            return min + (float)_random.NextDouble() * (max - min);
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            // Nothing is drawn without particles or a texture.
            if (_particles.Count == 0 || _effect.Texture == null)
            {
                return;
            }
            if (_basicEffect == null || _basicEffect.GraphicsDevice != device)
            {
                _basicEffect = new BasicEffect(device);
                _basicEffect.TextureEnabled = true;
                _basicEffect.VertexColorEnabled = true;
            }
            // Six vertices per particle, because each quad is two separate triangles in a triangle
            // list.
            if (_vertices.Length < _particles.Count * 6)
            {
                _vertices = new VertexPositionColorTexture[_particles.Count * 6];
            }

            // The inverse view is the camera's world transform, and its Right and Up axes turn
            // every quad towards the camera.
            Matrix camera = Matrix.Invert(view);
            Vector3 cameraRight = camera.Right;
            Vector3 cameraUp = camera.Up;
            float life = (float)_effect.ParticleLifeTime.TotalSeconds;
            Vector4 tint = EntityColor.ToVector4();

            for (int i = 0; i < _particles.Count; i++)
            {
                Particle p = _particles[i];
                float age = p.Age / life;
                // Half the current size, which goes linearly from StartSize to EndSize. For
                // example, sizes 2 to 4 at half life give 1.5.
                float half = MathHelper.Lerp(p.StartSize, p.EndSize, age) / 2;
                float cos = (float)Math.Cos(p.Rotation) * half;
                float sin = (float)Math.Sin(p.Rotation) * half;
                // The camera axes rotated by the particle's rotation and scaled to the half-size.
                // At rotation zero they are cameraRight and cameraUp times half.
                Vector3 r = cameraRight * cos + cameraUp * sin;
                Vector3 u = cameraUp * cos - cameraRight * sin;
                // Premultiplied colour, fading out over the particle's life.
                Color color = new Color(p.Color.ToVector4() * tint * (1 - age));

                int v = i * 6;
                // Corners run top-left, top-right, bottom-left, bottom-right; the second triangle
                // reuses the two shared corners.
                _vertices[v] = new VertexPositionColorTexture(p.Position - r + u, color, new Vector2(0, 0));
                _vertices[v + 1] = new VertexPositionColorTexture(p.Position + r + u, color, new Vector2(1, 0));
                _vertices[v + 2] = new VertexPositionColorTexture(p.Position - r - u, color, new Vector2(0, 1));
                _vertices[v + 3] = _vertices[v + 2];
                _vertices[v + 4] = _vertices[v + 1];
                _vertices[v + 5] = new VertexPositionColorTexture(p.Position + r - u, color, new Vector2(1, 1));
            }

            _basicEffect.Texture = _effect.Texture;
            // Identity, because particle positions are already in world space.
            _basicEffect.World = Matrix.Identity;
            _basicEffect.View = view;
            _basicEffect.Projection = projection;
            device.RasterizerState = RasterizerState.CullNone;
            foreach (EffectPass pass in _basicEffect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Two triangles per particle. Only the first Count*6 vertices are read, so any
                // older tail of the array is ignored.
                device.DrawUserPrimitives(PrimitiveType.TriangleList, _vertices, 0, _particles.Count * 2);
            }
        }
    }
}
