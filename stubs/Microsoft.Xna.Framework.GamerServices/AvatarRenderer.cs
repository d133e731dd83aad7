// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices assembly (Xbox LIVE service, not rebuilt).
// Draws an avatar as a plain figure: one lit box per bone of the stand-in skeleton, coloured from
// the avatar description. A new renderer is Loading; the next update of the GamerServicesComponent
// makes it Ready (or Unavailable when the description is not valid). It draws only when Ready.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarRendererState
    {
        Loading,
        Ready,
        Unavailable,
    }

    /// <summary>
    /// The stand-in draws no face, so an expression carries nothing.
    /// </summary>
    public struct AvatarExpression
    {
    }

    public class AvatarRenderer : IDisposable
    {
        public const int BoneCount = AvatarSkeleton.BoneCount;

        private static readonly List<AvatarRenderer> _loading = new List<AvatarRenderer>();

        private readonly AvatarDescription _description;
        private AvatarRendererState _state = AvatarRendererState.Loading;

        private Matrix _world = Matrix.Identity;
        private Matrix _view = Matrix.Identity;
        private Matrix _projection = Matrix.Identity;
        private Vector3 _ambientLightColor = new Vector3(0.4f, 0.4f, 0.4f);
        private Vector3 _lightColor = new Vector3(0.6f, 0.6f, 0.6f);
        private Vector3 _lightDirection = new Vector3(-0.5f, -0.6f, -0.6f);

        private readonly Matrix[] _absolute = new Matrix[BoneCount];
        private BasicEffect _effect;
        private VertexBuffer _vertices;
        private IndexBuffer _indices;

        public AvatarRenderer(AvatarDescription avatarDescription)
            : this(avatarDescription, true)
        {
        }

        /// <summary>
        /// The stand-in has no loading effect to show; the flag is accepted and ignored.
        /// </summary>
        public AvatarRenderer(AvatarDescription avatarDescription, bool useLoadingEffect)
        {
            _description = avatarDescription;
            lock (_loading)
                _loading.Add(this);
        }

        public ReadOnlyCollection<Matrix> BindPose { get { return AvatarSkeleton.BindPose; } }

        public ReadOnlyCollection<int> ParentBones { get { return AvatarSkeleton.ParentBones; } }

        public AvatarRendererState State { get { return _state; } }

        public Matrix World { get { return _world; } set { _world = value; } }

        public Matrix View { get { return _view; } set { _view = value; } }

        public Matrix Projection { get { return _projection; } set { _projection = value; } }

        public Vector3 AmbientLightColor { get { return _ambientLightColor; } set { _ambientLightColor = value; } }

        public Vector3 LightColor { get { return _lightColor; } set { _lightColor = value; } }

        public Vector3 LightDirection { get { return _lightDirection; } set { _lightDirection = value; } }

        /// <summary>
        /// Called by GamerServicesComponent.Update: every renderer made since the last call
        /// finishes loading.
        /// </summary>
        internal static void FinishLoading()
        {
            lock (_loading)
            {
                foreach (AvatarRenderer renderer in _loading)
                    renderer._state = renderer._description.IsValid ? AvatarRendererState.Ready : AvatarRendererState.Unavailable;
                _loading.Clear();
            }
        }

        /// <summary>
        /// Each bone transform is relative to its parent. Draws nothing unless the renderer is Ready.
        /// </summary>
        public void Draw(IList<Matrix> bones, AvatarExpression expression)
        {
            // A renderer that is still Loading draws nothing here, even when true was passed for
            // the loading effect. In that state XNA would instead show its loading effect until
            // the avatar is ready.
            if (_state != AvatarRendererState.Ready)
                return;

            Game game = GamerServicesComponent.CurrentGame;
            GraphicsDevice device = game == null ? null : game.GraphicsDevice;
            if (device == null)
                return;

            CreateResources(device);

            IList<int> parents = AvatarSkeleton.ParentBones;
            for (int i = 0; i < BoneCount; i++)
            {
                int parent = parents[i];
                _absolute[i] = parent < 0 ? bones[i] : bones[i] * _absolute[parent];
            }

            BlendState oldBlend = device.BlendState;
            DepthStencilState oldDepth = device.DepthStencilState;
            RasterizerState oldRasterizer = device.RasterizerState;
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullNone;
            device.SetVertexBuffer(_vertices);
            device.Indices = _indices;

            Vector3 direction = _lightDirection;
            if (direction.LengthSquared() < 1e-8f)
                direction = Vector3.Down;
            direction.Normalize();

            _effect.View = _view;
            _effect.Projection = _projection;
            _effect.LightingEnabled = true;
            _effect.AmbientLightColor = _ambientLightColor;
            _effect.DirectionalLight0.Enabled = true;
            _effect.DirectionalLight0.Direction = direction;
            _effect.DirectionalLight0.DiffuseColor = _lightColor;
            _effect.DirectionalLight0.SpecularColor = Vector3.Zero;
            _effect.DirectionalLight1.Enabled = false;
            _effect.DirectionalLight2.Enabled = false;

            for (int i = 0; i < BoneCount; i++)
            {
                AvatarBoneShape shape = AvatarSkeleton.Shapes[i];
                int parent = parents[i];

                if (parent >= 0 && shape.SegmentSize != Vector2.Zero)
                {
                    // A box along the bone's offset from its parent, in the parent's frame.
                    Vector3 offset = bones[i].Translation;
                    float length = offset.Length();
                    if (length > 1e-5f)
                    {
                        Matrix box = Matrix.CreateScale(shape.SegmentSize.X, shape.SegmentSize.Y, length)
                            * Along(offset / length)
                            * Matrix.CreateTranslation(offset * 0.5f);
                        DrawBox(device, box * _absolute[parent] * _world, shape.SegmentPaint);
                    }
                }

                if (shape.JointSize != Vector3.Zero)
                    DrawBox(device, Matrix.CreateScale(shape.JointSize) * _absolute[i] * _world, shape.JointPaint);
            }

            device.BlendState = oldBlend;
            device.DepthStencilState = oldDepth;
            device.RasterizerState = oldRasterizer;
        }

        public void Dispose()
        {
            lock (_loading)
                _loading.Remove(this);

            ReleaseResources();
        }

        private void ReleaseResources()
        {
            if (_effect != null)
                _effect.Dispose();
            if (_vertices != null)
                _vertices.Dispose();
            if (_indices != null)
                _indices.Dispose();
            _effect = null;
            _vertices = null;
            _indices = null;
        }

        private void DrawBox(GraphicsDevice device, Matrix world, AvatarPaint paint)
        {
            _effect.World = world;
            _effect.DiffuseColor = _description.GetColour(paint);
            _effect.CurrentTechnique.Passes[0].Apply();
            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 12);
        }

        /// <summary>
        /// A rotation taking +Z onto the given unit direction, keeping the box's width along X
        /// where it can.
        /// </summary>
        private static Matrix Along(Vector3 z)
        {
            Vector3 reference = Math.Abs(z.X) < 0.9f ? Vector3.UnitX : Vector3.UnitZ;
            Vector3 x = reference - Vector3.Dot(reference, z) * z;
            x.Normalize();
            Vector3 y = Vector3.Cross(z, x);

            Matrix rotation = Matrix.Identity;
            rotation.M11 = x.X;
            rotation.M12 = x.Y;
            rotation.M13 = x.Z;
            rotation.M21 = y.X;
            rotation.M22 = y.Y;
            rotation.M23 = y.Z;
            rotation.M31 = z.X;
            rotation.M32 = z.Y;
            rotation.M33 = z.Z;
            return rotation;
        }

        private void CreateResources(GraphicsDevice device)
        {
            if (_effect != null && _effect.GraphicsDevice == device)
                return;

            ReleaseResources();

            // A unit cube centred on the origin, four corners per face so each face has its normal.
            Vector3[] normals = new Vector3[]
            {
                Vector3.UnitX, -Vector3.UnitX, Vector3.UnitY, -Vector3.UnitY, Vector3.UnitZ, -Vector3.UnitZ,
            };
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[24];
            short[] indices = new short[36];
            for (int face = 0; face < 6; face++)
            {
                Vector3 n = normals[face];
                Vector3 u = new Vector3(n.Y, n.Z, n.X);
                Vector3 v = Vector3.Cross(n, u);
                vertices[face * 4] = new VertexPositionNormalTexture((n - u - v) * 0.5f, n, Vector2.Zero);
                vertices[face * 4 + 1] = new VertexPositionNormalTexture((n - u + v) * 0.5f, n, Vector2.UnitY);
                vertices[face * 4 + 2] = new VertexPositionNormalTexture((n + u + v) * 0.5f, n, Vector2.One);
                vertices[face * 4 + 3] = new VertexPositionNormalTexture((n + u - v) * 0.5f, n, Vector2.UnitX);
                indices[face * 6] = (short)(face * 4);
                indices[face * 6 + 1] = (short)(face * 4 + 1);
                indices[face * 6 + 2] = (short)(face * 4 + 2);
                indices[face * 6 + 3] = (short)(face * 4);
                indices[face * 6 + 4] = (short)(face * 4 + 2);
                indices[face * 6 + 5] = (short)(face * 4 + 3);
            }

            _vertices = new VertexBuffer(device, typeof(VertexPositionNormalTexture), vertices.Length, BufferUsage.WriteOnly);
            _vertices.SetData(vertices);
            _indices = new IndexBuffer(device, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            _indices.SetData(indices);
            _effect = new BasicEffect(device);
            _effect.TextureEnabled = false;
            _effect.VertexColorEnabled = false;
            _effect.SpecularPower = 16;
            _effect.SpecularColor = Vector3.Zero;
        }
    }
}
