using DRARAVAN.Drawing.Collision;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// An entity the scene is seen from.
    /// </summary>
    public abstract class Camera : Entity
    {
        public float FieldOfView = MathHelper.PiOver4;
        public float NearPlane = 0.05f;
        public float FarPlane = 1000.0f;

        public abstract Matrix View { get; }

        public Matrix GetProjection(GraphicsDevice device)
        {
            return Matrix.CreatePerspectiveFieldOfView(FieldOfView, device.Viewport.AspectRatio, NearPlane, FarPlane);
        }
    }

    /// <summary>
    /// A camera looking down its own -Z axis.
    /// </summary>
    public class PerspectiveCamera : Camera
    {
        public override Matrix View
        {
            get { return Matrix.Invert(LocalToWorld); }
        }
    }

    /// <summary>
    /// A camera at its own position looking at another entity.
    /// </summary>
    public class LookAtCamera : Camera
    {
        public Entity LookAtEntity;

        protected virtual Vector3 EyePosition
        {
            get { return WorldPosition; }
        }

        public override Matrix View
        {
            get
            {
                Vector3 target = LookAtEntity == null ? WorldPosition + Vector3.Forward : LookAtEntity.WorldPosition;
                return Matrix.CreateLookAt(EyePosition, target, Vector3.Up);
            }
        }
    }

    /// <summary>
    /// A look-at camera kept on the near side of any wall between it and what it looks at.
    /// </summary>
    public class BoundedLookAtCamera : LookAtCamera
    {
        private const float WallGap = 0.1f;

        private BSPTree _tree;
        private int _maxSteps;

        public BoundedLookAtCamera(BSPTree tree, int maxSteps)
        {
            _tree = tree;
            _maxSteps = maxSteps;
        }

        /// <summary>
        /// Casts from the target to the wanted position and pulls the eye in front of the first
        /// wall hit, repeating up to maxSteps times on the shortened segment.
        /// </summary>
        protected override Vector3 EyePosition
        {
            get
            {
                Vector3 eye = WorldPosition;
                if (LookAtEntity == null || _tree == null)
                {
                    return eye;
                }
                Vector3 target = LookAtEntity.WorldPosition;
                Triangle3D hit = new Triangle3D();
                for (int step = 0; step < _maxSteps; step++)
                {
                    float length = Vector3.Distance(target, eye);
                    if (length <= WallGap)
                    {
                        break;
                    }
                    float? t = _tree.CollidesWith(new LineF3D(target, eye), ref hit);
                    if (!t.HasValue)
                    {
                        break;
                    }
                    eye = target + (eye - target) * MathHelper.Max(0, t.Value - WallGap / length);
                }
                return eye;
            }
        }
    }
}
