/*
 * A networked kart that a player drives with triggers and sticks. Each update reads input, adds a
 * driving displacement to velocity, then lets ApplyPhysics combine it with a decaying bounce and
 * gravity, and finally clears it. Collision methods test the fence polyline, other session
 * vehicles and pickups using bounding spheres built from the transforms array; Draw refreshes that
 * array, so collisions use the pose from the last Draw. Initialise must run first, and index must
 * point at this vehicle's gamer in the session's AllGamers list before any bump or explosion.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace BalloonCars
{
    /// <summary>
    /// An Entity subclass for one gamer in the network session. DoBump, DoReaction and
    /// DoCanExplosion read AllGamers[index], so index must be set from its default of -1 before
    /// they run.
    /// </summary>
    public class OnlineVehicle : Entity
    {
        //Driving/Positioning Variables
        InputState input = InputState.instance;
        /// <summary>
        /// Degrees added to or taken from rotation on each update while a stick is pushed sideways;
        /// rotation is kept in degrees and converted with ToRadians wherever it is used.
        /// </summary>
        private float VehicleTurnRate = 3.5f;
        /// <summary>
        /// Multiplied by the trigger value to give this update's displacement. A boost multiplies
        /// it by 3 and each way of ending a boost divides it by 3, so every multiply needs exactly
        /// one matching divide or the base speed drifts.
        /// </summary>
        public float moveSpeed = 1.5f;
        /// <summary>
        /// Sent to the ReplaceColor shader's TargetColor parameter in Draw, scaled to 0..1 per
        /// channel.
        /// </summary>
        public Color actualColour = Color.White;
        /// <summary>
        /// World matrix rebuilt on every Draw and assigned to the model's root bone.
        /// </summary>
        private Matrix wm;
        /// <summary>
        /// Added to position on every physics step. Its length shrinks by 0.1 per step and it is
        /// zeroed once that length falls below 0.1.
        /// </summary>
        public Vector3 bounceVelocity = Vector3.Zero;
        /// <summary>
        /// Added to position on every physics step, normally pulling the car down by 0.5. When the
        /// last can is lost, DoCanExplosion turns it into an upward and forward launch.
        /// </summary>
        public Vector3 gravity = new Vector3(0, -0.5f, 0);
        /// <summary>
        /// While true, ApplyPhysics ignores the driving velocity so only the bounce moves the car.
        /// It is cleared when the bounce has decayed away.
        /// </summary>
        private bool isBumping = false;
        //Model And Animation Data
        public Model model;
        public Model shadowModel;
        /// <summary>
        /// World-space absolute bone transforms of the kart. Initialise fills them and Draw
        /// refreshes them, and all the collision methods read them.
        /// </summary>
        public Matrix[] transforms;
        /// <summary>
        /// Absolute bone transforms of the shadow model, refreshed before each shadow draw.
        /// </summary>
        public Matrix[] shadowTransforms;
        /// <summary>
        /// Holds the wheel bone's rest transform captured in Initialise. Draw multiplies the
        /// animation onto this stored copy rather than onto the current bone transform, so spin and
        /// steer do not pile up from frame to frame.
        /// </summary>
        private Matrix leftBackWheelTransform = Matrix.Identity;
        private Matrix rightBackWheelTransform = Matrix.Identity;
        private Matrix leftFrontWheelTransform = Matrix.Identity;
        private Matrix rightFrontWheelTransform = Matrix.Identity;
        /// <summary>
        /// Wheel bones looked up by name in Initialise; Draw overwrites their Transform on every
        /// frame.
        /// </summary>
        private ModelBone leftBackWheelBone;
        private ModelBone rightBackWheelBone;
        private ModelBone leftFrontWheelBone;
        private ModelBone rightFrontWheelBone;
        /// <summary>
        /// Set from the sticks on each update and read by HandleCarAnimation to steer the front
        /// wheels.
        /// </summary>
        public CarState currentCarState = CarState.Straight;
        /// <summary>
        /// Set from the triggers. It drives wheel spin and decides which way a stick turns the car.
        /// </summary>
        public CarDirection currentCarDirection;
        /// <summary>
        /// Wheel spin in degrees, kept near 0..360 by HandleCarAnimation.
        /// </summary>
        public float wheelRotation;
        /// <summary>
        /// Front wheel steer in degrees, clamped to -15..15.
        /// </summary>
        public float wheelTurn;
        //Death And Explode
        public bool dead;
        /// <summary>
        /// Pitch in degrees applied while dead; it grows by 5 on each physics step.
        /// </summary>
        public float zRot;
        public ModelMesh spikeMesh;
        //Lives
        public int noOfCans = 3;
        //RespawnProtection
        public bool immune = false;
        /// <summary>
        /// Seconds since immunity began; immunity ends once this passes 0.5.
        /// </summary>
        public float immuneTimer = 0.0f;
        //Sounds
        private Cue explosionSound;
        private Cue hitSound;
        //Boost
        public bool isBoosting;
        /// <summary>
        /// Seconds into the current boost; the boost ends once this passes 0.25.
        /// </summary>
        public float boostTimer;
        /// <summary>
        /// A boost can start only while this is true. It becomes true again once boostRechargeTimer
        /// passes 5 seconds.
        /// </summary>
        public bool boostReady = true;
        public float boostRechargeTimer;

        public int index = -1;
        public bool tempDraw = true;
        public OnlineVehicle()
        {

        }

        //Load the vehicle model contents
        public override void Initialise(ContentManager content)
        {
            // ContentManager caches loaded assets, so vehicles loaded through the same manager
            // share this Model and this shader. That is why Draw sets the bone and effect state
            // just before drawing each mesh.
            model = content.Load<Model>("Models/Kart");
            shadowModel = content.Load<Model>("Models/ShadowModel");
            Texture2D newTexture = content.Load<Texture2D>("Models/Chassis_Texture");
            Effect replaceColorShader = content.Load<Effect>("Models/ReplaceColor");
            // The texture is bound once here. Every mesh part then gets this same shader object,
            // and Draw supplies the per-vehicle colour and matrices.
            replaceColorShader.Parameters["DiffuseTexture"].SetValue(newTexture);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    part.Effect = replaceColorShader;
                }
                // Keeps a reference to the mesh named Spikes; the collision code matches meshes by
                // name rather than through this field.
                if (mesh.Name == "Spikes") spikeMesh = mesh;
            }
            this.leftBackWheelBone = model.Bones["Wheel_LB"];
            this.rightBackWheelBone = model.Bones["Wheel_RB"];
            this.leftFrontWheelBone = model.Bones["Wheel_LF"];
            this.rightFrontWheelBone = model.Bones["Wheel_RF"];
            // Rest transforms are captured before any animation touches the bones, so they are
            // used as the base in Draw.
            this.leftBackWheelTransform = leftBackWheelBone.Transform;
            this.rightBackWheelTransform = rightBackWheelBone.Transform;
            this.leftFrontWheelTransform = leftFrontWheelBone.Transform;
            this.rightFrontWheelTransform = rightFrontWheelBone.Transform;
            // Arrays are sized to the bone counts and filled once here, so collision has valid
            // spheres even before the first Draw.
            transforms = new Matrix[model.Bones.Count];
            shadowTransforms = new Matrix[shadowModel.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            shadowModel.CopyAbsoluteBoneTransformsTo(shadowTransforms);
        }

        //Return the position of the vehicle
        public Vector3 Position()
        {
            return position;
        }
        //Return the rotation of the vehicle
        public float Rotation()
        {
            return rotation;
        }

        //Change Acutal Color Variable
        public void SetActualColour(UsableColour colour)
        {
            // A value with no case leaves actualColour unchanged.
            switch (colour)
            {
                case UsableColour.Black: actualColour = Color.Black; break;
                case UsableColour.DarkBlue: actualColour = Color.DarkBlue; break;
                case UsableColour.Green: actualColour = Color.Green; break;
                case UsableColour.LightBlue: actualColour = Color.LightBlue; break;
                case UsableColour.Orange: actualColour = Color.Orange; break;
                case UsableColour.Pink: actualColour = Color.Pink; break;
                case UsableColour.Purple: actualColour = Color.Purple; break;
                case UsableColour.Red: actualColour = Color.Red; break;
                case UsableColour.White: actualColour = Color.White; break;
                case UsableColour.Yellow: actualColour = Color.Yellow; break;
            }
        }

        //Update the player's vehicle
        public void UpdateOnline(GameTime gameTime, PlayerIndex playerIndex)
        {
            // Input, boost and physics run only in the Game camera state. In every other state
            // only HandleCarAnimation runs (the call after this block). In the Game state it runs
            // twice per update, so the wheels advance by 10 degrees per update.
            if (Camera.instance.currentCameraState == CameraState.Game)
            {
                //Find elapsed time
                float deltaSeconds = (float)gameTime.ElapsedGameTime.TotalSeconds;

                //Handle immunity
                if (immune)
                {
                    immuneTimer += deltaSeconds;
                    // For example, at 1/60 s per update immunity lasts about 31 updates.
                    if (immuneTimer > 0.5f) immune = false;
                }
                //Get input
                Vector2 leftStick = input.GetAnalogueStick(playerIndex, PadButtons.LeftStick);
                Vector2 rightStick = input.GetAnalogueStick(playerIndex, PadButtons.RightStick);
                float rightTrigger = input.GetAnalogueTriggers(playerIndex, PadButtons.RightTrigger);
                float leftTrigger = input.GetAnalogueTriggers(playerIndex, PadButtons.LeftTrigger);

                //Handle Boost
                if (isBoosting)
                {
                    boostTimer += deltaSeconds;
                    // Ending the boost divides moveSpeed by 3, undoing the tripling: 4.5 goes back
                    // to 1.5.
                    if (boostTimer > 0.25f)
                    {
                        isBoosting = false;
                        moveSpeed /= 3;
                    }
                }
                else
                {
                    // Recharge time is counted only while no boost is running and none is ready.
                    // After more than 5 seconds a boost is available again and the timer restarts
                    // from 0.
                    if (!boostReady)
                    {
                        boostRechargeTimer += deltaSeconds;
                        if (boostRechargeTimer > 5)
                        {
                            boostReady = true;
                            boostRechargeTimer = 0;
                        }
                    }
                }
                // A boost needs a fresh A press, a ready boost and NetworkManager's suddenDeath
                // flag. It resets the boost timer and triples moveSpeed.
                if (input.IsPadButtonHit(playerIndex, PadButtons.A) && boostReady
                    && NetworkManager.instance.suddenDeath)
                {
                    boostReady = false;
                    isBoosting = true;
                    boostTimer = 0.0f;
                    moveSpeed *= 3;
                }
                //Car Movement Forwards and Backwards
                if (rightTrigger > 0.01f)
                {
                    currentCarDirection = CarDirection.Forwards;
                    velocity.X += (float)Math.Sin(MathHelper.ToRadians(rotation)) * rightTrigger * moveSpeed;
                    velocity.Z += (float)Math.Cos(MathHelper.ToRadians(rotation)) * rightTrigger * moveSpeed;
                }
                else
                    if (leftTrigger > 0.01f)
                    {
                        currentCarDirection = CarDirection.Backwards;
                        velocity.X -= (float)Math.Sin(MathHelper.ToRadians(rotation)) * leftTrigger * moveSpeed;
                        velocity.Z -= (float)Math.Cos(MathHelper.ToRadians(rotation)) * leftTrigger * moveSpeed;
                    }
                    else
                    {
                        currentCarDirection = CarDirection.Stopped;
                    }   
                //Car Movement Left And Right
                if (leftStick.X > 0.01f || rightStick.X > 0.01f)
                {
                    currentCarState = CarState.TurnRight;
                    // Rotation is only reset when it equals exactly 360 here (or exactly 0 on left
                    // turns). Other values are not wrapped, so rotation can leave 0..360; the sin
                    // and cos calls accept any angle.
                    if (rotation == 360)
                        rotation = 0;

                    if (currentCarDirection == CarDirection.Forwards)
                        rotation -= VehicleTurnRate;
                    else if (currentCarDirection == CarDirection.Backwards)
                        rotation += VehicleTurnRate;
                    else
                        rotation -= VehicleTurnRate;
                }
                else
                    if (leftStick.X < -0.01f || rightStick.X < -0.01f)
                    {
                        currentCarState = CarState.TurnLeft;
                        if (rotation == 0)
                            rotation = 360;

                        if (currentCarDirection == CarDirection.Forwards)
                            rotation += VehicleTurnRate;
                        else if (currentCarDirection == CarDirection.Backwards)
                            rotation -= VehicleTurnRate;
                        else
                            rotation += VehicleTurnRate;
                    }
                    else
                    {
                        currentCarState = CarState.Straight;
                    }

                // Physics must run after input so this update's velocity is applied before
                // ApplyPhysics clears it.
                ApplyPhysics();          
                HandleCarAnimation();
            }
            HandleCarAnimation();
        }

        public void ApplyPhysics()
        {
            // Example: a DoBump at ground level gives horizontal length 2 and Y of 1, so a length
            // of about 2.236. Each step takes off 0.1, and on the 22nd step the length drops below
            // 0.1, so the bounce is zeroed and isBumping is cleared. A zero bounce also takes this
            // branch, which keeps Normalize from being called on a zero vector.
            float vel = bounceVelocity.Length();
            vel -= 0.1f;
            if (vel < 0.1f)
            {
                isBumping = false;
                bounceVelocity = Vector3.Zero;
            }
            else
            {
                bounceVelocity = Vector3.Normalize(bounceVelocity) * vel;
            }
            // The bounce keeps its direction while shrinking, so its Y part decays along with it
            // while gravity keeps pulling down.
            position += bounceVelocity;
            if (!isBumping)
            {
                position += velocity;
            }
            position += gravity;
            
            if (dead)
            {
                zRot += 5.0f;
            }
            // Ground clamp: normal gravity would keep pushing the car below Y = 0.
            if (position.Y < 0)
            {
                position.Y = 0;
            }
            //reset the velocity vector
            velocity = Vector3.Zero;
        }

        //Handle collision with the fence
        public void DoRingCollision(VertexPositionColor[] boundary)
        {
            // The vertices form a closed loop in the XZ plane, with the last vertex joined back to
            // the first. The loop stops at the first segment within reach, so one call bumps at
            // most once. An empty array does nothing.
            for (int i = 0; i < boundary.Length; i++)
            {
                if (i != boundary.Length - 1)
                {
                    Vector2 start = new Vector2(boundary[i].Position.X, boundary[i].Position.Z);
                    Vector2 end = new Vector2(boundary[i + 1].Position.X, boundary[i + 1].Position.Z);
                    Vector2 vehiclePosition = new Vector2(position.X, position.Z);
                    if (CalculateLineCollision(start, end, vehiclePosition))
                    {
                        DoBump();
                        break;
                    }
                }
                else
                {
                    Vector2 start = new Vector2(boundary[i].Position.X, boundary[i].Position.Z);
                    Vector2 end = new Vector2(boundary[0].Position.X, boundary[0].Position.Z);
                    Vector2 vehiclePosition = new Vector2(position.X, position.Z);
                    if (CalculateLineCollision(start, end, vehiclePosition))
                    {
                        DoBump();
                        break;
                    }
                }
            }
        }
        //Handle collisions with the vehicles
        public void DoCarCollision()
        {
            // Finds the local gamer whose player owns this vehicle; localGamer stays null when
            // this vehicle belongs to a remote gamer.
            bool breakFromForEach = false;
            LocalNetworkGamer localGamer = null;
            foreach (LocalNetworkGamer lGamer in NetworkManager.instance.networkSession.LocalGamers)
            {
                OnlinePlayer p = lGamer.Tag as OnlinePlayer;
                if (p.vehicle == this)
                {
                    localGamer = lGamer;
                    break;
                }
            }
            foreach (ModelMesh mesh in model.Meshes)
            {
                // Only the Spikes, Chassis and Fuel-named meshes take part. Each sphere is scaled
                // by 0.6 in bone space before being moved to world space, which shrinks the hit
                // zone.
                if (mesh.Name == "Spikes" || mesh.Name.Contains("Fuel") || mesh.Name == "Chassis")
                {   BoundingSphere sphere = mesh.BoundingSphere;
                    Matrix transform = transforms[mesh.ParentBone.Index];
                    sphere = sphere.Transform(Matrix.CreateScale(0.6f) * transform);
                    foreach (NetworkGamer gamer in NetworkManager.instance.networkSession.AllGamers)
                    {
                        OnlinePlayer p = gamer.Tag as OnlinePlayer;
                        OnlineVehicle vehicle = p.vehicle;
                        if (vehicle != this)
                        {
                            foreach (ModelMesh mesh2 in vehicle.model.Meshes)
                            {
                                if (mesh2.Name == "Spikes" || mesh2.Name.Contains("Fuel") || mesh2.Name == "Chassis")
                                {
                                    BoundingSphere sphere2 = mesh2.BoundingSphere;
                                    Matrix transform2 = vehicle.transforms[mesh2.ParentBone.Index];
                                    sphere2 = sphere2.Transform(Matrix.CreateScale(0.6f) * transform2);

                                    // The first overlap bumps both cars, pushing them apart in
                                    // opposite directions, and leaves every loop. So at most one
                                    // contact is handled per call.
                                    if (sphere.Intersects(sphere2))
                                    {
                                        //spike hits can
                                        if (mesh2.Name == "Spikes" && mesh.Name.Contains("Fuel") && localGamer != null)
                                        {
                                            OnlinePlayer pl = localGamer.Tag as OnlinePlayer;
                                            pl.HitGasCan();
                                            NetworkManager.instance.HitCan(localGamer);
                                        }
                                        //Get Direction From Other To Self
                                        breakFromForEach = true;
                                        // DoReaction does not set isBumping, so both flags are set
                                        // here so that driving is suspended until each bounce
                                        // decays.
                                        isBumping = true;
                                        vehicle.isBumping = true;
                                        Vector3 directionFromOther = position - vehicle.position;
                                        directionFromOther.Normalize();
                                        DoReaction(directionFromOther);
                                        vehicle.DoReaction(-directionFromOther);
                                        break;
                                    }
                                }
                            }
                        }
                        if (breakFromForEach) break;
                    }
                    if (breakFromForEach) break;
                }
            }
        }

        //Handle pickup detection
        public void DoPickupCollision()
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                if (mesh.Name == "Spikes" || mesh.Name.Contains("Fuel") || mesh.Name == "Chassis")
                {   BoundingSphere sphere = mesh.BoundingSphere;
                    Matrix transform = transforms[mesh.ParentBone.Index];
                    sphere = sphere.Transform(Matrix.CreateScale(0.6f) * transform);
                    foreach(Pickup pickup in PickupManager.instance.pickupList)
                    {
                        foreach(ModelMesh pickMesh in pickup.model.Meshes)
                        {
                            BoundingSphere pickSphere = pickMesh.BoundingSphere;
                            // The pickup sphere is only moved to the pickup's position, not scaled
                            // or rotated.
                            pickSphere = pickSphere.Transform(Matrix.CreateTranslation(pickup.position));
                            if (sphere.Intersects(pickSphere) && pickup.dead == false)
                            {
                                // Gas can pickups go to HitGasPickup; every other pickup type goes
                                // to HitSpeedPickup.
                                if (pickup.pickupType == PickupType.GasCan)
                                {

                                    NetworkManager.instance.HitGasPickup(this);
                                }
                                else
                                {
                                    NetworkManager.instance.HitSpeedPickup(this);
                                }
                                pickup.dead = true;
                                pickup.direction = 2;
                                SoundManager.instance.PlaySound("Pickup");
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Runs the same overlap test as DoPickupCollision but only marks the pickup dead and plays
        /// the sound; nothing is reported to NetworkManager.
        /// </summary>
        public void DoRemoteCollision()
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                if (mesh.Name == "Spikes" || mesh.Name.Contains("Fuel") || mesh.Name == "Chassis")
                {
                    BoundingSphere sphere = mesh.BoundingSphere;
                    Matrix transform = transforms[mesh.ParentBone.Index];
                    sphere = sphere.Transform(Matrix.CreateScale(0.6f) * transform);
                    foreach (Pickup pickup in PickupManager.instance.pickupList)
                    {
                        foreach (ModelMesh pickMesh in pickup.model.Meshes)
                        {
                            BoundingSphere pickSphere = pickMesh.BoundingSphere;
                            pickSphere = pickSphere.Transform(Matrix.CreateTranslation(pickup.position));
                            if (sphere.Intersects(pickSphere) && pickup.dead == false)
                            {
                                pickup.dead = true;
                                pickup.direction = 2;
                                SoundManager.instance.PlaySound("Pickup");
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Projects p3 onto segment p1-p2, clamps the projection to the segment, and reports a hit
        /// when p3 lies within 10 units. Example: p1 (0,0), p2 (100,0), p3 (50,8) gives u 0.5,
        /// closest point (50,0) and distance 8, so true. If p1 equals p2, u is 0/0, which is NaN.
        /// Both comparisons are then false, so the distance is NaN and the result is false.
        /// </summary>
        public bool CalculateLineCollision(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            float dX = p2.X - p1.X;
            float dY = p2.Y - p1.Y;
            float u = ((p3.X - p1.X) * dX + (p3.Y - p1.Y) * dY) / (dX * dX + dY * dY);
            Vector2 closestPoint;
            if (u < 0)
            {
                closestPoint = p1;
            }
            else if (u > 1)
            {
                closestPoint = p2;
            }
            else
            {
                closestPoint = new Vector2(p1.X + u * dX, p1.Y + u * dY);
            }
            float distance = Vector2.Distance(p3, closestPoint);

            if (distance < 10)
                return true;

            return false;
        }

        //Do vehicle bounce
        public void DoBump()
        {
            // Plays the hit sound, rumbles the controller if this vehicle's gamer is local, and
            // bounces the car toward the world origin. Example: position (100, 0, 0) gives a
            // bounce of (-2, 1, 0).
            hitSound = SoundManager.instance.PlaySound("CarHit");
            // index must be a valid position in AllGamers, or this lookup fails.
            NetworkGamer gamer = NetworkManager.instance.networkSession.AllGamers[index];
            if (gamer.IsLocal)
            {
                LocalNetworkGamer localGamer = null;
                foreach (LocalNetworkGamer lGamer in NetworkManager.instance.networkSession.LocalGamers)
                {
                    if (lGamer.Id == gamer.Id)
                    {
                        localGamer = lGamer;
                        break;
                    }
                }
                if (localGamer != null)
                    InputState.instance.SetRumble(localGamer.SignedInGamer.PlayerIndex, 0.25f, 0.25f, 0.25f);
            }
            isBumping = true;
            Vector3 normalDirection = Vector3.Zero;
            normalDirection = -position;
            normalDirection.Normalize();
            bounceVelocity.X = normalDirection.X * 2;
            bounceVelocity.Z = normalDirection.Z * 2;
            bounceVelocity.Y = 1;
            // A bump cancels an active boost and restores moveSpeed. boostReady stays false, so
            // the recharge still has to run.
            if (isBoosting)
            {
                isBoosting = false;
                moveSpeed /= 3;
            }
        }

        //Do bump with another vehicle
        public void DoReaction(Vector3 direction)
        {
                // Does the same rumble and boost cancel as DoBump, but bounces along the given
                // unit direction at 1.5 instead of toward the origin. The caller is responsible
                // for setting isBumping.
                hitSound = SoundManager.instance.PlaySound("CarHit");

                NetworkGamer gamer = NetworkManager.instance.networkSession.AllGamers[index];
                if (gamer.IsLocal)
                {
                    LocalNetworkGamer localGamer = null;
                    foreach (LocalNetworkGamer lGamer in NetworkManager.instance.networkSession.LocalGamers)
                    {
                        if (lGamer.Id == gamer.Id)
                        {
                            localGamer = lGamer;
                            break;
                        }
                    }
                    if (localGamer != null)
                      InputState.instance.SetRumble(localGamer.SignedInGamer.PlayerIndex, 0.25f, 0.25f, 0.25f);
                }
                bounceVelocity.X = direction.X * 1.5f;
                bounceVelocity.Z = direction.Z * 1.5f;
                bounceVelocity.Y = 1;
                if (isBoosting)
                {
                    isBoosting = false;
                    moveSpeed /= 3;
                }
        }

        //Do fuel explosion when can is hit
        public void DoCanExplosion()
        {
            // Hits are ignored while immune. Example: with 3 cans, the first hit leaves 2 and
            // gives 0.5 s of immunity, the second leaves 1, and the third leaves 0 and kills the
            // car.
            if (immune == false)
            {
               noOfCans--;
               ParticleSystem.instance.CreateExplosion(position);
               if (noOfCans > 0)
               {
                   immune = true;
                   immuneTimer = 0.0f;
                    NetworkGamer gamer = NetworkManager.instance.networkSession.AllGamers[index];
                    if (gamer.IsLocal)
                    {
                        LocalNetworkGamer localGamer = null;
                        foreach (LocalNetworkGamer lGamer in NetworkManager.instance.networkSession.LocalGamers)
                        {
                            if (lGamer.Id == gamer.Id)
                            {
                                localGamer = lGamer;
                                break;
                            }
                        }
                        if (localGamer != null)
                            InputState.instance.SetRumble(localGamer.SignedInGamer.PlayerIndex, 0.25f, 0.25f, 0.25f);
                    }
                    explosionSound = SoundManager.instance.PlaySound("SmallExplosion");
               }
               else
               {
                   dead = true;
                   // Gravity gains 1.5 along the facing direction and its Y becomes +2. From then
                   // on every physics step lifts the car and moves it forwards while zRot tumbles
                   // it.
                   gravity.X += (float)Math.Sin(MathHelper.ToRadians(rotation)) * 1.5f;
                   gravity.Z += (float)Math.Cos(MathHelper.ToRadians(rotation)) * 1.5f;
                   gravity.Y = 2.0f;
                    NetworkGamer gamer = NetworkManager.instance.networkSession.AllGamers[index];
                    if (gamer.IsLocal)
                    {
                        LocalNetworkGamer localGamer = null;
                        foreach (LocalNetworkGamer lGamer in NetworkManager.instance.networkSession.LocalGamers)
                        {
                            if (lGamer.Id == gamer.Id)
                            {
                                localGamer = lGamer;
                                break;
                            }
                        }
                        if (localGamer != null)
                          InputState.instance.SetRumble(localGamer.SignedInGamer.PlayerIndex, 0.25f, 0.25f, 0.25f);
                    }
                    explosionSound = SoundManager.instance.PlaySound("ExplosionShort");
               }
            }
        }

        //Wheel turning Animation
        public void HandleCarAnimation()
        {
            //Wheel rotation
            if (currentCarDirection == CarDirection.Forwards)
            {
                wheelRotation += 5;
                if (wheelRotation > 360) wheelRotation = 0;
            }
            else if (currentCarDirection == CarDirection.Backwards)
            {
                wheelRotation -= 5;
                if (wheelRotation < 0) wheelRotation = 360;
            }
       
            //Wheel turning
            if (currentCarState == CarState.TurnLeft)
            {
                // TurnLeft moves the front wheels toward +15 degrees and TurnRight toward -15.
                // Straight snaps them to 0.
                wheelTurn += 5;
                if (wheelTurn > 15) wheelTurn = 15;
            }
            else if (currentCarState == CarState.TurnRight)
            {
                wheelTurn -= 5;
                if (wheelTurn < -15) wheelTurn = -15;
            }
            else
            {
                wheelTurn = 0.0f;
            }
        }

        //Draw vehicle
        public override void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {

            //Position the whole model to position it in the race track
            wm = Matrix.Identity;
            // A dead car is also pitched by zRot. The translation is applied after the rotation,
            // so the car turns about its own origin.
            if (dead)
            {
                wm = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation), MathHelper.ToRadians(zRot), 0);
            }
            else
            {
               wm = Matrix.CreateRotationY(MathHelper.ToRadians(rotation));
            }
            wm *= Matrix.CreateTranslation(position);
            // Because the root carries the world placement, the absolute transforms copied below
            // are in world space, and the collision spheres depend on that.
            model.Root.Transform = wm;

            //Create rotation matrix to place wheel in the correct position
            Matrix wheelRotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(wheelRotation));
            // Spin is about the wheel's X axis and steer about its Z axis. Both are multiplied
            // before the rest transform, so they act in the wheel's local frame. Only the front
            // wheels get the steer.
            Matrix wheelTurnMatrix = Matrix.CreateRotationZ(MathHelper.ToRadians(wheelTurn));

            //Rotate wheel bones to give appearnce of actual wheel turning and steering
            leftBackWheelBone.Transform = wheelRotationMatrix * leftBackWheelTransform;
            rightBackWheelBone.Transform = wheelRotationMatrix * rightBackWheelTransform;
            leftFrontWheelBone.Transform = wheelRotationMatrix * wheelTurnMatrix * leftFrontWheelTransform;
            rightFrontWheelBone.Transform = wheelRotationMatrix * wheelTurnMatrix * rightFrontWheelTransform;

            //Copy bone positions and draw vehicle model
            model.CopyAbsoluteBoneTransformsTo(transforms);

            foreach (ModelMesh mesh in model.Meshes)
            {
                //This is where the mesh orientation is set, as well as our camera and projection
                foreach (Effect effect in mesh.Effects)
                {
                    // Initialise gives every part the ReplaceColor shader, so after it runs this
                    // model's parts go through the custom-parameter branch.
                    BasicEffect be = effect as BasicEffect;
                    if (be != null)
                    {
                        be.EnableDefaultLighting();
                        be.World = transforms[mesh.ParentBone.Index];
                        be.View = view;
                        be.Projection = proj;
                    }
                    else
                    {
                        effect.Parameters["WorldViewProjection"].SetValue(transforms[mesh.ParentBone.Index] * view * proj);
                        effect.Parameters["World"].SetValue(transforms[mesh.ParentBone.Index]);
                        effect.Parameters["View"].SetValue(view);
                        // Bytes become 0..1 floats; for example Orange (255, 165, 0) becomes about
                        // (1, 0.647, 0).
                        effect.Parameters["TargetColor"].SetValue(new Vector3(actualColour.R / 255.0f,
                            actualColour.G / 255.0f, actualColour.B / 255.0f));

                    }
                }
                //Draw mesh
                if (noOfCans == 2)
                {
                    if (mesh.Name != "Fuel")
                    {
                        mesh.Draw(); 
                    }
                }
                else if (noOfCans == 1)
                {
                    if (mesh.Name != "Fuel04" && mesh.Name != "Fuel")
                    {
                        mesh.Draw();
                    }
                }
                else mesh.Draw();
            }
            if (dead == false)
            {
                // The shadow is drawn only for a living car. It sits just above the ground at 0.05
                // + 0.01 × index, so index 2 gives 0.07 and overlapping shadows of different
                // vehicles sit at different heights.
                Matrix shadowWorld = Matrix.CreateRotationY(MathHelper.ToRadians(rotation));
                shadowWorld *= Matrix.CreateTranslation(position.X, (0.05f + 0.01f*index), position.Z);
                //create a copy of the bone transforms
                shadowModel.CopyAbsoluteBoneTransformsTo(shadowTransforms);
                foreach (ModelMesh mesh in shadowModel.Meshes)
                {
                    // The shadow keeps its BasicEffects, lit with fixed ambient and diffuse
                    // colours. Its world is the bone transform followed by shadowWorld.
                    foreach (BasicEffect be in mesh.Effects)
                    {
                        be.LightingEnabled = true;
                        be.AmbientLightColor = new Vector3(0.6f, 0.7f, 0.9f);
                        be.DirectionalLight0.DiffuseColor = new Vector3(1.0f, 0.9f, 0.8f);
                        be.Projection = proj;
                        be.View = view;
                        be.World = shadowTransforms[mesh.ParentBone.Index] * shadowWorld;
                    }
                    //Draw the model mesh
                    mesh.Draw();
                }
            }
        }
    }
}
