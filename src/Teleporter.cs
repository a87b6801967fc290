/*
 * Teleporter is defined by two 2D points, p1 and p2, and Teleporters holds a list of them.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public struct Teleporters
    {
        public List<Teleporter> listTeleporter;
    }

    public struct Teleporter
    {
        public Vector2 p1;
        public Vector2 p2;
    }
}
