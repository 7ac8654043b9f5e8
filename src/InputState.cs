/*
 * Wraps the four gamepads of an XNA-style game. Each Update moves every pad's latest snapshot into
 * a previous slot and reads a fresh one, and the query methods answer from these stored snapshots
 * rather than from live hardware, so every call within one frame sees the same input.
 * IsPadButtonDown and IsPadButtonUp read only the current snapshot. IsPadButtonHit compares
 * current with previous, so it reports a press only on the frame it begins. Rumble requests are
 * queued by SetRumble, aged by frame time in Update, summed per pad, sent as motor speeds and then
 * dropped once expired, and other code reaches the component through the static instance set by
 * the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace BalloonCars
{
    /// <summary>
    /// As a GameComponent its Update runs once per frame while it is enabled in the game's
    /// component collection, and the stored pad snapshots change only there; every query between
    /// two Updates returns the same answer.
    /// </summary>
    class InputState : GameComponent
    {
        /// <summary>
        /// Global reference assigned in the constructor. If more than one InputState is built, the
        /// most recently constructed one replaces the earlier reference, and it stays null until
        /// the first one is built.
        /// </summary>
        public static InputState instance;

        /// <summary>
        /// Each pad has a current and previous pair. Update copies current into previous before
        /// reading again, so previous always holds the snapshot from the Update before the latest
        /// one; IsPadButtonHit depends on this one-frame lag.
        /// </summary>
        GamePadState currentGamepad1State;
        GamePadState previousGamepad1State;
        GamePadState currentGamepad2State;
        GamePadState previousGamepad2State;
        GamePadState currentGamepad3State;
        GamePadState previousGamepad3State;
        GamePadState currentGamepad4State;
        GamePadState previousGamepad4State;

        /// <summary>
        /// Active and just-expired rumble requests. Several may target the same pad at once, and
        /// their motor values are added together in Update; finished entries are removed at the end
        /// of each Update that processes the list.
        /// </summary>
        List<Rumble> rumbles = new List<Rumble>();

        /// <summary>
        /// Length of the last frame in seconds. It is added to each rumble's timer, so rumble
        /// durations are measured in seconds.
        /// </summary>
        float elapsedTime;
        /// <summary>
        /// Length of the same frame in milliseconds, for example about 16.67 for a 60 Hz frame
        /// where elapsedTime is about 0.0167.
        /// </summary>
        float timeStep;
               
         public PlayerIndex menuUser;
         public bool menuUserSet;

        public InputState(Game game)
            : base(game)
        {
            // Assigned before anything else, so the static reference is usable as soon as the
            // object exists.
            instance = this;

            // Seeding both slots with the same reading means the first Update's previous state is
            // a real reading rather than a default value, so a button already held when the
            // component is built is not later reported as hit.
            currentGamepad1State = previousGamepad1State = GamePad.GetState(PlayerIndex.One);
            currentGamepad2State = previousGamepad2State = GamePad.GetState(PlayerIndex.Two);
            currentGamepad3State = previousGamepad3State = GamePad.GetState(PlayerIndex.Three);
            currentGamepad4State = previousGamepad4State = GamePad.GetState(PlayerIndex.Four);

            // Queues a rumble for pad one with zero strength, so it adds nothing to any motor. It
            // keeps the list non-empty, so the first Update enters the vibration block and sends
            // motor values to every eligible pad.
            rumbles.Add(new Rumble(PlayerIndex.One, 0, 0, 0));
        }

        /// <summary>
        /// Order matters here: snapshots are shifted and refreshed first, then rumbles are aged,
        /// summed and sent, and only after sending are expired ones removed.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // Both values come from the same frame delta, and only elapsedTime feeds the rumble
            // timers below.
            elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            timeStep = (float)gameTime.ElapsedGameTime.TotalMilliseconds;

            // Previous must be copied before the new read. Reversing the two lines would make
            // previous equal current, and IsPadButtonHit would never return true.
            previousGamepad1State = currentGamepad1State;
            currentGamepad1State = GamePad.GetState(PlayerIndex.One);

            previousGamepad2State = currentGamepad2State;
            currentGamepad2State = GamePad.GetState(PlayerIndex.Two);

            previousGamepad3State = currentGamepad3State;
            currentGamepad3State = GamePad.GetState(PlayerIndex.Three);

            previousGamepad4State = currentGamepad4State;
            currentGamepad4State = GamePad.GetState(PlayerIndex.Four);

            // When the queue is empty, no vibration call is made at all, so the motors keep
            // whatever speeds were last sent. Those speeds are zero once the last rumble has
            // expired, because an expiring rumble adds nothing on the frame it is flagged.
            if (rumbles.Count > 0)
            {
                // Per-pad accumulators start at zero every frame, so a pad that is sent values but
                // has no active rumble gets zero and stops vibrating.
                float leftMotor1 = 0;
                float rightMotor1 = 0;

                float leftMotor2 = 0;
                float rightMotor2 = 0;

                float leftMotor3 = 0;
                float rightMotor3 = 0;

                float leftMotor4 = 0;
                float rightMotor4 = 0;

                // Every rumble's timer advances, whichever pad it targets and whether or not its
                // index matches one of the four branches.
                foreach (Rumble rumble in rumbles)
                {
                    rumble.timer += elapsedTime;

                    // Strict comparison. Once the accumulated timer equals or passes duration, the
                    // rumble adds nothing that frame and is flagged instead. With duration 0.75
                    // and the timer reaching 0.25, 0.5 and 0.75 over three frames, only the first
                    // two frames add its motor values.
                    if (rumble.timer < rumble.duration)
                    {
                        // An index outside One to Four matches no branch, so such a rumble is
                        // still timed and expired but its motor values go nowhere.
                        if (rumble.index == PlayerIndex.One)
                        {
                            // Values are added without clamping: two active pad-one rumbles with
                            // left motor 0.6 and 0.5 pass 1.1 to SetVibration.
                            leftMotor1 += rumble.lMotor;
                            rightMotor1 += rumble.rMotor;
                        }
                        else if (rumble.index == PlayerIndex.Two)
                        {
                            leftMotor2 += rumble.lMotor;
                            rightMotor2 += rumble.rMotor;
                        }
                        else if (rumble.index == PlayerIndex.Three)
                        {
                            leftMotor3 += rumble.lMotor;
                            rightMotor3 += rumble.rMotor;
                        }
                        else if (rumble.index == PlayerIndex.Four)
                        {
                            leftMotor4 += rumble.lMotor;
                            rightMotor4 += rumble.rMotor;
                        }
                    }
                    else
                    {
                        // The rumble is flagged here rather than removed, because removing from a
                        // List while foreach enumerates it throws. RemoveRumbles does the removal
                        // after the loop.
                        rumble.isFinished = true;
                    }
                }

                // A pad is driven when its slot holds a local player that is not AI-controlled, or
                // failing that, when the network session reports a player at that index. Pads
                // meeting neither condition get no call this frame, so their motors keep their
                // last speeds.
                if (GameManager.instance.PlayerExists(PlayerIndex.One) && !GameManager.instance.GetPlayer(PlayerIndex.One).isAIControlled)
                {
                    GamePad.SetVibration(PlayerIndex.One, leftMotor1, rightMotor1);
                }
                else if (NetworkManager.instance.PlayerExistsInSession(PlayerIndex.One))
                {
                    GamePad.SetVibration(PlayerIndex.One, leftMotor1, rightMotor1);
                }
                // Pads two to four follow the same rule as pad one, each with its own pair of
                // accumulators.
                if (GameManager.instance.PlayerExists(PlayerIndex.Two) && !GameManager.instance.GetPlayer(PlayerIndex.Two).isAIControlled)
                {
                    GamePad.SetVibration(PlayerIndex.Two, leftMotor2, rightMotor2);
                }
                else if (NetworkManager.instance.PlayerExistsInSession(PlayerIndex.Two))
                {
                    GamePad.SetVibration(PlayerIndex.Two, leftMotor2, rightMotor2);
                }
                if (GameManager.instance.PlayerExists(PlayerIndex.Three) && !GameManager.instance.GetPlayer(PlayerIndex.Three).isAIControlled)
                {
                    GamePad.SetVibration(PlayerIndex.Three, leftMotor3, rightMotor3);
                }
                else if (NetworkManager.instance.PlayerExistsInSession(PlayerIndex.Three))
                {
                    GamePad.SetVibration(PlayerIndex.Three, leftMotor3, rightMotor3);
                }
                if (GameManager.instance.PlayerExists(PlayerIndex.Four) && !GameManager.instance.GetPlayer(PlayerIndex.Four).isAIControlled)
                {
                    GamePad.SetVibration(PlayerIndex.Four, leftMotor4, rightMotor4);
                }
                else if (NetworkManager.instance.PlayerExistsInSession(PlayerIndex.Four))
                {
                    GamePad.SetVibration(PlayerIndex.Four, leftMotor4, rightMotor4);
                }

                // Runs after the vibration calls, so an expiring rumble's zero contribution has
                // already been sent before the rumble leaves the list.
                RemoveRumbles();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Queues a request that starts contributing on the next Update. Duration is in seconds,
        /// because it is compared with a timer fed by elapsedTime. The motor values go unchanged
        /// into the per-pad sums and from there to SetVibration, added to any other active requests
        /// for the same pad.
        /// </summary>
        public void SetRumble(PlayerIndex playerIndex, float duration, float leftMotor, float rightMotor)
        {
            rumbles.Add(new Rumble(playerIndex, duration, leftMotor, rightMotor));
        }     

        /// <summary>
        /// Removes every flagged rumble in place and keeps the remaining entries in their original
        /// order.
        /// </summary>
        private void RemoveRumbles()
        {
            int i = 0;

            // i advances only when nothing is removed, because RemoveAt shifts the next element
            // into slot i. With flags [true, true, false], both leading entries are removed at i =
            // 0, and the loop ends after i reaches 1 with one entry left.
            while (i < rumbles.Count)
            {
                if (rumbles.ElementAt(i).isFinished)
                {
                    rumbles.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
        }

        /// <summary>
        /// Reads the pad live instead of using the stored snapshot. Between Updates it can disagree
        /// with the Down, Up and Hit queries if a pad is plugged in or removed.
        /// </summary>
        public bool IsControllerConnected(PlayerIndex index)
        {
            return GamePad.GetState(index).IsConnected;
        }

        /// <summary>
        /// Answers from the current snapshot only, so it stays true on every frame the input is
        /// held. Digital buttons are compared against Pressed, and the Dig entries turn an analogue
        /// axis into a button by requiring it to pass 0.5 in the named direction. Any PadButtons
        /// value without a case, such as the LeftStick or LeftTrigger values read by the analogue
        /// getters, returns false.
        /// </summary>
        public bool IsPadButtonDown(PlayerIndex index, PadButtons button)
        {
            // Starts from pad one, so an index other than One to Four reads pad one's state.
            GamePadState currentGamepadState = currentGamepad1State;

            if (index == PlayerIndex.One)
            {
                currentGamepadState = currentGamepad1State;
            }
            else if (index == PlayerIndex.Two)
            {
                currentGamepadState = currentGamepad2State;
            }
            else if (index == PlayerIndex.Three)
            {
                currentGamepadState = currentGamepad3State;
            }
            else if (index == PlayerIndex.Four)
            {
                currentGamepadState = currentGamepad4State;
            }

            // Each case either returns true or breaks out to the shared return false below the
            // switch.
            switch (button)
            {
                case PadButtons.A:
                    if (currentGamepadState.Buttons.A == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.B:
                    if (currentGamepadState.Buttons.B == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LB:
                    if (currentGamepadState.Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RB:
                    if (currentGamepadState.Buttons.RightShoulder == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadUp:
                    if (currentGamepadState.DPad.Up == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadDown:
                    if (currentGamepadState.DPad.Down == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadLeft:
                    if (currentGamepadState.DPad.Left == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadRight:
                    if (currentGamepadState.DPad.Right == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.X:
                    if (currentGamepadState.Buttons.X == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.Y:
                    if (currentGamepadState.Buttons.Y == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.Start:
                    if (currentGamepadState.Buttons.Start == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.Select:
                    // Select is read from the pad's Back button.
                    if (currentGamepadState.Buttons.Back == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickClick:
                    if (currentGamepadState.Buttons.LeftStick == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickClick:
                    if (currentGamepadState.Buttons.RightStick == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.BigButton:
                    if (currentGamepadState.Buttons.BigButton == ButtonState.Pressed)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigUp:
                    // Strictly greater: a stick pushed exactly 0.5 up is not down, while 0.51 is.
                    // Positive Y is up on XNA thumbsticks, so the Down directions test negative
                    // values.
                    if (currentGamepadState.ThumbSticks.Left.Y > 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigDown:
                    if (currentGamepadState.ThumbSticks.Left.Y < -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigLeft:
                    if (currentGamepadState.ThumbSticks.Left.X < -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigRight:
                    if (currentGamepadState.ThumbSticks.Left.X > 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigUp:
                    if (currentGamepadState.ThumbSticks.Right.Y > 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigDown:
                    if (currentGamepadState.ThumbSticks.Right.Y < -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigLeft:
                    if (currentGamepadState.ThumbSticks.Right.X < -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigRight:
                    if (currentGamepadState.ThumbSticks.Right.X > 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftTriggerDig:
                    // Triggers read from 0 to 1, so this counts as down past the halfway point,
                    // for example at 0.6 but not at 0.5.
                    if (currentGamepadState.Triggers.Left > 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightTriggerDig:
                    if (currentGamepadState.Triggers.Right > 0.5f)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// For the digital buttons, which are either Pressed or Released, this is the opposite of
        /// IsPadButtonDown. For the Dig entries both methods use strict tests, so an axis sitting
        /// exactly on the threshold counts as neither: Left.Y of 0.5 fails Down's test of above 0.5
        /// and Up's test of below 0.5. Unlisted PadButtons values also return false here, so Up is
        /// not simply the negation of Down.
        /// </summary>
        public bool IsPadButtonUp(PlayerIndex index, PadButtons button)
        {
            // Same fallback to pad one for an index that matches no branch.
            GamePadState currentGamepadState = currentGamepad1State;

            if (index == PlayerIndex.One)
            {
                currentGamepadState = currentGamepad1State;
            }
            else if (index == PlayerIndex.Two)
            {
                currentGamepadState = currentGamepad2State;
            }
            else if (index == PlayerIndex.Three)
            {
                currentGamepadState = currentGamepad3State;
            }
            else if (index == PlayerIndex.Four)
            {
                currentGamepadState = currentGamepad4State;
            }

            switch (button)
            {
                case PadButtons.A:
                    if (currentGamepadState.Buttons.A == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.B:
                    if (currentGamepadState.Buttons.B == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LB:
                    if (currentGamepadState.Buttons.LeftShoulder == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RB:
                    if (currentGamepadState.Buttons.RightShoulder == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadUp:
                    if (currentGamepadState.DPad.Up == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadDown:
                    if (currentGamepadState.DPad.Down == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadLeft:
                    if (currentGamepadState.DPad.Left == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.DPadRight:
                    if (currentGamepadState.DPad.Right == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.X:
                    if (currentGamepadState.Buttons.X == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.Y:
                    if (currentGamepadState.Buttons.Y == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.Start:
                    if (currentGamepadState.Buttons.Start == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.Select:
                    // Select is read from the Back button, as in IsPadButtonDown.
                    if (currentGamepadState.Buttons.Back == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickClick:
                    if (currentGamepadState.Buttons.LeftStick == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickClick:
                    if (currentGamepadState.Buttons.RightStick == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.BigButton:
                    if (currentGamepadState.Buttons.BigButton == ButtonState.Released)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigUp:
                    // For an upward direction, released means below 0.5, so a stick pushed fully
                    // down (Y = -1) also counts as up for LeftStickDigUp.
                    if (currentGamepadState.ThumbSticks.Left.Y < 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigDown:
                    // Mirrored test for downward and leftward directions: any value above -0.5,
                    // including a full push the other way, counts as released.
                    if (currentGamepadState.ThumbSticks.Left.Y > -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigLeft:
                    if (currentGamepadState.ThumbSticks.Left.X > -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftStickDigRight:
                    if (currentGamepadState.ThumbSticks.Left.X < 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigUp:
                    if (currentGamepadState.ThumbSticks.Right.Y < 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigDown:
                    if (currentGamepadState.ThumbSticks.Right.Y > -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigLeft:
                    if (currentGamepadState.ThumbSticks.Right.X > -0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightStickDigRight:
                    if (currentGamepadState.ThumbSticks.Right.X < 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.LeftTriggerDig:
                    // A trigger at rest reads 0 and counts as up, and so does any pull short of
                    // halfway, such as 0.4.
                    if (currentGamepadState.Triggers.Left < 0.5f)
                    {
                        return true;
                    }
                    break;
                case PadButtons.RightTriggerDig:
                    if (currentGamepadState.Triggers.Right < 0.5f)
                    {
                        return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Reports the start of a press: true only when the current snapshot shows the input down
        /// and the previous one did not. The pair moves only in Update, so the answer stays the
        /// same for every call until the next Update and then turns false while the input is held.
        /// The input must be released and pressed again to register another hit.
        /// </summary>
        public bool IsPadButtonHit(PlayerIndex index, PadButtons button)
        {
            // Both snapshots must come from the same pad, and the pair falls back to pad one for
            // an index that matches no branch.
            GamePadState currentGamepadState = currentGamepad1State;
            GamePadState previousGamepadState = previousGamepad1State;

            if (index == PlayerIndex.One)
            {
                currentGamepadState = currentGamepad1State;
                previousGamepadState = previousGamepad1State;
            }
            else if (index == PlayerIndex.Two)
            {
                currentGamepadState = currentGamepad2State;
                previousGamepadState = previousGamepad2State;
            }
            else if (index == PlayerIndex.Three)
            {
                currentGamepadState = currentGamepad3State;
                previousGamepadState = previousGamepad3State;
            }
            else if (index == PlayerIndex.Four)
            {
                currentGamepadState = currentGamepad4State;
                previousGamepadState = previousGamepad4State;
            }

            switch (button)
            {
                case PadButtons.A:
                    if (currentGamepadState.Buttons.A == ButtonState.Pressed)
                    {
                        // The nested check requires Released one Update earlier. A button held
                        // across two Updates reads Pressed in both snapshots and is not a hit.
                        if (previousGamepadState.Buttons.A == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.B:
                    if (currentGamepadState.Buttons.B == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.B == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.LB:
                    if (currentGamepadState.Buttons.LeftShoulder == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.LeftShoulder == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.RB:
                    if (currentGamepadState.Buttons.RightShoulder == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.RightShoulder == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.DPadUp:
                    if (currentGamepadState.DPad.Up == ButtonState.Pressed)
                    {
                        if (previousGamepadState.DPad.Up == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.DPadDown:
                    if (currentGamepadState.DPad.Down == ButtonState.Pressed)
                    {
                        if (previousGamepadState.DPad.Down == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.DPadLeft:
                    if (currentGamepadState.DPad.Left == ButtonState.Pressed)
                    {
                        if (previousGamepadState.DPad.Left == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.DPadRight:
                    if (currentGamepadState.DPad.Right == ButtonState.Pressed)
                    {
                        if (previousGamepadState.DPad.Right == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.X:
                    if (currentGamepadState.Buttons.X == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.X == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.Y:
                    if (currentGamepadState.Buttons.Y == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.Y == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.Start:
                    if (currentGamepadState.Buttons.Start == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.Start == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.Select:
                    // Select is read from the Back button here too, so a hit on Select is a fresh
                    // press of Back.
                    if (currentGamepadState.Buttons.Back == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.Back == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.LeftStickClick:
                    if (currentGamepadState.Buttons.LeftStick == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.LeftStick == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.RightStickClick:
                    if (currentGamepadState.Buttons.RightStick == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.RightStick == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.BigButton:
                    if (currentGamepadState.Buttons.BigButton == ButtonState.Pressed)
                    {
                        if (previousGamepadState.Buttons.BigButton == ButtonState.Released)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.LeftStickDigUp:
                    if (currentGamepadState.ThumbSticks.Left.Y > 0.5f)
                    {
                        // The previous test uses less-than-or-equal, so it is the exact complement
                        // of the current test. An axis moving from 0.5 to 0.51 is a hit, while
                        // 0.51 to 0.6 is not, because both values lie past the threshold.
                        if (previousGamepadState.ThumbSticks.Left.Y <= 0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.LeftStickDigDown:
                    if (currentGamepadState.ThumbSticks.Left.Y < -0.5f)
                    {
                        // Mirrored for negative directions: previous at -0.5 or above and current
                        // below -0.5, for example -0.4 then -0.7.
                        if (previousGamepadState.ThumbSticks.Left.Y >= -0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.LeftStickDigLeft:
                    if (currentGamepadState.ThumbSticks.Left.X < -0.5f)
                    {
                        if (previousGamepadState.ThumbSticks.Left.X >= -0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.LeftStickDigRight:
                    if (currentGamepadState.ThumbSticks.Left.X > 0.5f)
                    {
                        if (previousGamepadState.ThumbSticks.Left.X <= 0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.RightStickDigUp:
                    if (currentGamepadState.ThumbSticks.Right.Y > 0.5f)
                    {
                        if (previousGamepadState.ThumbSticks.Right.Y <= 0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.RightStickDigDown:
                    if (currentGamepadState.ThumbSticks.Right.Y < -0.5f)
                    {
                        if (previousGamepadState.ThumbSticks.Right.Y >= -0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.RightStickDigLeft:
                    if (currentGamepadState.ThumbSticks.Right.X < -0.5f)
                    {
                        if (previousGamepadState.ThumbSticks.Right.X >= -0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.RightStickDigRight:
                    if (currentGamepadState.ThumbSticks.Right.X > 0.5f)
                    {
                        if (previousGamepadState.ThumbSticks.Right.X <= 0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.LeftTriggerDig:
                    if (currentGamepadState.Triggers.Left > 0.5f)
                    {
                        // Trigger edge: a reading of 0.3 followed by 0.8 is a hit, while 0.8
                        // followed by 0.9 is not.
                        if (previousGamepadState.Triggers.Left <= 0.5f)
                        {
                            return true;
                        }
                    }
                    break;
                case PadButtons.RightTriggerDig:
                    if (currentGamepadState.Triggers.Right > 0.5f)
                    {
                        if (previousGamepadState.Triggers.Right <= 0.5f)
                        {
                            return true;
                        }
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// Returns the stick position from the current snapshot, with each axis from -1 to 1 and
        /// positive Y up. Only LeftStick and RightStick are read. Any other PadButtons value
        /// returns Vector2.Zero, which looks the same to a caller as a centred stick.
        /// </summary>
        public Vector2 GetAnalogueStick(PlayerIndex index, PadButtons button)
        {
            // Same fallback to pad one for an unmatched index as the button queries.
            GamePadState currentGamepadState = currentGamepad1State;

            if (index == PlayerIndex.One)
            {
                currentGamepadState = currentGamepad1State;
            }
            else if (index == PlayerIndex.Two)
            {
                currentGamepadState = currentGamepad2State;
            }
            else if (index == PlayerIndex.Three)
            {
                currentGamepadState = currentGamepad3State;
            }
            else if (index == PlayerIndex.Four)
            {
                currentGamepadState = currentGamepad4State;
            }

            // Stays zero when the requested value has no case below.
            Vector2 analogueStick = Vector2.Zero;

            switch (button)
            {
                case PadButtons.LeftStick:
                    analogueStick = currentGamepadState.ThumbSticks.Left;
                    break;
                case PadButtons.RightStick:
                    analogueStick = currentGamepadState.ThumbSticks.Right;
                    break;
            }

            return analogueStick;
        }

        /// <summary>
        /// Returns trigger pressure from the current snapshot, from 0 when released to 1 when fully
        /// pulled. Only LeftTrigger and RightTrigger are read. Any other value, including the Dig
        /// variants used by the button queries, returns 0.
        /// </summary>
        public float GetAnalogueTriggers(PlayerIndex index, PadButtons button)
        {
            // Same fallback to pad one for an unmatched index.
            GamePadState currentGamepadState = currentGamepad1State;

            if (index == PlayerIndex.One)
            {
                currentGamepadState = currentGamepad1State;
            }
            else if (index == PlayerIndex.Two)
            {
                currentGamepadState = currentGamepad2State;
            }
            else if (index == PlayerIndex.Three)
            {
                currentGamepadState = currentGamepad3State;
            }
            else if (index == PlayerIndex.Four)
            {
                currentGamepadState = currentGamepad4State;
            }

            // Zero is returned for values with no case, the same reading as an untouched trigger.
            float analogueButtonValue = 0;

            switch (button)
            {
                case PadButtons.LeftTrigger:
                    analogueButtonValue = currentGamepadState.Triggers.Left;
                    break;
                case PadButtons.RightTrigger:
                    analogueButtonValue = currentGamepadState.Triggers.Right;
                    break;
            }

            return analogueButtonValue;
        }

    }
}
