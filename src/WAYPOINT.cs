/*
 * A waypoint holds an id, a position and the indices of the paths it lies on.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public struct WAYPOINT
    {
        public int id;
        public Vector3 pos;
        public List<int> path;
    }

    public struct WayPointList
    {
        public List<WAYPOINT> points;
        /// <summary>
        /// Each path is a list of waypoint indices, and a waypoint's position in its path is found
        /// with IndexOf.
        /// </summary>
        public List<List<int>> pathes;
        /// <summary>
        /// Indexed by collision grid cell, this gives the index of the nearest waypoint.
        /// </summary>
        public int[] closestPoint;
    }
}
