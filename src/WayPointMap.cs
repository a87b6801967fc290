/*
 * Maps a world position to its nearest patrol waypoint. The X and Z offsets from the collision
 * map's zone minimum are scaled by its factor to give a grid cell. That cell's precomputed closest
 * waypoint is then located on the first path it belongs to.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public static class WayPointMap
    {
        public static List<Vector3> escapepoints;
        public static List<Vector3> startpoints;
        public static List<Vector3> enemypoints;

        public static WayPointList waypoint;

        public static void getClosestPoint(Vector3 pos, out int d, out int p, out int i)
        {
            //get the index in the grid of the closestpath
            int p1 = (int)((pos.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            int p2 = (int)((pos.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
            // Cells are stored row by row, sX wide; pos must lie inside the zone for the lookup
            // to succeed.
            int final = p1 + (p2 * Intersection.collisionMAP.sX);

            // convert it into a wayPoint
            int wpInd = waypoint.closestPoint[final];
            WAYPOINT wp = waypoint.points[wpInd];

            //store Path and Point and Direction
            p = wp.path[0];
            i = waypoint.pathes[p].IndexOf(wpInd);

            //which direction has to go the rover/circuler
            d = 0;

            // d stays 0 unless the waypoint is the last entry of its path, in which case it
            // becomes 1.
            if (d == 0 && i == waypoint.pathes[p].Count - 1)
            {
                d = 1;
            }
        }
    }
}
