/*
 * Kinds of pickup: a speed boost or a gas can.
 */
using Microsoft.Xna.Framework;

namespace BalloonCars
{
    public enum PickupType
    {
        SpeedBoost,
        GasCan
    }
}
