using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace DRARAVAN.Avatars
{
    /// <summary>
    /// One pose change of one bone at a time in a custom avatar animation.
    /// </summary>
    public struct AvatarKeyFrame
    {
        public AvatarKeyFrame(int bone, TimeSpan time, Matrix transform)
        {
            Bone = bone;
            Time = time;
            Transform = transform;
        }

        public int Bone;
        public TimeSpan Time;
        public Matrix Transform;
    }

    /// <summary>
    /// A custom avatar animation: its length and its keyframes in time order.
    /// </summary>
    public class CustomAvatarAnimationData
    {
        public CustomAvatarAnimationData(string name, TimeSpan length, List<AvatarKeyFrame> keyframes)
        {
            Name = name;
            Length = length;
            Keyframes = keyframes;
        }

        public string Name { get; private set; }

        public TimeSpan Length { get; private set; }

        public List<AvatarKeyFrame> Keyframes { get; private set; }
    }

    /// <summary>
    /// Reads a CustomAvatarAnimationData: name, length in ticks, then each keyframe's bone, time
    /// in ticks and transform.
    /// </summary>
    public class CustomAvatarAnimationDataReader : ContentTypeReader<CustomAvatarAnimationData>
    {
        protected override CustomAvatarAnimationData Read(ContentReader input, CustomAvatarAnimationData existingInstance)
        {
            string name = input.ReadString();
            TimeSpan length = TimeSpan.FromTicks(input.ReadInt64());
            int count = input.ReadInt32();
            List<AvatarKeyFrame> keyframes = new List<AvatarKeyFrame>(count);
            for (int i = 0; i < count; i++)
            {
                int bone = input.ReadInt32();
                TimeSpan time = TimeSpan.FromTicks(input.ReadInt64());
                keyframes.Add(new AvatarKeyFrame(bone, time, input.ReadMatrix()));
            }
            return new CustomAvatarAnimationData(name, length, keyframes);
        }
    }
}
