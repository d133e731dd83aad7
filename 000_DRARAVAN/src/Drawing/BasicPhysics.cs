using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// Moves its entity each frame by its world velocity, then adds the world acceleration to the
    /// velocity.
    /// </summary>
    public class BasicPhysics
    {
        public static readonly Vector3 Gravity = new Vector3(0, -20.0f, 0);

        private Entity _entity;

        public Vector3 WorldVelocity;

        public Vector3 WorldAcceleration;

        public BasicPhysics(Entity entity)
        {
            _entity = entity;
        }

        /// <summary>
        /// The velocity in the entity's own turn: local -Z is forward.
        /// </summary>
        public Vector3 LocalVelocity
        {
            get { return Vector3.Transform(WorldVelocity, Quaternion.Inverse(_entity.LocalRotation)); }
            set { WorldVelocity = Vector3.Transform(value, _entity.LocalRotation); }
        }

        /// <summary>
        /// Mirrors the velocity about a surface normal and scales it.
        /// </summary>
        public void Reflect(Vector3 normal, float factor)
        {
            WorldVelocity = Vector3.Reflect(WorldVelocity, Vector3.Normalize(normal)) * factor;
        }

        internal void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            Vector3 move = WorldVelocity * dt;
            if (_entity.Parent != null)
            {
                move = Vector3.TransformNormal(move, _entity.Parent.WorldToLocal);
            }
            _entity.LocalPosition += move;
            WorldVelocity += WorldAcceleration * dt;
        }
    }
}
