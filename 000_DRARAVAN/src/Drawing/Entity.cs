using System.Collections.Generic;
using DRARAVAN.Collections;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A node of the scene graph: a transform relative to its parent, children, drawing states,
    /// optional physics, collision flags and a queue of actions.
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// An entity's children; adding one sets its parent, removing one clears it.
        /// </summary>
        public class EntityCollection : NotifyList<Entity>
        {
            private Entity _owner;

            internal EntityCollection(Entity owner)
            {
                _owner = owner;
            }

            protected override void OnValidate(Entity value)
            {
                if (value.Parent != null)
                {
                    value.RemoveFromParent();
                }
                base.OnValidate(value);
            }

            protected override void OnInsert(int index, Entity value)
            {
                value._parent = _owner;
                base.OnInsert(index, value);
            }

            protected override void OnRemove(int index, Entity value)
            {
                value._parent = null;
                base.OnRemove(index, value);
            }

            protected override void OnClear()
            {
                foreach (Entity child in this)
                {
                    child._parent = null;
                }
                base.OnClear();
            }
        }

        private Entity _parent;
        private Queue<State> _actionQueue = new Queue<State>();

        public Vector3 LocalPosition = Vector3.Zero;
        public Quaternion LocalRotation = Quaternion.Identity;
        public Vector3 LocalScale = Vector3.One;

        public bool Visible = true;
        public int DrawPriority;
        public string Name;
        public Color EntityColor = Color.White;

        public BlendState BlendState;
        public RasterizerState RasterizerState;
        public SamplerState SamplerState;

        /// <summary>
        /// Entities that are alpha sorted draw back to front among those of their draw priority.
        /// </summary>
        public bool AlphaSort;

        /// <summary>
        /// A collider is tested each frame against every collidee of its scene.
        /// </summary>
        public bool Collider;
        public bool Collidee;

        public BasicPhysics Physics;

        public Entity()
        {
            Children = new EntityCollection(this);
        }

        public EntityCollection Children { get; private set; }

        public Entity Parent { get { return _parent; } }

        /// <summary>
        /// The scene this entity is in, or null.
        /// </summary>
        public virtual Scene Scene
        {
            get { return _parent == null ? null : _parent.Scene; }
        }

        public Queue<State> ActionQueue { get { return _actionQueue; } }

        public Matrix LocalToParent
        {
            get
            {
                return Matrix.CreateScale(LocalScale) * Matrix.CreateFromQuaternion(LocalRotation) * Matrix.CreateTranslation(LocalPosition);
            }
            set
            {
                value.Decompose(out LocalScale, out LocalRotation, out LocalPosition);
            }
        }

        public Matrix LocalToWorld
        {
            get { return _parent == null ? LocalToParent : LocalToParent * _parent.LocalToWorld; }
        }

        public Matrix WorldToLocal
        {
            get { return Matrix.Invert(LocalToWorld); }
        }

        public Vector3 WorldPosition
        {
            get { return LocalToWorld.Translation; }
        }

        public void RemoveFromParent()
        {
            if (_parent != null)
            {
                _parent.Children.Remove(this);
            }
        }

        /// <summary>
        /// Drops the current action and every queued one.
        /// </summary>
        public void ResetActions()
        {
            _actionQueue.Clear();
        }

        /// <summary>
        /// Runs the action queue, OnUpdate and the physics, then updates the children.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            UpdateActions(gameTime);
            OnUpdate(gameTime);
            if (Physics != null)
            {
                Physics.Update(gameTime);
            }
            if (Children.Count > 0)
            {
                foreach (Entity child in new List<Entity>(Children))
                {
                    if (child.Parent == this)
                    {
                        child.Update(gameTime);
                    }
                }
            }
        }

        private void UpdateActions(GameTime gameTime)
        {
            // Actions that complete at once make way for the next in the same frame; the count
            // bounds the loop in case an action queues others.
            for (int i = _actionQueue.Count; i > 0 && _actionQueue.Count > 0; i--)
            {
                State action = _actionQueue.Peek();
                if (!action.Started)
                {
                    action.Start(this);
                    OnActionStarted(action);
                }
                action.Tick(TASGame.Instance, this, gameTime);
                if (!action.Complete || _actionQueue.Count == 0 || _actionQueue.Peek() != action)
                {
                    break;
                }
                _actionQueue.Dequeue();
            }
        }

        protected virtual void OnActionStarted(State action)
        {
        }

        protected virtual void OnUpdate(GameTime gameTime)
        {
        }

        public virtual void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
        }

        /// <summary>
        /// Tests this entity against the collidees and reports each collision.
        /// </summary>
        public virtual void ResolveCollsions(List<Entity> collidees, GameTime dt)
        {
            for (int i = 0; i < collidees.Count; i++)
            {
                Entity e = collidees[i];
                Plane plane;
                if (CollidesAgainist(e) && ResolveCollsion(e, out plane, dt))
                {
                    OnCollisionWith(e, plane);
                }
            }
        }

        /// <summary>
        /// Resolves a collision with one entity; returns true when they collided. By default
        /// entities do not collide.
        /// </summary>
        public virtual bool ResolveCollsion(Entity e, out Plane collsionPlane, GameTime dt)
        {
            collsionPlane = new Plane();
            return false;
        }

        public virtual void OnCollisionWith(Entity e, Plane collsionPlane)
        {
        }

        public virtual bool CollidesAgainist(Entity e)
        {
            return e != this;
        }
    }
}
