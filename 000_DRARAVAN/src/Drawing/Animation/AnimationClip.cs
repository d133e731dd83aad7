using System;
using System.Collections.Generic;

namespace DRARAVAN.Drawing.Animation
{
    /// <summary>
    /// An animation: keyframes for all bones, sorted by time.
    /// </summary>
    public class AnimationClip
    {
        public AnimationClip(TimeSpan duration, List<Keyframe> keyframes)
        {
            Duration = duration;
            Keyframes = keyframes;
        }

        /// <summary>
        /// Length of the clip.
        /// </summary>
        public TimeSpan Duration { get; private set; }

        /// <summary>
        /// Keyframes of every bone, sorted by time.
        /// </summary>
        public List<Keyframe> Keyframes { get; private set; }
    }
}
