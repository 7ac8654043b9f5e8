/*
 * Holds one particle's state in public fields for other code to move and draw. Init marks it
 * inactive and resets a few fields, and Spawn makes it active again with new values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BalloonCars
{
    public class Particle
    {
        public bool active;
        public Vector3 position;
        public EParticleStyle particleStyle;
        public Vector3 velocity;
        public float currentRotation;
        public float rotationValue;
        public float life;
        public float totalLife;
        public Color colourModifier;
        public float alpha;

        public void Init()
        {
            active = false;
            position = Vector3.Zero;
            particleStyle = EParticleStyle.Default;

            life = 0.0f;

            colourModifier = Color.White;
        }

        /// <summary>
        /// Spawn leaves currentRotation and colourModifier as they were. The rotation argument is
        /// stored in rotationValue.
        /// </summary>
        public void Spawn(float life, float totalLife, EParticleStyle particleStyle, Vector3 position, Vector3 vel, float rotation, float alpha)
        {
            active = true;

            this.life = life;
            this.totalLife = totalLife;
            this.particleStyle = particleStyle;
            this.position = position;

            this.velocity = vel;

            this.rotationValue = rotation;
            this.alpha = alpha;
        }
    }
}
