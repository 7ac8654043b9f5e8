/*
 * Holds one racer, human or computer, made of a vehicle and an avatar that rides it. For a human
 * player the constructor picks the signed-in gamer at the given index. Initialise must then be
 * given a content manager to load the vehicle and avatar, and it picks a random colour and avatar
 * for computer players. Each Update drives the vehicle by pad or AI, keeps the avatar on the
 * vehicle, times out a speed boost, and moves the player through alive, dead and out states. Reset
 * restores round-start values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BalloonCars
{
    public class Player : Entity
    {
        private InputState input = InputState.instance;
        public Vehicle vehicle;
        public Avatar avatar = new Avatar();
        public PlayerIndex playerIndex;
        public Gamer gamer;
        public Texture2D gamerPic;
        public bool isReady;
        /// <summary>
        /// Seconds since the vehicle died; once it passes 3 the player is out.
        /// </summary>
        public float playerDeadTime;
        public bool playerOut;
        private bool wonGame;
        public bool isAIControlled;
        public bool isSpeeding;
        /// <summary>
        /// Seconds since isSpeeding was set; at 10 the boost ends.
        /// </summary>
        public float speedTimer;
        public int noOfGasCans = 3;  //assigned to 3 as it's the default per round      
        public UsableColour playerColour = UsableColour.White;
        // One generator for every player, so computer players set up within the same clock tick
        // still draw their own colours.
        private static Random rand = new Random();

        public Player(PlayerIndex index, bool aiPlayer)
        {
            isAIControlled = aiPlayer;
            vehicle = new Vehicle(index);
            playerIndex = index;
            // Human players take their gamer and gamer picture from the signed-in gamer at the
            // same index. Computer players never assign either field.
            if (!isAIControlled)
            {
                gamer = SignedInGamer.SignedInGamers[index];
                gamerPic = gamer.GetProfile().GamerPicture;
            }
        }

        public override void Initialise(ContentManager content) //pass the correct content manager so that the models are loaded, NOT the global
        {
            // The vehicle is initialised before its colour is set, and the avatar description is
            // set before avatar.Initialise loads it.
            vehicle.Initialise(content);
            if (isAIControlled)
            {
                // rand.Next(10) yields 0 to 9, which is cast straight to a colour value.
                playerColour = (UsableColour)rand.Next(10);
                vehicle.SetActualColour(playerColour);
                avatar.SetDescription(AvatarDescription.CreateRandom(), playerIndex);
            }
            else
            {
                avatar.SetDescription(Gamer.SignedInGamers[playerIndex].Avatar, playerIndex);
            }
            avatar.Initialise(content);
            vehicle.SetPos(playerIndex);
            avatar.SetPos(playerIndex);
        }

        public void SetAIDifficulty(AIDifficulty diff)
        {
            // Each step up in difficulty raises move speed, turn speed and vision range (vision
            // stays at 135 from Hard up) and lowers attackEvadeRatio. Any value other than Easy,
            // Medium or Hard gets the fastest settings.
            if (diff == AIDifficulty.Easy)
            {
                vehicle.aiMoveSpeed = 0.8f;
                vehicle.aiTurnSpeed = 2.5f;
                vehicle.attackEvadeRatio = 175;  //define how much the player likes to do A or B  175 = almost never attacks
                vehicle.aiVisionRange = 75;
            }
            else if (diff == AIDifficulty.Medium)
            {
                vehicle.aiMoveSpeed = 1.1f;
                vehicle.aiTurnSpeed = 3.2f;
                vehicle.attackEvadeRatio = 100;
                vehicle.aiVisionRange = 100;
            }
            else if (diff == AIDifficulty.Hard)
            {
                vehicle.aiMoveSpeed = 1.5f;
                vehicle.aiTurnSpeed = 3.4f;
                vehicle.attackEvadeRatio = 50;
                vehicle.aiVisionRange = 135;
            }
            else //insane
            {
                vehicle.aiMoveSpeed = 2.0f;
                vehicle.aiTurnSpeed = 4f;
                vehicle.attackEvadeRatio = 20; //attack most of the time
                vehicle.aiVisionRange = 135;
            }
        }

        public override void Reset()
        {
            // Puts the player back at the start position for their index and restores round-start
            // values. These are three gas cans on both player and vehicle, zero velocity, a
            // downward gravity of 0.5, boost ready, and the car stopped and straight.
            // HandleCarAnimation runs last so the car's animation matches the cleared steering and
            // direction.
            wonGame = false;
            vehicle.SetPos(playerIndex);
            avatar.SetPos(playerIndex);
            avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
            vehicle.dead = false;
            vehicle.noOfCans = 3;
            noOfGasCans = 3;
            vehicle.velocity = Vector3.Zero;
            vehicle.gravity = new Vector3(0, -0.5f, 0);
            playerOut = false;
            playerDeadTime = 0;
            avatar.SetAnimationState(AnimationState.Ingame);
            vehicle.boostReady = true;
            vehicle.boostRechargeTimer = 0;
            vehicle.boostTimer = 0;
            vehicle.isBoosting = false;
            vehicle.bounceVelocity = Vector3.Zero;

            vehicle.currentCarDirection = CarDirection.Stopped;
            vehicle.currentCarState = CarState.Straight;
            vehicle.wheelTurn = 0;
            vehicle.HandleCarAnimation();
        }

        public void HasWon()
        {
            avatar.SetAnimationState(AnimationState.Win);
            wonGame = true;
        }

        public void HitGasCan()
        {
            // An immune vehicle keeps its can count, but the explosion plays either way.
            if (vehicle.immune == false)
                noOfGasCans--;
            vehicle.DoCanExplosion();
        }

        public override void Update(GameTime gameTime)
        {
            if (!isAIControlled)
            {
                UpdateManual(gameTime);
            }
            else
            {
                UpdateAI(gameTime);
            }

            // When the boost expires, the speed is divided by 1.5 and the timer is reset; e.g. an
            // AI aiMoveSpeed of 1.65 drops to 1.1. AI vehicles use aiMoveSpeed and human ones use
            // moveSpeed.
            if (isSpeeding)
            {
                speedTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (speedTimer >= 10.0f)
                {
                    speedTimer = 0;
                    isSpeeding = false;
                    if (isAIControlled)
                    {
                        vehicle.aiMoveSpeed /= 1.5f;
                    }
                    else
                    {
                        vehicle.moveSpeed /= 1.5f;
                    }
                }
            }

            base.Update(gameTime);
        }

        public void UpdateManual(GameTime gameTime)
        {
            // The nested checks set the state order. An out player is not updated at all, and a
            // winner only spins. A dead vehicle only falls under physics while playerDeadTime
            // counts up. Otherwise the vehicle takes pad input. In every state but out, the avatar
            // is moved to the vehicle's position and rotation each frame.
            if (playerOut == false)
            {
                if (wonGame == false)
                {
                    if (vehicle.dead == false)
                    {
                        vehicle.Update(gameTime);
                        avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                        avatar.Update(gameTime);
                    }
                    else
                    {
                        playerDeadTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        vehicle.ApplyPhysics();
                        avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                        avatar.Update(gameTime);

                        //how many seconds to wait after being killed before balloons detach and you
                        //are left to float into abyss
                        if (playerDeadTime > 3)
                        {
                            playerOut = true;
                            playerDeadTime = 0;
                        }
                    }
                }
                else
                {
                    // Adds 2.0 to the rotation every frame the player has won.
                    vehicle.rotation += 2.0f;  //spin
                    avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                    avatar.Update(gameTime);
                }
            }
        }

        public void UpdateAI(GameTime gameTime)
        {
            // Follows the same states as UpdateManual, but a live vehicle is steered by
            // vehicle.UpdateAI.
            if (playerOut == false)
            {
                if (wonGame == false)
                {
                    if (vehicle.dead == false)
                    {
                        vehicle.UpdateAI(gameTime);
                        avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                        avatar.Update(gameTime);
                    }
                    else
                    {
                        playerDeadTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        vehicle.ApplyPhysics();
                        avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                        avatar.Update(gameTime);

                        // Uses the same 3-second limit as UpdateManual before the player is out.
                        if (playerDeadTime > 3)
                        {
                            playerOut = true;
                            playerDeadTime = 0;
                        }
                    }
                }
                else
                {
                    vehicle.rotation += 2.0f;
                    avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                    avatar.Update(gameTime);
                }
            }
        }

        public void DoCollisions(VertexPositionColor[] boundary)
        {
            // Dead vehicles skip all collision checks. Live ones check the ring boundary, then
            // other cars, then pickups.
            if (!vehicle.dead)
            {
                vehicle.DoRingCollision(boundary);
                vehicle.DoCarCollision();
                vehicle.DoPickupCollision();
            }
        }

        public override void  Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
            // Once out, the player is no longer drawn.
            if (playerOut == false)
            {
                vehicle.Draw(gameTime, view, proj);
                avatar.Draw(gameTime, view, proj);
            }
        }
    }
}
