/*
 * Level grid for collision lookups: a zone box split into cells, each with its adjacent cells,
 * adjacent positions and free cells, together with static and dynamic triangle sets.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace CYLATO
{
    public struct CollisionMap
    {
        public Vector3 zonemin;
        public Vector3 zonemax;
        public float cellsize;

        /// <summary>
        /// Multiplying an offset from zonemin by factor gives a cell coordinate, and sX is the row
        /// width used to flatten that coordinate into a single index.
        /// </summary>
        public float factor;

        public int sX;
        public int sY;
        public int nXY;

        public int[][] adjacentCells;
        public Vector3[][] adjacentPosition;
        public int[][] freecells;

        public Collision POLYSstatic;

        /// <summary>
        /// Fields marked ContentSerializerIgnore are runtime state and are not loaded through the
        /// content pipeline.
        /// </summary>
        [ContentSerializerIgnore]
        public int frame;

        [ContentSerializerIgnore]
        public System.TimeSpan current;

        [ContentSerializerIgnore]
        public int currentDynamic;

        [ContentSerializerIgnore]
        public int lastDynamic;

        public List<Collision> POLYSdynamic;
    }
}
