/*
 * Pipeline-side mirrors of the game's arena data types (src/CollisionMap.cs, Collision.cs,
 * PolyCollision.cs, WAYPOINT.cs, Area.cs, Teleporter.cs): same member names, types and order, and
 * value types like the originals, so the reflective writer lays them out as the game's
 * ReflectiveReader reads them. Runtime-only members ([ContentSerializerIgnore]) are left out.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace ContentBuilder
{
    /// <summary>
    /// Arena.BuildCollision sets sX and sY to the grid's columns and rows including the border, nXY
    /// to their product and factor to 1 / cellsize; for a 40 by 40 layout with a 10-cell border
    /// that is 60 by 60 cells, nXY 3600 and factor 0.05.
    /// </summary>
    [ContentSerializerRuntimeType("CYLATO.CollisionMap, CYLATO")]
    public struct CollisionMapContent
    {
        public Vector3 zonemin;
        public Vector3 zonemax;
        public float cellsize;
        public float factor;
        public int sX;
        public int sY;
        public int nXY;
        /// <summary>
        /// Each of these arrays has one entry per cell, indexed column + row * sX; an entry of
        /// adjacentPosition or freecells is null when the cell has no free neighbour.
        /// </summary>
        public int[][] adjacentCells;
        public Vector3[][] adjacentPosition;
        public int[][] freecells;
        public CollisionContent POLYSstatic;
        /// <summary>
        /// The builder leaves this null because the arena has no moving walls.
        /// </summary>
        public List<CollisionContent> POLYSdynamic;
    }

    [ContentSerializerRuntimeType("CYLATO.Collision, CYLATO")]
    public struct CollisionContent
    {
        public TimeSpan time;
        /// <summary>
        /// Sized to the triangle count and left zeroed.
        /// </summary>
        public int[] polyCheck;
        public PolyCollisionContent[] POLYS;
        /// <summary>
        /// index holds a wall cell's triangle numbers into POLYS and is null for free cells;
        /// adjacent lists the neighbouring cells that own triangles, or is null when none do.
        /// </summary>
        public int[][] index;
        public int[][] adjacent;
    }

    [ContentSerializerRuntimeType("CYLATO.PolyCollision, CYLATO")]
    public struct PolyCollisionContent
    {
        public Vector3 p1;
        public Vector3 p2;
        public Vector3 p3;
        public Plane plane;
        /// <summary>
        /// Scaled so that a point's plane distance is its barycentric weight for p1 (edgePlaneBC)
        /// or p2 (edgePlaneCA): 1 at that vertex and 0 at the other two.
        /// </summary>
        public Plane edgePlaneBC;
        public Plane edgePlaneCA;
    }

    [ContentSerializerRuntimeType("CYLATO.WAYPOINT, CYLATO")]
    public struct WayPointContent
    {
        public int id;
        public Vector3 pos;
        /// <summary>
        /// Indices into WayPointListContent.pathes, each of which holds two waypoint ids.
        /// </summary>
        public List<int> path;
    }

    [ContentSerializerRuntimeType("CYLATO.WayPointList, CYLATO")]
    public struct WayPointListContent
    {
        public List<WayPointContent> points;
        public List<List<int>> pathes;
        /// <summary>
        /// One waypoint index per grid cell, indexed column + row * sX.
        /// </summary>
        public int[] closestPoint;
    }

    [ContentSerializerRuntimeType("CYLATO.Areas, CYLATO")]
    public struct AreasContent
    {
        public List<AreaContent> list;
    }

    [ContentSerializerRuntimeType("CYLATO.Area, CYLATO")]
    public struct AreaContent
    {
        /// <summary>
        /// Min and max X, Z corners of a group of item cells, inset 4 units.
        /// </summary>
        public Vector2 p1;
        public Vector2 p2;
    }

    [ContentSerializerRuntimeType("CYLATO.Teleporters, CYLATO")]
    public struct TeleportersContent
    {
        public List<TeleporterContent> listTeleporter;
    }

    [ContentSerializerRuntimeType("CYLATO.Teleporter, CYLATO")]
    public struct TeleporterContent
    {
        /// <summary>
        /// Centres of the two cells that share one teleporter letter, as X and Z.
        /// </summary>
        public Vector2 p1;
        public Vector2 p2;
    }
}
