/*
 * Keeps screens in a list with the top at the end. Input goes top-down to the first screen that
 * accepts it. Update and Draw run bottom-up over the top screen and each screen uncovered by
 * transparent screens above it. While a screen is on the stack, its Owner points back at the
 * stack.
 */
using System.Collections.Generic;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    /// <summary>
    /// The stack behind ScreenManager and ScreenGroup.
    /// </summary>
    internal class ScreenStack
    {
        private List<Screen> _screens = new List<Screen>();

        public Screen Top
        {
            get { return _screens.Count == 0 ? null : _screens[_screens.Count - 1]; }
        }

        public void Push(Screen screen)
        {
            _screens.Add(screen);
            screen.Owner = this;
        }

        public void Pop()
        {
            if (_screens.Count > 0)
            {
                Remove(_screens[_screens.Count - 1]);
            }
        }

        public void Remove(Screen screen)
        {
            // Removes the topmost copy of a screen pushed twice. Owner is cleared only once no
            // copy remains, and DeActivated is raised for each removal.
            int index = _screens.LastIndexOf(screen);
            if (index >= 0)
            {
                _screens.RemoveAt(index);
                if (!_screens.Contains(screen))
                {
                    screen.Owner = null;
                }
                screen.OnRemoved();
            }
        }

        public void Clear()
        {
            while (_screens.Count > 0)
            {
                // Pops from the top, so screens are removed and notified top first.
                Pop();
            }
        }

        /// <summary>
        /// The top screen and, under each transparent one, the screen beneath it; bottom first.
        /// </summary>
        public List<Screen> Visible()
        {
            int bottom = _screens.Count - 1;
            // Index 0 is never tested, so the bottom screen shows even if transparent. For
            // example, A, opaque B, transparent C gives B, C; an empty stack gives an empty range.
            while (bottom > 0 && _screens[bottom].IsTransparent)
            {
                bottom--;
            }
            return _screens.GetRange(System.Math.Max(bottom, 0), _screens.Count - System.Math.Max(bottom, 0));
        }

        /// <summary>
        /// Gives the input to the top screen that accepts it.
        /// </summary>
        public bool HandleInput(InputManager inputManager, GameTime gameTime)
        {
            for (int i = _screens.Count - 1; i >= 0; i--)
            {
                if (_screens[i].HandleInput(inputManager, gameTime))
                {
                    return true;
                }
            }
            return false;
        }

        public void Update(TASGame game, GameTime gameTime)
        {
            // Visible returns a new list, so a screen may remove itself while updating. The Owner
            // check skips screens removed earlier in the same pass.
            foreach (Screen screen in Visible())
            {
                if (screen.Owner == this)
                {
                    screen.Update(game, gameTime);
                }
            }
        }

        public void Draw(GraphicsDevice device, SpriteBatch spriteBatch, GameTime gameTime)
        {
            foreach (Screen screen in Visible())
            {
                screen.Draw(device, spriteBatch, gameTime);
            }
        }
    }
}
