/*
 * A straight-flying enemy projectile with a particle trail. Reset records position, velocity and
 * the index of an enemy it cannot hit, and starts a trail emitter. Each Update moves it and ends
 * it on contact with level geometry, ignores that enemy until it is over 8 units away, then deals
 * 100 damage to the first live player within 8 units found in its own or an adjacent
 * collision-grid cell. The trail is stopped on every path that ends the bullet.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public class BulletEnemy
    {
        /// <summary>
        /// Trail emission rate handed to the particle emitter, in particles per second.
        /// </summary>
        const float trailParticlesPerSecond = 160;
        /// <summary>
        /// Seconds a bullet flies before expiring without hitting anything.
        /// </summary>
        const float projectileLifespan = 5f;

        bool valid;
        ParticleEmitter trailEmitters;
        /// <summary>
        /// Index into Global.enemies of the enemy the bullet ignores for now, or -1 once that enemy
        /// is more than 8 units away.
        /// </summary>
        int enemyindex;

        Vector3 position;
        Vector3 velocity;
        float age;

        public bool IsActive { get { return valid; } }

        internal BulletEnemy() { }

        public BulletEnemy(Vector3 pos, Vector3 vel, int eindex)
        {
            Reset(pos, vel, eindex);
        }

        internal void Reset(Vector3 pos, Vector3 vel, int eindex)
        {
            valid = true;
            age = 0f;
            enemyindex = eindex;

            position = pos;
            velocity = vel;
            // Each reset creates a new trail emitter at the start position.
            trailEmitters = Global.particleEmitterCollection.Create(Global.projectileEnemyTrailParticles, trailParticlesPerSecond, position);
        }

        public bool Update(GameTime gameTime)
        {
            if (!valid)
                return false;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            age += dt;

            Vector3 oldpos = position;
            // No gravity is applied, so the bullet moves in a straight line at constant speed.
            position += velocity * dt;

            // The cell is recomputed from the new position every frame because, unlike a bomb, the
            // bullet moves.
            int i = (int)((position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int j = (int)((position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            int gridcell = i + j * Intersection.collisionMAP.sX;

            Vector3 intersectionpoint = Vector3.Zero;
            // The whole segment from the previous to the new position is tested, so a wall crossed
            // between two frames is still detected.
            if (Intersection.testCollisionPoint(gridcell, oldpos, position, ref intersectionpoint))
            {
                valid = false;
                trailEmitters.Stop();
                return false;
            }

            if (enemyindex != -1)
            {
                Vector3 pos = Global.enemies[enemyindex].Position;
                float dx = position.X - pos.X;
                float dz = position.Z - pos.Z;
                float dist = dx * dx + dz * dz;
                // Squared distance in the horizontal plane only; 64 corresponds to 8 units and
                // height is ignored.
                if (dist > 64f) enemyindex = -1;
            }
            else
            {
                if (Intersection.grid.listObjects[gridcell] != null)
                {
                    for (int ii2 = 0; ii2 < Intersection.grid.listObjects[gridcell].Count; ii2++)
                    {
                        int index = Intersection.grid.listObjects[gridcell][ii2];
                        int ind = index & 0xFFFF;
                        int typ = index >> 16;
                        switch (typ)
                        {
                            // Enemies, objects and buildings in a cell never stop the bullet here;
                            // only players are hit.
                            case Intersection.objTYPE.ENEMY: break;
                            case Intersection.objTYPE.OBJECT: break;
                            case Intersection.objTYPE.BUILDING: break;
                            case Intersection.objTYPE.PLAYER:
                                if (Global.players[ind].status!=0)
                                {
                                    Vector3 pos = Global.players[ind].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist = dx * dx + dz * dz;
                                    if (dist < 64f)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        // A hit deals a flat 100 damage regardless of distance.
                                        Global.players[ind].Damages(100);
                                        return false;
                                    }
                                }
                                break;
                        }
                    }
                }
                // Adjacent cells cover players standing just across a cell border yet still within
                // 8 units.
                if (Intersection.collisionMAP.adjacentCells[gridcell] != null)
                {
                    for (int ii2 = 0; ii2 < Intersection.collisionMAP.adjacentCells[gridcell].Length; ii2++)
                    {
                        int tempgridcell = Intersection.collisionMAP.adjacentCells[gridcell][ii2];
                        for (int jj = 0; jj < Intersection.grid.listObjects[tempgridcell].Count; jj++)
                        {
                            int index = Intersection.grid.listObjects[tempgridcell][jj];
                            int ind = index & 0xFFFF;
                            int typ = index >> 16;
                            switch (typ)
                            {
                                case Intersection.objTYPE.ENEMY: break;
                                case Intersection.objTYPE.OBJECT: break;
                                case Intersection.objTYPE.BUILDING: break;
                                case Intersection.objTYPE.PLAYER:
                                    if (Global.players[ind].status !=0)
                                    {
                                        Vector3 pos = Global.players[ind].Position;
                                        float dx = position.X - pos.X;
                                        float dz = position.Z - pos.Z;
                                        float dist = dx * dx + dz * dz;
                                        if (dist < 64f)
                                        {
                                            valid = false;
                                            trailEmitters.Stop();
                                            Global.players[ind].Damages(100);
                                            return false;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            // The trail is moved only after every hit check passes, so it is not moved on the
            // frame the bullet ends.
            trailEmitters.Update(gameTime, position);
            // Expiry is checked after movement and hit tests, so the bullet can still hit during
            // the frame in which it passes 5 seconds.
            if (age > projectileLifespan)
            {
                valid = false;
                trailEmitters.Stop();
                return false;
            }
            return true;
        }
    }
}
