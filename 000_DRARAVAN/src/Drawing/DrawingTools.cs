/*
 * Helpers for drawing outlined text into a sprite batch that has already begun: the text is
 * stamped in the outline color around the position, then drawn once on top in the main color.
 */
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing
{
    public static class DrawingTools
    {
        /// <summary>
        /// Draws text with an outline of the given thickness around it; the sprite batch must
        /// have begun.
        /// </summary>
        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position,
            Color color, Color outlineColor, int thickness)
        {
            // Offsets step by thickness over -thickness, 0 and +thickness on each axis, giving
            // eight stamps around the skipped centre; the thickness > 0 test keeps x += 0 from
            // looping forever.
            for (int x = -thickness; thickness > 0 && x <= thickness; x += thickness)
            {
                for (int y = -thickness; y <= thickness; y += thickness)
                {
                    if (x != 0 || y != 0)
                    {
                        spriteBatch.DrawString(font, text, position + new Vector2(x, y), outlineColor);
                    }
                }
            }
            spriteBatch.DrawString(font, text, position, color);
        }

        public static void DrawOutlinedText(SpriteBatch spriteBatch, SpriteFont font, StringBuilder text, Vector2 position,
            Color color, Color outlineColor, int thickness)
        {
            DrawOutlinedText(spriteBatch, font, text.ToString(), position, color, outlineColor, thickness);
        }
    }
}
