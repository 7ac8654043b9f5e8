/*
 * AI modes: attacking, evading, or NoState for neither.
 */
using Microsoft.Xna.Framework;

namespace BalloonCars
{
    public enum AIState
    {
        Attack,
        Evade,
        NoState
    }
}
