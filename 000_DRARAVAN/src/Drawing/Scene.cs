/*
 * Runs a tree of entities that hangs under a hidden root entity. Update first updates the whole
 * tree from the root. It then walks the tree to list every collider and collidee and has each
 * collider resolve against the full collidee list. Draw needs ActiveCamera: it gathers the
 * entities whose ancestors are all visible, orders them, and sets blend, depth, rasterizer and
 * sampler state before drawing each one.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    /// <summary>
    /// A tree of entities seen through the active camera. Update updates every entity and then
    /// resolves each collider against the collidees; Draw draws the visible entities by draw
    /// priority.
    /// </summary>
    public class Scene
    {
        private class SceneRoot : Entity
        {
            private Scene _scene;

            public SceneRoot(Scene scene)
            {
                _scene = scene;
            }

            public override Scene Scene
            {
                get { return _scene; }
            }
        }

        private SceneRoot _root;
        private List<Entity> _colliders = new List<Entity>();
        private List<Entity> _collidees = new List<Entity>();
        private List<Entity> _drawList = new List<Entity>();

        public Scene()
        {
            _root = new SceneRoot(this);
        }

        public Entity.EntityCollection Children
        {
            get { return _root.Children; }
        }

        public Camera ActiveCamera { get; set; }

        public void Update(GameTime gameTime)
        {
            _root.Update(gameTime);

            _colliders.Clear();
            _collidees.Clear();
            // Rebuilt every frame after all updates, so additions and removals made while updating
            // are included. Invisible entities still collide.
            Collect(_root);
            foreach (Entity collider in _colliders)
            {
                // The lists are fixed before any resolving, so this skips a collider whose Scene
                // is no longer this one when its turn comes.
                if (collider.Scene == this)
                {
                    // An entity that is both Collider and Collidee is also in the list it resolves
                    // against.
                    collider.ResolveCollsions(_collidees, gameTime);
                }
            }
        }

        private void Collect(Entity entity)
        {
            foreach (Entity child in entity.Children)
            {
                if (child.Collider)
                {
                    _colliders.Add(child);
                }
                if (child.Collidee)
                {
                    _collidees.Add(child);
                }
                Collect(child);
            }
        }

        public void Draw(GraphicsDevice device, GameTime gameTime)
        {
            Camera camera = ActiveCamera;
            if (camera == null)
            {
                return;
            }
            Matrix view = camera.View;
            Matrix projection = camera.GetProjection(device);
            // The eye position for alpha sorting, taken from the inverted view.
            Vector3 eye = Matrix.Invert(view).Translation;

            _drawList.Clear();
            CollectVisible(_root);
            // OrderBy is stable, so entities of one priority keep the tree's order, except that
            // alpha-sorted ones go back to front.
            List<Entity> ordered = _drawList
                .OrderBy(e => e.DrawPriority)
                .ThenBy(e => e.AlphaSort ? -Vector3.DistanceSquared(e.WorldPosition, eye) : float.MinValue)
                .ToList();

            // Within one priority, entities without AlphaSort sort on float.MinValue and draw
            // before the alpha-sorted ones. Those use negative squared distance, so the farthest
            // comes first.
            foreach (Entity entity in ordered)
            {
                BlendState blend = entity.BlendState ?? BlendState.Opaque;
                device.BlendState = blend;
                // Only the BlendState.Opaque instance writes depth. Any other blend tests depth
                // without writing, so transparent entities don't hide later ones.
                device.DepthStencilState = blend == BlendState.Opaque ? DepthStencilState.Default : DepthStencilState.DepthRead;
                // Every state is set again for each entity, so one entity's changes, such as the
                // emitter's CullNone, don't reach the next.
                device.RasterizerState = entity.RasterizerState ?? RasterizerState.CullCounterClockwise;
                device.SamplerStates[0] = entity.SamplerState ?? SamplerState.LinearWrap;
                entity.Draw(device, gameTime, view, projection);
            }
        }

        private void CollectVisible(Entity entity)
        {
            foreach (Entity child in entity.Children)
            {
                // Descends only into visible entities, so a hidden entity hides its whole subtree.
                if (child.Visible)
                {
                    _drawList.Add(child);
                    CollectVisible(child);
                }
            }
        }
    }
}
