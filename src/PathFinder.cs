/*
 * A* search over the bots' path grid ([sX, sY], 1 = free, 0 = blocked). Moves go to the eight
 * neighbouring cells, costing 10 straight and 14 diagonally; a diagonal move is only allowed when
 * both cells beside it are free, so a path never cuts the corner of a wall. The heuristic is the
 * octile distance to the end, scaled by HeuristicEstimate / 10 (10 keeps paths shortest, larger
 * values search faster). FindPath returns the cells from the end back to the start, both included
 * (Grid's callers steer towards path[Count - 2], the cell after the start), or null when the end
 * cannot be reached.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public class PathFinder
    {
        #region Variables
        const byte NodeUnseen = 0;
        const byte NodeOpen = 1;
        const byte NodeClosed = 2;

        static readonly int[] dirX = { 1, 0, -1, 0, 1, -1, -1, 1 };
        static readonly int[] dirY = { 0, 1, 0, -1, 1, 1, -1, -1 };

        readonly byte[,] grid;
        readonly int sizeX;
        readonly int sizeY;
        /// <summary>
        /// One node per cell, indexed x + y * sizeX; cleared at the start of every search.
        /// </summary>
        readonly PathGridNode[] nodes;
        readonly PriorityQueue<uint, int> open = new PriorityQueue<uint, int>();
        readonly object sync = new object();
        int heuristicEstimate = 10;
        #endregion

        #region Properties
        /// <summary>
        /// Weight of the estimated remaining distance, in tenths (10 = one straight step per cell).
        /// </summary>
        public int HeuristicEstimate
        {
            get { return heuristicEstimate; }
            set { heuristicEstimate = value; }
        }
        #endregion

        #region Function
        public PathFinder(byte[,] grid)
        {
            this.grid = grid;
            sizeX = grid.GetLength(0);
            sizeY = grid.GetLength(1);
            nodes = new PathGridNode[sizeX * sizeY];
        }

        bool IsFree(int x, int y)
        {
            return x >= 0 && y >= 0 && x < sizeX && y < sizeY && grid[x, y] != 0;
        }

        int Heuristic(int x, int y, Point end)
        {
            int dx = Math.Abs(x - end.X);
            int dy = Math.Abs(y - end.Y);
            int straight = Math.Abs(dx - dy);
            int diagonal = Math.Min(dx, dy);
            return heuristicEstimate * (straight * 10 + diagonal * 14) / 10;
        }

        /// <summary>
        /// Finds a path from start to end; the start cell itself may be blocked (a pod pressed
        /// against a wall), the end cell may not.
        /// </summary>
        public List<PathReturnNode> FindPath(Point start, Point end)
        {
            if (start.X < 0 || start.Y < 0 || start.X >= sizeX || start.Y >= sizeY)
                return null;
            if (!IsFree(end.X, end.Y))
                return null;

            lock (sync)
            {
                Array.Clear(nodes, 0, nodes.Length);
                open.Clear();

                uint startPos = (uint)(start.X + start.Y * sizeX);
                uint endPos = (uint)(end.X + end.Y * sizeX);

                nodes[startPos].Pos = startPos;
                nodes[startPos].Parrent = startPos;
                nodes[startPos].PosX = start.X;
                nodes[startPos].PosY = start.Y;
                nodes[startPos].Gone = 0;
                nodes[startPos].F = Heuristic(start.X, start.Y, end);
                nodes[startPos].OpenOrClosed = NodeOpen;
                open.Enqueue(startPos, nodes[startPos].F);

                bool found = false;
                uint current;
                int f;
                while (open.TryDequeue(out current, out f))
                {
                    // Stale queue entries (a cheaper way was found later, or already closed) are skipped.
                    if (nodes[current].OpenOrClosed != NodeOpen || nodes[current].F != f)
                        continue;

                    if (current == endPos)
                    {
                        found = true;
                        break;
                    }
                    nodes[current].OpenOrClosed = NodeClosed;

                    int x = nodes[current].PosX;
                    int y = nodes[current].PosY;

                    for (int d = 0; d < 8; d++)
                    {
                        int nx = x + dirX[d];
                        int ny = y + dirY[d];
                        if (!IsFree(nx, ny))
                            continue;

                        bool diagonal = d >= 4;
                        // No corner cutting: both cells beside a diagonal step must be free.
                        if (diagonal && (!IsFree(nx, y) || !IsFree(x, ny)))
                            continue;

                        uint next = (uint)(nx + ny * sizeX);
                        if (nodes[next].OpenOrClosed == NodeClosed)
                            continue;

                        int gone = nodes[current].Gone + (diagonal ? 14 : 10);
                        if (nodes[next].OpenOrClosed == NodeOpen && nodes[next].Gone <= gone)
                            continue;

                        nodes[next].Pos = next;
                        nodes[next].Parrent = current;
                        nodes[next].PosX = nx;
                        nodes[next].PosY = ny;
                        nodes[next].Gone = gone;
                        nodes[next].F = gone + Heuristic(nx, ny, end);
                        nodes[next].OpenOrClosed = NodeOpen;
                        open.Enqueue(next, nodes[next].F);
                    }
                }

                if (!found)
                    return null;

                // Walk back from the end through the parents: end first, start last.
                List<PathReturnNode> path = new List<PathReturnNode>();
                uint pos = endPos;
                while (true)
                {
                    PathReturnNode node;
                    node.Pos = pos;
                    node.PosX = nodes[pos].PosX;
                    node.PosY = nodes[pos].PosY;
                    node.Parrent = nodes[pos].Parrent;
                    path.Add(node);
                    if (pos == startPos)
                        break;
                    pos = nodes[pos].Parrent;
                }
                return path;
            }
        }
        #endregion
    }
}
