/*
 * Result of a hit test: the contact point, the surface normal and the depth.
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public struct intersection
    {
        public Vector3     IntersectionPoint;
        public Vector3     IntersectionNormal;
        public Single     IntersectionDepth;
    }
}
