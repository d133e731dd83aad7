using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Animation
{
    /// <summary>
    /// Plays an AnimationClip on a skeleton and gives the bones' world transforms.
    /// </summary>
    public class AnimationPlayer
    {
        private SkinningData _skinningData;
        private AnimationClip _clip;
        private TimeSpan _time;
        private int _keyframe;
        private Matrix[] _boneTransforms;
        private Matrix[] _worldTransforms;

        public AnimationPlayer(SkinningData skinningData)
        {
            _skinningData = skinningData;
            _boneTransforms = new Matrix[skinningData.BindPose.Count];
            _worldTransforms = new Matrix[skinningData.BindPose.Count];
        }

        /// <summary>
        /// Starts a clip from its beginning.
        /// </summary>
        public void StartClip(AnimationClip clip)
        {
            _clip = clip;
            _time = TimeSpan.Zero;
            _keyframe = 0;
            _skinningData.BindPose.CopyTo(_boneTransforms, 0);
        }

        /// <summary>
        /// Moves the clip on by a time, looping at the end, and works out the world transforms.
        /// The time is always taken as relative to the current time.
        /// </summary>
        public void Update(TimeSpan time, bool relativeToCurrentTime, Matrix rootTransform)
        {
            UpdateBoneTransforms(time);
            UpdateWorldTransforms(rootTransform);
        }

        /// <summary>
        /// Each bone's transform composed with its parents; bone 0 with the root transform.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return _worldTransforms;
        }

        private void UpdateBoneTransforms(TimeSpan time)
        {
            if (_clip == null)
            {
                throw new InvalidOperationException("StartClip must be called before Update.");
            }

            long duration = _clip.Duration.Ticks;
            long ticks = _time.Ticks + time.Ticks;
            if (duration > 0)
            {
                ticks %= duration;
                if (ticks < 0)
                {
                    ticks += duration;
                }
            }
            else
            {
                ticks = 0;
            }
            time = new TimeSpan(ticks);

            // going backwards means replaying from the bind pose
            if (time < _time)
            {
                _keyframe = 0;
                _skinningData.BindPose.CopyTo(_boneTransforms, 0);
            }
            _time = time;

            List<Keyframe> keyframes = _clip.Keyframes;
            while (_keyframe < keyframes.Count)
            {
                Keyframe keyframe = keyframes[_keyframe];
                if (keyframe.Time > _time)
                {
                    break;
                }
                _boneTransforms[keyframe.Bone] = keyframe.Transform;
                _keyframe++;
            }
        }

        private void UpdateWorldTransforms(Matrix rootTransform)
        {
            if (_worldTransforms.Length == 0)
            {
                return;
            }

            _worldTransforms[0] = _boneTransforms[0] * rootTransform;
            List<int> hierarchy = _skinningData.SkeletonHierarchy;
            for (int bone = 1; bone < _worldTransforms.Length; bone++)
            {
                _worldTransforms[bone] = _boneTransforms[bone] * _worldTransforms[hierarchy[bone]];
            }
        }
    }
}
