/*
 * Shows a full-screen advert image stretched over the title-safe area. Start quits the game. Back
 * pushes the up-sell screen and then the start screen onto the game's menu group.
 */
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Input;
using Microsoft.Xna.Framework.Input;
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework;

namespace DRARAVAN.Games.AvatarLazerWars.Screens
{
    public class AdScreen : Screen
    {
        private static Texture2D _screenImage;
        /// <summary>
        /// The static constructor loads the shared image once, on first use of AdScreen, so the
        /// game instance and its content manager must already exist by then.
        /// </summary>
        static AdScreen()
        {
            _screenImage = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Advert");

        }
        public AdScreen()
            :base(true,false)
        {
            
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Rectangle viewableArea = viewport.TitleSafeArea;

            spriteBatch.Begin();
            spriteBatch.Draw(_screenImage, viewableArea, Color.White);
            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnInput(InputManager inputManager, GameTime gameTime)
        {
            GamePadButtons buttonsPressed = inputManager.ButtonsPressed;
            // These buttons are read from the input manager's pressed-this-frame state; both
            // checks run, so pressing Start and Back together exits the game and still pushes the
            // screens.
            if (buttonsPressed.Start == ButtonState.Pressed)
            {
                AvatarLazerWarsGame.Instance.Exit();
            }

            if (inputManager.ButtonsPressed.Back == ButtonState.Pressed)
            {
                AvatarLazerWarsGame.Instance._menuGroup.PushScreen(AvatarLazerWarsGame.Instance._upSellScreen);
                // The start screen is pushed after the up-sell screen.
                AvatarLazerWarsGame.Instance._menuGroup.PushScreen(AvatarLazerWarsGame.Instance._startScreen);
            }
            base.OnInput(inputManager, gameTime);
        }
    
    }
}
