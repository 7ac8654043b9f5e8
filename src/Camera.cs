/*
 * Drives a single scene camera through a per-frame state machine: a round intro that cuts between
 * fixed points around the arena, a zoom out to an overhead view, the in-game view and a zoom in
 * toward the target. Update or UpdateOnline is called each frame. Each picks a handler from
 * currentCameraState, and the handler moves position and target. CreateViewMatrix then rebuilds
 * viewMatrix from them. The intro handlers also tell GameManager or NetworkManager which player to
 * show and start the countdown, and the zoom-out handlers start the round timer; the static
 * instance exposes the last Camera constructed.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace BalloonCars
{
    class Camera
    {
        // declare camera object
        public static Camera instance;

        // camera matrix & properties
        public Matrix viewMatrix;
        /// <summary>
        /// Built once in the constructor and not changed by the code here; only viewMatrix is
        /// rebuilt per frame.
        /// </summary>
        public Matrix projMatrix;
        /// <summary>
        /// Stays the eye point for the whole intro. The intro handlers move it to (0, 30, 0) when
        /// they hand over to ZoomOut, which then climbs to (0, 195, -280).
        /// </summary>
        public Vector3 position = new Vector3(0, 35, 0);

        // camera current state
        public CameraState currentCameraState;

        // target to look at
        public Vector3 target;

        // timer for camera movement
        float timer = 0.0f;

        // constructor
        public Camera()
        {
            // set camera instance
            instance = this;

            // set camera matrix
            viewMatrix = Matrix.CreateLookAt(position, target, new Vector3(0f, 1f, 0f));

            // set projection matrix
            float aspectRatio = 1280f / 720f;
            // Fixed 16:9 aspect from 1280x720, a 45 degree vertical field of view and a depth
            // range of 1 to 1000 units, so geometry farther than 1000 units from the eye is
            // clipped.
            projMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f),
            aspectRatio, 1.0f, 1000.0f);

            // NetworkManager.instance must already exist when a Camera is built, because it is
            // dereferenced here even for offline play; a null session means offline.
            if (NetworkManager.instance.networkSession != null)
            {
                // The starting target matches the first shot of the matching intro: (75, 0, 0) for
                // the two-gamer online intro, (50, 0, 50) for every other case. The view matrix
                // above was built before this, so it uses a zero target until the first
                // CreateViewMatrix call.
                if (NetworkManager.instance.networkSession.AllGamers.Count == 2)
                {
                    // set target
                    target = new Vector3(75 , 0, 0);
                }

                else
                {
                    // set target
                    target = new Vector3(50 , 0, 50);
                }
            }

            else
            {
                // set target
                target = new Vector3(50, 0, 50);
            }
        }

        // update the camera matrix and position
        public void Update(GameTime gameTime)
        {
            // Handlers receive seconds; only the timers use this value, since the zoom steps move
            // a fixed amount per call.
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // A state not listed leaves position and target as they are, but the view matrix is
            // still rebuilt below.
            switch (currentCameraState)
            {
                case (CameraState.RoundIntro):
                    {
                        UpdateRoundIntro(timeDelta);
                        break;
                    }
                case (CameraState.ZoomOut):
                    {
                        UpdateZoomOut(timeDelta);
                        break;
                    }
                case (CameraState.Game):
                    {
                        UpdateGame(timeDelta);
                        break;
                    }
                case (CameraState.ZoomIn):
                    {
                        UpdateZoomIn(timeDelta);
                        break;
                    }
            }



            // update the camera matrix
            CreateViewMatrix();
        }


        // update the network camera matrix and position
        public void UpdateOnline(GameTime gameTime)
        {
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Mirrors Update with the network handlers, except ZoomIn, which has no online variant
            // and shares UpdateZoomIn.
            switch (currentCameraState)
            {
                case (CameraState.RoundIntro):
                    {
                        UpdateRoundIntroOnline(timeDelta);
                        break;
                    }
                case (CameraState.ZoomOut):
                    {
                        UpdateZoomOutOnline(timeDelta);
                        break;
                    }
                case (CameraState.Game):
                    {
                        UpdateGameOnline(timeDelta);
                        break;
                    }
                case (CameraState.ZoomIn):
                    {
                        UpdateZoomIn(timeDelta);
                        break;
                    }
            }



            // update the camera matrix
            CreateViewMatrix();
        }



        /// <summary>
        /// Shows each of the four players for two seconds in turn, then resets for ZoomOut. For
        /// example, at timer 3.1 the target is (-50, 0, 50) and player two is drawn. At exactly 2,
        /// 4 or 6 seconds none of the branches matches, so the previous target is kept for that
        /// frame.
        /// </summary>
        public void UpdateRoundIntro(float elapsedTime)
        {
            // add time
            timer += elapsedTime;

            // Set on every frame of the intro and cleared only on the transition below.
            GameManager.instance.playerIntro = true;

            // change target
            if (timer < 2)
            {
                target = new Vector3(50, 0, 50);
                GameManager.instance.PlayerToDraw(PlayerIndex.One);
            }

            else if (timer > 2 && timer < 4)
            {
                target = new Vector3(-50, 0, 50);
                GameManager.instance.PlayerToDraw(PlayerIndex.Two);
            }

            else if (timer > 4 && timer < 6)
            {
                target = new Vector3(50, 0, -50);
                GameManager.instance.PlayerToDraw(PlayerIndex.Three);
            }

            else if (timer > 6 && timer < 8)
            {
                target = new Vector3(-50, 0, -50);
                GameManager.instance.PlayerToDraw(PlayerIndex.Four);
            }

            // move to next state when end timer is reached
            if (timer >= 8 || InputState.instance.IsPadButtonHit(InputState.instance.menuUser, PadButtons.A))
            {
                // reset properties
                timer = 0;

                // Pressing A on the menu user's pad skips the rest of the intro. Target and
                // position are reset to the start of the zoom-out path so UpdateZoomOut always
                // begins from the same point.
                target = Vector3.Zero;
                position = new Vector3(0, 30, 0);

                // set stage
                currentCameraState = CameraState.ZoomOut;

                // start countdown 
                GameManager.instance.StartCountdown();

                GameManager.instance.playerIntro = false;
            }
        }

        /// <summary>
        /// Moves the eye 1.2 up and 1.5 back on Z per call, not scaled by elapsed time, so its
        /// duration is counted in frames. Starting from (0, 30, 0), Y reaches 195 after 138 calls
        /// and Z reaches -280 after 187, so the state changes on the 187th call.
        /// </summary>
        public void UpdateZoomOut(float elapsedTime)
        {
            // add time
            timer += elapsedTime;

            // move camera position
            position.Y += 1.2f;
            position.Z -= 1.5f;

            // clamp y and z positions
            if (position.Y > 195)
            {
                position.Y = 195;
            }

            if (position.Z < -280)
            {
                // Clamping assigns the exact limits, which is what lets the exact float equality
                // check below succeed.
                position.Z = -280;
            }

            // check if camera has stopped moving
            if (position.Y == 195 && position.Z == -280)
            {
                // reset timer
                timer = 0;

                // start round timer
                GameManager.instance.StartRoundTimer();

                // go into game
                currentCameraState = CameraState.Game;
            }
        }

        /// <summary>
        /// Places the eye 35 units up and 80 units behind the target on Z, following the target as
        /// it changes. For example, a target of (50, 0, 50) gives a position of (50, 35, -30).
        /// Nothing here leaves the ZoomIn state.
        /// </summary>
        public void UpdateZoomIn(float elapsedTime)
        {
            // add time
            timer += elapsedTime;

            // move camera position
            position.X = target.X;
            position.Y = 35;
            position.Z = target.Z - 80;
        }

        public void UpdateGame(float elapsedTime)
        {
            // Holds the eye at the end point of the zoom out; target is left as is, which is
            // Vector3.Zero after the intro.
            position = new Vector3(0, 195, -280);
        }




        /// <summary>
        /// Same intro as UpdateRoundIntro, but keyed on the session's gamer count, with players
        /// passed as 0-based indexes and no button skip. Two gamers take 4 seconds, three take 6
        /// and four take 8. With any other count no branch runs, so the timer keeps growing and the
        /// state stays RoundIntro. networkSession must be non-null here.
        /// </summary>
        public void UpdateRoundIntroOnline(float elapsedTime)
        {
            // add time
            timer += elapsedTime;

            NetworkManager.instance.playerIntro = true;

            if (NetworkManager.instance.networkSession.AllGamers.Count == 2)
            {
                if (timer < 2)
                {
                    // With two gamers the two shots sit opposite each other on the X axis.
                    target = new Vector3(75, 0, 0);
                    NetworkManager.instance.PlayerToDraw(0);
                }

                else if (timer > 2 && timer < 4)
                {
                    target = new Vector3(-75, 0, 0);
                    NetworkManager.instance.PlayerToDraw(1);
                }

                // move to next state when end timer is reached
                if (timer >= 4)
                {
                    // reset properties
                    timer = 0;

                    target = Vector3.Zero;
                    position = new Vector3(0, 30, 0);

                    // set stage
                    currentCameraState = CameraState.ZoomOut;

                    // start countdown 
                    NetworkManager.instance.StartCountdown();

                    NetworkManager.instance.playerIntro = false;
                }
            }

            else if (NetworkManager.instance.networkSession.AllGamers.Count == 3)
            {
                // change target
                if (timer < 2)
                {
                    target = new Vector3(50, 0, 50);
                    NetworkManager.instance.PlayerToDraw(0);
                }

                else if (timer > 2 && timer < 4)
                {
                    target = new Vector3(-50, 0, 50);
                    NetworkManager.instance.PlayerToDraw(1);
                }

                else if (timer > 4 && timer < 6)
                {
                    // The third gamer's shot sits on the negative Z axis rather than at a corner.
                    target = new Vector3(0, 0, -75);
                    NetworkManager.instance.PlayerToDraw(2);
                }

                // move to next state when end timer is reached
                if (timer >= 6)
                {
                    // reset properties
                    timer = 0;

                    target = Vector3.Zero;
                    position = new Vector3(0, 30, 0);

                    // set stage
                    currentCameraState = CameraState.ZoomOut;

                    // start countdown 
                    NetworkManager.instance.StartCountdown();

                    NetworkManager.instance.playerIntro = false;
                }
            }

            else if (NetworkManager.instance.networkSession.AllGamers.Count == 4)
            {
                // change target
                if (timer < 2)
                {
                    target = new Vector3(50, 0, 50);
                    NetworkManager.instance.PlayerToDraw(0);
                }

                else if (timer > 2 && timer < 4)
                {
                    target = new Vector3(-50, 0, 50);
                    NetworkManager.instance.PlayerToDraw(1);
                }

                else if (timer > 4 && timer < 6)
                {
                    target = new Vector3(50, 0, -50);
                    NetworkManager.instance.PlayerToDraw(2);
                }

                else if (timer > 6 && timer < 8)
                {
                    target = new Vector3(-50, 0, -50);
                    NetworkManager.instance.PlayerToDraw(3);
                }

                // move to next state when end timer is reached
                if (timer >= 8)
                {
                    // reset properties
                    timer = 0;

                    target = Vector3.Zero;
                    position = new Vector3(0, 30, 0);

                    // set stage
                    currentCameraState = CameraState.ZoomOut;

                    // start countdown 
                    NetworkManager.instance.StartCountdown();

                    NetworkManager.instance.playerIntro = false;
                }
            }
        }

        /// <summary>
        /// Follows the same path and frame-counted timing as UpdateZoomOut; the only difference is
        /// that the round timer is started on NetworkManager instead of GameManager.
        /// </summary>
        public void UpdateZoomOutOnline(float elapsedTime)
        {
            // add time
            timer += elapsedTime;

            // move camera position
            position.Y += 1.2f;
            position.Z -= 1.5f;

            // clamp y and z positions
            if (position.Y > 195)
            {
                position.Y = 195;
            }

            if (position.Z < -280)
            {
                position.Z = -280;
            }

            // check if camera has stopped moving
            if (position.Y == 195 && position.Z == -280)
            {
                // reset timer
                timer = 0;

                // start round timer
                NetworkManager.instance.StartRoundTimer();

                // go into game
                currentCameraState = CameraState.Game;
            }
        }

        public void UpdateGameOnline(float elapsedTime)
        {
            position = new Vector3(0, 195, -280);
        }



        // creates and updates the camera matrix
        public void CreateViewMatrix()
        {
            // Y-up look-at from the current position to target; it runs after each handler so that
            // frame's changes take effect.
            viewMatrix = Matrix.CreateLookAt(position, target, new Vector3(0f, 1f, 0f));
        }
    }
}
