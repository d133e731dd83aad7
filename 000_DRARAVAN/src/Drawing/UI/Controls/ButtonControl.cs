/*
 * One menu entry. MenuScreen draws the selected entry in SelectedColor and the others in Color,
 * and passes the picked entry in SelectedControlArgs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI.Controls
{
    /// <summary>
    /// A line of text in a menu.
    /// </summary>
    public class ButtonControl
    {
        public ButtonControl(string text, SpriteFont font)
        {
            Text = text;
            Font = font;
        }

        public string Text;
        public SpriteFont Font;
        public int ID;
        public Color Color = Color.White;
        public Color SelectedColor = Color.Red;
    }
}
