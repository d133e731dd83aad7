using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI.Controls
{
    /// <summary>
    /// Shows the game console's latest lines in a box; each line stays for a few seconds.
    /// </summary>
    public class ConsoleControl
    {
        private static readonly TimeSpan LineTime = TimeSpan.FromSeconds(8);

        private SpriteFont _font;
        private List<KeyValuePair<DateTime, string>> _lines = new List<KeyValuePair<DateTime, string>>();

        public Vector2 Location;
        public Vector2 Size;

        public ConsoleControl(SpriteFont font)
        {
            _font = font;
        }

        /// <summary>
        /// Makes this control the one that shows the console's lines from now on.
        /// </summary>
        public void GrabConsole()
        {
            GameConsole.Display = this;
        }

        internal void AddLine(string line)
        {
            lock (_lines)
            {
                _lines.Add(new KeyValuePair<DateTime, string>(DateTime.UtcNow, line));
            }
        }

        /// <summary>
        /// Draws the lines that still show, newest at the bottom. No background is drawn.
        /// </summary>
        public void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime, bool drawBackground)
        {
            List<string> shown = new List<string>();
            lock (_lines)
            {
                _lines.RemoveAll(l => DateTime.UtcNow - l.Key > LineTime);
                int fit = Math.Max(1, (int)(Size.Y / _font.LineSpacing));
                for (int i = Math.Max(0, _lines.Count - fit); i < _lines.Count; i++)
                {
                    shown.Add(_lines[i].Value);
                }
            }
            if (shown.Count == 0)
            {
                return;
            }

            spriteBatch.Begin();
            float y = Location.Y;
            foreach (string line in shown)
            {
                DrawingTools.DrawOutlinedText(spriteBatch, _font, line, new Vector2(Location.X, y), Color.White, Color.Black, 1);
                y += _font.LineSpacing;
            }
            spriteBatch.End();
        }
    }
}
