using System;
using DRARAVAN.Audio;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// Waits for Start on any controller, makes that controller the selected player and raises
    /// OnStartPressed; Back leaves the screen.
    /// </summary>
    public class SinglePlayerStartScreen : Screen
    {
        /// <summary>
        /// The cue played when Start is pressed.
        /// </summary>
        public string ClickSound;

        public event EventHandler OnStartPressed;

        public SinglePlayerStartScreen(bool isTransparent)
            : base(true, isTransparent)
        {
        }

        protected override void OnInput(InputManager inputManager, GameTime gameTime)
        {
            for (int i = 0; i < inputManager.Controllers.Length; i++)
            {
                if (inputManager.Controllers[i].PressedButtons.Start == ButtonState.Pressed)
                {
                    SelectedPlayer = (PlayerIndex)i;
                    if (!string.IsNullOrEmpty(ClickSound))
                    {
                        SoundManager.Instance.PlayInstance(ClickSound);
                    }
                    if (OnStartPressed != null)
                    {
                        OnStartPressed(this, EventArgs.Empty);
                    }
                    return;
                }
            }
            if (inputManager.ButtonsPressed.Back == ButtonState.Pressed)
            {
                Exit();
            }
        }
    }
}
