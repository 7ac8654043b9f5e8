/*
 * Whether a car is stopped, moving forwards, or moving backwards.
 */
using Microsoft.Xna.Framework;

namespace BalloonCars
{
    public enum CarDirection
    {
        Stopped,
        Forwards,
        Backwards
    };
}
