/*
 * Hands out trail emitters from a shared pool that counts an emitter as in use while its IsActive
 * is true. Owners such as Bullet and Explosion move and stop their emitters; Update here only
 * reclaims inactive ones.
 */
using Microsoft.Xna.Framework;

#region Using Statements


#endregion

namespace CYLATO
{
    public sealed class ParticleEmitterCollection
    {
        readonly Pool<ParticleEmitter> particleemitters = new Pool<ParticleEmitter>(10, t => t.IsActive);
        public ParticleEmitter Create(ParticleSystem particleSystem, float particlesPerSecond, Vector3 initialPosition)
        {
            // Create and Update lock the same pool, so handing out and reclaiming never
            // interleave.
            lock (particleemitters)
            {
                ParticleEmitter particleEmitter = particleemitters.New();
                particleEmitter.Reset(particleSystem, particlesPerSecond, initialPosition);
                return particleEmitter;
            }
        }



        public void Update(GameTime gameTime)
        {
            lock (particleemitters)
            {
                particleemitters.CleanUp();
            }
        }

    }
}
