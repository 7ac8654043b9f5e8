namespace BalloonCars
{
    /// <summary>
    /// Logical pad inputs. Most map one-to-one to XNA Buttons. The stick and trigger entries below
    /// extend them.
    /// </summary>
    public enum PadButtons
    {
        A,                 // [Microsoft.Xna.Framework.Input.Buttons.A] Button A.
        B,                 // [Microsoft.Xna.Framework.Input.Buttons.B] Button B.
        X,                 // [Microsoft.Xna.Framework.Input.Buttons.X] Button X.
        Y,                 // [Microsoft.Xna.Framework.Input.Buttons.Y] Button Y.
        /// <summary>
        /// The Start button.
        /// </summary>
        Start,             
        Select,            // [Microsoft.Xna.Framework.Input.Buttons.Back] Button Back.
        DPadUp,            // [Microsoft.Xna.Framework.Input.Buttons.DPadUp] DPad up on a gamepad.
        DPadDown,          // [Microsoft.Xna.Framework.Input.Buttons.DPadDown] DPad down on a gamepad.
        DPadLeft,          // [Microsoft.Xna.Framework.Input.Buttons.DPadLeft] DPad left on a gamepad.
        DPadRight,         // [Microsoft.Xna.Framework.Input.Buttons.DPadRight] DPad right on a gamepad.
        LeftStickClick,    // [Microsoft.Xna.Framework.Input.Buttons.LeftStick] Left stick, which can be pressed.
        RightStickClick,   // [Microsoft.Xna.Framework.Input.Buttons.RightStick] Right stick, which can be pressed.
        LB,                // [Microsoft.Xna.Framework.Input.Buttons.LeftShoulder] Left shoulder button (offset slightly toward the center of the gamepad compared to the left trigger) on a gamepad.
        RB,                // [Microsoft.Xna.Framework.Input.Buttons.RightShoulder] Right shoulder button (offset slightly toward the center of the gamepad compared to the right trigger) on the gamepad.
        LeftTrigger,       // [Microsoft.Xna.Framework.Input.Buttons.LeftTrigger] Left trigger, when pulled down far enough, registers as a button press.
        RightTrigger,      // [Microsoft.Xna.Framework.Input.Buttons.RightTrigger] Right trigger, when pulled down far enough, registers as a button press.
        BigButton,         // [Microsoft.Xna.Framework.Input.Buttons.BigButton] Extra large button in the center of the controller that is reserved for the Xbox Guide button.		
        /// <summary>
        /// The whole left stick as an analog input, not a single direction.
        /// </summary>
        LeftStick,         // A left stick
        RightStick,        // A right stick
        /// <summary>
        /// The stick pushed past a threshold in one direction, read as a button press.
        /// </summary>
        LeftStickDigUp,    // Left stick digital up      
        LeftStickDigDown,  // Left stick digital down
        LeftStickDigLeft,  // Left stick digital left
        LeftStickDigRight, // Left stick digital right
        RightStickDigUp,  // Right stick digital up      
        RightStickDigDown, // Right stick digital down
        RightStickDigLeft, // Right stick digital left
        RightStickDigRight,// Right stick digital right
        /// <summary>
        /// A trigger pulled far enough to count as a button press.
        /// </summary>
        LeftTriggerDig,    // Left trigger digital
        RightTriggerDig,   // Right trigger digital
    }

}
