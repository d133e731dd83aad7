/*
 * Plays a skeleton animation and copies its bone poses into a caller's bone array. The abstract
 * AvatarAnimator holds the shared playback state: looping, pausing, pause-at-end and the list of
 * bone indices to copy. The stock and custom subclasses each wrap one player object. Each frame a
 * caller should run Update, which advances the wrapped player unless paused and freezes it on the
 * last frame when pause-at-end is set. After that, Apply writes the wrapped player's transforms
 * for the chosen bones only. Custom animations can be reversed by rebuilding their keyframes, and
 * can be shifted by an offset that the position and length properties hide.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;

namespace DRARAVAN.Avatars
{
    public abstract class AvatarAnimator
    {
        /// <summary>
        /// Only stored and exposed through IsMale; nothing in the playback logic reads it.
        /// </summary>
        private bool _isMale = true;

        /// <summary>
        /// Fixed at construction and passed to the wrapped player on every DoUpdate, so looping
        /// cannot be switched on or off later.
        /// </summary>
        private bool _looping;
        private bool _isPaused;
        private bool _pauseAtEnd;

        private AnimationID _animationID;


        /// <summary>
        /// Bone indices that Apply copies. It is public, so callers may edit it directly; indices
        /// outside the target array are skipped rather than failing.
        /// </summary>
        public List<int> InfluencedBones = new List<int>();

        public AvatarAnimator(AnimationID id, bool isMale, bool looping)
        {
            _looping = looping;

            _animationID = id;
            _isMale = isMale;

            // By default every index from 0 through 70 is influenced, so a new animator drives the
            // whole skeleton until SetInfluncedBones narrows it.
            ResetInfluncedBones();
        }

        public bool Looping { get { return _looping; } }
        public bool Paused { get { return _isPaused; } set { _isPaused = value; } }
        public bool PausedAtEnd { get { return _pauseAtEnd; } set { _pauseAtEnd = value; } }

        public abstract TimeSpan Length { get; }
        public abstract TimeSpan CurrentPosition { get; set; }

        public AnimationID AnimationID { get { return _animationID; } }
        public bool IsMale { get { return _isMale; } }

        protected abstract IList<Matrix> BoneTransforms { get; }

        /// <summary>
        /// Looping or paused animators never report finished. So once Update has frozen a
        /// pause-at-end animation, Finished reads false again until it is unpaused.
        /// </summary>
        public bool Finished
        {
            get
            {
                if (Looping || Paused)
                    return false;

                return CurrentPosition >= Length;
            }
        }

        public void ResetInfluncedBones()
        {
            InfluencedBones.Clear();
            for (int i = 0; i < AvatarRenderer.BoneCount; i++)
                InfluencedBones.Add(i);
            InfluencedBones.TrimExcess();
        }

        public void SetInfluncedBones(AvatarBone bone)
        {
            SetInfluncedBones(new AvatarBone[] {bone});
        }

        /// <summary>
        /// Merges the index lists for all given bones, using the dictionary keys to drop duplicates
        /// where two bones share descendants. The result replaces the previous list entirely. An
        /// empty list leaves no influenced bones, and a null list throws in the foreach before the
        /// old list is cleared.
        /// </summary>
        public void SetInfluncedBones(IList<AvatarBone> bones)
        {
            Dictionary<int, int> bonesUsed = new Dictionary<int, int>();
            foreach (AvatarBone b in bones)
            {
                List<int> list = Avatar.FindInfluencedBones(b);
                foreach (int li in list)
                    bonesUsed[li] = li;
            }

            InfluencedBones.Clear();
            // Dictionary enumeration order is not guaranteed, but Apply writes each index
            // independently, so order does not matter.
            foreach (KeyValuePair<int, int> pair in bonesUsed)
                InfluencedBones.Add(pair.Key);
            InfluencedBones.TrimExcess();
        }

        /// <summary>
        /// Overwrites only the influenced slots and leaves every other entry of the caller's array
        /// as it was. This lets several animators layer onto one array, each over its own body
        /// parts, with the last one applied winning any shared index.
        /// </summary>
        public void Apply(Matrix[] boneTransformations)
        {
            IList<Matrix> tran = BoneTransforms;

            for (int i = 0; i < InfluencedBones.Count; i++)
            {
                int index = InfluencedBones[i];
                if (index >= 0 && index < boneTransformations.Length)
                    boneTransformations[index] = tran[index];
            }
        }

        /// <summary>
        /// Only clears a pause that pause-at-end could have caused; it does not move the playback
        /// position.
        /// </summary>
        public void Reset()
        {
            if (_pauseAtEnd)
                _isPaused = false;
        }

        /// <summary>
        /// Updates the animation for the entire model.
        /// </summary>
        public void Update(TimeSpan time)
        {
            // Advance first, then test for the end, so the step that overshoots the clip is caught
            // in the same frame.
            if (!_isPaused)
                DoUpdate(time);

            if (_pauseAtEnd && Finished)
            {
                // Clamps any overshoot back to the exact end so the last frame is held. Setting
                // _isPaused stops later DoUpdate calls, which keeps the pose frozen until Reset or
                // Paused is used.
                CurrentPosition = Length;
                _isPaused = true;
            }
        }

        protected abstract void DoUpdate(TimeSpan time);
    }

    /// <summary>
    /// Controls playback of a Avatar bone animation clip.
    /// </summary>
    public class StockAvatarAnimator : AvatarAnimator
    {
        public override TimeSpan Length { get { return _stockAnimation.Length; } }
        public override TimeSpan CurrentPosition { get { return _stockAnimation.CurrentPosition; } 
            set { _stockAnimation.CurrentPosition = value; } }


        /// <summary>
        /// Collapses presets into coarser IDs: all eight Stand variants become Stand, and male and
        /// female counterparts share one ID, for example FemaleIdleCheckNails and MaleIdleStretch
        /// both become Idle0, and MaleSurprised becomes Shocked. Any unlisted preset throws, which
        /// also makes the constructor that uses this method throw.
        /// </summary>
        private static AnimationID PresetToID(AvatarAnimationPreset preset)
        {
            switch (preset)
            {
                case AvatarAnimationPreset.Stand0:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Stand1:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Stand2:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Stand3:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Stand4:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Stand5:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Stand6:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Stand7:
                    return AnimationID.Stand;
                case AvatarAnimationPreset.Clap:
                    return AnimationID.Clap;
                case AvatarAnimationPreset.Wave:
                    return AnimationID.Wave;
                case AvatarAnimationPreset.Celebrate:
                    return AnimationID.Celebrate;
                case AvatarAnimationPreset.FemaleIdleCheckNails:
                    return AnimationID.Idle0;
                case AvatarAnimationPreset.FemaleIdleLookAround:
                    return AnimationID.Idle1;
                case AvatarAnimationPreset.FemaleIdleShiftWeight:
                    return AnimationID.Idle2;
                case AvatarAnimationPreset.FemaleIdleFixShoe:
                    return AnimationID.Idle3;
                case AvatarAnimationPreset.FemaleAngry:
                    return AnimationID.Angry;
                case AvatarAnimationPreset.FemaleConfused:
                    return AnimationID.Confused;
                case AvatarAnimationPreset.FemaleLaugh:
                    return AnimationID.Laugh;
                case AvatarAnimationPreset.FemaleCry:
                    return AnimationID.Cry;
                case AvatarAnimationPreset.FemaleShocked:
                    return AnimationID.Shocked;
                case AvatarAnimationPreset.FemaleYawn:
                    return AnimationID.Yawn;
                case AvatarAnimationPreset.MaleIdleStretch:
                    return AnimationID.Idle0;
                case AvatarAnimationPreset.MaleIdleLookAround:
                    return AnimationID.Idle1;
                case AvatarAnimationPreset.MaleIdleShiftWeight:
                    return AnimationID.Idle2;
                case AvatarAnimationPreset.MaleIdleCheckHand:
                    return AnimationID.Idle3;
                case AvatarAnimationPreset.MaleAngry:
                    return AnimationID.Angry;
                case AvatarAnimationPreset.MaleConfused:
                    return AnimationID.Confused;
                case AvatarAnimationPreset.MaleLaugh:
                    return AnimationID.Laugh;
                case AvatarAnimationPreset.MaleCry:
                    return AnimationID.Cry;
                case AvatarAnimationPreset.MaleSurprised:
                    return AnimationID.Shocked;
                case AvatarAnimationPreset.MaleYawn:
                    return AnimationID.Yawn;
                default:
                    throw new Exception("Unknown Animation");
            }
        }

        public StockAvatarAnimator(AvatarAnimationPreset preset, bool isMale, bool looping)
            : base(PresetToID(preset), isMale, looping)
        {
            _stockAnimation = new AvatarAnimation(preset);
        }


        /// <summary>
        /// Lets the caller give an ID that differs from the one PresetToID would derive for the
        /// preset.
        /// </summary>
        public StockAvatarAnimator(AnimationID id, AvatarAnimationPreset preset, bool isMale, bool looping)
            : base(id, isMale, looping)
        {
            _stockAnimation = new AvatarAnimation(preset);
        }

        AvatarAnimation _stockAnimation;

        protected override IList<Matrix> BoneTransforms { get { return _stockAnimation.BoneTransforms; } }

        protected override void DoUpdate(TimeSpan time)
        {
            // XNA's AvatarAnimation advances by the elapsed time and either wraps or stops at the
            // end according to the loop flag.
            _stockAnimation.Update(time, Looping);
        }
    }

    public class CustomAvatarAnimator : AvatarAnimator
    {
        public CustomAvatarAnimator(AnimationID id, CustomAvatarAnimationData anim, bool isMale, bool looping, bool reversed)
            : base(id, isMale, looping)
        {
            _offset = TimeSpan.Zero;

            List<AvatarKeyFrame> keyframes;
            // Reversing walks the source keyframes backwards and mirrors each time as Length minus
            // Time, which keeps the times ascending. For a 2 s clip with keys at 0, 0.5 and 2 s,
            // the new keys are at 0, 1.5 and 2 s, holding the transforms of the keys that were at
            // 2, 0.5 and 0 s.
            if (reversed)
            {
                keyframes = new List<AvatarKeyFrame>();
                for (int i = anim.Keyframes.Count - 1; i >= 0; i--)
                {
                    AvatarKeyFrame temp = anim.Keyframes[i];
                    temp = new AvatarKeyFrame(temp.Bone, anim.Length - temp.Time, temp.Transform);
                    keyframes.Add(temp);
                }
            }
            else
                keyframes = anim.Keyframes;
                    
            _customAnimation = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, keyframes);
        }

        /// <summary>
        /// Same as the other constructor, but it also stores an offset that shifts the reported
        /// position and length.
        /// </summary>
        public CustomAvatarAnimator(AnimationID id, CustomAvatarAnimationData anim, bool isMale, bool looping, 
            TimeSpan offset, bool reversed)
            : base(id, isMale, looping)
        {
            _offset = TimeSpan.Zero;
            _offset = offset;

            List<AvatarKeyFrame> keyframes;
            if (reversed)
            {
                keyframes = new List<AvatarKeyFrame>();
                for (int i = anim.Keyframes.Count - 1; i >= 0; i--)
                {
                    AvatarKeyFrame temp = anim.Keyframes[i];
                    temp = new AvatarKeyFrame(temp.Bone, anim.Length - temp.Time, temp.Transform);
                    keyframes.Add(temp);
                }
            }
            else
                keyframes = anim.Keyframes;

            _customAnimation = new CustomAvatarAnimationPlayer(anim.Name, anim.Length, keyframes);
        }

        protected override IList<Matrix> BoneTransforms { get { return _customAnimation.BoneTransforms; } }

        protected override void DoUpdate(TimeSpan time)
        {
            _customAnimation.Update(time, Looping);
        }

        /// <summary>
        /// With a 5 s clip and an offset of 1 s, Length reports 4 s.
        /// </summary>
        public override TimeSpan Length 
        { get { return _customAnimation.Length - _offset; } }
        
        /// <summary>
        /// Position is shown relative to the offset. Setting 0 moves the player to 1 s, and reading
        /// then returns 1 s minus 1 s, which is 0. Finished compares player time minus 1 s against
        /// 5 s minus 1 s, so it still fires when the player reaches the real end.
        /// </summary>
        public override TimeSpan CurrentPosition 
        { get { return _customAnimation.CurrentPosition - _offset; } 
        set { _customAnimation.CurrentPosition = value + _offset; } }



        private CustomAvatarAnimationPlayer _customAnimation;

        private TimeSpan _offset;
    }
}
