/*
 * A state that adds an animation to an avatar's current animations when it starts. If asked to
 * wait, it reports completion only once the animator playing that animation says it has finished.
 * In exclusive mode the avatar's existing animations are cleared before this one is added.
 */
using System;
using System.Linq;
using DRARAVAN;
using DRARAVAN.Drawing;
using DRARAVAN.Avatars;

namespace DRARAVAN.Avatars.Actions
{
    public class PlayAnimationAction : State
    {
        private AnimationID _animID;

        /// <summary>
        /// Gets the animation id of the animation being played.
        /// </summary>
        public AnimationID AnimationID { get { return _animID; }}

        private bool wait;
    
        private bool _exclusive;

        private bool _finished;

        /// <summary>
        /// Gets a value indicating if the state is complete.
        /// </summary>
        public override bool Complete
        {
            // Without waiting, the state is complete at once; otherwise it depends on the flag
            // that each tick recomputes.
            get { return !wait || _finished; }
        }

        public PlayAnimationAction(AnimationID anim,  bool waitForAnimation,  bool exclusive)            
            : base()
        {
            _exclusive = exclusive;
            this.wait = waitForAnimation;
            _animID = anim;
        }

        protected override void OnStart(DRARAVAN.Drawing.Entity entity)
        {
            Avatar avatar = (Avatar)entity;
            if (this._exclusive)
            {
                // Clearing first leaves the exclusive animation as the only entry once it is added
                // below.
                avatar.CurrentAnimations.Clear();
            }
            
            // The containment check keeps the same animation from being added twice when it is
            // already playing.
            if (!avatar.CurrentAnimations.Contains(this._animID))
            {
                avatar.CurrentAnimations.Add(this._animID);
            }

            base.OnStart(entity);
        }

        protected override void OnTick(TASGame game, DRARAVAN.Drawing.Entity entity, Microsoft.Xna.Framework.GameTime deltaT)
        {
            // The state starts each tick as finished; only a matching animator that is still
            // running resets it, so if no animator has this id the state completes on this tick.
            this._finished = true;
            if (wait)
            {
                Avatar avatar = (Avatar)entity;
                
                foreach (AvatarAnimator animator in avatar.CurrentAnimations)
                {
                    if (animator.AnimationID == this._animID)
                    {
                        if (!animator.Finished)
						{
							this._finished = false;
						}
						// Only the first animator with this id is checked.
						break;
                    }
                }
            }
        }
    }
}
