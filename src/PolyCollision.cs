/*
 * Collision triangle made of three vertices, its plane, and planes along edges BC and CA.
 */
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public struct PolyCollision
    {
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 p3;

        public Plane plane;
        public Plane edgePlaneBC;
        public Plane edgePlaneCA;
    }
}
