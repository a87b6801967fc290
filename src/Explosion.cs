/*
 * Spawns an explosion at a point and animates its debris for one second. Reset fires a one-off
 * burst of explosion and smoke particles, then launches six debris pieces outward in random
 * directions, each trailed by a fire emitter and a smoke emitter from the shared collection.
 * Update moves each piece under gravity and passes its position to both emitters. Once the
 * lifespan has passed, it stops all twelve emitters and returns false.
 */
using System;

using Microsoft.Xna.Framework;



using Microsoft.Xna.Framework.Audio;

#region Using Statements


#endregion



namespace CYLATO
{
    public class Explosion
    {
        const int numSmokeTrails = 6;
        const float trailParticlesPerSecond = 20;
        const int numExplosionParticles = 10;
        const int numExplosionSmokeParticles = 8;
        const float projectileLifespan = 1.0f;
        const float sidewaysVelocityRange = 0.2f;
        const float verticalVelocityRange = 5.0f;
        const float sidewaysTrailVelocityRange = 30;
        const float verticalTrailVelocityRange = 20;
        const float gravity = 30;
        /// <summary>
        /// Shared by all explosions, so instances created close together in time do not draw the
        /// same sequence.
        /// </summary>
        private static Random random = new Random();
        private bool valid = false;
        public bool IsActive
        {
            get { return valid; }
        }

        ParticleEmitter[] trailEmitters1 = new ParticleEmitter[numSmokeTrails];
        ParticleEmitter[] trailEmitters2 = new ParticleEmitter[numSmokeTrails];
        Vector3[] position = new Vector3[numSmokeTrails];
        Vector3[] velocity = new Vector3[numSmokeTrails];
        float age = 0;

        internal Explosion()
        {
        }

        public Explosion(Vector3 pos)
        {
            Reset(pos);
        }

        internal void Reset(Vector3 pos)
        {
            valid = true;
            age = 0;

            for (int i = 0; i < numSmokeTrails; i++)
                position[i] = pos;

            velocity[0].X = ((float)random.NextDouble() - 0.5f) * sidewaysVelocityRange;
            velocity[0].Y = ((float)random.NextDouble() + 0.5f) * verticalVelocityRange;
            velocity[0].Z = ((float)random.NextDouble() - 0.5f) * sidewaysVelocityRange;
            // The burst reads position[0] and velocity[0] before the trail loop below overwrites
            // them, so it starts at the centre with a mostly upward velocity: sideways within
            // ±0.1, upward 2.5 to 7.5.
            for (int i = 0; i < numExplosionParticles; i++)
                Global.explosionParticles.AddParticle(position[0], velocity[0]);
            for (int i = 0; i < numExplosionSmokeParticles; i++)
                Global.explosionSmokeParticles.AddParticle(position[0], velocity[0]);

            for (int i = 0; i < numSmokeTrails; i++)
            {
                // The angle is uniform over -2π to 2π, which covers the circle twice. Each piece
                // starts 4 units out in that direction, moves sideways at 30 along it and rises at
                // 10 to 30.
                double radian = (((float)random.NextDouble() - 0.5f) * 4.0f) * Math.PI;
                float X = (float)System.Math.Cos(radian);
                float Z = (float)System.Math.Sin(radian);

                position[i].X += X * 4.0f;
                position[i].Z += Z * 4.0f;

                velocity[i].X = X * sidewaysTrailVelocityRange;
                velocity[i].Y = ((float)random.NextDouble() + 0.5f) * verticalTrailVelocityRange;
                velocity[i].Z = Z * sidewaysTrailVelocityRange;

                trailEmitters1[i] = Global.particleEmitterCollection.Create(Global.explosionTrailParticles, trailParticlesPerSecond, position[i]);
                trailEmitters2[i] = Global.particleEmitterCollection.Create(Global.smokeTrailParticles, trailParticlesPerSecond, position[i]);
            }
        }


        public bool Update(GameTime gameTime)
        {
            if (!valid)
                return false;

            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            age += timeDelta;

            for (int i = 0; i < numSmokeTrails; i++)
            {
                position[i] += velocity[i] * timeDelta;
                // Position steps with the current velocity before gravity reduces it; at 30 per
                // second squared, a piece launched upward at the maximum of 30 peaks about when
                // the one-second lifespan ends.
                velocity[i].Y -= timeDelta * gravity;

                trailEmitters1[i].Update(gameTime, position[i]);
                trailEmitters2[i].Update(gameTime, position[i]);
            }


            // If enough time has passed, remove this entire explosion.
            if (age > projectileLifespan)
            {
                // Both emitters of every piece are stopped here, since Update stops passing them
                // positions once the explosion is invalid.
                valid = false;
                for (int i = 0; i < numSmokeTrails; i++)
                {

                    trailEmitters1[i].Stop();
                    trailEmitters2[i].Stop();
                }
                return false;
            }
            return true;
        }
    }
}
