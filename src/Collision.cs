/*
 * A set of collision triangles with a time, a poly check array, and jagged index and adjacency
 * arrays.
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public struct Collision
    {
        public TimeSpan time;
        public int[] polyCheck;

        public PolyCollision[] POLYS;

        public int[][] index;
        public int[][] adjacent;
    }
}
