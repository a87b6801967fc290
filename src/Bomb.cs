/*
 * A stationary bomb that waits at its drop point until a live player or enemy comes within 8 units
 * of it in the horizontal plane, or until its time runs out. Reset fixes its position and the
 * collision-grid cell it lies in. Update, called each frame by BombCollection, first waits for the
 * player whose index was passed in to move more than 8 units away, then scans its own cell and the
 * adjacent cells for targets. explode deals distance-scaled damage to every player and enemy
 * within 40 units that has no obstacle between it and the blast point, and can add sound,
 * particles and a distortion effect.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace CYLATO
{
    public class Bomb: IAudioEmitter
    {
        /// <summary>
        /// Seconds before a type 0 bomb detonates on its own; every other type uses Lifespan2
        /// instead.
        /// </summary>
        const float Lifespan = 3f;
        const float Lifespan2 = 30f;
        /// <summary>
        /// This and verticalVelocityRange scale the random particle velocity drawn in explode.
        /// </summary>
        const float sidewaysVelocityRange = 0.2f;
        const float verticalVelocityRange = 5f;

        /// <summary>
        /// Cleared on detonation, on timeout or by clean; IsActive exposes it so the pool in
        /// BombCollection can tell live bombs from reusable ones.
        /// </summary>
        bool valid;
        /// <summary>
        /// Index into Global.players of the player who cannot trigger the bomb yet, or -1 once that
        /// player has moved more than 8 units away.
        /// </summary>
        int playerindex;

        Vector3 position;
        /// <summary>
        /// Flat index of the collision-map cell holding the bomb, computed once in Reset because
        /// the bomb never moves.
        /// </summary>
        int gridcell;
        public int type;
        float age;

        public bool IsActive
        {
            get { return valid; }
        }
        public Vector3 Position { get { return position; } }
        /// <summary>
        /// The bomb is a static sound source: zero velocity and a fixed orientation for the 3D cue
        /// it plays when exploding.
        /// </summary>
        public Vector3 Velocity { get { return Vector3.Zero; } }
        public Vector3 Forward { get { return Vector3.Backward; } }
        public Vector3 Up { get { return Vector3.Up; } }

        /// <summary>
        /// Leaves the bomb inactive until Reset is called.
        /// </summary>
        internal Bomb() { }

        public Bomb(Vector3 pos, int type, int pindex)
        {
            Reset(pos, type, pindex);
        }

        internal void Reset(Vector3 pos, int typ, int pindex)
        {
            valid = true;
            
            age = 0f;
            playerindex = pindex;
            type = typ;

            position = pos;
            
            // World X and Z are shifted to the map's minimum corner, scaled by factor into grid
            // coordinates, then flattened row by row; an offset of 35 with factor 0.1 gives i = 3,
            // and with j = 12 and sX = 50 the cell is 3 + 12 * 50 = 603.
            int i = (int)((position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int j = (int)((position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            gridcell = i + j * Intersection.collisionMAP.sX;
        }
        public void clean()
        {
            valid = false;
        }
        public bool Update(GameTime gameTime)
        {
            if (!valid)
                return false;

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            age += dt;
            

            // While the exempt player is still near, no trigger checks run this frame; the
            // comparison uses squared distance, so 64 means 8 units.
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
                // Each cell entry packs the object kind into the bits above 16 and the object's
                // array index into the low 16 bits; 0x00020005 decodes to kind 2 and index 5.
                // Objects and buildings never trigger the bomb.
                if (Intersection.grid.listObjects[gridcell] != null)
                {
                    for (int i = 0; i < Intersection.grid.listObjects[gridcell].Count; i++)
                    {
                        int index = Intersection.grid.listObjects[gridcell][i];
                        int ind = index & 0xFFFF;
                        int typ = index >> 16;
                        switch (typ)
                        {
                            case Intersection.objTYPE.OBJECT: break;
                            case Intersection.objTYPE.BUILDING: break;
                            case Intersection.objTYPE.PLAYER:
                                // A status of 0 marks an inactive player, which is skipped.
                                if (Global.players[ind].status != 0)
                                {
                                    Vector3 pos = Global.players[ind].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist = dx * dx + dz * dz;

                                    
                                    if (dist < 64f)
                                    {
                                        // explode(true) is used only when the player's invincible
                                        // counter is positive; explode(false) still deals damage
                                        // but adds no sound, particles or distortion.
                                        valid = false;
                                        
                                        if (Global.players[ind].invincible > 0) explode(true);
                                        else explode(false);
                                        return false;
                                    }
                                }
                                break;
                            case Intersection.objTYPE.ENEMY:
                                if (Global.enemies[ind].status != 0)
                                {
                                    Vector3 pos = Global.enemies[ind].Position;
                                    float dx = position.X - pos.X;
                                    float dz = position.Z - pos.Z;
                                    float dist = dx * dx + dz * dz;
                                    if (dist < 64f)
                                    {
                                        valid = false;
                                        
                                        explode(false);
                                        return false;
                                    }
                                }
                                break;
                        }
                    }
                }
                // Neighbouring cells are checked too, since a target standing just across a cell
                // border can still be within 8 units.
                if (Intersection.collisionMAP.adjacentCells[gridcell] != null)
                {
                    for (int i2 = 0; i2 < Intersection.collisionMAP.adjacentCells[gridcell].Length; i2++)
                    {
                        int tempgridcell = Intersection.collisionMAP.adjacentCells[gridcell][i2];
                        for (int j = 0; j < Intersection.grid.listObjects[tempgridcell].Count; j++)
                        {
                            int index = Intersection.grid.listObjects[tempgridcell][j];
                            int ind = index & 0xFFFF;
                            int typ = index >> 16;
                            switch (typ)
                            {
                                case Intersection.objTYPE.OBJECT: break;
                                case Intersection.objTYPE.BUILDING: break;
                                case Intersection.objTYPE.PLAYER:
                                    if (Global.players[ind].status != 0)
                                    {
                                        Vector3 pos = Global.players[ind].Position;
                                        float dx = position.X - pos.X;
                                        float dz = position.Z - pos.Z;
                                        float dist = dx * dx + dz * dz;
                                        if (dist < 64f)
                                        {
                                            valid = false;
                                            
                                            if (Global.players[ind].invincible > 0) explode(true);
                                            else explode(false);
                                            return false;
                                        }
                                    }
                                    break;
                                case Intersection.objTYPE.ENEMY:
                                    if (Global.enemies[ind].status != 0)
                                    {
                                        Vector3 pos = Global.enemies[ind].Position;
                                        float dx = position.X - pos.X;
                                        float dz = position.Z - pos.Z;
                                        float dist = dx * dx + dz * dz;
                                        if (dist < 64f)
                                        {
                                            valid = false;
                                            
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

            // Timing out always produces the full explosion with sound and effects.
            if (type == 0)
            {
                if (age > Lifespan)
                {
                    explode(true);
                    valid = false;
                    return false;
                }
            }
            else
            {
                if (age > Lifespan2)
                {
                    explode(true);
                    valid = false;
                    return false;
                }
            }
            return true;
        }

        public void explode(bool explo)
        {
            Vector3 result = Vector3.Zero;
            // The blast point is moved to height 12 before the distance and line-of-sight checks,
            // so both measure from there rather than from the bomb's resting height.
            position.Y=12f;
            for (int i = 0; i < Global.players.Length; i++)
            {
                Vector3 v = Global.players[i].Position - position;
                float dist = v.LengthSquared();


                // Only targets within 40 units (1600 squared) are considered, and only if
                // testCollisionPoint finds nothing between them and the blast point.
                if (dist < 40f * 40f)
                {
                    if (!Intersection.testCollisionPoint(gridcell, Global.players[i].Position, position, ref result))
                    {
                        // Damage falls off linearly with squared distance: at 20 units, 400 / 1600
                        // = 0.25 and Lerp(2500, 1, 0.25) = 1875.25, truncated to 1875; near 40
                        // units it approaches 1.
                        dist = dist / 1600;
                        dist = MathHelper.Lerp(2500f, 1f, dist);
                        Global.players[i].Damages((int)dist);
                    }
                    
                }
            }

            for (int i = 0; i < Global.enemies.Length; i++)
            {
                Vector3 v = Global.enemies[i].Position - position;
                float dist = v.LengthSquared();

                if (dist < 40f * 40f)
                {
                    if (!Intersection.testCollisionPoint(gridcell, Global.enemies[i].Position, position, ref result))
                    {
                        dist = dist / 1600;
                        // Enemies get a 2000 peak instead of the 2500 used for players.
                        dist = MathHelper.Lerp(2000f, 1f, dist);
                        Global.enemies[i].Damages((int)dist);
                    }
                    
                }
            }
            if(explo){
                Global.audioManager.Play3DCue("ExplosionMed02", this);
            
                Vector3 bigVelocity = Vector3.Zero;
                bigVelocity.X = (float)(Global.rand.NextDouble() - 0.5) * sidewaysVelocityRange;
                // One random velocity is drawn per explosion and shared by all eight particles: X
                // and Z fall within plus or minus 0.1 and Y between 2.5 and 7.5.
                bigVelocity.Y = (float)(Global.rand.NextDouble() + 0.5) * verticalVelocityRange;
                bigVelocity.Z = (float)(Global.rand.NextDouble() - 0.5) * sidewaysVelocityRange;
                
                for (int i = 0; i < 8; i++)
                {
                    Global.canonExplosionParticleSystem.AddParticle(position, bigVelocity);
                }

                Global.distortExplosionCollection.Create(position);                
            }            
        }
    }
}
