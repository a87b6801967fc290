/*
 * Moves a fired shot each frame and ends it when its path crosses level geometry, when it comes
 * within 8 units horizontally of a live player or enemy other than its shooter, or after five
 * seconds. The shot's position picks a cell of Intersection's collision grid, whose object lists
 * and adjacent-cell lists supply the targets to test. A particle emitter from the shared
 * collection follows the shot and is stopped whenever Update ends it. Update returns false once
 * the shot is finished, and Reset readies an instance for another shot.
 */
using Microsoft.Xna.Framework;
#region Using Statements
#endregion

namespace CYLATO
{
    public class Bullet
    {
        const float trailParticlesPerSecond = 360;
        const float projectileLifespan = 5.0f;

        /// <summary>
        /// Cleared on every way the shot ends; once false, Update does nothing and keeps returning
        /// false.
        /// </summary>
        bool valid = false;
        public bool IsActive
        {
            get { return valid; }
        }


        /// <summary>
        /// Taken from Global.particleEmitterCollection in Reset, so every Reset takes a fresh
        /// emitter rather than reviving the old one.
        /// </summary>
        ParticleEmitter trailEmitters;
        /// <summary>
        /// Index of the shooter in Global.players, or -1; while it is not -1 no hits are tested, so
        /// the shot cannot strike whoever fired it at the muzzle.
        /// </summary>
        int playerindex = 0;

        Vector3 position;
        Vector3 velocity;
        float age;

        internal Bullet()
        {
        }

        public Bullet(Vector3 pos, Vector3 vel, int pindex)
        {
            Reset(pos, vel, pindex);
        }


        /// <summary>
        /// Sets every field again, so an instance from the internal constructor or a finished shot
        /// can be reused; a pindex of -1 makes hits testable from the first Update.
        /// </summary>
        internal void Reset(Vector3 pos, Vector3 vel, int pindex)
        {
            valid = true;
            age = 0;
            playerindex = pindex;

            position = pos;
            velocity = vel;



            trailEmitters = Global.particleEmitterCollection.Create(Global.projectileTrailParticles, trailParticlesPerSecond, position);
        }


        public bool Update(GameTime gameTime)
        {
            if (!valid)
                return false;
            
            float timeDelta = (float)gameTime.ElapsedGameTime.TotalSeconds;
            age += timeDelta;

            Vector3 lastPos = position;
            // lastPos is kept so the level test covers the whole segment travelled this frame, not
            // just its end point.
            position += velocity * timeDelta;

            // Cell coordinates are the offset from zonemin scaled by factor and truncated, then
            // flattened row by row with sX cells per row.
            int uX = (int)((position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int uZ = (int)((position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            int index = uX + uZ * Intersection.collisionMAP.sX;

			Vector3 intersectionpoint = Vector3.Zero;
            // Hitting level geometry ends the shot without damage, and this runs before the target
            // tests, so a shot that enters a wall this frame cannot also damage anyone.
            if (Intersection.testCollisionPoint(index, lastPos, position, ref intersectionpoint))
            {
                valid = false;
                trailEmitters.Stop();
                return false;
            }

            //check for collisions with players or enemies
            if (playerindex != -1)
            {
                // Once the squared horizontal distance to the shooter passes 64 (8 units), the
                // shooter is released by setting playerindex to -1 and hits are tested from the
                // next frame on; height is ignored.
                Vector3 pos = Global.players[playerindex].Position;
                float dx = position.X - pos.X;
                float dz = position.Z - pos.Z;
                float dist2 = dx * dx + dz * dz;
                if (dist2 > 64) playerindex = -1;
            }
            else
            {
                if (Intersection.grid.listObjects[index]!=null)
                {
                    for (int j = 0; j < Intersection.grid.listObjects[index].Count; j++)
                    {
                        // Each entry packs an object index in its low 16 bits and its type above
                        // them; objects and buildings are skipped, so only players and enemies can
                        // be hit.
                        int encoded = Intersection.grid.listObjects[index][j];
                        int objIndex = encoded & 0xFFFF;
                        encoded >>= 16;
                        switch (encoded)
                        {
                            case Intersection.objTYPE.OBJECT: break;
                            case Intersection.objTYPE.BUILDING: break;

                            case Intersection.objTYPE.PLAYER:
                                if (Global.players[objIndex].status != 0)
                                {
                                    Vector3 pos = Global.players[objIndex].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist2 = dx * dx + dz * dz;
                                    // Hits use an 8-unit radius on the XZ plane, compared squared.
                                    // Targets with status 0 are skipped.
                                    if (dist2 < 64)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        // Deals 100 damage and returns at once, so one shot
                                        // damages at most one target.
                                        Global.players[objIndex].Damages(100);
                                        return false;
                                    }
                                }
                            break;

                            case Intersection.objTYPE.ENEMY:
                                if (Global.enemies[objIndex].status != 0)
                                {
                                    Vector3 pos = Global.enemies[objIndex].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist2 = dx * dx + dz * dz;
                                    if (dist2 < 64)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        Global.enemies[objIndex].Damages(100);
                                        return false;
                                    }
                                }
                            break;
                        }//switch
                    }
                }
                // Repeats the same test over the cells listed as adjacent to this one, so targets
                // registered in neighbouring cells are also considered.
                if (Intersection.collisionMAP.adjacentCells[index] != null)
                for (int i = 0; i < Intersection.collisionMAP.adjacentCells[index].Length; i++)
                {
                    int adjIndex = Intersection.collisionMAP.adjacentCells[index][i];
                    if (Intersection.grid.listObjects[adjIndex] == null)
                        continue;
                    for (int j = 0; j < Intersection.grid.listObjects[adjIndex].Count; j++)
                    {
                        int encoded = Intersection.grid.listObjects[adjIndex][j];
                        int objIndex = encoded & 0xFFFF;
                        encoded >>= 16;
                        switch (encoded)
                        {
                            case Intersection.objTYPE.OBJECT: break;
                            case Intersection.objTYPE.BUILDING: break;

                            case Intersection.objTYPE.PLAYER:
                                if (Global.players[objIndex].status != 0)
                                {
                                    Vector3 pos = Global.players[objIndex].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist2 = dx * dx + dz * dz;
                                    if (dist2 < 64)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        Global.players[objIndex].Damages(100);
                                        return false;
                                    }
                                }
                            break;

                            case Intersection.objTYPE.ENEMY:
                                if (Global.enemies[objIndex].status != 0)
                                {
                                    Vector3 pos = Global.enemies[objIndex].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist2 = dx * dx + dz * dz;
                                    if (dist2 < 64)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        Global.enemies[objIndex].Damages(100);
                                        return false;
                                    }
                                }
                            break;
                        }//switch
                    }
                }
            }

            //update trail
            trailEmitters.Update(gameTime, position);

            // The lifetime check comes after the trail update, so the trail receives the final
            // position before it is stopped.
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
