/*
 * Pools three Pickup objects and spawns, updates and draws them. A slot is free while its dead
 * flag is set. Spawning takes the first free slot in list order and does nothing when none is
 * free. SpawnPickupOnline returns the type code and position it chose, and GeneratePickup places a
 * pickup from such a pair, using 0 for gas can and 1 for speed boost. Draw reads view and
 * projection from the Camera singleton, and Initialise must run before Draw.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace BalloonCars
{
    public class PickupManager
    {
        public static PickupManager instance;

        private ContentManager content;

        private Random rand = new Random();

        public List<Pickup> pickupList = new List<Pickup>();

        /// <summary>
        /// The pool size is fixed at three here, which caps how many pickups can be live at once.
        /// </summary>
        public PickupManager()
        {
            instance = this;
            for (int i = 0; i < 3; i++)
            {
                Pickup pickup = new Pickup();
                pickupList.Add(pickup);
            }
        }

        /// <summary>
        /// Marks every slot free and restores the fast-fall state, so the next spawn in each slot
        /// drops from its start height.
        /// </summary>
        public void Reset()
        {
            foreach (Pickup current in pickupList)
            {
                current.dead = true;
                current.direction = 2;
            }
        }

        public void Initialise(ContentManager c)
        {
            content = c;
            foreach (Pickup current in pickupList)
            {
                current.Initialise(content);
            }
        }

        /// <summary>
        /// roll in 0..199 gives a gas can for 101..199, which is 99 of 200 values, and speed boost
        /// otherwise. X and Z fall in -50..49, and the drop starts at Y = 200. When no slot is
        /// free, the roll is discarded. The reused slot keeps its current direction, and only Reset
        /// sets it back to 2.
        /// </summary>
        public void SpawnPickup()
        {
            int roll = rand.Next(200);
            int x = rand.Next(100) - 50;
            int y = 200;
            int z = rand.Next(100) - 50;
            Pickup pickup = null;
            foreach (Pickup current in pickupList)
            {
                if (current.dead)
                {
                    pickup = current;
                    break;
                }
            }
            if (pickup != null)
            {
                if (roll > 100)
                {
                    pickup.SetPickupType(PickupType.GasCan);
                    pickup.position = new Vector3(x, y, z);
                    pickup.dead = false;
                }
                else
                {
                    pickup.SetPickupType(PickupType.SpeedBoost);
                    pickup.position = new Vector3(x, y, z);
                    pickup.dead = false;
                }
            }
        }

        /// <summary>
        /// pos is set even when no slot is free; type stays -1 in that case, so the caller can tell
        /// that nothing spawned. The odds match SpawnPickup: a roll of 101..199 gives type 0.
        /// </summary>
        public void SpawnPickupOnline(out int type, out Vector3 pos)
        {
            int roll = rand.Next(200);
            int x = rand.Next(100) - 50;
            int y = 200;
            int z = rand.Next(100) - 50;
            pos = new Vector3(x, y, z);
            Pickup pickup = null;
            type = -1;
            foreach (Pickup current in pickupList)
            {
                if (current.dead)
                {
                    pickup = current;
                    break;
                }
            }
            if (pickup != null)
            {
                if (roll > 100)
                {
                    pickup.SetPickupType(PickupType.GasCan);
                    pickup.position = pos;
                    pickup.dead = false;
                    type = 0;
                }
                else
                {
                    pickup.SetPickupType(PickupType.SpeedBoost);
                    pickup.position = pos;
                    pickup.dead = false;
                    type = 1;
                }
            }
        }

        /// <summary>
        /// Any type other than 0, including -1, spawns a speed boost, and the call is ignored when
        /// no slot is free. As in SpawnPickup, the slot's direction is left unchanged.
        /// </summary>
        public void GeneratePickup(Vector3 pos, int type)
        {
            Pickup pickup = null;
            foreach (Pickup current in pickupList)
            {
                if (current.dead)
                {
                    pickup = current;
                    break;
                }
            }
            if (pickup != null)
            {
                if (type == 0) // Gas
                {
                    pickup.SetPickupType(PickupType.GasCan);
                    pickup.position = pos;
                    pickup.dead = false;
                }
                else
                {
                    pickup.SetPickupType(PickupType.SpeedBoost);
                    pickup.position = pos;
                    pickup.dead = false;
                }
            }
        }

        /// <summary>
        /// Only live pickups advance; dead ones keep their last position and state until they are
        /// reused.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            foreach (Pickup current in pickupList)
            {
                if (!current.dead)
                {
                    current.Update(gameTime);
                }
            }
        }

        /// <summary>
        /// Dead slots are skipped, so a pickup disappears from view as soon as its dead flag is
        /// set.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            foreach (Pickup current in pickupList)
            {
                if (!current.dead)
                {
                    current.Draw(gameTime, Camera.instance.viewMatrix, Camera.instance.projMatrix);
                }
            }
        }
    }

}
