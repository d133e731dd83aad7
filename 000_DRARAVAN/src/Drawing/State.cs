using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// An action in an entity's action queue. It starts when it reaches the head of the queue,
    /// is ticked every frame, and the next action starts once it is complete.
    /// </summary>
    public class State
    {
        private bool _started;

        public State()
        {
        }

        /// <summary>
        /// True when the action is done; by default an action is done once it has started.
        /// </summary>
        public virtual bool Complete
        {
            get { return _started; }
        }

        internal bool Started { get { return _started; } }

        internal void Start(Entity entity)
        {
            _started = true;
            OnStart(entity);
        }

        internal void Tick(TASGame game, Entity entity, GameTime gameTime)
        {
            OnTick(game, entity, gameTime);
        }

        protected virtual void OnStart(Entity entity)
        {
        }

        protected virtual void OnTick(TASGame game, Entity entity, GameTime gameTime)
        {
        }
    }
}
