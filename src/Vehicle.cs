/*
 * Drives one kart in the arena, either from a gamepad through Update or by a simple attack/evade
 * state machine through UpdateAI. Both paths add a per-call velocity and then call ApplyPhysics,
 * which moves the position and clears that velocity. Collisions with the ring boundary, other
 * karts and pickups are checked by separate public methods. Kart hits respond by setting
 * bounceVelocity and isBumping, which ApplyPhysics decays over later calls. Draw poses the root
 * and wheel bones and refreshes the shared transforms array, which the collision methods read as
 * world matrices, so collision tests use the last drawn pose. Gas-can hits lower noOfCans, which
 * Draw uses to hide fuel meshes and which at zero sets the dead flag that launches and tumbles the
 * kart.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

namespace BalloonCars
{
    public class Vehicle : Entity
    {
        public Model model;
        public Model shadowModel;
        public ModelMesh spikeMesh;
        /// <summary>
        /// World matrix rebuilt from scratch at the start of every Draw; it becomes the model's
        /// root bone transform.
        /// </summary>
        Matrix wm;

        public Color actualColour = Color.White;

        private InputState input = InputState.instance;
        private bool isBumping = false;

        public Vector3 bounceVelocity = Vector3.Zero;
        /// <summary>
        /// Absolute bone matrices, first filled in Initialise and refreshed in each Draw; because
        /// the root bone carries the kart's world matrix, the entries are world transforms and the
        /// collision methods use them directly.
        /// </summary>
        public Matrix[] transforms;
        public Matrix[] shadowTransforms;

        ModelBone leftBackWheelBone;
        ModelBone rightBackWheelBone;
        ModelBone leftFrontWheelBone;
        ModelBone rightFrontWheelBone;

        private PlayerIndex playerIndex;

        /// <summary>
        /// Bind-pose transforms of the wheel bones, captured once in Initialise; Draw multiplies
        /// spin and steering onto these copies each frame, so the rotations never pile up on the
        /// bone itself.
        /// </summary>
        Matrix leftBackWheelTransform = Matrix.Identity;
        Matrix rightBackWheelTransform = Matrix.Identity;
        Matrix leftFrontWheelTransform = Matrix.Identity;
        Matrix rightFrontWheelTransform = Matrix.Identity;

        public CarDirection currentCarDirection;
        public CarState currentCarState = CarState.Straight;

        /// <summary>
        /// Added to position as a fixed displacement on each ApplyPhysics call, not integrated as
        /// an acceleration; DoCanExplosion rewrites it when the kart dies, turning it into a
        /// forward-and-upward launch.
        /// </summary>
        public Vector3 gravity = new Vector3(0.0f, -0.5f, 0.0f);

        /// <summary>
        /// Degrees of heading change per Update call while a stick is held.
        /// </summary>
        private float VehicleTurnRate = 3.5f;

        /// <summary>
        /// Scales trigger input into per-call velocity. A boost multiplies it by 3, and every path
        /// that ends a boost divides by 3 in the same step that clears isBoosting, so the base
        /// value comes back once per boost.
        /// </summary>
        public float moveSpeed = 1.5f;

        public float wheelRotation = 0f, wheelTurn = 0f;

        public bool dead = false;
        public float zRot = 0f;

        /// <summary>
        /// Gas cans left; each explosion taken while not immune removes one, and reaching zero
        /// kills the kart.
        /// </summary>
        public int noOfCans = 3;

        public bool tempDraw = true;

        public bool immune = false;
        /// <summary>
        /// Seconds since the last survived explosion; immunity lifts once this passes 0.5.
        /// </summary>
        private float immuneTimer = 0.0f;


        public bool isBoosting = false;
        /// <summary>
        /// A boost lasts while boostTimer stays at or below 0.25 s; after it ends,
        /// boostRechargeTimer counts to 5 s before boostReady is set again.
        /// </summary>
        public float boostTimer = 0.0f;
        public float boostRechargeTimer = 0.0f;
        public bool boostReady = true;

        public AIState currentAIState = AIState.NoState;
        /// <summary>
        /// Player being chased or fled, set by ChooseState; it keeps its previous value when no
        /// rival qualifies.
        /// </summary>
        public PlayerIndex target;

        public Vector3 targetPosition = Vector3.Zero;

        public float aiMoveSpeed = 1.1f;
        public float aiTurnSpeed = 3.2f;
        /// <summary>
        /// Subtracted from every range test, so with the default aiVisionRange of 100 a rival
        /// counts as seen inside 90 units.
        /// </summary>
        public float hysterisisValue = 10.0f;
        /// <summary>
        /// Threshold against a roll in 0 to 199: rolls above it (101 to 199, 99 of 200 with the
        /// default 100) choose Attack, and the rest choose Evade.
        /// </summary>
        public int attackEvadeRatio = 100;
        public float aiVisionRange = 100f;

        private Cue explosionSound;
        /// <summary>
        /// Kept so a fatal explosion can stop a collision sound that is still playing.
        /// </summary>
        private Cue hitSound;

        public Vehicle(PlayerIndex index)
        {
            playerIndex= index;
        }

        /// <summary>
        /// Loads the kart and shadow models and puts one shared colour-replacement effect, fed the
        /// chassis texture, on every mesh part of the kart; Draw's branch for non-BasicEffect
        /// effects sets this effect's parameters. Wheel bones are found by name, so the model must
        /// contain all four. Bone matrices are computed here so collision tests have data before
        /// the first Draw.
        /// </summary>
        public override void Initialise(ContentManager content)
        {
            model = content.Load<Model>("Models/Kart");
            shadowModel = content.Load<Model>("Models/ShadowModel");

            Texture2D texture = content.Load<Texture2D>("Models/Chassis_Texture");
            Effect replaceColorEffect = content.Load<Effect>("Models/ReplaceColor");
            replaceColorEffect.Parameters["DiffuseTexture"].SetValue(texture);

            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart meshPart in mesh.MeshParts)
                {
                    meshPart.Effect = replaceColorEffect;
                }
                if (mesh.Name == "Spikes")
                {
                    spikeMesh = mesh;
                }
            }

            leftBackWheelBone = model.Bones["Wheel_LB"];
            rightBackWheelBone = model.Bones["Wheel_RB"];
            leftFrontWheelBone = model.Bones["Wheel_LF"];
            rightFrontWheelBone = model.Bones["Wheel_RF"];

            leftBackWheelTransform = leftBackWheelBone.Transform;
            rightBackWheelTransform = rightBackWheelBone.Transform;
            leftFrontWheelTransform = leftFrontWheelBone.Transform;
            rightFrontWheelTransform = rightFrontWheelBone.Transform;

            transforms = new Matrix[model.Bones.Count];
            shadowTransforms = new Matrix[shadowModel.Bones.Count];

            model.CopyAbsoluteBoneTransformsTo(transforms);
            shadowModel.CopyAbsoluteBoneTransformsTo(shadowTransforms);
        }

        public Vector3 Position()
        {
            return position;
        }

        public float Rotation()
        {
            return rotation;
        }

        /// <summary>
        /// Maps the chosen colour to the tint that Draw passes to the shader; a value with no case
        /// leaves the current colour unchanged, initially white.
        /// </summary>
        public void SetActualColour(UsableColour colour)
        {
            switch (colour)
            {
                case UsableColour.Black:
                    {
                        actualColour = Color.Black;
                        break;
                    }
                case UsableColour.DarkBlue:
                    {
                        actualColour = Color.DarkBlue;
                        break;
                    }
                case UsableColour.Green:
                    {
                        actualColour = Color.Green;
                        break;
                    }
                case UsableColour.LightBlue:
                    {
                        actualColour = Color.LightBlue;
                        break;
                    }
                case UsableColour.Orange:
                    {
                        actualColour = Color.Orange;
                        break;
                    }
                case UsableColour.Pink:
                    {
                        actualColour = Color.Pink;
                        break;
                    }
                case UsableColour.Purple:
                    {
                        actualColour =  Color.Purple;
                        break;
                    }
                case UsableColour.Red:
                    {
                        actualColour = Color.Red;
                        break;
                    }
                case UsableColour.White:
                    {
                        actualColour = Color.White;
                        break;
                    }
                case UsableColour.Yellow:
                    {
                        actualColour = Color.Yellow;
                        break;
                    }
            }
        }

        public override void Update(GameTime gameTime)
        {
			// Input, boost and turning only run while the camera is in its Game state. Timers
			// advance by elapsed seconds, but movement and turning are fixed amounts per call, so
			// their pace follows the call rate.
			float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            #region Player Controls
            if (Camera.instance.currentCameraState == CameraState.Game)
            {
                //Immunity Time

                //Count down immune time
                if (immune == true)
                {
                    // Immunity lasts 0.5 s from the explosion that reset immuneTimer to zero.
                    immuneTimer += elapsedTime;
                    if (immuneTimer > 0.50f)
                    {
                        immune = false;
                    }
                }

                #region Input Setup
                Vector2 leftAnalogueStick = input.GetAnalogueStick(playerIndex, PadButtons.LeftStick);
                Vector2 rightAnalogueStick = input.GetAnalogueStick(playerIndex, PadButtons.RightStick);
                float RT = input.GetAnalogueTriggers(playerIndex, PadButtons.RightTrigger);
                float LT = input.GetAnalogueTriggers(playerIndex, PadButtons.LeftTrigger);
                #endregion
                #region Boost Controls
                //Do boosting
                if (isBoosting)
                {
                    // While boosting, the tripled moveSpeed is undone after 0.25 s; otherwise a
                    // used boost recharges for 5 s. Example: a boost started with moveSpeed 1.5
                    // runs at 4.5, drops back to 1.5, and can fire again about 5.25 s after it
                    // began.
                    boostTimer += elapsedTime;
                    if (boostTimer > 0.25f)
                    {
                        isBoosting = false;
                        moveSpeed /= 3.0f;
                    }
                    
                }
                else
                {
                    if (boostReady == false)
                    {
                        boostRechargeTimer += elapsedTime;
                        if(boostRechargeTimer > 5.0f)
                        {
                            boostReady = true;
                            boostRechargeTimer = 0.0f;
                        }
                    }
                }

                // A boost needs a fresh A press, a charged boost and the game manager's
                // suddenDeath flag; boostTimer is reset so the 0.25 s window starts now.
                if (input.IsPadButtonHit(playerIndex, PadButtons.A) && boostReady && GameManager.instance.suddenDeath)
                {
                    boostReady = false;
                    isBoosting = true;
                    boostTimer = 0.0f;
                    moveSpeed *= 3.0f;
                }
                #endregion
                #region Movement Controls

                //Move the Car.

                if (RT > 0.01)
                {
                    // The right trigger wins when both are pressed. Heading is in degrees with
                    // (sin, cos) as the XZ forward vector: at rotation 90, a full trigger and
                    // moveSpeed 1.5, velocity gains (1.5, 0, 0). The amount applies to this call
                    // only, because ApplyPhysics clears velocity.
                    currentCarDirection = CarDirection.Forwards;
                    velocity.X += (float)Math.Sin(MathHelper.ToRadians(rotation)) * RT * moveSpeed;
                    velocity.Z += (float)Math.Cos(MathHelper.ToRadians(rotation)) * RT * moveSpeed;
                }
                else if (LT > 0.01)
                {
                    // Reversing pushes along the negative heading, scaled by the left trigger.
                    currentCarDirection = CarDirection.Backwards;
                    velocity.X -= (float)Math.Sin(MathHelper.ToRadians(rotation)) * LT * moveSpeed;
                    velocity.Z -= (float)Math.Cos(MathHelper.ToRadians(rotation)) * LT * moveSpeed;
                }
                else
                {
                    // With no trigger, no velocity is added this call and HandleCarAnimation
                    // leaves the wheel spin where it is.
                    currentCarDirection = CarDirection.Stopped;
                }

                //Rotation
                if (leftAnalogueStick.X > 0.01f || rightAnalogueStick.X > 0.01)
                {
                    // Either stick steers. Turning right lowers the heading when going forwards or
                    // stopped and raises it when reversing, so the kart swings the way a reversing
                    // car does. A heading of exactly 360 is first reset to 0, the same angle.
                    currentCarState = CarState.TurnRight;

                    if (rotation == 360.0f)
                    {
                        rotation = 0.0f;
                    }

                    if (currentCarDirection == CarDirection.Forwards)
                    {
                        rotation -= VehicleTurnRate;
                    }
                    else if (currentCarDirection == CarDirection.Backwards)
                    {
                        rotation += VehicleTurnRate;
                    }
                    else
                    {
                        rotation -= VehicleTurnRate;
                    }
                }
                else if (leftAnalogueStick.X < -0.01 || rightAnalogueStick.X < -0.01)
                {
                    // Mirror of the right turn: a heading of exactly 0 becomes 360 before it is
                    // raised, or lowered when reversing.
                    currentCarState = CarState.TurnLeft;

                    if (rotation == 0.0f)
                    {
                        rotation = 360.0f;
                    }

                    if (currentCarDirection == CarDirection.Forwards)
                    {
                        rotation += VehicleTurnRate;
                    }
                    else if (currentCarDirection == CarDirection.Backwards)
                    {
                        rotation -= VehicleTurnRate;
                    }
                    else
                    {
                        rotation += VehicleTurnRate;
                    }
                }
                else
                {
                    currentCarState = CarState.Straight;
                }

                #endregion

                // Physics runs only in the Game camera state, so the kart does not move otherwise.
                ApplyPhysics();

                HandleCarAnimation();
            }
            #endregion

            HandleCarAnimation();

            base.Update(gameTime);
        }
        
        /// <summary>
        /// Computer-driven counterpart of Update. currentCarState is reset to Straight each call,
        /// and a NoState left by a finished evade or by a collision triggers a fresh ChooseState.
        /// The chosen behaviour then adds velocity before ApplyPhysics. wheelTurn is zeroed after
        /// animation, so the front wheels of an AI kart are drawn unsteered.
        /// </summary>
        public void UpdateAI(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            currentCarState = CarState.Straight;

            #region Player Controls
            if (Camera.instance.currentCameraState == CameraState.Game)
            {
                //Immunity Time

                //Count down immune time
                if (immune == true)
                {
                    immuneTimer += elapsedTime;
                    if (immuneTimer > 0.50f)
                    {
                        immune = false;
                    }
                }

                // NoState, set when an evade runs out of nearby rivals and by the collision
                // methods, means a new behaviour is picked this frame.
                if (currentAIState == AIState.NoState)
                {
                    currentAIState = ChooseState();
                }

                switch (currentAIState)
                {
                    case AIState.Attack:
                        {
                            UpdateAttack(gameTime);
                            break;
                        }
                    case AIState.Evade:
                        {
                            UpdateEvade(gameTime);
                            break;
                        }
                }

                ApplyPhysics();
            }
            #endregion

            HandleCarAnimation();

            wheelTurn = 0.0f;

            base.Update(gameTime);
        }

        // Decides which state the vehicle goes into
        #region AI Updates and Physics

        public AIState ChooseState()
        {
            // A rival counts as in view inside aiVisionRange minus hysterisisValue (90 with the
            // defaults). With one in view, a roll picks Attack or Evade and the nearest visible
            // rival becomes target. With none in view, the kart attacks the nearest rival within
            // 290 units, and if none is that close, target keeps its old value.
            AIState chosenState;
            bool rivalInView = false;
            foreach (Player player in GameManager.instance.playerList)
            {
                if (player.playerIndex != this.playerIndex)
                {
                    float distance = Vector3.Distance(position, player.vehicle.position);
                    if(distance < aiVisionRange - hysterisisValue)
                    {
                        rivalInView = true;
                    }
                }
            }
            
            if (rivalInView)
            {
                Random random = new Random();
                // Rolls 0 to 199 against attackEvadeRatio.
                int chance = random.Next(200);

                if (chance > attackEvadeRatio)
                {
                    chosenState = AIState.Attack;
                    float closest = aiVisionRange;
                    foreach (Player player in GameManager.instance.playerList)
                    {
                        if (player.playerIndex != this.playerIndex)
                        {
                            float distance = Vector3.Distance(position, player.vehicle.position);
                            if (distance < aiVisionRange - hysterisisValue && distance < closest)
                            {
                                closest = distance;
                                target = player.playerIndex;
                            }
                        }
                    }
                }
                else
                {
                    chosenState = AIState.Evade;
                    float closest = aiVisionRange;
                    foreach (Player player in GameManager.instance.playerList)
                    {
                        if (player.playerIndex != this.playerIndex)
                        {
                            float distance = Vector3.Distance(position, player.vehicle.position);
                            if (distance < aiVisionRange - hysterisisValue && distance < closest)
                            {
                                closest = distance;
                                target = player.playerIndex;
                                // Evade aims at the rival's position mirrored through this kart,
                                // position + (position - rival). Example: a kart at (10,0,0) and a
                                // rival at (30,0,0) give (-10,0,0), 20 units directly away.
                                targetPosition = (2.0f * position) - GameManager.instance.GetPlayer(target).vehicle.position;
                            }
                        }
                    }
                }
            }
            else
            {
                chosenState = AIState.Attack;
                // The fallback search uses a fixed 300-unit range instead of aiVisionRange.
                float closest = 300f;
                foreach (Player player in GameManager.instance.playerList)
                {
                    if (player.playerIndex != this.playerIndex)
                    {
                        float distance = Vector3.Distance(position, player.vehicle.position);
                        if (distance < 300f - hysterisisValue && distance < closest)
                        {
                            closest = distance;
                            target = player.playerIndex;
                        }
                    }
                }
            }

            return chosenState;
        }

        /// <summary>
        /// Recomputes the flee point from the target's current position each call, turns toward it
        /// by at most aiTurnSpeed degrees and drives forward at aiMoveSpeed. Once no rival is
        /// within 90 units (100 minus the hysterisis value), it sets NoState so the next UpdateAI
        /// chooses again. A null target player makes it choose at once.
        /// </summary>
        public void UpdateEvade(GameTime gameTime)
        {
            if(GameManager.instance.GetPlayer(target) != null)
            {
                targetPosition = (2.0f * position) - GameManager.instance.GetPlayer(target).vehicle.position;
                float turnToFaceAngle = TurnToFace(position, targetPosition, MathHelper.ToRadians(rotation), MathHelper.ToRadians(aiTurnSpeed));
                rotation = MathHelper.ToDegrees(turnToFaceAngle);
                velocity.X += (float)Math.Sin(MathHelper.ToRadians(rotation)) * aiMoveSpeed;
                velocity.Z += (float)Math.Cos(MathHelper.ToRadians(rotation)) * aiMoveSpeed;

                currentCarDirection = CarDirection.Forwards;

                bool rivalNear = false;
                foreach (Player player in GameManager.instance.playerList)
                {
                    if (player.playerIndex != this.playerIndex)
                    {
                        float distance = Vector3.Distance(position, player.vehicle.position);
                        if (distance < 100f - hysterisisValue)
                        {
                            rivalNear = true;
                        }
                    }
                }

                if (!rivalNear)
                {
                    currentAIState = AIState.NoState;
                }
            }
            else
            {
                currentAIState = ChooseState();
            }
        }

        /// <summary>
        /// Steers toward the target's current position and drives forward. It has no distance exit,
        /// so an attack ends only when the target lookup returns null or a collision method resets
        /// the state to NoState.
        /// </summary>
        public void UpdateAttack(GameTime gameTime)
        {
            if(GameManager.instance.GetPlayer(target) != null)
            {
                float turnToFaceAngle = TurnToFace(position, GameManager.instance.GetPlayer(target).vehicle.position, MathHelper.ToRadians(rotation), MathHelper.ToRadians(aiTurnSpeed));
                rotation = MathHelper.ToDegrees(turnToFaceAngle);
                velocity.X += (float)Math.Sin(MathHelper.ToRadians(rotation)) * aiMoveSpeed;
                velocity.Z += (float)Math.Cos(MathHelper.ToRadians(rotation)) * aiMoveSpeed;

                currentCarDirection = CarDirection.Forwards;
            }
            else
            {
                currentAIState = ChooseState();
            }
        }

        public void ApplyPhysics()
        {
            // Bounce speed loses 0.1 per call and is zeroed below 0.1, which also ends the bump.
            // Example: for a kart at height 0, DoBump gives a bounce of length about 2.24; it
            // shrinks by 0.1 per call and is cleared on the 22nd call.
            float speed = bounceVelocity.Length();
            speed -= 0.1f;

            if (speed < 0.1f)
            {
                isBumping = false;
                bounceVelocity = Vector3.Zero;
            }
            else
            {
                bounceVelocity = Vector3.Normalize(bounceVelocity) * speed;
            }

            position += bounceVelocity;

            // While isBumping is set, the driving velocity is ignored, so the kart cannot steer
            // out of a bounce.
            if (isBumping == false)
            {
                position += velocity;
            }

            // Gravity is a fixed downward step each call; with a bounce Y of 1, the kart rises a
            // little under 0.5 on the first bounce call and settles as the bounce shrinks.
            position += gravity;

            if (dead == true)
            {
                // zRot is the tumble angle in degrees that Draw applies as pitch once the kart is
                // dead.
                zRot += 5.0f;
            }

            // The ground clamp only limits downward motion; after death gravity.Y is positive, so
            // the kart keeps rising.
            if (position.Y < 0.0f)
            {
                position.Y = 0.0f;
            }

            // Clearing velocity makes control input a per-call displacement rather than
            // accumulated momentum.
            velocity = Vector3.Zero;
        }

        /// <summary>
        /// Returns a new heading in radians, moved from currentAngle toward the target by at most
        /// turnSpeed. atan2(z, -x) - pi/2 is the heading whose (sin, cos) points along (x, z): a
        /// target straight along +X gives atan2(0, -1) - pi/2 = pi/2, which matches movement adding
        /// to X at rotation 90 degrees. The difference is wrapped first, so the turn takes the
        /// shorter way round.
        /// </summary>
        private static float TurnToFace(Vector3 position, Vector3 faceThis,
                float currentAngle, float turnSpeed)
        {
            float x = faceThis.X - position.X;
            float z = faceThis.Z - position.Z;

            float desiredAngle = (float)Math.Atan2(z, -x);
            desiredAngle -= MathHelper.PiOver2;

            float difference = WrapAngle(desiredAngle - currentAngle);
            difference = MathHelper.Clamp(difference, -turnSpeed, turnSpeed);

            return WrapAngle(currentAngle + difference);
        }


        /// <summary>
        /// Brings an angle into the range -pi to pi by whole turns; for example, 3pi/2 becomes
        /// -pi/2.
        /// </summary>
        private static float WrapAngle(float radians)
        {
            while (radians < -MathHelper.Pi)
            {
                radians += MathHelper.TwoPi;
            }
            while (radians > MathHelper.Pi)
            {
                radians -= MathHelper.TwoPi;
            }
            return radians;
        }
        #endregion

        #region Collision Methods
        /// <summary>
        /// Treats boundary as a closed loop of points in the XZ plane and tests each edge,
        /// including the closing edge from the last point back to the first. The first edge within
        /// 10 units of the kart triggers DoBump and ends the scan, clearing any AI state so the
        /// next UpdateAI picks a new one. An empty array tests nothing.
        /// </summary>
        public void DoRingCollision(VertexPositionColor[] boundary)
        {
            for(int i = 0; i < boundary.Length; i++)
            {
                if (i != boundary.Length -1)
                {
                    Vector2 p1 = new Vector2(boundary[i].Position.X, boundary[i].Position.Z);
                    Vector2 p2 = new Vector2(boundary[i + 1].Position.X, boundary[i + 1].Position.Z);
                    Vector2 p3 = new Vector2(position.X, position.Z);

                    if (CalculateLineCollision(p1, p2, p3))
                    {
                        DoBump();
                        if (currentAIState == AIState.NoState)
                        {
                            return;
                        }
                        else
                        {
                            currentAIState = AIState.NoState;
                            return;
                        }
                    }
                }
                else
                {
                    Vector2 p1 = new Vector2(boundary[i].Position.X, boundary[i].Position.Z);
                    Vector2 p2 = new Vector2(boundary[0].Position.X, boundary[0].Position.Z);
                    Vector2 p3 = new Vector2(position.X, position.Z);

                    if (CalculateLineCollision(p1, p2, p3))
                    {
                        DoBump();
                        if (currentAIState == AIState.NoState)
                        {
                            return;
                        }
                        else
                        {
                            currentAIState = AIState.NoState;
                            return;
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Tests this kart's spike, fuel and chassis spheres against the same meshes of every other
        /// kart. Spikes and Chassis are matched by equality, but fuel by Contains, so any mesh with
        /// Fuel in its name counts. On the first overlap both karts are marked bumping and pushed
        /// apart, and soundOnce ends all three loops, so at most one contact is handled per call.
        /// </summary>
        public void DoCarCollision()
        {
            bool soundOnce = false;
            foreach (ModelMesh mesh in model.Meshes)
            {
                if (mesh.Name == "Spikes" || mesh.Name.Contains("Fuel") || mesh.Name == "Chassis")
                {
                    BoundingSphere m1BSphere = mesh.BoundingSphere;
                    Matrix m1WorldMat = transforms[mesh.ParentBone.Index];
                    // Shrinks the mesh-space sphere, centre and radius, by 0.6 before placing it
                    // with the bone's world matrix from the last Draw, giving a tighter hit area
                    // than the raw mesh bounds.
                    m1BSphere = m1BSphere.Transform(Matrix.CreateScale(0.6f) * m1WorldMat);

                    foreach (Player player in GameManager.instance.playerList)
                    {
                        Vehicle vehicle = player.vehicle;

                        if (vehicle != this)
                        {
                            foreach (ModelMesh vMesh in vehicle.model.Meshes)
                            {
                                if (vMesh.Name == "Spikes" || vMesh.Name.Contains("Fuel") || vMesh.Name == "Chassis")
                                {
                                    BoundingSphere m2BSphere = vMesh.BoundingSphere;
                                    Matrix m2WorldMat = vehicle.transforms[vMesh.ParentBone.Index];
                                    m2BSphere = m2BSphere.Transform(Matrix.CreateScale(0.6f) * m2WorldMat);

                                    if (m1BSphere.Intersects(m2BSphere))
                                    {
                                        // Only this kart's spikes touching the other kart's fuel
                                        // mesh cost a can, and the can is charged to that other
                                        // player.
                                        if (mesh.Name == "Spikes" && vMesh.Name.Contains("Fuel"))
                                        {
                                            player.HitGasCan();
                                        }

                                        soundOnce = true;
                                        isBumping = true;
                                        vehicle.isBumping = true;

                                        // Points from the other kart to this one, so DoReaction
                                        // with it pushes this kart away, and the negated vector
                                        // pushes the other kart the opposite way.
                                        Vector3 direction = position - vehicle.position;
                                        direction.Normalize();

                                        hitSound = SoundManager.instance.PlaySound("CarHit");

                                        DoReaction(direction);
                                        vehicle.DoReaction(-direction);
                                       

                                        if (currentAIState == AIState.NoState)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            currentAIState = AIState.NoState;
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        if (soundOnce)
                        {
                            break;
                        }
                    }
                    if (soundOnce)
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Pickup spheres are only moved to the pickup's position, with no rotation or scale. Gas
        /// cans and all other pickup types go to separate GameManager handlers.
        /// </summary>
        public void DoPickupCollision()
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                if (mesh.Name == "Spikes" || mesh.Name.Contains("Fuel") || mesh.Name == "Chassis")
                {
                    BoundingSphere m1BSphere = mesh.BoundingSphere;
                    Matrix m1WorldMat = transforms[mesh.ParentBone.Index];
                    m1BSphere = m1BSphere.Transform(Matrix.CreateScale(0.6f) * m1WorldMat);

                    foreach (Pickup pickup in PickupManager.instance.pickupList)
                    {
                        foreach (ModelMesh pMesh in pickup.model.Meshes)
                        {
                            BoundingSphere m2BSphere = pMesh.BoundingSphere;
                            m2BSphere = m2BSphere.Transform(Matrix.CreateTranslation(pickup.position));

                            // Marking the pickup dead at once means later meshes of this kart,
                            // which are still tested, cannot collect it again in the same call.
                            if (m1BSphere.Intersects(m2BSphere) && pickup.dead == false)
                            {
                                if (pickup.pickupType == PickupType.GasCan)
                                {
                                    GameManager.instance.HitGasPickup(playerIndex);
                                }
                                else
                                {
                                    GameManager.instance.HitSpeedPickup(playerIndex);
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
        /// Projects p3 onto the segment p1 to p2: t is the fraction along the segment, limited to
        /// its ends, and a hit means closer than 10 units. Example: p1 (0,0), p2 (100,0) and p3
        /// (50,8) give t = 5000/10000 = 0.5, closest point (50,0) and distance 8, so the result is
        /// true. When p1 equals p2, the division gives NaN, every comparison is false and the
        /// method returns false.
        /// </summary>
        public bool CalculateLineCollision(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            float dx = p2.X - p1.X;
            float dy = p2.Y - p1.Y;

            float t = ((p3.X - p1.X) * dx + (p3.Y - p1.Y) * dy) / (dx * dx + dy * dy);

            Vector2 closestPoint;

            if (t < 0)
            {
                closestPoint = p1; // Closest to p1
            }
            else if (t > 1)
            {
                closestPoint = p2; // Closest to p2
            }
            else
            {
                closestPoint = new Vector2(p1.X + t * dx, p1.Y + t * dy); // Closest to line
            }

            float distance = Vector2.Distance(p3, closestPoint);

            if (distance < 10f)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Bounces the kart toward the world origin (the negation of its position) with horizontal
        /// speed 2 and upward speed 1, rumbles the pad and cancels a running boost. isBumping makes
        /// ApplyPhysics ignore driving until the bounce decays.
        /// </summary>
        public void DoBump()
        {
            hitSound = SoundManager.instance.PlaySound("CarHit");

            InputState.instance.SetRumble(this.playerIndex, 0.25f, 0.25f, 0.25f);
            isBumping = true;

            Vector3 direction = -position;
            direction.Normalize();

            bounceVelocity.X = direction.X * 2.0f;
            bounceVelocity.Z = direction.Z * 2.0f;
            bounceVelocity.Y = 1.0f;

            if (isBoosting)
            {
                isBoosting = false;
                moveSpeed /= 3.0f;
            }
        }

        /// <summary>
        /// Sets a bounce of 1.5 along the given direction plus 1 upward, replacing any bounce in
        /// progress. It does not set isBumping; DoCarCollision sets that for both karts before
        /// calling it.
        /// </summary>
        public void DoReaction(Vector3 direction)
        {
            InputState.instance.SetRumble(this.playerIndex, 0.25f, 0.25f, 0.25f);

            bounceVelocity.X = direction.X * 1.5f;
            bounceVelocity.Z = direction.Z * 1.5f;
            bounceVelocity.Y = 1.0f;

            if (isBoosting)
            {
                isBoosting = false;
                moveSpeed /= 3.0f;
            }
        }

        /// <summary>
        /// Does nothing while immune. Otherwise it removes a can and spawns an explosion. With cans
        /// left, it starts 0.5 s of immunity. On the last can it marks the kart dead and rewrites
        /// gravity, so each ApplyPhysics call then moves the kart 2 up and 1.5 along its heading,
        /// added to any existing gravity X and Z.
        /// </summary>
        public void DoCanExplosion()
        {
            if (immune == false)
            {
                noOfCans--;
            
                ParticleSystem.instance.CreateExplosion(position);

                if (noOfCans > 0)
                {
                    immune = true;
                    immuneTimer = 0.0f;

                    InputState.instance.SetRumble(this.playerIndex, 0.25f, 0.25f, 0.25f);

                    explosionSound = SoundManager.instance.PlaySound("SmallExplosion");
                }
                else
                {
                    dead = true;

                    gravity.X += (float)Math.Sin(MathHelper.ToRadians(rotation)) * 1.5f;
                    gravity.Z += (float)Math.Cos(MathHelper.ToRadians(rotation)) * 1.5f;
                    gravity.Y = 2.0f;
                    InputState.instance.SetRumble(this.playerIndex, 0.50f, 0.50f, 0.50f);

                    explosionSound = SoundManager.instance.PlaySound("ExplosionShort");
                    // A collision sound from this kart that is still playing is stopped so it does
                    // not run over the final explosion.
                    if (hitSound != null && hitSound.IsPlaying)
                    {
                        SoundManager.instance.StopSound(hitSound);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Wheel spin steps 5 degrees per call and wraps between 0 and 360. Steering steps 5
        /// degrees toward plus or minus 15, positive for left, so full lock takes three calls, and
        /// it snaps back to 0 when the kart goes straight. A stopped kart keeps its last spin
        /// angle.
        /// </summary>
        public void HandleCarAnimation()
        {
            if (currentCarDirection == CarDirection.Forwards)
            {
                wheelRotation += 5f;

                if(wheelRotation > 360.0f )
                {
                    wheelRotation = 0.0f;
                }
            }
            else if (currentCarDirection == CarDirection.Backwards)
            {
                wheelRotation -= 5;

                if (wheelRotation < 0.0f)
                {
                    wheelRotation = 360.0f;
                }
            }

            if (currentCarState == CarState.TurnLeft)
            {
                wheelTurn += 5f;

                if (wheelTurn > 15.0f )
                {
                    wheelTurn = 15.0f;
                }
            }
            else if (currentCarState == CarState.TurnRight)
            {
                wheelTurn -= 5f;

                if (wheelTurn < -15.0f)
                {
                    wheelTurn = -15.0f;
                }
            }
            else
            {
                wheelTurn = 0.0f;
            }
        }

        /// <summary>
        /// Builds the world matrix (yaw, plus pitch by zRot once dead) and writes it into the root
        /// bone. It then applies wheel spin about X, and steering about Z for the front wheels, on
        /// top of the stored bind transforms. Copying absolute transforms afterwards refreshes the
        /// array that the collision methods read.
        /// </summary>
        public override void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
            wm = Matrix.Identity;

            if (dead == true)
            {
                wm = Matrix.CreateFromYawPitchRoll(MathHelper.ToRadians(rotation), MathHelper.ToRadians(zRot), 0f);
            }
            else
            {
                wm = Matrix.CreateRotationY(MathHelper.ToRadians(rotation));
            }
            
            wm *= Matrix.CreateTranslation(position);

            model.Root.Transform = wm;


            Matrix rotationMatrix = Matrix.CreateRotationX(MathHelper.ToRadians(wheelRotation));
            Matrix turnMatrix = Matrix.CreateRotationZ(MathHelper.ToRadians(wheelTurn));

            leftBackWheelBone.Transform = rotationMatrix * leftBackWheelTransform;
            rightBackWheelBone.Transform = rotationMatrix * rightBackWheelTransform;

            leftFrontWheelBone.Transform = rotationMatrix * turnMatrix * leftFrontWheelTransform;
            rightFrontWheelBone.Transform = rotationMatrix * turnMatrix * rightFrontWheelTransform;
         
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (Effect effect in mesh.Effects)
                {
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
                        // The tint goes to the shader as 0 to 1 RGB; for example, Color.Orange
                        // (255, 165, 0) becomes (1, about 0.65, 0).
                        effect.Parameters["TargetColor"].SetValue(new Vector3(actualColour.R / 255.0f, actualColour.G / 255.0f, actualColour.B / 255.0f));
                    }
                }
                // Fuel meshes are hidden as cans are lost: at 2 cans the Fuel mesh is hidden, and
                // at 1 Fuel04 is hidden as well. Any other count, 3 and 0 included, draws every
                // mesh.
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
                else
                {
                    mesh.Draw();
                }
            }

            Matrix shadowWorld;

            // The shadow is drawn only while alive and uses just the heading and the XZ position.
            // Its height is 0.05 plus 0.01 times the value GameManager returns for this player (2
            // gives 0.07), so overlapping shadows of different players sit at different heights.
            if (!dead)
            {
                shadowWorld = Matrix.CreateRotationY(MathHelper.ToRadians(rotation));
                shadowWorld *= Matrix.CreateTranslation(position.X, 0.05f + 0.01f * GameManager.instance.GetIndex(playerIndex), position.Z);

                shadowModel.CopyAbsoluteBoneTransformsTo(shadowTransforms);

                foreach (ModelMesh mesh in shadowModel.Meshes)
                {
                    foreach (BasicEffect effect in mesh.Effects)
                    {
                        effect.LightingEnabled = true;
                        effect.AmbientLightColor = new Vector3(0.6f, 0.7f, 0.9f);
                        effect.DirectionalLight0.DiffuseColor = new Vector3(1f, 0.9f, 0.8f);
                        effect.Projection = proj;
                        effect.View = view;
                        effect.World = shadowTransforms[mesh.ParentBone.Index] * shadowWorld;
                    }
                    mesh.Draw();
                }
            }
        }
    }
}
