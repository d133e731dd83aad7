/*
 * Draws a model at its entity's world transform, one mesh part at a time. Each part's BasicEffect
 * takes world, view and projection. When SetAlphaTest has installed one shared AlphaTestEffect,
 * that effect borrows the part's material and is used in its place. The lighting helpers change
 * only the model's own effects, so they do not affect drawing through the alpha test effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// An entity drawn as a model whose effects are BasicEffects.
    /// </summary>
    public class ModelEntity : Entity
    {
        /// <summary>
        /// Reused bone buffer, reallocated only when the model's bone count differs.
        /// </summary>
        private Matrix[] _bones = new Matrix[0];
        private AlphaTestEffect _alphaTest;

        public Model Model;

        public ModelEntity(Model model)
        {
            Model = model;
        }

        public void EnableDefaultLighting()
        {
            ForEachEffect(effect => effect.EnableDefaultLighting());
        }

        public void EnablePerPixelLighting()
        {
            ForEachEffect(effect => effect.PreferPerPixelLighting = true);
        }

        /// <summary>
        /// Draws only the pixels whose alpha passes the test against the reference (0–255).
        /// </summary>
        public void SetAlphaTest(int referenceAlpha, CompareFunction function)
        {
            // The first mesh's first effect only supplies the graphics device, so the model needs
            // at least one mesh with an effect; calling again replaces the earlier alpha test.
            _alphaTest = new AlphaTestEffect(Model.Meshes[0].Effects[0].GraphicsDevice);
            _alphaTest.ReferenceAlpha = referenceAlpha;
            _alphaTest.AlphaFunction = function;
        }

        private void ForEachEffect(System.Action<BasicEffect> action)
        {
            foreach (ModelMesh mesh in Model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
                    // Every effect in the model must be a BasicEffect, or this cast throws.
                    action((BasicEffect)effect);
                }
            }
        }

        public override void Draw(GraphicsDevice device, GameTime gameTime, Matrix view, Matrix projection)
        {
            if (Model == null)
            {
                return;
            }
            if (_bones.Length != Model.Bones.Count)
            {
                _bones = new Matrix[Model.Bones.Count];
            }
            Model.CopyAbsoluteBoneTransformsTo(_bones);
            Matrix world = LocalToWorld;

            foreach (ModelMesh mesh in Model.Meshes)
            {
                // Each mesh first takes its bone's absolute transform within the model, then the
                // entity's world transform, since XNA matrices apply left to right.
                Matrix meshWorld = _bones[mesh.ParentBone.Index] * world;
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    BasicEffect basic = (BasicEffect)part.Effect;
                    Effect effect = basic;
                    if (_alphaTest != null)
                    {
                        // One alpha test effect serves every part, so its material is overwritten
                        // from each part's BasicEffect just before that part is drawn.
                        _alphaTest.DiffuseColor = basic.DiffuseColor;
                        _alphaTest.Alpha = basic.Alpha;
                        _alphaTest.Texture = basic.Texture;
                        _alphaTest.VertexColorEnabled = basic.VertexColorEnabled;
                        _alphaTest.World = meshWorld;
                        _alphaTest.View = view;
                        _alphaTest.Projection = projection;
                        effect = _alphaTest;
                    }
                    else
                    {
                        basic.World = meshWorld;
                        basic.View = view;
                        basic.Projection = projection;
                    }
                    if (part.PrimitiveCount == 0)
                    {
                        continue;
                    }
                    device.SetVertexBuffer(part.VertexBuffer);
                    device.Indices = part.IndexBuffer;
                    foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, part.StartIndex, part.PrimitiveCount);
                    }
                }
            }
        }
    }
}
