/*
 * Writes the arena data of map01..map06 from the one plain layout data/arena.txt (its format is
 * described at its top): game/mapNN/collision (CollisionMap), MapStartPoints, Enemy and escape
 * (List<Vector3>), MapWayPoints (WayPointList), teleporter (Teleporters) and items (Areas), shaped
 * the way Intersection, Grid, WayPointMap, Player, Enemy, ItemManager and TeleportersManager read
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;

namespace ContentBuilder
{
    public static class Arenas
    {
        /// <summary>World units per grid cell; Player.cs steers to path cells at PosX * 20 + 10.</summary>
        public const float CellSize = 20f;

        /// <summary>Wall cells added around the drawn grid on every side, so that bullets, lasers and
        /// bolts (the player's bolt and its branches reach about 170 units) stay inside the collision grid.</summary>
        public const int Border = 10;

        /// <summary>Size of the drawn grid in data/arena.txt (columns along X, rows along Z).</summary>
        public const int LayoutColumns = 40;
        public const int LayoutRows = 40;

        /// <summary>Extent of the drawn arena in world units: the outer faces of its outer wall ring.
        /// The playable floor inside that ring is one cell smaller on every side.</summary>
        public const float MinX = -LayoutColumns * CellSize / 2f;
        public const float MaxX = LayoutColumns * CellSize / 2f;
        public const float MinZ = -LayoutRows * CellSize / 2f;
        public const float MaxZ = LayoutRows * CellSize / 2f;

        /// <summary>Extent of the whole collision grid (the drawn arena plus Border wall cells).</summary>
        public const float ZoneMinX = MinX - Border * CellSize;
        public const float ZoneMaxX = MaxX + Border * CellSize;
        public const float ZoneMinZ = MinZ - Border * CellSize;
        public const float ZoneMaxZ = MaxZ + Border * CellSize;

        /// <summary>Height of the floor and of every point written (players, items and teleporters
        /// are placed at Y 0 by the game), and the height span of the collision walls.</summary>
        public const float FloorY = 0f;
        public const float WallBottom = -20f;
        public const float WallTop = 40f;

        static readonly string[] MapNames = { "map01", "map02", "map03", "map04", "map05", "map06" };

        /// <summary>Where the builder finds the layout (content/data is copied beside the program).</summary>
        public static string LayoutPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "data", "arena.txt"); }
        }

        /// <summary>Each wall cell of the drawn grid as (min X, min Z, max X, max Z) in world units,
        /// for drawing the walls of the arena model.</summary>
        public static List<Vector4> WallRects()
        {
            char[,] g = ReadLayout(LayoutPath);
            List<Vector4> rects = new List<Vector4>();
            for (int r = 0; r < LayoutRows; r++)
                for (int c = 0; c < LayoutColumns; c++)
                    if (g[c, r] == '#')
                        rects.Add(new Vector4(MinX + c * CellSize, MinZ + r * CellSize, MinX + (c + 1) * CellSize, MinZ + (r + 1) * CellSize));
            return rects;
        }

        public static void Write(string dir)
        {
            Arena a = new Arena(ReadLayout(LayoutPath));
            foreach (string map in MapNames)
            {
                string p = "game/" + map + "/";
                Xnb.Write(dir, p + "collision", a.Collision);
                Xnb.Write(dir, p + "MapStartPoints", a.StartPoints);
                Xnb.Write(dir, p + "Enemy", a.EnemyPoints);
                Xnb.Write(dir, p + "escape", a.EscapePoints);
                Xnb.Write(dir, p + "MapWayPoints", a.WayPoints);
                Xnb.Write(dir, p + "teleporter", a.Teleporters);
                Xnb.Write(dir, p + "items", a.Items);
            }
        }

        /// <summary>Reads the drawn grid as [column, row]; comment lines start with //.</summary>
        static char[,] ReadLayout(string path)
        {
            List<string> rows = new List<string>();
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.TrimEnd();
                if (line.Length == 0 || line.StartsWith("//"))
                    continue;
                rows.Add(line);
            }
            char[,] g = new char[LayoutColumns, LayoutRows];
            for (int r = 0; r < LayoutRows; r++)
            {
                for (int c = 0; c < LayoutColumns; c++)
                    g[c, r] = rows[r][c];
            }
            return g;
        }

        /// <summary>The arena built from one layout, on the padded grid (cell i, j = column, row).</summary>
        sealed class Arena
        {
            public CollisionMapContent Collision;
            public List<Vector3> StartPoints = new List<Vector3>();
            public List<Vector3> EnemyPoints = new List<Vector3>();
            public List<Vector3> EscapePoints = new List<Vector3>();
            public WayPointListContent WayPoints;
            public TeleportersContent Teleporters;
            public AreasContent Items;

            readonly int sX, sY;
            readonly char[,] cell;           // padded grid
            readonly List<Point> waypointCells = new List<Point>();

            public Arena(char[,] layout)
            {
                sX = LayoutColumns + 2 * Border;
                sY = LayoutRows + 2 * Border;
                cell = new char[sX, sY];
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        int c = i - Border, r = j - Border;
                        bool inside = c >= 0 && r >= 0 && c < LayoutColumns && r < LayoutRows;
                        cell[i, j] = inside ? layout[c, r] : '#';
                    }

                BuildCollision();
                BuildPoints();
                BuildWayPoints();
                BuildTeleporters();
                BuildItems();
            }

            bool Wall(int i, int j)
            {
                return i < 0 || j < 0 || i >= sX || j >= sY || cell[i, j] == '#';
            }

            int Index(int i, int j) { return i + j * sX; }

            Vector3 Center(int i, int j)
            {
                return new Vector3(ZoneMinX + (i + 0.5f) * CellSize, FloorY, ZoneMinZ + (j + 0.5f) * CellSize);
            }

            static readonly int[] DX8 = { -1, 0, 1, -1, 1, -1, 0, 1 };
            static readonly int[] DZ8 = { -1, -1, -1, 0, 0, 1, 1, 1 };

            // Collision: a vertical quad (two triangles) wherever a wall cell meets a free cell, facing
            // the free cell. index[cell] lists a wall cell's triangles (null for free cells, which is
            // how Grid tells free from blocked); adjacent[cell] lists the neighbouring cells that own
            // triangles (GetIntersectingPolygons reads their index without a null test).
            void BuildCollision()
            {
                int nXY = sX * sY;
                List<PolyCollisionContent> polys = new List<PolyCollisionContent>();
                int[][] index = new int[nXY][];
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        if (!Wall(i, j))
                            continue;
                        List<int> mine = new List<int>();
                        float x0 = ZoneMinX + i * CellSize, x1 = x0 + CellSize;
                        float z0 = ZoneMinZ + j * CellSize, z1 = z0 + CellSize;
                        if (!Wall(i + 1, j)) AddQuad(polys, mine, new Vector3(x1, 0, z0), new Vector3(x1, 0, z1), Vector3.UnitX);
                        if (!Wall(i - 1, j)) AddQuad(polys, mine, new Vector3(x0, 0, z0), new Vector3(x0, 0, z1), -Vector3.UnitX);
                        if (!Wall(i, j + 1)) AddQuad(polys, mine, new Vector3(x0, 0, z1), new Vector3(x1, 0, z1), Vector3.UnitZ);
                        if (!Wall(i, j - 1)) AddQuad(polys, mine, new Vector3(x0, 0, z0), new Vector3(x1, 0, z0), -Vector3.UnitZ);
                        index[Index(i, j)] = mine.ToArray();
                    }

                int[][] adjacent = new int[nXY][];
                int[][] adjacentCells = new int[nXY][];
                Vector3[][] adjacentPosition = new Vector3[nXY][];
                int[][] freecells = new int[nXY][];
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        List<int> withPolys = new List<int>(), all = new List<int>(), free = new List<int>();
                        List<Vector3> freePos = new List<Vector3>();
                        for (int k = 0; k < 8; k++)
                        {
                            int ni = i + DX8[k], nj = j + DZ8[k];
                            if (ni < 0 || nj < 0 || ni >= sX || nj >= sY)
                                continue;
                            int n = Index(ni, nj);
                            all.Add(n);
                            if (index[n] != null && index[n].Length > 0)
                                withPolys.Add(n);
                            if (!Wall(ni, nj)) { free.Add(n); freePos.Add(Center(ni, nj)); }
                        }
                        int c = Index(i, j);
                        adjacentCells[c] = all.ToArray();
                        adjacent[c] = withPolys.Count > 0 ? withPolys.ToArray() : null;
                        // Grid.FindPath picks one of these when a start or end cell is blocked; an
                        // empty array would leave its index at -1, so none is written as null.
                        adjacentPosition[c] = freePos.Count > 0 ? freePos.ToArray() : null;
                        freecells[c] = free.Count > 0 ? free.ToArray() : null;
                    }

                CollisionContent statics = new CollisionContent
                {
                    time = TimeSpan.Zero,
                    polyCheck = new int[polys.Count],
                    POLYS = polys.ToArray(),
                    index = index,
                    adjacent = adjacent,
                };
                Collision = new CollisionMapContent
                {
                    zonemin = new Vector3(ZoneMinX, WallBottom, ZoneMinZ),
                    zonemax = new Vector3(ZoneMaxX, WallTop, ZoneMaxZ),
                    cellsize = CellSize,
                    factor = 1f / CellSize,
                    sX = sX,
                    sY = sY,
                    nXY = nXY,
                    adjacentCells = adjacentCells,
                    adjacentPosition = adjacentPosition,
                    freecells = freecells,
                    POLYSstatic = statics,
                    POLYSdynamic = null, // no moving walls: Intersection skips them when null
                };
            }

            // Quad from floor-level edge a..b (at WallBottom..WallTop), facing n.
            static void AddQuad(List<PolyCollisionContent> polys, List<int> mine, Vector3 a, Vector3 b, Vector3 n)
            {
                Vector3 A = new Vector3(a.X, WallBottom, a.Z), B = new Vector3(a.X, WallTop, a.Z);
                Vector3 C = new Vector3(b.X, WallTop, b.Z), D = new Vector3(b.X, WallBottom, b.Z);
                mine.Add(polys.Count); polys.Add(Triangle(A, B, C, n));
                mine.Add(polys.Count); polys.Add(Triangle(A, C, D, n));
            }

            // Plane faces n; the edge planes give the barycentric weights of p1 (plane through p2 p3)
            // and p2 (plane through p3 p1), as Intersection.IntersectSegmentTriangle tests them.
            static PolyCollisionContent Triangle(Vector3 a, Vector3 b, Vector3 c, Vector3 n)
            {
                PolyCollisionContent t = new PolyCollisionContent { p1 = a, p2 = b, p3 = c };
                t.plane = new Plane(n, -Vector3.Dot(n, a));
                Vector3 nbc = Vector3.Cross(n, c - b);
                nbc /= Vector3.Dot(a - b, nbc);
                t.edgePlaneBC = new Plane(nbc, -Vector3.Dot(nbc, b));
                Vector3 nca = Vector3.Cross(n, a - c);
                nca /= Vector3.Dot(b - c, nca);
                t.edgePlaneCA = new Plane(nca, -Vector3.Dot(nca, c));
                return t;
            }

            void BuildPoints()
            {
                Vector3?[] starts = new Vector3?[4], enemies = new Vector3?[4];
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        char ch = cell[i, j];
                        if (ch >= '1' && ch <= '4')
                        {
                            starts[ch - '1'] = Center(i, j);
                        }
                        else if (ch >= 'a' && ch <= 'd')
                        {
                            enemies[ch - 'a'] = Center(i, j);
                        }
                        else if (ch == 'e')
                            EscapePoints.Add(Center(i, j));
                    }
                for (int k = 0; k < 4; k++)
                {
                    StartPoints.Add(starts[k].Value);
                    EnemyPoints.Add(enemies[k].Value);
                }
            }

            // Waypoints in reading order; each run of free cells between two waypoints on a row or a
            // column is one two-point path. A bot arriving at the end of a path switches to another
            // path of that waypoint when it has one (it never turns back at a junction) and turns
            // back at a dead end; getClosestPoint starts it on the first path of its waypoint.
            void BuildWayPoints()
            {
                int[,] id = new int[sX, sY];
                List<WayPointContent> points = new List<WayPointContent>();
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        id[i, j] = -1;
                        if (cell[i, j] == '+')
                        {
                            id[i, j] = points.Count;
                            points.Add(new WayPointContent { id = points.Count, pos = Center(i, j), path = new List<int>() });
                            waypointCells.Add(new Point(i, j));
                        }
                    }

                List<List<int>> pathes = new List<List<int>>();
                foreach (Point w in waypointCells)
                {
                    foreach (Point d in new[] { new Point(1, 0), new Point(0, 1) })
                    {
                        int i = w.X + d.X, j = w.Y + d.Y;
                        while (!Wall(i, j) && id[i, j] < 0) { i += d.X; j += d.Y; }
                        if (Wall(i, j))
                            continue;
                        int a = id[w.X, w.Y], b = id[i, j];
                        points[a].path.Add(pathes.Count);
                        points[b].path.Add(pathes.Count);
                        pathes.Add(new List<int> { a, b });
                    }
                }


                // Closest waypoint of every cell: for a free cell, the nearest waypoint that a pod can
                // drive to in a straight line (enemies do not collide with walls, so the line must
                // be clear); for a wall cell, that of the nearest free cell.
                int nXY = sX * sY;
                int[] closest = new int[nXY];
                List<Point> freeCells = new List<Point>();
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        if (Wall(i, j))
                            continue;
                        freeCells.Add(new Point(i, j));
                        int best = -1;
                        for (int level = 0; level < 3 && best < 0; level++)
                            best = NearestVisible(points, i, j, level);
                        closest[Index(i, j)] = best;
                    }
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        if (!Wall(i, j))
                            continue;
                        Vector3 c = Center(i, j);
                        float bestD = float.MaxValue;
                        int best = 0;
                        foreach (Point f in freeCells)
                        {
                            float d = Vector3.DistanceSquared(c, Center(f.X, f.Y));
                            if (d < bestD) { bestD = d; best = closest[Index(f.X, f.Y)]; }
                        }
                        closest[Index(i, j)] = best;
                    }


                WayPoints = new WayPointListContent { points = points, pathes = pathes, closestPoint = closest };
            }


            // level 0: clear from the cell centre with a pod's clearance and from four points near the
            // cell corners; level 1: from the centre with a pod's clearance; level 2: the line only.
            int NearestVisible(List<WayPointContent> points, int i, int j, int level)
            {
                Vector3 c = Center(i, j);
                List<int> order = new List<int>();
                for (int k = 0; k < points.Count; k++) order.Add(k);
                order.Sort((x, y) => Vector3.DistanceSquared(c, points[x].pos).CompareTo(Vector3.DistanceSquared(c, points[y].pos)));
                foreach (int k in order)
                {
                    Vector3 w = points[k].pos;
                    bool ok;
                    if (level == 0)
                    {
                        ok = Clear(c, w, 8f);
                        for (int q = 0; q < 4 && ok; q++)
                        {
                            Vector3 s = c + new Vector3((q & 1) == 0 ? -7f : 7f, 0, (q & 2) == 0 ? -7f : 7f);
                            ok = Clear(s, w, 0.5f);
                        }
                    }
                    else
                        ok = Clear(c, w, level == 1 ? 8f : 0.5f);
                    if (ok) return k;
                }
                return -1;
            }

            Point CellOf(Vector3 p)
            {
                return new Point((int)((p.X - ZoneMinX) / CellSize), (int)((p.Z - ZoneMinZ) / CellSize));
            }

            // True when every point of segment a..b keeps at least r from every wall cell.
            bool Clear(Vector3 a, Vector3 b, float r)
            {
                float len = Vector3.Distance(a, b);
                int steps = Math.Max(1, (int)Math.Ceiling(len / 1f));
                for (int s = 0; s <= steps; s++)
                {
                    Vector3 p = Vector3.Lerp(a, b, s / (float)steps);
                    Point c = CellOf(p);
                    for (int dj = -1; dj <= 1; dj++)
                        for (int di = -1; di <= 1; di++)
                        {
                            int i = c.X + di, j = c.Y + dj;
                            if (!Wall(i, j))
                                continue;
                            float x0 = ZoneMinX + i * CellSize, z0 = ZoneMinZ + j * CellSize;
                            float dx = Math.Max(Math.Max(x0 - p.X, 0), p.X - (x0 + CellSize));
                            float dz = Math.Max(Math.Max(z0 - p.Z, 0), p.Z - (z0 + CellSize));
                            if (dx * dx + dz * dz < r * r)
                                return false;
                        }
                }
                return true;
            }

            // Teleporter ends: a pod within about 9.4 units of one end is carried to the other, so the
            // layout keeps the ends a cell's width away from the waypoint paths and the spawn points.
            void BuildTeleporters()
            {
                SortedDictionary<char, List<Point>> ends = new SortedDictionary<char, List<Point>>();
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        char ch = cell[i, j];
                        if (ch >= 'A' && ch <= 'Z')
                        {
                            if (!ends.ContainsKey(ch)) ends[ch] = new List<Point>();
                            ends[ch].Add(new Point(i, j));
                        }
                    }
                List<TeleporterContent> list = new List<TeleporterContent>();
                foreach (KeyValuePair<char, List<Point>> pair in ends)
                {
                    Vector3 a = Center(pair.Value[0].X, pair.Value[0].Y), b = Center(pair.Value[1].X, pair.Value[1].Y);
                    list.Add(new TeleporterContent { p1 = new Vector2(a.X, a.Z), p2 = new Vector2(b.X, b.Z) });
                }
                Teleporters = new TeleportersContent { listTeleporter = list };
            }

            // Item areas: each 4-connected group of * cells, a filled rectangle, inset 4 units.
            void BuildItems()
            {
                const float inset = 4f;
                bool[,] seen = new bool[sX, sY];
                List<AreaContent> list = new List<AreaContent>();
                for (int j = 0; j < sY; j++)
                    for (int i = 0; i < sX; i++)
                    {
                        if (cell[i, j] != '*' || seen[i, j])
                            continue;
                        int i0 = i, i1 = i, j0 = j, j1 = j;
                        Stack<Point> todo = new Stack<Point>();
                        todo.Push(new Point(i, j)); seen[i, j] = true;
                        while (todo.Count > 0)
                        {
                            Point p = todo.Pop();
                            i0 = Math.Min(i0, p.X); i1 = Math.Max(i1, p.X); j0 = Math.Min(j0, p.Y); j1 = Math.Max(j1, p.Y);
                            foreach (Point n in new[] { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) })
                                if (!Wall(n.X, n.Y) && cell[n.X, n.Y] == '*' && !seen[n.X, n.Y]) { seen[n.X, n.Y] = true; todo.Push(n); }
                        }
                        list.Add(new AreaContent
                        {
                            p1 = new Vector2(ZoneMinX + i0 * CellSize + inset, ZoneMinZ + j0 * CellSize + inset),
                            p2 = new Vector2(ZoneMinX + (i1 + 1) * CellSize - inset, ZoneMinZ + (j1 + 1) * CellSize - inset),
                        });
                    }
                Items = new AreasContent { list = list };
            }

        }
    }
}
