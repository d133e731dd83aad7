/*
 * Payloads of the UI events. Screen raises Updating, BeforeDraw and ProcessingPlayerInput with the
 * first three, and MenuScreen raises MenuItemSelected with SelectedControlArgs. Every value is set
 * by the constructor and has a private setter, so handlers can read it but not replace it.
 */
using System;
using DRARAVAN.Drawing.UI.Controls;
using DRARAVAN.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace DRARAVAN.Drawing.UI
{
    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(GameTime gameTime)
        {
            GameTime = gameTime;
        }

        public GameTime GameTime { get; private set; }
    }

    public class DrawEventArgs : EventArgs
    {
        public DrawEventArgs(GraphicsDevice device)
        {
            Device = device;
        }

        public GraphicsDevice Device { get; private set; }
    }

    public class ControllerInputEventArgs : EventArgs
    {
        public ControllerInputEventArgs(GameController controller, GameTime gameTime)
        {
            Controller = controller;
            GameTime = gameTime;
        }

        public GameController Controller { get; private set; }

        public GameTime GameTime { get; private set; }
    }

    public class SelectedControlArgs : EventArgs
    {
        public SelectedControlArgs(ButtonControl control)
        {
            Control = control;
        }

        public ButtonControl Control { get; private set; }
    }
}
