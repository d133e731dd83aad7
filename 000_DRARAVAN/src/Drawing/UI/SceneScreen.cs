/*
 * Gives a screen its own Scene. OnUpdate updates the scene's entities and collisions, and OnDraw
 * draws them through the scene's active camera without using the sprite batch. Nothing appears
 * until Scene.ActiveCamera is set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// A screen that updates and draws a scene.
    /// </summary>
    public class SceneScreen : Screen
    {
        private Scene _scene = new Scene();

        public SceneScreen(bool acceptInput, bool isTransparent)
            : base(acceptInput, isTransparent)
        {
        }

        public Scene Scene
        {
            get { return _scene; }
        }

        protected override void OnUpdate(TASGame game, GameTime gameTime)
        {
            _scene.Update(gameTime);
            base.OnUpdate(game, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            _scene.Draw(device, gameTime);
            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
