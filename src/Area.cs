/*
 * Area is bounded by two 2D points, p1 and p2, and Areas wraps a list of them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public struct Areas
    {
        public List<Area> list;
    }

    public struct Area 
    {
        public Vector2 p1;
        public Vector2 p2;

    }
}
