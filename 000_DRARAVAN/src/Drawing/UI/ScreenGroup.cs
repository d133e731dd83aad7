using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// A screen holding a stack of screens of its own.
    /// </summary>
    public class ScreenGroup : Screen
    {
        private ScreenStack _stack = new ScreenStack();

        public ScreenGroup(bool isTransparent)
            : base(true, isTransparent)
        {
        }

        public Screen CurrentScreen
        {
            get { return _stack.Top; }
        }

        public void PushScreen(Screen screen)
        {
            _stack.Push(screen);
        }

        public void PopScreen()
        {
            _stack.Pop();
        }

        public void Clear()
        {
            _stack.Clear();
        }

        public override void Update(TASGame game, GameTime gameTime)
        {
            base.Update(game, gameTime);
            _stack.Update(game, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            _stack.Draw(device, spriteBatch, gameTime);
        }

        internal override bool HandleInput(InputManager inputManager, GameTime gameTime)
        {
            return AcceptInput && _stack.HandleInput(inputManager, gameTime);
        }
    }

    /// <summary>
    /// The game's stack of screens: the group at the root, which hands out the input too.
    /// </summary>
    public class ScreenManager : ScreenGroup
    {
        public ScreenManager()
            : base(false)
        {
        }

        /// <summary>
        /// Gives the input to the top screen that takes it, then updates the visible screens.
        /// </summary>
        public void Update(TASGame game, InputManager inputManager, GameTime gameTime)
        {
            HandleInput(inputManager, gameTime);
            Update(game, gameTime);
        }
    }
}
