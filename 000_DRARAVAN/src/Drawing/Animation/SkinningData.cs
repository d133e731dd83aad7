using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Drawing.Animation
{
    /// <summary>
    /// A model's skeleton and animation clips (kept in the model's Tag).
    /// </summary>
    public class SkinningData
    {
        public SkinningData(Dictionary<string, AnimationClip> animationClips, List<Matrix> bindPose,
            List<int> skeletonHierarchy)
        {
            AnimationClips = animationClips;
            BindPose = bindPose;
            SkeletonHierarchy = skeletonHierarchy;
        }

        /// <summary>
        /// Clips by name.
        /// </summary>
        public Dictionary<string, AnimationClip> AnimationClips { get; private set; }

        /// <summary>
        /// Each bone's transform relative to its parent at rest.
        /// </summary>
        public List<Matrix> BindPose { get; private set; }

        /// <summary>
        /// Each bone's parent index (-1 for the root); parents come before children.
        /// </summary>
        public List<int> SkeletonHierarchy { get; private set; }
    }
}
