/*
 * Reads the four controllers each frame. The Xbox controller is a device these machines lack, so
 * the keyboard stands in for controller one (added to whatever a real pad on that slot reports):
 *   left stick W/A/S/D, right stick I/J/K/L, D-pad arrow keys, A Space, B B, X X, Y Y,
 *   Start Enter, Back Escape, left/right shoulder Q/E, right trigger F,
 *   left stick click Left Shift, right stick click C.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Input
{
    public class InputManager
    {
        public InputManager()
        {
            Controllers = new GameController[4];
            for (int i = 0; i < Controllers.Length; i++)
            {
                Controllers[i] = new GameController((PlayerIndex)i);
            }
        }

        public GameController[] Controllers { get; private set; }

        /// <summary>
        /// The buttons that went down this frame on any controller.
        /// </summary>
        public GamePadButtons ButtonsPressed { get; private set; }

        public void Update()
        {
            KeyboardState keyboard = ReadKeyboard();
            Buttons pressed = 0;
            for (int i = 0; i < Controllers.Length; i++)
            {
                GamePadState state = GamePad.GetState((PlayerIndex)i);
                if (i == 0)
                {
                    state = AddKeyboard(state, keyboard);
                }
                Controllers[i].Update(state);
                pressed |= Controllers[i].PressedFlags;
            }
            ButtonsPressed = new GamePadButtons(pressed);
        }

        protected virtual KeyboardState ReadKeyboard()
        {
            return Keyboard.GetState();
        }

        private static GamePadState AddKeyboard(GamePadState pad, KeyboardState keys)
        {
            Buttons buttons = 0;
            Add(ref buttons, keys, Keys.Space, Buttons.A);
            Add(ref buttons, keys, Keys.B, Buttons.B);
            Add(ref buttons, keys, Keys.X, Buttons.X);
            Add(ref buttons, keys, Keys.Y, Buttons.Y);
            Add(ref buttons, keys, Keys.Enter, Buttons.Start);
            Add(ref buttons, keys, Keys.Escape, Buttons.Back);
            Add(ref buttons, keys, Keys.Q, Buttons.LeftShoulder);
            Add(ref buttons, keys, Keys.E, Buttons.RightShoulder);
            Add(ref buttons, keys, Keys.LeftShift, Buttons.LeftStick);
            Add(ref buttons, keys, Keys.C, Buttons.RightStick);
            Add(ref buttons, keys, Keys.Up, Buttons.DPadUp);
            Add(ref buttons, keys, Keys.Down, Buttons.DPadDown);
            Add(ref buttons, keys, Keys.Left, Buttons.DPadLeft);
            Add(ref buttons, keys, Keys.Right, Buttons.DPadRight);
            buttons |= GameController.Down(pad);

            Vector2 left = Stick(keys, Keys.W, Keys.S, Keys.A, Keys.D);
            Vector2 right = Stick(keys, Keys.I, Keys.K, Keys.J, Keys.L);
            GamePadThumbSticks sticks = new GamePadThumbSticks(
                left == Vector2.Zero ? pad.ThumbSticks.Left : left,
                right == Vector2.Zero ? pad.ThumbSticks.Right : right);
            GamePadTriggers triggers = new GamePadTriggers(pad.Triggers.Left,
                keys.IsKeyDown(Keys.F) ? 1.0f : pad.Triggers.Right);
            return new GamePadState(sticks, triggers, new GamePadButtons(buttons),
                new GamePadDPad(GameController.State(buttons, Buttons.DPadUp), GameController.State(buttons, Buttons.DPadDown),
                    GameController.State(buttons, Buttons.DPadLeft), GameController.State(buttons, Buttons.DPadRight)));
        }

        private static void Add(ref Buttons buttons, KeyboardState keys, Keys key, Buttons button)
        {
            if (keys.IsKeyDown(key))
            {
                buttons |= button;
            }
        }

        private static Vector2 Stick(KeyboardState keys, Keys up, Keys down, Keys left, Keys right)
        {
            Vector2 value = Vector2.Zero;
            if (keys.IsKeyDown(up)) value.Y += 1;
            if (keys.IsKeyDown(down)) value.Y -= 1;
            if (keys.IsKeyDown(left)) value.X -= 1;
            if (keys.IsKeyDown(right)) value.X += 1;
            return value;
        }
    }
}
