/*
 * Trail emitter: its owner (a bullet, a shell, an explosion piece) passes it its new position
 * every update, and it adds particles to its ParticleSystem at a steady rate, spread evenly along
 * the path moved since the last update and given the owner's velocity. Pooled by
 * ParticleEmitterCollection: active from Reset until Stop.
 */
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public sealed class ParticleEmitter
    {
        #region Variables
        ParticleSystem particleSystem;
        float timeBetweenParticles;
        Vector3 previousPosition;
        float timeLeftOver;
        bool valid;
        #endregion

        #region Properties
        /// <summary>
        /// True from Reset until Stop.
        /// </summary>
        public bool IsActive
        {
            get { return valid; }
        }
        #endregion

        #region Function
        internal ParticleEmitter()
        {
        }

        public void Reset(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            this.particleSystem = particleSystem;
            timeBetweenParticles = particlesPerSecond > 0f ? 1.0f / particlesPerSecond : float.MaxValue;
            previousPosition = initialPosition;
            timeLeftOver = 0f;
            valid = true;
        }

        /// <summary>
        /// Moves the emitter to newPosition and adds the particles due for the elapsed time.
        /// Does nothing once stopped.
        /// </summary>
        public void Update(GameTime gameTime, Vector3 newPosition)
        {
            if (!valid || particleSystem == null)
                return;

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsedTime > 0f)
            {
                Vector3 velocity = (newPosition - previousPosition) / elapsedTime;

                // Time left over from the last update counts towards the first particle.
                float timeToSpend = timeLeftOver + elapsedTime;
                float currentTime = -timeLeftOver;

                while (timeToSpend > timeBetweenParticles)
                {
                    currentTime += timeBetweenParticles;
                    timeToSpend -= timeBetweenParticles;

                    // Where the emitter was at that moment of the frame.
                    float mu = currentTime / elapsedTime;
                    Vector3 position = Vector3.Lerp(previousPosition, newPosition, mu);

                    particleSystem.AddParticle(position, velocity);
                }

                timeLeftOver = timeToSpend;
            }

            previousPosition = newPosition;
        }

        /// <summary>
        /// Stops emitting; the pool takes the emitter back at its next CleanUp.
        /// </summary>
        public void Stop()
        {
            valid = false;
            particleSystem = null;
        }
        #endregion
    }
}
