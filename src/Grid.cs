/*
 * Builds a walkable grid from the static collision map and answers two queries on it: whether a
 * straight XZ segment crosses a blocked cell, and a cell path between two world points. The
 * constructor reads Intersection.collisionMAP once, so that map must exist before a Grid is made,
 * and later changes to its static polygons are not seen here. Both queries turn world X and Z into
 * cell indices the same way, subtracting zonemin and multiplying by factor. FindPath moves a
 * blocked start or end onto a nearby free position before handing cell points to the PathFinder,
 * which works over the same byte array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public class Grid
    {
        /// <summary>
        /// One list of ints per map cell, indexed like the collision map (x + z * sX); the
        /// constructor makes each one empty, and nothing in this class fills or reads them.
        /// </summary>
        public List<int>[] listObjects;

        /// <summary>
        /// Walkability per cell, indexed [x, z]: 1 where no static polygon is indexed in that cell,
        /// 0 where one is.
        /// </summary>
        private byte[,] PathGrid;
        private PathFinder myPathFinder;
        /// <summary>
        /// Reused by every FindPath call; X holds the cell column and Y the cell row along world Z.
        /// </summary>
        private Point startpoint;
        private Point endpoint;

        /// <summary>
        /// Last end cell for which the PathFinder returned a path.
        /// </summary>
        Point validend;


        public Grid()
        {
            listObjects = new List<Int32>[Intersection.collisionMAP.nXY];
            PathGrid = new byte[Intersection.collisionMAP.sX, Intersection.collisionMAP.sY];

            for (int j = 0; j < Intersection.collisionMAP.sY; j++)
            {
                for (int i = 0; i < Intersection.collisionMAP.sX; i++)
                {
                    // Row-major cell index, matching the layout of POLYSstatic.index: sX = 10, i =
                    // 3, j = 2 gives 23.
                    int indexMap = i + j * Intersection.collisionMAP.sX;

                    listObjects[indexMap] = new List<Int32>();

                    if (Intersection.collisionMAP.POLYSstatic.index[indexMap] == null)
                        PathGrid[i, j] = 1;
                    else
                        PathGrid[i, j] = 0;
                }
            }

            startpoint = new Point();
            endpoint = new Point();

            // Created after PathGrid is filled, over that same array.
            myPathFinder = new PathFinder(PathGrid);
            myPathFinder.HeuristicEstimate = 8;
        }
        //makes the CULLING fro walls 
        public bool isCollide(Vector3 start, Vector3 end)
        {

            // from first to second determine the lower X,Z value
            float zmin = Math.Min(start.Z, end.Z);
            float zmax = Math.Max(start.Z, end.Z);

            float xmin = Math.Min(start.X, end.X);
            float xmax = Math.Max(start.X, end.X);

            // zero-length segment, nothing to test
            if (start.X == end.X && start.Z == end.Z)
                return false;

            // if equal on X axis
            if (start.X == end.X)
            {
                // A segment parallel to Z keeps one column and walks Z up from its lower end in
                // steps of cellsize / 8. The do-while always samples the first cell, and it stops
                // once the step reaches zmax, so the last sample lies below it.
                int stimaX = (int)((start.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);

                do
                {
                    int stimaZ = (int)((zmin - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                    if (PathGrid[stimaX, stimaZ] == 0) // blocked
                        return true;

                    zmin += Intersection.collisionMAP.cellsize / 8f;

                } while (zmin < zmax);

                // no blocked cell found
                return false;
            }

            // if equal on Z axis
            if (start.Z == end.Z)
            {
                // Same walk along X for a segment parallel to the X axis.
                int stimaZ = (int)((start.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                do
                {
                    int stimaX = (int)((xmin - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);

                    if (PathGrid[stimaX, stimaZ] == 0) // blocked
                        return true;

                    xmin += Intersection.collisionMAP.cellsize / 8f;

                } while (xmin < xmax);

                // no blocked cell found
                return false;
            }

            // For a general segment the axis with the larger change is stepped, so the other
            // coordinate moves by at most one step per step: dx = 4, dz = 1 gives my = 0.25, and X
            // is stepped.
            float dx = end.X - start.X;
            float dz = end.Z - start.Z;

            // test x axis
            if (Math.Abs(dx) > Math.Abs(dz))
            {
                // line is z = my * x + ny
                float my = dz / dx;
                float ny = start.Z - my * start.X;

                // increment only in X
                do
                {
                    // Z is read off the line at the current X. Because xmin starts at the smaller
                    // X, the walk runs from that end whichever way the segment points.
                    float z = my * xmin + ny;

                    int stimaX = (int)((xmin - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    int stimaZ = (int)((z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                    // if out of the map
                    if (stimaZ == Intersection.collisionMAP.sY)
                        return true;

                    // An index equal to the grid width or height counts as a hit, as does a
                    // blocked cell.
                    if (stimaX == Intersection.collisionMAP.sX)
                        return true;

                    if (PathGrid[stimaX, stimaZ] == 0) // blocked
                        return true;

                    xmin += Intersection.collisionMAP.cellsize / 8f;

                } while (xmin < xmax);

                // no blocked cell found
                return false;
            }

                // else test on Z axis
            else
            {
                // line is x = mx * z + nx
                float mx = dx / dz;
                // Mirror of the X branch: X is written in terms of Z and Z is stepped. Since |dx|
                // <= |dz| here and dz is not zero, mx lies between -1 and 1.
                float nx = start.X - mx * start.Z;

                do
                {
                    float x = mx * zmin + nx;

                    int stimaX = (int)((x - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    int stimaZ = (int)((zmin - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                    // if out of the map
                    if (stimaZ == Intersection.collisionMAP.sY)
                        return true;

                    if (stimaX == Intersection.collisionMAP.sX)
                        return true;

                    if (PathGrid[stimaX, stimaZ] == 0) // blocked
                        return true;

                    zmin += Intersection.collisionMAP.cellsize / 8f;

                } while (zmin < zmax);

                // no blocked cell found
                return false;
            }
        }

        /// <summary>
        /// Returns the PathFinder's node list. It returns null when a blocked endpoint has no
        /// adjacent positions or when no path is found.
        /// </summary>
        public List<PathReturnNode> FindPath(Vector3 start, Vector3 end)
        {
            // find index in coordinates
            startpoint.X = (int)((start.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            startpoint.Y = (int)((start.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

            // start is blocked?
            if (PathGrid[startpoint.X, startpoint.Y] == 0)
            {
                // The start cell is blocked, so its listed adjacent positions are scanned and the
                // one with the smallest squared distance to end replaces it. Squared lengths keep
                // the same order without a square root. With candidates at 9 and 4, the second
                // wins; on ties the earlier one stays because the test is strict.
                int mapIndex = startpoint.X + startpoint.Y * Intersection.collisionMAP.sX;
                int closestIndex = -1;
                float lastDistance = float.MaxValue;

                if (Intersection.collisionMAP.adjacentPosition[mapIndex] != null)
                {
                    for (int i = 0; i < Intersection.collisionMAP.adjacentPosition[mapIndex].Length; i++)
                    {
                        Vector3 distance = end - Intersection.collisionMAP.adjacentPosition[mapIndex][i];

                        float lunghezza = distance.LengthSquared();

                        if (lastDistance > lunghezza)
                        {
                            closestIndex = i;
                            lastDistance = lunghezza;
                        }
                    }

                    Vector3 realStart = Intersection.collisionMAP.adjacentPosition[mapIndex][closestIndex];

                    startpoint.X = (int)((realStart.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    startpoint.Y = (int)((realStart.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
                }
                else
                {
                    // start is blocked and no free cell nearby
                    return null;
                }
            }

            endpoint.X = (int)((end.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
            endpoint.Y = (int)((end.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

            // end is blocked?
            if (PathGrid[endpoint.X, endpoint.Y] == 0)
            {
                // Same replacement for a blocked end cell, but candidates are ranked by distance
                // to the original start world position, not to a relocated start.
                int mapIndex = endpoint.X + endpoint.Y * Intersection.collisionMAP.sX;
                int closestIndex = -1;
                float lastDistance = float.MaxValue;

                if (Intersection.collisionMAP.adjacentPosition[mapIndex] != null)
                {
                    for (int i = 0; i < Intersection.collisionMAP.adjacentPosition[mapIndex].Length; i++)
                    {
                        Vector3 distance = start - Intersection.collisionMAP.adjacentPosition[mapIndex][i];

                        float lunghezza = distance.LengthSquared();

                        if (lastDistance > lunghezza)
                        {
                            closestIndex = i;
                            lastDistance = lunghezza;
                        }
                    }

                    Vector3 realEnd = Intersection.collisionMAP.adjacentPosition[mapIndex][closestIndex];

                    endpoint.X = (int)((realEnd.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    endpoint.Y = (int)((realEnd.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
                }
                else
                {
                    // end is blocked and no free cell nearby
                    return null;
                }
            }

            // finally find the damn path!
            List<PathReturnNode> ret = myPathFinder.FindPath(startpoint, endpoint);

            // validend records the last end cell that gave a path; on failure the endpoint field
            // is set back to it.
            if (ret != null)
                validend = endpoint;
            else
                endpoint = validend;

            return ret;
            
        }


    }
}
