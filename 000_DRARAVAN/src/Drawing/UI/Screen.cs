using System;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// A screen of a screen stack. The top screen that accepts input gets it; a transparent
    /// screen lets the screen beneath it draw and update too.
    /// </summary>
    public class Screen
    {
        private bool _isTransparent;

        internal ScreenStack Owner;

        public Screen(bool acceptInput, bool isTransparent)
        {
            AcceptInput = acceptInput;
            _isTransparent = isTransparent;
        }

        public bool AcceptInput { get; set; }

        public bool IsTransparent { get { return _isTransparent; } }

        /// <summary>
        /// When set, the screen clears to this colour before it draws.
        /// </summary>
        public Color? BackgroundColor { get; set; }

        /// <summary>
        /// The player whose controller OnPlayerInput gets.
        /// </summary>
        public PlayerIndex SelectedPlayer { get; set; }

        public event EventHandler<UpdateEventArgs> Updating;
        public event EventHandler<ControllerInputEventArgs> ProcessingPlayerInput;
        public event EventHandler<DrawEventArgs> BeforeDraw;

        /// <summary>
        /// Raised when the screen leaves its stack.
        /// </summary>
        public event EventHandler DeActivated;

        /// <summary>
        /// Takes the screen off its stack.
        /// </summary>
        public void Exit()
        {
            if (Owner != null)
            {
                Owner.Remove(this);
            }
        }

        public virtual void Update(TASGame game, GameTime gameTime)
        {
            if (Updating != null)
            {
                Updating(this, new UpdateEventArgs(gameTime));
            }
            OnUpdate(game, gameTime);
        }

        protected virtual void OnUpdate(TASGame game, GameTime gameTime)
        {
        }

        public virtual void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            if (BackgroundColor.HasValue)
            {
                device.Clear(BackgroundColor.Value);
            }
            if (BeforeDraw != null)
            {
                BeforeDraw(this, new DrawEventArgs(device));
            }
            OnDraw(device, spriteBatch, gameTime);
        }

        protected virtual void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
        }

        /// <summary>
        /// Gives the input to this screen if it accepts input; returns whether it did.
        /// </summary>
        internal virtual bool HandleInput(InputManager inputManager, GameTime gameTime)
        {
            if (!AcceptInput)
            {
                return false;
            }
            OnInput(inputManager, gameTime);
            return true;
        }

        /// <summary>
        /// Gets every controller; by default passes the selected player's controller on.
        /// </summary>
        protected virtual void OnInput(InputManager inputManager, GameTime gameTime)
        {
            OnPlayerInput(inputManager.Controllers[(int)SelectedPlayer], gameTime);
        }

        protected virtual void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            if (ProcessingPlayerInput != null)
            {
                ProcessingPlayerInput(this, new ControllerInputEventArgs(controller, gameTime));
            }
        }

        internal void OnRemoved()
        {
            if (DeActivated != null)
            {
                DeActivated(this, EventArgs.Empty);
            }
        }
    }
}
