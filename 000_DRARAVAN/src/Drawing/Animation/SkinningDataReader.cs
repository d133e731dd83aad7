/*
 * Rebuilds SkinningData by reading the stream strictly in sequence, building a Keyframe per record
 * and an AnimationClip per clip before the skeleton lists. Nothing in the stream marks where
 * fields begin, so the order of reads here is the format, and any reordering misreads everything
 * after it.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DRARAVAN.Drawing.Animation
{
    /// <summary>
    /// Reads SkinningData: the clips (name, duration ticks, keyframes of bone, time
    /// ticks and matrix), then bind pose and hierarchy.
    /// </summary>
    public class SkinningDataReader : ContentTypeReader<SkinningData>
    {
        protected override SkinningData Read(ContentReader input, SkinningData existingInstance)
        {
            Dictionary<string, AnimationClip> clips = new Dictionary<string, AnimationClip>();
            // Every list is prefixed by a 32-bit count; a count of zero simply yields an empty
            // collection.
            int clipCount = input.ReadInt32();
            for (int i = 0; i < clipCount; i++)
            {
                string name = input.ReadString();
                // Ticks are 100 ns units, so 10,000,000 ticks read here make a one-second clip.
                TimeSpan duration = new TimeSpan(input.ReadInt64());
                int keyframeCount = input.ReadInt32();
                List<Keyframe> keyframes = new List<Keyframe>(keyframeCount);
                for (int k = 0; k < keyframeCount; k++)
                {
                    int bone = input.ReadInt32();
                    TimeSpan time = new TimeSpan(input.ReadInt64());
                    Matrix transform = input.ReadMatrix();
                    keyframes.Add(new Keyframe(bone, time, transform));
                }
                // A repeated clip name keeps the clip read last, since the indexer overwrites.
                clips[name] = new AnimationClip(duration, keyframes);
            }

            List<Matrix> bindPose = ReadMatrices(input);

            int hierarchyCount = input.ReadInt32();
            List<int> hierarchy = new List<int>(hierarchyCount);
            for (int i = 0; i < hierarchyCount; i++)
            {
                hierarchy.Add(input.ReadInt32());
            }

            return new SkinningData(clips, bindPose, hierarchy);
        }

        /// <summary>
        /// Reads a counted run of matrices; here it is used for the bind pose.
        /// </summary>
        private static List<Matrix> ReadMatrices(ContentReader input)
        {
            int count = input.ReadInt32();
            List<Matrix> matrices = new List<Matrix>(count);
            for (int i = 0; i < count; i++)
            {
                matrices.Add(input.ReadMatrix());
            }
            return matrices;
        }
    }
}
