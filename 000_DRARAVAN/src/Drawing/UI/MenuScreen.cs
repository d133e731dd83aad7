/*
 * Runs a vertical menu inside the screen stack. OnPlayerInput turns each stick or D-pad press into
 * one step of selection that wraps at both ends. It raises MenuItemSelected on A and takes the
 * screen off its stack on B or Back. OnDraw lays out the optional image and the centred button
 * texts from the top of the title-safe area, scaled to the viewport height.
 */
using System;
using System.Collections.Generic;
using DRARAVAN.Audio;
using DRARAVAN.Drawing.UI.Controls;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// A list of buttons under an optional image. The stick or D-pad moves the selection, A picks
    /// the selected button and B or Back leaves the menu.
    /// </summary>
    public class MenuScreen : Screen
    {
        /// <summary>
        /// Index into Controls. It can go out of range after Controls changes, so input clamps it
        /// first; meanwhile OnDraw simply highlights no button.
        /// </summary>
        private int _selected;

        public List<ButtonControl> Controls = new List<ButtonControl>();

        public Texture2D BackgroundImage;

        /// <summary>
        /// The cue played when a button is picked.
        /// </summary>
        public string ClickSound;

        /// <summary>
        /// The cue played when the selection moves.
        /// </summary>
        public string SelectSound;

        public event EventHandler<SelectedControlArgs> MenuItemSelected;

        public MenuScreen(bool isTransparent)
            : base(true, isTransparent)
        {
        }

        protected override void OnPlayerInput(GameController controller, GameTime gameTime)
        {
            if (Controls.Count > 0)
            {
                _selected = MathHelper.Clamp(_selected, 0, Controls.Count - 1);
                int move = 0;
                // The stick counts only on the frame it crosses 0.5, so holding it moves one step,
                // like a D-pad press. Up is -1 because lower indices are drawn higher.
                if (controller.PressedDPad.Up == ButtonState.Pressed
                    || (controller.CurrentState.ThumbSticks.Left.Y > 0.5f && controller.LastState.ThumbSticks.Left.Y <= 0.5f))
                {
                    move = -1;
                }
                else if (controller.PressedDPad.Down == ButtonState.Pressed
                    || (controller.CurrentState.ThumbSticks.Left.Y < -0.5f && controller.LastState.ThumbSticks.Left.Y >= -0.5f))
                {
                    move = 1;
                }
                if (move != 0)
                {
                    // Adding Count keeps the result non-negative: with three buttons, moving up
                    // from 0 gives (0 - 1 + 3) % 3 = 2.
                    _selected = (_selected + move + Controls.Count) % Controls.Count;
                    Play(SelectSound);
                }

                // Checked after moving, so a move and A in the same frame pick the newly selected
                // button.
                if (controller.PressedButtons.A == ButtonState.Pressed)
                {
                    Play(ClickSound);
                    if (MenuItemSelected != null)
                    {
                        MenuItemSelected(this, new SelectedControlArgs(Controls[_selected]));
                    }
                }
            }
            // Handled even when the menu has no buttons.
            if (controller.PressedButtons.B == ButtonState.Pressed || controller.PressedButtons.Back == ButtonState.Pressed)
            {
                Exit();
            }
            // The base raises ProcessingPlayerInput, even after Exit in the same call.
            base.OnPlayerInput(controller, gameTime);
        }

        /// <summary>
        /// Null or empty cues play nothing, so the sounds are optional.
        /// </summary>
        private static void Play(string cue)
        {
            if (!string.IsNullOrEmpty(cue))
            {
                SoundManager.Instance.PlayInstance(cue);
            }
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Rectangle safeArea = viewport.TitleSafeArea;
            // Layout assumes 1080 rows. On a 720-row viewport, scale is about 0.667, which shrinks
            // the image and gap while the text keeps its font size.
            float scale = viewport.Height / 1080.0f;
            float y = safeArea.Top;

            spriteBatch.Begin();
            if (BackgroundImage != null)
            {
                int width = (int)(BackgroundImage.Width * scale);
                int height = (int)(BackgroundImage.Height * scale);
                spriteBatch.Draw(BackgroundImage, new Rectangle((viewport.Width - width) / 2, (int)y, width, height), Color.White);
                y += height;
            }
            y += 40 * scale;
            for (int i = 0; i < Controls.Count; i++)
            {
                ButtonControl button = Controls[i];
                Vector2 size = button.Font.MeasureString(button.Text);
                DrawingTools.DrawOutlinedText(spriteBatch, button.Font, button.Text, new Vector2((viewport.Width - size.X) / 2, y),
                    i == _selected ? button.SelectedColor : button.Color, Color.Black, 2);
                // The step uses the unscaled font spacing: 1.25 lines per button.
                y += button.Font.LineSpacing * 1.25f;
            }
            spriteBatch.End();
            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
