/*
 * A cannon shell under gravity that trails flame particles. Reset records position, velocity and a
 * player index and starts the trail; each Update moves the shell, pulls its velocity downward and
 * ends it in one of four ways: reaching the ground, hitting level geometry, coming within 8 units
 * of a live player or enemy in its own or an adjacent collision-grid cell, or passing its 5 second
 * lifespan. Ground and geometry hits always produce the full explosion with sound and effects; a
 * target hit does so only when the target is a player with a positive invincible counter, and
 * expiry produces no explosion. Damage from any explosion reaches players and enemies within 40
 * units that have a clear line to the blast point.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace CYLATO
{
    public class canon2 : IAudioEmitter
    {
        const float trailParticlesPerSecond = 80;
        const float projectileLifespan = 5f;
        /// <summary>
        /// Downward acceleration, in units per second squared, taken from velocity.Y each frame.
        /// </summary>
        const float gravity = 160f;
        const float sidewaysVelocityRange = 0.2f;
        const float verticalVelocityRange = 5f;

        bool valid;
        ParticleEmitter trailEmitters;
        /// <summary>
        /// Index into Global.players of the player the shell cannot hit yet, or -1 once that player
        /// is more than 8 units away.
        /// </summary>
        int playerindex;

        Vector3 position;
        Vector3 velocity;
        /// <summary>
        /// Kept in a field because explode also passes it to its line-of-sight tests.
        /// </summary>
        int gridcell;
        float age;

        public bool IsActive{get { return valid; }}
        public Vector3 Position{get { return position; }}
        public Vector3 Velocity{get { return velocity; }}
        public Vector3 Forward { get { return Vector3.Backward; } }
        public Vector3 Up { get { return Vector3.Up; } }
        
        /// <summary>
        /// Each shell has its own generator, used only for the explosion particle velocity.
        /// </summary>
        Random rand = new Random();

        internal canon2() { }

        public canon2(Vector3 pos, Vector3 vel, int pindex)
        {
            Reset(pos, vel, pindex);
        }

        internal void Reset(Vector3 pos, Vector3 vel, int pindex)
        {
            valid = true;
            age = 0f;
            playerindex = pindex;

            position = pos;
            velocity = vel;
            // A new trail emitter is started at every reset and stopped on each path that ends the
            // shell.
            trailEmitters = Global.particleEmitterCollection.Create(Global.CanonFlameTrailParticleSystem, trailParticlesPerSecond, position);
        }

        public bool Update(GameTime gameTime)
        {
            if (!valid)
                return false;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            
            age += dt;

            Vector3 oldpos = position;
            // Position advances with the velocity from the start of the frame and gravity is
            // applied afterwards; at 60 frames per second velocity.Y drops by about 2.67 per frame
            // (160 / 60).
            position += velocity * dt;

            velocity.Y-=dt * gravity;

            int i = (int)((position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int j = (int)((position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            // Same grid mapping as in Bomb: offset from the map's minimum corner, scaled by factor
            // and flattened row by row with sX cells per row.
            gridcell = i + j * Intersection.collisionMAP.sX;

            // Dropping below 0.1 counts as reaching the ground; this check runs before the
            // geometry test, so it wins when both happen in the same frame.
            if (position.Y < 0.1f)
            {
                explode(true);
                valid = false;
                trailEmitters.Stop();
                return false;
            }

            Vector3 res = Vector3.Zero;

            if (Intersection.testCollisionPoint(gridcell, oldpos, position, ref res))
            {
                // The blast point is raised to height 12 before the effects and damage are
                // computed.
                position.Y = 12f;
                Vector3 bigVelocity = Vector3.Zero;
                bigVelocity.X = (float)(rand.NextDouble() - 0.5) * sidewaysVelocityRange;
                // One random velocity is shared by all eight particles: X and Z within plus or
                // minus 0.1, Y between 2.5 and 7.5.
                bigVelocity.Y = (float)(rand.NextDouble() + 0.5) * verticalVelocityRange;
                bigVelocity.Z = (float)(rand.NextDouble() - 0.5) * sidewaysVelocityRange;

                for (int ii = 0; ii < 8; ii++)
                {
                    Global.canonExplosionParticleSystem.AddParticle(position, bigVelocity);
                }
                Global.distortExplosionCollection.Create(position);

                Global.audioManager.Play3DCue("explosion1", this);

                // The line-of-sight tests below run from each target to the previous position
                // raised to height 12, while distance is measured from the impact point.
                oldpos.Y=12f;
                for (int ii = 0; ii < Global.players.Length; ii++)
                {
                    Vector3 v = Global.players[ii].Position - position;
                    float dist = v.LengthSquared();

                    if (dist < 40f * 40f)
                    {
                        if (!Intersection.testCollisionPoint(gridcell, Global.players[ii].Position, oldpos, ref res))
                        {
                            dist = dist / 1600;
                            // A target 30 units away: 900 / 1600 = 0.5625, and Lerp(2000, 1,
                            // 0.5625) is about 875.56, truncated to 875 damage.
                            dist = MathHelper.Lerp(2000f, 1f, dist);
                            Global.players[ii].Damages((int)dist);
                        }
                    }
                }

                for (int ii = 0; ii < Global.enemies.Length; ii++)
                {
                    Vector3 v = Global.enemies[ii].Position - position;
                    float dist = v.LengthSquared();

                    if (dist < 40f * 40f)
                    {
                        if (!Intersection.testCollisionPoint(gridcell, Global.enemies[ii].Position, oldpos, ref res))
                        {
                            dist = dist / 1600;
                            dist = MathHelper.Lerp(2000f, 1f, dist);
                            Global.enemies[ii].Damages((int)dist);
                        }
                    }
                }
                valid = false;
                trailEmitters.Stop();
                return false;
            }

           

            // No target checks run while the exempt player is within 8 units (squared distance 64
            // in the horizontal plane).
            if (playerindex != -1)
            {
                Vector3 pos = Global.players[playerindex].Position;
                float dx = position.X - pos.X;
                float dz = position.Z - pos.Z;
                float dist = dx * dx + dz * dz;
                if (dist > 64f) playerindex = -1;
            }
            else
            {
                if (Intersection.grid.listObjects[gridcell] != null)
                {
                    for (int ii = 0; ii < Intersection.grid.listObjects[gridcell].Count; ii++)
                    {
                        // Low 16 bits hold the object's array index and the bits above hold its
                        // kind; objects and buildings never end the shell in this scan.
                        int index = Intersection.grid.listObjects[gridcell][ii];
                        int ind = index & 0xFFFF;
                        int typ = index >> 16;
                        switch (typ)
                        {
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
                                        // valid is cleared and the trail stopped before explode
                                        // runs; with false it still deals damage but adds no
                                        // particles, distortion or sound.
                                        valid = false;
                                        trailEmitters.Stop();
                                        if (Global.players[ind].invincible > 0) explode(true);
                                        else explode(false);
                                        return false;
                                    }
                                }
                                break;
                            case Intersection.objTYPE.ENEMY:
                                if (Global.enemies[ind].status!=0)
                                {
                                    Vector3 pos = Global.enemies[ind].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist = dx * dx + dz * dz;
                                    if (dist < 64f)
                                    {
                                        valid = false;
                                        trailEmitters.Stop();
                                        explode(false);
                                        return false;
                                    }
                                }
                                break;
                        }
                    }
                }
                // Neighbouring cells catch targets within 8 units that stand across a cell border.
                if (Intersection.collisionMAP.adjacentCells[gridcell] != null)
                {
                    for (int ii = 0; ii < Intersection.collisionMAP.adjacentCells[gridcell].Length; ii++)
                    {
                        int tempgridcell = Intersection.collisionMAP.adjacentCells[gridcell][ii];
                        for (int j2 = 0; j2 < Intersection.grid.listObjects[tempgridcell].Count; j2++)
                        {
                            int index = Intersection.grid.listObjects[tempgridcell][j2];
                            int ind = index & 0xFFFF;
                            int typ = index >> 16;
                            switch (typ)
                            {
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
                                            if (Global.players[ind].invincible > 0) explode(true);
                                            else explode(false);
                                            return false;
                                        }
                                    }
                                    break;
                                case Intersection.objTYPE.ENEMY:
                                    if (Global.enemies[ind].status!=0)
                                    {
                                        Vector3 pos = Global.enemies[ind].Position;
                                        float dx = position.X - pos.X;
                                        float dz = position.Z - pos.Z;
                                        float dist = dx * dx + dz * dz;
                                        if (dist < 64f)
                                        {
                                            valid = false;
                                            trailEmitters.Stop();
                                            explode(false);
                                            return false;
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            // The trail is moved only once the shell has survived every check this frame.
            trailEmitters.Update(gameTime, position);
            // Expiry only stops the shell and its trail; unlike Bomb, running out of time causes
            // no explosion or damage.
            if (age > projectileLifespan)
            {
                valid = false;
                trailEmitters.Stop();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used by the ground hit and the target-hit paths; it always applies damage, and explo
        /// only decides whether particles, the distortion effect and the sound are added.
        /// </summary>
        private void explode(bool explo)
        {
            // Sets the blast point to height 12 so both the distance and the line-of-sight tests
            // measure from there.
            position.Y=12f;
            Vector3 res = Vector3.Zero;
            if(explo){

                Vector3 bigVelocity = Vector3.Zero;
                bigVelocity.X = (float)(rand.NextDouble() - 0.5) * sidewaysVelocityRange;
                bigVelocity.Y = (float)(rand.NextDouble() + 0.5) * verticalVelocityRange;
                bigVelocity.Z = (float)(rand.NextDouble() - 0.5) * sidewaysVelocityRange;

                for (int ii = 0; ii < 8; ii++)
                {
                    Global.canonExplosionParticleSystem.AddParticle(position, bigVelocity);
                }
                
                Global.distortExplosionCollection.Create(position);

                Global.audioManager.Play3DCue("explosion1", this);
            }
            for (int ii = 0; ii < Global.players.Length; ii++)
            {
                Vector3 v = Global.players[ii].Position - position;
                float dist = v.LengthSquared();

                // Players and enemies share the same falloff here, peaking at 2000 beside the
                // blast and shrinking linearly with squared distance to about 1 at 40 units.
                if (dist < 40f * 40f)
                {
                    if (!Intersection.testCollisionPoint(gridcell, Global.players[ii].Position, position, ref res))
                    {
                        dist = dist / 1600;
                        dist = MathHelper.Lerp(2000f, 1f, dist);
                        Global.players[ii].Damages((int)dist);
                    }
                }
            }

            for (int ii = 0; ii < Global.enemies.Length; ii++)
            {
                Vector3 v = Global.enemies[ii].Position - position;
                float dist = v.LengthSquared();
                
                if (dist < 40f * 40f)
                {
                    if (!Intersection.testCollisionPoint(gridcell, Global.enemies[ii].Position, position, ref res))
                    {
                        dist = dist / 1600f;
                        dist = MathHelper.Lerp(2000f, 1f, dist);
                        Global.enemies[ii].Damages((int)dist);
                    }
                }
            }
        }
    }
}
