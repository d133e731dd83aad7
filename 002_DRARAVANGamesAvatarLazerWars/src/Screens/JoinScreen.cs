/*
 * Connection-wait screen that pulses a centred "Connecting, Please Wait." message between red and
 * white. It also draws a cancel prompt image near the bottom of the title-safe area. OnUpdate
 * moves a timer back and forth between zero and half a second, and OnDraw turns that timer into
 * the colour blend. The image is scaled by viewport height relative to 1080.
 */
using System;
using DRARAVAN.Drawing.UI;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using DRARAVAN.Drawing;

namespace DRARAVAN.Games.AvatarLazerWars.Screens
{
    public class JoinScreen : Screen
    {
        private Texture2D cancelImage;
        private TimeSpan rampTime = TimeSpan.FromSeconds(.5f);
        private bool direction = true;

        private TimeSpan current = TimeSpan.Zero;

        public JoinScreen()
            : base(true, false)
        {
            this.cancelImage = AvatarLazerWarsGame.Instance.Content.Load<Texture2D>("PressXtoCancel");
        }

        protected override void OnUpdate(TASGame game, GameTime gameTime)
        {
            // Clamping at each end before reversing keeps current between 0 and rampTime, so the
            // blend fraction in OnDraw stays between 0 and 1. One full cycle from red to white and
            // back takes one second.
            if (direction)
            {
                current += gameTime.ElapsedGameTime;

                if (current >= rampTime)
                {
                    current = rampTime;
                    direction = !direction;
                }
            }
            else
            {
                current -= gameTime.ElapsedGameTime;

                if (current <= TimeSpan.Zero)
                {
                    current = TimeSpan.Zero;
                    direction = !direction;
                }
            }

            base.OnUpdate(game, gameTime);
        }

        protected override void OnDraw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            Viewport viewport = device.Viewport;
            Rectangle safe = viewport.TitleSafeArea;
            SpriteFont font = AvatarLazerWarsGame.Instance._gameFont;
            SpriteFont UIFont = AvatarLazerWarsGame.Instance._UIFont;
            string message = "Connecting, Please Wait.";

            Vector2 size = font.MeasureString(message);

            spriteBatch.Begin();
            
            // For example, current = 0.25 s gives amt = 0.5, a colour halfway between red and
            // white.
            float amt = (float)(current.TotalSeconds / rampTime.TotalSeconds);
            Color color = Color.Lerp(Color.Red, Color.White, amt);
            
            DrawingTools.DrawOutlinedText(spriteBatch, font, message, new Vector2(safe.Center.X - (size.X / 2), safe.Center.Y - (size.Y / 2)), color, Color.Black, 2);

            // At a viewport 720 pixels high, the factor is about 0.667, so a 300 pixel wide image
            // draws 200 pixels wide. At 1080 it draws at its native size.
            float heightPer = viewport.Height / 1080f;
            int cancelImageWidth = (int)(cancelImage.Width * heightPer);
            int cancelImageHeight = (int)(cancelImage.Height * heightPer);

            // The image is centred horizontally, and its bottom edge sits 10 pixels above the
            // bottom of the safe area.
            Rectangle bounds = new Rectangle(safe.Center.X - (cancelImageWidth / 2), safe.Bottom - (cancelImageHeight + 10), cancelImageWidth, cancelImageHeight);

            spriteBatch.Draw(this.cancelImage, bounds, Color.White);

            spriteBatch.End();

            base.OnDraw(device, spriteBatch, gameTime);
        }
    }
}
