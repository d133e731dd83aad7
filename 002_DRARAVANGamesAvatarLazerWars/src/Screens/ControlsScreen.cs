/*
 * Shows the controls image in the title-safe area. Any button closes the screen.
 */
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Screens
{
    public class ControlsScreen : Screen
    {
        private AvatarLazerWarsGame _game;
        private SpriteFont _UIFont;

        private static Texture2D _controlsScreen;

        /// <summary>
        /// The image is loaded once, on first use of the class, from the game instance's content
        /// manager.
        /// </summary>
        static ControlsScreen()
        {
            _controlsScreen = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Controls");
        }

        public ControlsScreen(AvatarLazerWarsGame game)
            :base(true, false)
        {
            _game = game;
             _UIFont = _game._gameFont;
        }
        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            if (controller.ButtonPressed)
            {
                this.Exit();
            }
            
            base.OnPlayerInput(controller, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewPort = device.Viewport;
            Rectangle viewableArea = viewPort.TitleSafeArea;

            // The image width is scaled by screen height over 1080, but its height is stretched to
            // the title-safe area. Example at 720p: the modifier is about 0.667, so a 1200-wide
            // image becomes 800 wide, drawn from x = (1280 − 800) / 2 = 240.
            float modifier = viewPort.Height / 1080.0f;

            spriteBatch.Begin();

            int modWidth = (int)(_controlsScreen.Width * modifier);

            spriteBatch.Draw(_controlsScreen, new Rectangle((viewPort.Width - modWidth) / 2, viewableArea.Top, 
                modWidth, viewableArea.Height), Color.White);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
