using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Avatars
{
    /// <summary>
    /// Plays the keyframes of a custom avatar animation. A bone holds its bind pose until its
    /// first keyframe and then the transform of its latest keyframe at the current position.
    /// </summary>
    public class CustomAvatarAnimationPlayer
    {
        private TimeSpan _length;
        private List<AvatarKeyFrame> _keyframes;
        private Matrix[] _boneTransforms;
        private TimeSpan _position;
        private int _nextKeyframe;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            _length = length;
            _keyframes = keyframes;
            _boneTransforms = new Matrix[Avatar.DefaultParentBones.Count];
            Seek(TimeSpan.Zero);
        }

        public IList<Matrix> BoneTransforms
        {
            get { return _boneTransforms; }
        }

        public TimeSpan Length
        {
            get { return _length; }
        }

        public TimeSpan CurrentPosition
        {
            get { return _position; }
            set { Seek(value); }
        }

        /// <summary>
        /// Advances the position; a looping animation wraps round, another stops at its end.
        /// </summary>
        public void Update(TimeSpan elapsed, bool loop)
        {
            TimeSpan position = _position + elapsed;
            if (loop && _length > TimeSpan.Zero)
            {
                position = TimeSpan.FromTicks(((position.Ticks % _length.Ticks) + _length.Ticks) % _length.Ticks);
            }
            else if (position > _length)
            {
                position = _length;
            }
            Seek(position);
        }

        private void Seek(TimeSpan position)
        {
            if (position < _position || _nextKeyframe == 0)
            {
                Avatar.DefaultBindPose.CopyTo(_boneTransforms, 0);
                _nextKeyframe = 0;
            }
            _position = position;
            while (_nextKeyframe < _keyframes.Count && _keyframes[_nextKeyframe].Time <= position)
            {
                AvatarKeyFrame keyframe = _keyframes[_nextKeyframe];
                if (keyframe.Bone >= 0 && keyframe.Bone < _boneTransforms.Length)
                {
                    _boneTransforms[keyframe.Bone] = keyframe.Transform;
                }
                _nextKeyframe++;
            }
        }
    }
}
