// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// The stand-in's avatar skeleton: 71 bones made up for the stand-in. It is a person standing about
// 1.8 m tall with the feet at y = 0, facing -Z (so the figure's right side is +X). Every parent
// comes before its children. In the bind pose every bone has no rotation, only an offset from its
// parent. Each bone may also carry a box to draw: a "segment" box reaching from its parent to it,
// and/or a "joint" box centred on it.
//
//  0 Root (floor)          1 Pelvis              2 BackLower (upper body starts here)
//  3 BackMiddle            4 BackUpper           5 Neck            6 Head          7 HeadTop
//  8 RightCollar           9 RightUpperArm      10 RightForearm   11 RightHand
// 12 LeftCollar           13 LeftUpperArm       14 LeftForearm    15 LeftHand
// 16 RightThigh           17 RightCalf          18 RightFoot      19 RightToes
// 20 LeftThigh            21 LeftCalf           22 LeftFoot       23 LeftToes
// 24-38 right thumb, index, middle, ring, little finger (three bones each, knuckle first)
// 39-53 left fingers in the same order
// 54 Jaw  55 Mouth  56 RightEye  57 LeftEye  58 RightEyebrow  59 LeftEyebrow  60 RightEar  61 LeftEar
// 62 RightHandProp  63 LeftHandProp  64 RightUpperArmTwist  65 LeftUpperArmTwist
// 66 RightForearmTwist  67 LeftForearmTwist  68 RightHeel  69 LeftHeel  70 HeadProp
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// Only the bones the game names; each value is that bone's index in the skeleton.
    /// </summary>
    public enum AvatarBone
    {
        BackLower = 2,
        RightForearm = 10,
        LeftForearm = 14,
        LeftCalf = 21,
        LeftFoot = 22,
    }

    internal struct AvatarBoneShape
    {
        public Vector2 SegmentSize;
        public AvatarPaint SegmentPaint;
        public Vector3 JointSize;
        public AvatarPaint JointPaint;
    }

    internal static class AvatarSkeleton
    {
        internal const int BoneCount = 71;

        internal static readonly ReadOnlyCollection<Matrix> BindPose;
        internal static readonly ReadOnlyCollection<int> ParentBones;
        internal static readonly AvatarBoneShape[] Shapes;

        private static readonly List<int> _parents = new List<int>();
        private static readonly List<Vector3> _positions = new List<Vector3>();
        private static readonly List<AvatarBoneShape> _shapes = new List<AvatarBoneShape>();

        static AvatarSkeleton()
        {
            int root = Bone(-1, 0, 0, 0);
            int pelvis = Bone(root, 0, 0.93f, 0);
            Joint(pelvis, 0.28f, 0.15f, 0.17f, AvatarPaint.Trousers);
            int backLower = Bone(pelvis, 0, 1.0f, 0);
            Segment(backLower, 0.27f, 0.16f, AvatarPaint.Trousers);
            int backMiddle = Bone(backLower, 0, 1.18f, 0);
            Segment(backMiddle, 0.28f, 0.17f, AvatarPaint.Shirt);
            int backUpper = Bone(backMiddle, 0, 1.43f, 0);
            Segment(backUpper, 0.32f, 0.19f, AvatarPaint.Shirt);
            int neck = Bone(backUpper, 0, 1.54f, 0);
            Segment(neck, 0.09f, 0.09f, AvatarPaint.Skin);
            int head = Bone(neck, 0, 1.59f, 0);
            Segment(head, 0.08f, 0.08f, AvatarPaint.Skin);
            int headTop = Bone(head, 0, 1.78f, 0);
            Segment(headTop, 0.20f, 0.22f, AvatarPaint.Skin);
            Joint(headTop, 0.21f, 0.04f, 0.23f, AvatarPaint.Hair);

            int[] hands = new int[2];
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? 1 : -1;
                int collar = Bone(backUpper, 0.07f * s, 1.43f, 0);
                int upperArm = Bone(collar, 0.20f * s, 1.42f, 0);
                Segment(upperArm, 0.09f, 0.09f, AvatarPaint.Shirt);
                Joint(upperArm, 0.1f, 0.1f, 0.1f, AvatarPaint.Shirt);
                int forearm = Bone(upperArm, 0.23f * s, 1.15f, 0);
                Segment(forearm, 0.08f, 0.08f, AvatarPaint.Shirt);
                hands[side] = Bone(forearm, 0.25f * s, 0.91f, 0);
                Segment(hands[side], 0.065f, 0.065f, AvatarPaint.Skin);
            }

            int[] feet = new int[2];
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? 1 : -1;
                int thigh = Bone(pelvis, 0.10f * s, 0.90f, 0);
                Segment(thigh, 0.12f, 0.14f, AvatarPaint.Trousers);
                int calf = Bone(thigh, 0.10f * s, 0.50f, 0);
                Segment(calf, 0.13f, 0.14f, AvatarPaint.Trousers);
                feet[side] = Bone(calf, 0.10f * s, 0.08f, 0);
                Segment(feet[side], 0.10f, 0.11f, AvatarPaint.Trousers);
                int toes = Bone(feet[side], 0.10f * s, 0.03f, -0.14f);
                Segment(toes, 0.10f, 0.06f, AvatarPaint.Shoes);
            }

            // Fingers hang down from the wrist: x out from the body, then (y, z) of knuckle,
            // middle joint and tip. The first segment of each finger makes a strip of the palm.
            float[][] fingers = new float[][]
            {
                new float[] { 0.255f, 0.870f, -0.035f, 0.848f, -0.047f, 0.830f, -0.052f },
                new float[] { 0.258f, 0.835f, -0.024f, 0.807f, -0.024f, 0.785f, -0.024f },
                new float[] { 0.258f, 0.830f, -0.008f, 0.800f, -0.008f, 0.776f, -0.008f },
                new float[] { 0.257f, 0.833f, 0.008f, 0.806f, 0.008f, 0.784f, 0.008f },
                new float[] { 0.255f, 0.840f, 0.023f, 0.818f, 0.023f, 0.800f, 0.023f },
            };
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? 1 : -1;
                foreach (float[] f in fingers)
                {
                    int knuckle = Bone(hands[side], f[0] * s, f[1], f[2]);
                    Segment(knuckle, 0.02f, 0.018f, AvatarPaint.Skin);
                    int middle = Bone(knuckle, f[0] * s, f[3], f[4]);
                    Segment(middle, 0.016f, 0.016f, AvatarPaint.Skin);
                    int tip = Bone(middle, f[0] * s, f[5], f[6]);
                    Segment(tip, 0.016f, 0.016f, AvatarPaint.Skin);
                }
            }

            int jaw = Bone(head, 0, 1.62f, -0.05f);
            int mouth = Bone(jaw, 0, 1.645f, -0.11f);
            Joint(mouth, 0.06f, 0.012f, 0.02f, AvatarPaint.Dark);
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? 1 : -1;
                int eye = Bone(head, 0.045f * s, 1.70f, -0.11f);
                Joint(eye, 0.035f, 0.035f, 0.02f, AvatarPaint.Dark);
            }
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? 1 : -1;
                int eyebrow = Bone(head, 0.045f * s, 1.735f, -0.11f);
                Joint(eyebrow, 0.05f, 0.012f, 0.02f, AvatarPaint.Hair);
            }
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? 1 : -1;
                int ear = Bone(head, 0.105f * s, 1.69f, 0);
                Joint(ear, 0.03f, 0.05f, 0.04f, AvatarPaint.Skin);
            }

            // Attachment and helper bones that draw nothing.
            Bone(hands[0], 0.25f, 0.84f, 0);
            Bone(hands[1], -0.25f, 0.84f, 0);
            Bone(9, 0.215f, 1.285f, 0);
            Bone(13, -0.215f, 1.285f, 0);
            Bone(10, 0.24f, 1.03f, 0);
            Bone(14, -0.24f, 1.03f, 0);
            for (int side = 0; side < 2; side++)
            {
                float s = side == 0 ? 1 : -1;
                int heel = Bone(feet[side], 0.10f * s, 0.03f, 0.04f);
                Segment(heel, 0.09f, 0.06f, AvatarPaint.Shoes);
            }
            Bone(headTop, 0, 1.80f, 0);

            Matrix[] bindPose = new Matrix[BoneCount];
            for (int i = 0; i < BoneCount; i++)
            {
                Vector3 parentPosition = _parents[i] < 0 ? Vector3.Zero : _positions[_parents[i]];
                bindPose[i] = Matrix.CreateTranslation(_positions[i] - parentPosition);
            }

            BindPose = new ReadOnlyCollection<Matrix>(bindPose);
            ParentBones = new ReadOnlyCollection<int>(_parents.ToArray());
            Shapes = _shapes.ToArray();
        }

        private static int Bone(int parent, float x, float y, float z)
        {
            _parents.Add(parent);
            _positions.Add(new Vector3(x, y, z));
            _shapes.Add(new AvatarBoneShape());
            return _parents.Count - 1;
        }

        private static void Segment(int bone, float width, float depth, AvatarPaint paint)
        {
            AvatarBoneShape shape = _shapes[bone];
            shape.SegmentSize = new Vector2(width, depth);
            shape.SegmentPaint = paint;
            _shapes[bone] = shape;
        }

        private static void Joint(int bone, float x, float y, float z, AvatarPaint paint)
        {
            AvatarBoneShape shape = _shapes[bone];
            shape.JointSize = new Vector3(x, y, z);
            shape.JointPaint = paint;
            _shapes[bone] = shape;
        }
    }
}
