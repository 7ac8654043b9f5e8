/*
 * Plain record for one controller vibration request: the target player, a duration, left and right
 * motor strengths, and a timer that starts at zero with isFinished cleared.
 */
using Microsoft.Xna.Framework;

using Microsoft.Xna.Framework.Input;

namespace BalloonCars
{
    class Rumble
    {
        public  float duration;
        public  float lMotor;
        public  float rMotor;

        public float timer;

        public bool isFinished;

        public PlayerIndex index;
        public Rumble(PlayerIndex p, float d, float lM, float rM)
        {
            index = p;
            timer = 0f;
            isFinished = false;
            duration = d;
            lMotor = lM;
            rMotor = rM;
        }
    }
}
