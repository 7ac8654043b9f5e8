/*
 * Steering state of a car: turning left, turning right, or straight.
 */
using Microsoft.Xna.Framework;

namespace BalloonCars
{
    public enum CarState
    {
        TurnLeft,
        TurnRight,
        Straight
    };
}
