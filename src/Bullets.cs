/*
 * Moves pooled projectiles through the level and ends each one when it meets map geometry, hits a
 * player or enemy, or grows too old. canon.Update can steer toward a target packed as a type in
 * the high bits and an index in the low 16 bits. It then advances by velocity times frame time,
 * tests the swept segment against the collision map, and compares XZ distances with the players
 * and enemies listed in its grid cell and the adjacent cells. Each canon owns two trail emitters
 * from Global.particleEmitterCollection and stops both on every path that ends it.
 * DoubleCanonCollection hands out canon objects from a Pool and updates them under a lock on that
 * pool; Reset must run before Update.
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    /// <summary>
    /// One projectile. Reset rewrites all of its state, so a pooled instance can start over after
    /// IsActive turns false.
    /// </summary>
    public class canon
    {
        /// <summary>
        /// Emission rate passed to both trail emitters when Reset creates them.
        /// </summary>
        private const float trailParticlesPerSecond = 140f;
        /// <summary>
        /// Seconds of age after which Update ends the projectile even without a hit.
        /// </summary>
        private const float projectileLifespan = 5f;

        /// <summary>
        /// Backs IsActive, which the owning Pool's predicate reads. Only Reset sets it true, and
        /// every ending branch of Update sets it false.
        /// </summary>
        private bool valid;
        private ParticleEmitter trailEmitters;
        private ParticleEmitter trailEmitters2;

        /// <summary>
        /// Index of the player the shot ignores. Update keeps it until the shot is more than 8
        /// units from that player on XZ, then sets it to -1, and hit tests start.
        /// </summary>
        private int playerindex;
        private Vector3 position;
        private Vector3 velocity;
        /// <summary>
        /// Zero means fly straight; any other value is type &lt;&lt; 16 | index of a player or
        /// enemy to home on.
        /// </summary>
        private int targetindex;

        private float age;

        public bool IsActive
        {
            get { return valid; }
        }

        /// <summary>
        /// Leaves valid false, so the object reports inactive until Reset runs.
        /// </summary>
        internal canon() { }

        public canon(Vector3 pos, Vector3 vel, int pindex, int targetindex)
        {
            Reset(pos, vel, pindex, targetindex);
        }

        /// <summary>
        /// Restarts the projectile in place. Each call creates a new pair of emitters at pos
        /// instead of reusing the previous ones.
        /// </summary>
        internal void Reset(Vector3 pos, Vector3 vel, int pindex, int target)
        {
            valid = true;                                                               // this object is alive
            age = 0;
            playerindex = pindex;
            position = pos;
            velocity = vel;
            targetindex = target;

            trailEmitters = Global.particleEmitterCollection.Create(Global.CanonFlameTrailParticleSystem, trailParticlesPerSecond, position);
            trailEmitters2 = Global.particleEmitterCollection.Create(Global.CanonSmokeTrailParticleSystem, trailParticlesPerSecond, position);
        }

        /// <summary>
        /// Returns true while the projectile is still flying, and false once it has ended or if it
        /// was already inactive. The collection does not read the result.
        /// </summary>
        public bool Update(GameTime gameTime)
        {
            if (!valid)
                return false;

            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            age += elapsedTime;

            // Start of this frame's segment, used with the new position for the swept geometry
            // test.
            Vector3 position2 = position;

            if (targetindex != 0)
            {
                // Example: a target of (t << 16) | 5 gives index 5 and type t.
                int index = targetindex & 0xffff;
                int type = targetindex >> 16;
                Vector3 pos, w;

                // Homing replaces the velocity every frame with a unit direction toward the target
                // times Global.playerDoubleCanonVelocity. The vel given to Reset therefore only
                // matters for straight shots.
                if (type == (int)EnumTypeObjectGrid.Player)
                {
                    pos = Global.players[index].Position - position;
                    pos.Normalize();
                    velocity = pos * Global.playerDoubleCanonVelocity;
                }
                else
                {
                    w = Global.enemies[index].Position - position;
                    w.Normalize();
                    velocity = w * Global.playerDoubleCanonVelocity;
                }
            }

            // Scaled by frame time, unlike Enemy.UpdateState, which moves a fixed step per call.
            position += (velocity * elapsedTime);

            // Maps world XZ to a flat cell index: the column comes from X, the row from Z, and sX
            // is the row width. Example with zonemin.X = -100, factor 0.1 and X = 25: (25 + 100) *
            // 0.1 = 12.5, truncated to column 12.
            int x = (int)((position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int z = (int)((position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            int ind = x + z * Intersection.collisionMAP.sX;

            Vector3 p = Vector3.Zero;
            // Geometry is tested first. A shot that crosses a wall in the same frame it reaches a
            // target stops at the wall and deals no damage.
            if (Intersection.testCollisionPoint(ind, position2, position, ref p))
            {
                valid = false;
                trailEmitters.Stop();
                trailEmitters2.Stop();
                return false;
            }

            // While the shot is within 8 units of the firing player (squared distance 64 on XZ),
            // no player or enemy is tested at all.
            if (playerindex != -1)
            {
                Vector3 w = Global.players[playerindex].Position;
                float u = position.X - w.X;
                float v = position.Z - w.Z;
                float p1 = u * u + v * v;
                if (p1 > 8 * 8)
                    playerindex = -1;
            }
            else
            {
                // Grid entries use the same type << 16 | index packing as targetindex; Enemy
                // registers itself this way.
                if (Intersection.grid.listObjects[ind] != null)
                {
                    for (int i = 0; i < Intersection.grid.listObjects[ind].Count; i++)
                    {
                        int val = Intersection.grid.listObjects[ind][i];
                        int j = val & 0xffff;
                        val = val >> 16;
                        switch (val)
                        {
                            // Static and Dynamic entries are passed over here, because map
                            // geometry was already tested by testCollisionPoint above.
                            case (int)EnumTypeObjectGrid.Static:
                                break;
                            case (int)EnumTypeObjectGrid.Dynamic:
                                break;
                            case (int)EnumTypeObjectGrid.Player:
                                // Only status 0 is skipped, so any nonzero status can be hit.
                                if (Global.players[j].status != 0)
                                {
                                    Vector3 w = Global.players[j].Position;
                                    float u = position.X - w.X;
                                    float v = position.Z - w.Z;
                                    float p1 = u * u + v * v;
                                    // The hit radius is 8 on the XZ plane; height is ignored.
                                    if (p1 < 8 * 8)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        trailEmitters2.Stop();
                                        // A homing shot deals 2000 to a player and a straight one
                                        // deals 800; enemies take 800 either way.
                                        if (targetindex == 0)
                                            Global.players[j].Damages(800);
                                        else
                                            Global.players[j].Damages(2000);
                                        return false;
                                    }
                                }
                                break;

                            case (int)EnumTypeObjectGrid.Enemy:
                                if (Global.enemies[j].status != 0)
                                {
                                    Vector3 w = Global.enemies[j].Position;
                                    float u = position.X - w.X;
                                    float v = position.Z - w.Z;
                                    float p1 = u * u + v * v;
                                    if (p1 < 8 * 8)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        trailEmitters2.Stop();
                                        Global.enemies[j].Damages(800);
                                        return false;
                                    }
                                }
                                break;
                        }
                    }
                }

                // Runs the same tests for each neighbouring cell, so a target just across a cell
                // border is still found.
                if (Intersection.collisionMAP.adjacentCells[ind] != null)
                {
                    for (int k = 0; k < Intersection.collisionMAP.adjacentCells[ind].Length; k++)
                    {
                        int a = Intersection.collisionMAP.adjacentCells[ind][k];
                        for (int i = 0; i < Intersection.grid.listObjects[a].Count; i++)
                        {
                            int val = Intersection.grid.listObjects[a][i];
                            int j = val & 0xffff;
                            val = val >> 16;
                            switch (val)
                            {
                                case (int)EnumTypeObjectGrid.Static:
                                    break;
                                case (int)EnumTypeObjectGrid.Dynamic:
                                    break;
                                case (int)EnumTypeObjectGrid.Player:
                                    if (Global.players[j].status != 0)
                                    {
                                        Vector3 w = Global.players[j].Position;
                                        float u = position.X - w.X;
                                        float v = position.Z - w.Z;
                                        float p1 = u * u + v * v;
                                        if (p1 < 8 * 8)
                                        {
                                            valid = false;
                                            trailEmitters.Stop();
                                            trailEmitters2.Stop();
                                            if (targetindex == 0)
                                                Global.players[j].Damages(800);
                                            else
                                                Global.players[j].Damages(2000);
                                            return false;
                                        }
                                    }
                                    break;

                                case (int)EnumTypeObjectGrid.Enemy:
                                    if (Global.enemies[j].status != 0)
                                    {
                                        Vector3 w = Global.enemies[j].Position;
                                        float u = position.X - w.X;
                                        float v = position.Z - w.Z;
                                        float p1 = u * u + v * v;
                                        if (p1 < 8 * 8)
                                        {
                                            valid = false;
                                            trailEmitters.Stop();
                                            trailEmitters2.Stop();
                                            Global.enemies[j].Damages(800);
                                            return false;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }

            // The emitters follow the projectile only on frames where it survives the hit tests.
            trailEmitters.Update(gameTime, position);
            trailEmitters2.Update(gameTime, position);

            // Checked after moving and testing, so a shot in its last frame can still hit. Age
            // over 5 seconds ends it.
            if (age > projectileLifespan)
            {
                valid = false;
                trailEmitters.Stop();
                trailEmitters2.Stop();
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Only these two methods create and update projectiles. Both lock the pool, so a Create and an
    /// Update never interleave.
    /// </summary>
    public sealed class DoubleCanonCollection
    {
        /// <summary>
        /// The predicate lets the pool tell live projectiles from ended ones through IsActive.
        /// </summary>
        private readonly Pool<canon> bullets = new Pool<canon>(10, delegate(canon t) { return t.IsActive; });

        /// <summary>
        /// Takes an object from the pool and resets it. The caller receives the pooled instance
        /// itself, already active.
        /// </summary>
        public canon Create(Vector3 pos, Vector3 vel, int pindex, int targetindex)
        {
            lock (bullets)
            {
                canon b = bullets.New();
                b.Reset(pos, vel, pindex, targetindex);
                return b;
            }
        }

        public void Update(GameTime gameTime)
        {
            lock (bullets)
            {
                // Runs only the first ValidCount entries of the pool.
                for (int i = 0; i < bullets.ValidCount; i++)
                {
                    bullets[i].Update(gameTime);
                }

                // Runs after every projectile has updated, so those that ended this frame reach
                // the pool together.
                bullets.CleanUp();
            }
        }
    }
}
