using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace DRARAVAN.Input
{
    /// <summary>
    /// One controller's state this frame and last frame, and what was newly pressed.
    /// </summary>
    public class GameController
    {
        private static readonly Buttons[] AllButtons = new Buttons[] { Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
            Buttons.Start, Buttons.Back, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.LeftStick, Buttons.RightStick,
            Buttons.BigButton, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        private const Buttons DPad = Buttons.DPadUp | Buttons.DPadDown | Buttons.DPadLeft | Buttons.DPadRight;

        public GameController(PlayerIndex playerIndex)
        {
            PlayerIndex = playerIndex;
        }

        public PlayerIndex PlayerIndex { get; private set; }

        public GamePadState CurrentState { get; private set; }

        public GamePadState LastState { get; private set; }

        /// <summary>
        /// The buttons that went down this frame.
        /// </summary>
        public GamePadButtons PressedButtons { get; private set; }

        /// <summary>
        /// The D-pad directions that went down this frame.
        /// </summary>
        public GamePadDPad PressedDPad { get; private set; }

        /// <summary>
        /// True when any button went down this frame.
        /// </summary>
        public bool ButtonPressed { get; private set; }

        internal Buttons PressedFlags { get; private set; }

        /// <summary>
        /// Moves the current state to the last one and takes the new state.
        /// </summary>
        internal void Update(GamePadState state)
        {
            LastState = CurrentState;
            CurrentState = state;

            Buttons pressed = Down(CurrentState) & ~Down(LastState);
            PressedFlags = pressed & ~DPad;
            PressedButtons = new GamePadButtons(PressedFlags);
            ButtonPressed = PressedFlags != 0;
            PressedDPad = new GamePadDPad(State(pressed, Buttons.DPadUp), State(pressed, Buttons.DPadDown),
                State(pressed, Buttons.DPadLeft), State(pressed, Buttons.DPadRight));
        }

        /// <summary>
        /// Every button and D-pad direction held in a state.
        /// </summary>
        internal static Buttons Down(GamePadState state)
        {
            Buttons flags = 0;
            foreach (Buttons button in AllButtons)
            {
                if (state.IsButtonDown(button))
                {
                    flags |= button;
                }
            }
            return flags;
        }

        internal static ButtonState State(Buttons buttons, Buttons button)
        {
            return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
        }
    }
}
