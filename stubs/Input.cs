// Stand-in for XNA 3.1's game pad input (Microsoft.Xna.Framework.Input): each pad returns the state a test or caller set for it.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState
    {
        Released,
        Pressed
    }

    /// <summary>The pad's buttons as flags, to build a GamePadButtons from.</summary>
    [Flags]
    public enum Buttons
    {
        None = 0,
        A = 1 << 0,
        B = 1 << 1,
        X = 1 << 2,
        Y = 1 << 3,
        Back = 1 << 4,
        Start = 1 << 5,
        BigButton = 1 << 6,
        LeftShoulder = 1 << 7,
        RightShoulder = 1 << 8,
        LeftStick = 1 << 9,
        RightStick = 1 << 10,
        DPadUp = 1 << 11,
        DPadDown = 1 << 12,
        DPadLeft = 1 << 13,
        DPadRight = 1 << 14
    }

    public struct GamePadButtons
    {
        readonly Buttons buttons;

        public GamePadButtons(Buttons buttons) { this.buttons = buttons; }

        internal ButtonState Get(Buttons button) { return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released; }

        public ButtonState A { get { return Get(Buttons.A); } }
        public ButtonState B { get { return Get(Buttons.B); } }
        public ButtonState X { get { return Get(Buttons.X); } }
        public ButtonState Y { get { return Get(Buttons.Y); } }
        public ButtonState Back { get { return Get(Buttons.Back); } }
        public ButtonState Start { get { return Get(Buttons.Start); } }
        public ButtonState BigButton { get { return Get(Buttons.BigButton); } }
        public ButtonState LeftShoulder { get { return Get(Buttons.LeftShoulder); } }
        public ButtonState RightShoulder { get { return Get(Buttons.RightShoulder); } }
        public ButtonState LeftStick { get { return Get(Buttons.LeftStick); } }
        public ButtonState RightStick { get { return Get(Buttons.RightStick); } }
    }

    public struct GamePadDPad
    {
        public GamePadDPad(ButtonState up, ButtonState down, ButtonState left, ButtonState right) : this()
        {
            Up = up;
            Down = down;
            Left = left;
            Right = right;
        }

        public ButtonState Up { get; private set; }
        public ButtonState Down { get; private set; }
        public ButtonState Left { get; private set; }
        public ButtonState Right { get; private set; }
    }

    public struct GamePadThumbSticks
    {
        /// <summary>
        /// The values are stored as given, where XNA clamps each stick axis to the range -1 to 1.
        /// </summary>
        public GamePadThumbSticks(Vector2 left, Vector2 right) : this()
        {
            Left = left;
            Right = right;
        }

        public Vector2 Left { get; private set; }
        public Vector2 Right { get; private set; }
    }

    public struct GamePadTriggers
    {
        /// <summary>
        /// The values are stored as given, where XNA clamps each trigger to the range 0 to 1.
        /// </summary>
        public GamePadTriggers(float left, float right) : this()
        {
            Left = left;
            Right = right;
        }

        public float Left { get; private set; }
        public float Right { get; private set; }
    }

    public struct GamePadState
    {
        /// <summary>A connected pad's state. The d-pad is read from the DPad flags of buttons.</summary>
        public GamePadState(GamePadThumbSticks thumbSticks, GamePadTriggers triggers, Buttons buttons) : this()
        {
            ThumbSticks = thumbSticks;
            Triggers = triggers;
            Buttons = new GamePadButtons(buttons);
            DPad = new GamePadDPad(Buttons.Get(Input.Buttons.DPadUp), Buttons.Get(Input.Buttons.DPadDown),
                Buttons.Get(Input.Buttons.DPadLeft), Buttons.Get(Input.Buttons.DPadRight));
            IsConnected = true;
        }

        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public bool IsConnected { get; private set; }
    }

    public static class GamePad
    {
        /// <summary>
        /// These are static, so a state set by one test stays for every later caller until it is
        /// set again.
        /// </summary>
        static readonly Dictionary<PlayerIndex, GamePadState> states = new Dictionary<PlayerIndex, GamePadState>();
        static readonly Dictionary<PlayerIndex, Vector2> vibrations = new Dictionary<PlayerIndex, Vector2>();

        /// <summary>The state set for the pad; a pad nobody set is disconnected.</summary>
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            GamePadState state;
            states.TryGetValue(playerIndex, out state);
            return state;
        }

        /// <summary>Sets what the pad reports from now on, as a player holding it would.</summary>
        public static void SetState(PlayerIndex playerIndex, GamePadState state) { states[playerIndex] = state; }

        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            // The speeds are stored even for a disconnected pad, so GetVibration reports them
            // anyway.
            vibrations[playerIndex] = new Vector2(leftMotor, rightMotor);
            return GetState(playerIndex).IsConnected;
        }

        /// <summary>The motor speeds last sent to the pad, left in X and right in Y.</summary>
        public static Vector2 GetVibration(PlayerIndex playerIndex)
        {
            Vector2 vibration;
            vibrations.TryGetValue(playerIndex, out vibration);
            return vibration;
        }
    }
}
