/*
 * Particle effect styles: the default style or an explosion.
 */
using Microsoft.Xna.Framework;

namespace BalloonCars
{
    public enum EParticleStyle
    {
        Default,
        Explosion,
    }
}
