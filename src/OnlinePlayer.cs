/*
 * Represents one gamer in an online match, pairing an OnlineVehicle with an OnlineAvatar that is
 * moved onto the vehicle's pose. For the local player, UpdateOnline calls UpdateManual, which
 * drives the vehicle from input; DoCollisions then resolves hits. For other players,
 * UpdateRemoteDetails copies pose, death and can count received from the network, and
 * UpdateRemoteTimers advances the timers. Both paths share one life cycle: a dead vehicle counts
 * playerDeadTime, the player is marked out after 3 s, and an out player is neither updated nor
 * drawn. HasWon switches both paths to a spin, and Reset restores everything for the next match.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace BalloonCars
{
    public class OnlinePlayer : Entity
    {
        InputState input = InputState.instance;


        /// <summary>
        /// The car this player drives or mirrors; its pose is copied to avatar on each update.
        /// </summary>
        public OnlineVehicle vehicle;
        public OnlineAvatar avatar = new OnlineAvatar();
        public Gamer gamer;
        public Texture2D gamerPic;

        /// <summary>
        /// Spawn slot and network id; -1 until SetID is called.
        /// </summary>
        public int index = -1;
        /// <summary>
        /// Seconds since the vehicle died; past 3 s the player is marked out and this returns to 0.
        /// </summary>
        public float playerDeadTime = 0f;
        /// <summary>
        /// Once true, every update path and Draw skip this player until Reset.
        /// </summary>
        public bool playerOut = false;
        bool wonGame = false;
        public bool isSpeeding = false;
        /// <summary>
        /// Seconds of speed boost used; the boost ends at 10 s.
        /// </summary>
        public float speedTimer = 0f;
        public UsableColour playerColour = UsableColour.White;
        /// <summary>
        /// Mirrors vehicle.noOfCans; both start at 3 and are set together on reset and on remote
        /// updates.
        /// </summary>
        public int noOfGasCans = 3;

        /// <summary>
        /// The gamer picture is fetched with GetProfile while the player is being constructed.
        /// </summary>
        public OnlinePlayer(NetworkGamer gamer)
        {            
            vehicle = new OnlineVehicle();
            this.gamer = gamer;
            gamerPic = gamer.GetProfile().GamerPicture;
        }
        //Loads relevant content for online play
        public override void Initialise(ContentManager content)
        {            
            vehicle.Initialise(content);
        }
        //Resets the vehicle and avatar for a new match while online
        public override void Reset()
        {
           // Spawn positions come from index, so SetID must run before Reset; the avatar is then
           // moved onto the vehicle's new pose.
           wonGame = false;
           vehicle.SetPosOnline(index);
           avatar.SetPosOnline(index);
           avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
           vehicle.dead = false;
           vehicle.noOfCans = 3;
            noOfGasCans = 3;
           vehicle.velocity = Vector3.Zero;
           // Gravity is restored to its starting pull of 0.5 downwards.
           vehicle.gravity = new Vector3(0, -0.5f, 0);
            playerOut = false;
            playerDeadTime = 0f;
            avatar.SetAnimationState(AnimationState.Ingame);

            vehicle.boostReady = true;
            vehicle.boostRechargeTimer = 0f;
            vehicle.boostTimer = 0f;
            vehicle.isBoosting = false;

            vehicle.bounceVelocity = Vector3.Zero;
            vehicle.currentCarDirection = CarDirection.Stopped;
            vehicle.currentCarState = CarState.Straight;
            vehicle.wheelTurn = 0;
            // Called last so that it sees the reset direction, steering state and wheel turn.
            vehicle.HandleCarAnimation();
        }
        /// <summary>
        /// Keeps the player, vehicle and avatar on the same id.
        /// </summary>
        public void SetID(int id) 
        {
            index = id;
            vehicle.index = id;
            if (avatar != null)
            {
                avatar.SetID(id);
            }
        }
        /// <summary>
        /// From now on both update paths spin the vehicle instead of driving it, while the avatar
        /// plays its win animation.
        /// </summary>
        public void HasWon()
        {
            avatar.SetAnimationState(AnimationState.Win);
            wonGame = true;
        }
        /// <summary>
        /// The can count drops only when the vehicle is not immune, but the explosion plays either
        /// way.
        /// </summary>
        public void HitGasCan()
        {
            if (!vehicle.immune)
            {
                noOfGasCans--;
            }
            vehicle.DoCanExplosion();
        }
        //Updates this player on the local player's machine
        public void UpdateOnline(GameTime gameTime, PlayerIndex playerIndex)
        {
            // Unlike the remote path, the speed timer below keeps running even when the player is
            // dead or out.
            UpdateManual(gameTime, playerIndex);

            if (isSpeeding)
            {
                speedTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (speedTimer >= 10f)
                {
                    speedTimer = 0f;
                    isSpeeding = false;
                    // After 10 s the boosted speed is divided by 1.5, so a moveSpeed of 15 returns
                    // to 10.
                    vehicle.moveSpeed /= 1.5f;
                }
            }
            base.Update(gameTime);
        }
        //Called on player's who other players are driving
        public void UpdateRemoteDetails(Vector3 pos, float rot, bool dead, int cans)
        {
            // Values are written straight from the network with no smoothing, and the can count
            // goes into both counters.
            vehicle.position = pos;
            vehicle.rotation = rot;
            vehicle.dead = dead;
            noOfGasCans = cans;
            vehicle.noOfCans = cans;
            avatar.SetPosRot(pos, rot, dead);
        }
        /// <summary>
        /// Advances timers and animation for a remote player; boost and immunity time only count
        /// while the vehicle is alive.
        /// </summary>
        public void UpdateRemoteTimers(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;            
            if (!playerOut)
            {
                if (!wonGame)
                {
                    if (!vehicle.dead)
                    {
                        avatar.Update(gameTime);
                        if (isSpeeding)
                        {
                            speedTimer += elapsedTime;
                            if (speedTimer >= 10f)
                            {
                                speedTimer = 0f;
                                isSpeeding = false;
                                vehicle.moveSpeed /= 1.5f;
                            }
                        }
                        if (vehicle.immune)
                        {
                            vehicle.immuneTimer += elapsedTime;
                            // Immunity ends once immuneTimer passes 0.5 s.
                            if (vehicle.immuneTimer > 0.5f)
                            {
                                vehicle.immune = false;
                            }
                        }
                    }
                    else
                    {
                        playerDeadTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // The dead car's zRot grows by 5 on every update.
                        vehicle.zRot += 5f;
                        avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                        avatar.Update(gameTime);
                        if (playerDeadTime > 3f)
                        {
                            playerOut = true;
                            playerDeadTime = 0;
                        }
                    }
                }
                else
                {
                    // The winner's car turns by 2 units of rotation on every update.
                    vehicle.rotation += 2f;
                    avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                    avatar.Update(gameTime);
                }
            }
        }
        //So called because update handles this character directly rather than via the network
        public void UpdateManual(GameTime gameTime, PlayerIndex playerIndex)
        {
            //If player is out, don't bother
            if (!playerOut)
            {
                if (!wonGame)
                {
                    if (!vehicle.dead)
                    {
                        // Drives the vehicle from the controller at playerIndex, then moves the
                        // avatar onto the vehicle's new pose.
                        vehicle.UpdateOnline(gameTime, playerIndex);
                        avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                        avatar.Update(gameTime);
                        
                    }
                    else
                    {
                        playerDeadTime += (float)gameTime.ElapsedGameTime.TotalSeconds;
                        // A dead car gets physics only and no input, so it keeps moving under
                        // velocity and gravity until the player is out.
                        vehicle.ApplyPhysics();
                        avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                        avatar.Update(gameTime);
                        if (playerDeadTime > 3f)
                        {
                            playerOut = true;
                            playerDeadTime = 0;
                        }
                    }
                }
                else
                {
                    vehicle.rotation +=  2f;
                    avatar.SetPosRot(vehicle.Position(), vehicle.Rotation(), vehicle.dead);
                    avatar.Update(gameTime);
                }
            }
        }
        /// <summary>
        /// Dead vehicles are skipped; live ones test the ring boundary, then other cars, then
        /// pickups, in that order.
        /// </summary>
        public void DoCollisions(VertexPositionColor[] boundary)
        {
            //only do collisions if player is alive
            if (!vehicle.dead)
            {
                vehicle.DoRingCollision(boundary);
                vehicle.DoCarCollision();
                vehicle.DoPickupCollision();
            }
        }
        //Collisions for remote players
        public void DoRemoteCollisions()
        {
            // Remote vehicles run one combined collision check, and only while alive.
            if (!vehicle.dead)
            {
                vehicle.DoRemoteCollision();
            }
        }
        public override void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
            // An out player is not drawn; dead players still are until 3 s have passed.
            if (!playerOut)
            {
                vehicle.Draw(gameTime, view, proj);
                avatar.Draw(gameTime, view, proj);
            }
        }
    }
}
