/*
 * Abstract base for world objects that holds a position, a rotation in degrees and a velocity, and
 * gives subclasses empty Initialise, Reset, Update and Draw hooks to override. Two placement
 * methods put an object on a fixed start spot: SetPos picks it by local controller slot, and
 * SetPosOnline picks it by the object's index among the gamers in the NetworkManager session.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;

namespace BalloonCars
{
    public abstract class Entity
    {
        public Vector3 position;

        /// <summary>
        /// Degrees, not radians: subclasses such as Pickup pass it through MathHelper.ToRadians
        /// when they build the world matrix.
        /// </summary>
        public float rotation;

        public Vector3 velocity;

        public virtual void Initialise(ContentManager content)
        {
        }

        /// <summary>
        /// Places each of the four local players on a corner of a 100 by 100 square around the
        /// origin, turned to face the centre; for example player one sits at (50, 0, 50) with
        /// rotation 225.
        /// </summary>
        public void SetPos(PlayerIndex playerIndex)
        {
            if (playerIndex == PlayerIndex.One)
            {
                position = new Vector3(50f, 0f, 50f);
                rotation = 225f;
            }
            else if (playerIndex == PlayerIndex.Two)
            {
                position = new Vector3(-50f, 0f, 50f);
                rotation = 135f;
            }
            else if (playerIndex == PlayerIndex.Three)
            {
                position = new Vector3(50f, 0f, -50f);
                rotation = 315f;
            }
            else if (playerIndex == PlayerIndex.Four)
            {
                position = new Vector3(-50f, 0f, -50f);
                rotation = 45f;
            }
        }

        /// <summary>
        /// Start spots depend on how many gamers are in the session: two face off at x = 75 and x =
        /// -75, three use two corners plus (0, 0, -75), and four use the same corners as SetPos.
        /// Any other gamer count, or an index outside 0..count-1, leaves position and rotation
        /// unchanged.
        /// </summary>
        public void SetPosOnline(int index)
        {
            if (NetworkManager.instance.networkSession.AllGamers.Count == 2)
            {
                if (index == 0)
                {
                    position = new Vector3(75f, 0f, 0f);
                    rotation = 270f;
                }
                else if (index == 1)
                {
                    position = new Vector3(-75f, 0f, 0f);
                    rotation = 90f;
                }
            }
            else if (NetworkManager.instance.networkSession.AllGamers.Count == 3)
            {
                if (index == 0)
                {
                    position = new Vector3(50f, 0f, 50f);
                    rotation = 225f;
                }
                else if (index == 1)
                {
                    position = new Vector3(-50f, 0f, 50f);
                    rotation = 135f;
                }
                else if (index == 2)
                {
                    position = new Vector3(0f, 0f, -75f);
                    rotation = 0f;
                }
            }
            else if (NetworkManager.instance.networkSession.AllGamers.Count == 4)
            {
                if (index == 0)
                {
                    position = new Vector3(50f, 0f, 50f);
                    rotation = 225f;
                }
                else if (index == 1)
                {
                    position = new Vector3(-50f, 0f, 50f);
                    rotation = 135f;
                }
                else if (index == 2)
                {
                    position = new Vector3(50f, 0f, -50f);
                    rotation = 315f;
                }
                else if (index == 3)
                {
                    position = new Vector3(-50f, 0f, -50f);
                    rotation = 45f;
                }
            }
        }

        public virtual void Reset()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime, Matrix view, Matrix proj)
        {
        }
    }
}
