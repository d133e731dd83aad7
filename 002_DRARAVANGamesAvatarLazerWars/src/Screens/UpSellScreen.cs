/*
 * Shows a full-screen purchase prompt while the game is in trial mode. The image is drawn over the
 * title-safe area. Start on any controller opens the marketplace for that controller, Back pushes
 * the start screen and B closes the prompt. The screen also closes itself once the game is no
 * longer a trial.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing.UI;
using DRARAVAN.Input;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN.Games.AvatarLazerWars.Screens
{
    public class UpSellScreen : Screen
    {
        static Texture2D _screenImage;

        /// <summary>
        /// The static constructor loads the shared image once, when the type is first used, so the
        /// game instance and its content manager must already exist.
        /// </summary>
        static UpSellScreen()
        {
            _screenImage = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("Upsell");
        }

        public UpSellScreen()
            : base(true, false)
        {
        }

        protected override void OnUpdate(TASGame game, GameTime gameTime)
        {
            // check for full game
            if (!Guide.IsTrialMode)
                base.Exit();

            base.OnUpdate(game, gameTime);
        }
        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;

            Rectangle targetRect = viewport.TitleSafeArea;

            spriteBatch.Begin();

            spriteBatch.Draw(_screenImage, targetRect, Color.White);

            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }

        protected override void OnInput(InputManager inputManager, GameTime gameTime)
        {
            for (int index = 0; index < inputManager.Controllers.Length; index++)
            {
                GamePadButtons buttons = inputManager.Controllers[index].PressedButtons;
                // The loop index is cast to PlayerIndex, so the controller slots must line up with
                // PlayerIndex values.
                if(buttons.Start == ButtonState.Pressed)
                    AvatarLazerWarsGame.Instance.DialogManager.ShowMarketPlace((PlayerIndex)index);
            }

            GamePadButtons input = inputManager.ButtonsPressed;
            if (input.Back == ButtonState.Pressed)
            {
                AvatarLazerWarsGame.Instance._menuGroup.PushScreen(AvatarLazerWarsGame.Instance._startScreen);
            }
            // Back and B are checked independently, so both actions run if both buttons are
            // pressed in the same frame.
            if (inputManager.ButtonsPressed.B == ButtonState.Pressed)
            {
                base.Exit();
            }

            base.OnInput(inputManager, gameTime);
        }
    }
}
