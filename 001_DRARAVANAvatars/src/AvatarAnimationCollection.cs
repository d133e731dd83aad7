using DRARAVAN.Collections;
using System;

namespace DRARAVAN.Avatars
{
    public class AvatarAnimationCollection :
        NotifyList<AvatarAnimator>
    {

        private Avatar _avatar;
        private AvatarAnimationManager _animationManager;

        public AvatarAnimationCollection(Avatar avatar, 
            AvatarAnimationManager animmanager)
        {
            _avatar = avatar;
            _animationManager = animmanager;
        }

        protected override void  OnClear()
        {
            foreach (AvatarAnimator item in this)
            {
                _animationManager.RecycleAnimation(item);
            }
            base.OnClear();
        }

        protected override void OnValidate(AvatarAnimator value)
        {
            if (Contains(value.AnimationID))
            {
                throw new Exception("Only One Animation per Id in the list");
            }
            base.OnValidate(value);
        }

        protected override void OnRemove(int index, AvatarAnimator value)
        {
            base.OnRemove(index, value);
            _animationManager.RecycleAnimation(value);
        }

        protected override void OnSet(int index, AvatarAnimator oldValue, AvatarAnimator newValue)
        {
            base.OnSet(index, oldValue, newValue);
            newValue.CurrentPosition = TimeSpan.Zero;
            _animationManager.RecycleAnimation(oldValue);
        }

        protected override void OnInsert(int index, AvatarAnimator value)
        {
            value.CurrentPosition = TimeSpan.Zero;
            base.OnInsert(index, value);
        }

        /// <summary>
        /// Get the position of an animation
        /// </summary>
        /// <param name="id">The animation id</param>
        /// <returns>The position of the animation, or -1 if no such animation exsits</returns>
        public int IndexOf(AnimationID id)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].AnimationID == id)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Insert a new animation
        /// </summary>
        /// <param name="index">The index to insert at, existing animations will be shifted up</param>
        /// <param name="id">The id of the animation you want to insert</param>
        public void Insert(int index, AnimationID id)
        {
            Insert(index,_animationManager.GetAnimation(id, _avatar.IsMale));
        }

        /// <summary>
        /// Add an animation
        /// </summary>
        /// <param name="id">The new animation to add</param>
        /// <returns>The animation which was added</returns>
        public AvatarAnimator Add(AnimationID id)
        {
            AvatarAnimator animation = _animationManager.GetAnimation(id, _avatar.IsMale);
            Add(animation);
            return animation;
        }

        /// <summary>
        /// Check if the collection contains this animation
        /// </summary>
        /// <param name="id">The animation id to check</param>
        /// <returns>True if found, false otherwise</returns>
        public bool Contains(AnimationID id)
        {
            return IndexOf(id)>=0;
        }

        /// <summary>
        /// Remove a specific animation
        /// </summary>
        /// <param name="id">The animation id to remove</param>
        /// <returns>True if found and removed, false otherwise</returns>
        public bool Remove(AnimationID id)
        {
            int index = IndexOf(id);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }
    }
}
