using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;


namespace CYLATO
{
    public static class Intersection
    {
        public static List<intersection> colliders;
        //the STATIC collision map 
        public static CollisionMap collisionMAP;
        public static Grid grid;
        public static class objTYPE { public const int PLAYER = 1, ENEMY = 2, OBJECT = 3, BUILDING = 4; }

        // function to update collision matrix
        public static void UpdateCollisionMAP(GameTime gameTime)
        {
            // if there are dynamic objects
            if (collisionMAP.POLYSdynamic != null)
            {
                // time
                collisionMAP.current += gameTime.ElapsedGameTime;

                // frame
                collisionMAP.frame += 1;

                if (collisionMAP.POLYSdynamic[collisionMAP.currentDynamic].time < collisionMAP.current)
                {

                    collisionMAP.lastDynamic = collisionMAP.currentDynamic;
                    collisionMAP.currentDynamic++;

                    // if dynamic list completed, then start it again
                    if (collisionMAP.currentDynamic == collisionMAP.POLYSdynamic.Count)
                    {
                        // rebalance time counter
                        collisionMAP.current -= collisionMAP.POLYSdynamic[collisionMAP.currentDynamic - 1].time;

                        // start dynamic count
                        collisionMAP.currentDynamic = 0;
                    }

                }
            }
        }

        // intersect ray R(t) = p + t * d against sphere s centered at s.c with radius s.r (XZ coordinates; s(x, z), d(x, z))
        // p1 and p2 are points of ray
        public static bool IntersectRaySphere(Vector3 p1, Vector3 p2, Vector3 center, float r2, out Vector3 q)
        {
            q = Vector3.Zero;
            Vector2 A = Vector2.Zero;

            A.X = p2.X - p1.X;
            A.Y = p2.Z - p1.Z;

            Vector2 B = Vector2.Zero;

            B.X = p1.X - center.X;
            B.Y = p1.Z - center.Z;

            float a = (A.X * A.X) + (A.Y * A.Y);
            float b = ((B.X * A.X) + (B.Y * A.Y));
            float c = (B.X * B.X) + (B.Y * B.Y) - r2;

            float delta = (b * b) - (a * c);

            if (delta < 0)
                return false;
                
            return true;
        }

        // Given point p, return the point q on or in triangle abc, which is closes to p 
        public static Vector3 ClosestPtPointTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            float t, u;

            // Check if P in vertex region outside A
            Vector3 ab = b - a;
            Vector3 ac = c - a;
            Vector3 ap = p - a;

            float d1 = Vector3.Dot( ab, ap);
            float d2 = Vector3.Dot( ac, ap);

            if (d1 <= 0f && d2 <= 0f)
                return a; // barycentric coordinates (1,0,0)

            // Check if P in vertex region outside B
            Vector3 bp = p - b;
            float d3 = Vector3.Dot(ab, bp);
            float d4 = Vector3.Dot(ac, bp);

            if (d3 >= 0f && d4 <= d3)
                return b; // barycentric coordinates (0,1,0)

            // Check if P in edge region of AB, if so return projection of P onto AB
            float vc = d1 * d4 - d3 * d2;
            if (vc <= 0f && d1 >= 0f && d3 <= 0f)
            {
                t = d1 / (d1 - d3);
                return a + t * ab; // barycentric coordinates (1-v,v,0)
            }

            // Check if P in vertex region outside C
            Vector3 cp = p - c;
            float d5 = Vector3.Dot(ab, cp);
            float d6 = Vector3.Dot(ac, cp);
            if (d6 >= 0f && d5 <= d6)
                return c; // barycentric coordinates (0,0,1)

            // Check if P in edge region of AC, if so return projection of P onto AC
            float vb = d5 * d2 - d1 * d6;
            if (vb <= 0f && d2 >= 0f && d6 <= 0f)
            {
                u = d2 / (d2 - d6);
                return a + u * ac; // barycentric coordinates (1-w,0,w)
            }

            // Check if P in edge region of BC, if so return projection of P onto BC
            float va = d3 * d6 - d5 * d4;
            if (va <= 0f && (d4 - d3) >= 0f && (d5 - d6) >= 0f )
            {
                u = (d4 - d3) / ((d4 - d3) + (d5 - d6));
                return b + u * (c - b); // barycentric coordinates (0,1-w,w)
            }

            // P inside face region. Compute Q through its barycentric coordinates (u,v,w)
            float denom = 1f / (va + vb + vc);
            t = vb * denom;
            u = vc * denom;
            return a + ab * t + ac * u; // = u*a + v*b + w*c, u = va * denom = 1.0f - v - w
        }

        // Test intersection between triangle and sphere
        public static bool TestSphereTriangle(BoundingSphere s, Vector3 a, Vector3 b, Vector3 c, out Vector3 p)
        {
            // Find points on triangle nearest sphere center
            p = ClosestPtPointTriangle(s.Center, a, b, c);

            Vector3 v = p - s.Center;

            // Intersects if distance is within the radius
            return Vector3.Dot(v, v) <= s.Radius * s.Radius;
        }

        public static bool PointInTriangle(Vector3 p, Vector3 a, Vector3 b, Vector3 c)
        {
            
            Vector3 u = a - p;
            Vector3 v = b - p;
            Vector3 w = c - p;

            float uv = Vector3.Dot(u, v);
            float uw = Vector3.Dot(u, w);
            float vw = Vector3.Dot(v, w);
            float ww = Vector3.Dot(w, w);

            // If P outside T is on different side of UW than V
            if( ((vw * uw) - (ww * uv)) < 0f)
                return false;

            float vv = Vector3.Dot(v, v);

            // If P outside T is on different side of UV than W
            if( ((uv * vw) - (uw * vv)) < 0f)
                return false;

            // If control passes to this moment P is in T
            return true;
        }

        public static void ClosestPointOnSegment(Vector3 c, Vector3 a, Vector3 b, out float t, out Vector3 point)
        {
            Vector3 ab = b - a;
            t = Vector3.Dot(c - a, ab) / Vector3.Dot(ab, ab);

            if (t < 0f)
                t = 0f;

            if (t > 1f)
                t = 1f;

            point = a + t * ab;
        }

        public static void testCollision(ref BoundingSphere sphere, ref Vector3 sphereVelocity, ref Vector3 velocityNormal)
        {

            Vector3 velocity = sphereVelocity;

            // BoundingSphere for FIRST collision test only
            BoundingSphere temp = new BoundingSphere(sphere.Center + velocity, sphere.Radius + velocity.Length());

            //index for grid cell
            int stimegridX = (int)((sphere.Center.X - collisionMAP.zonemin.X) * collisionMAP.factor);
            int stimegridZ = (int)((sphere.Center.Z - collisionMAP.zonemin.Z) * collisionMAP.factor);
            int gridcell = stimegridX + stimegridZ * collisionMAP.sX;

            // first test, check the first BS collider 
            colliders.Clear();

            // STATIC polygons
            GetIntersectingPolygons(collisionMAP.POLYSstatic, gridcell, ref temp, ref velocityNormal, ref colliders);

            // List used to handle the possible collisions
            if (collisionMAP.POLYSdynamic != null)
            {
                // DYNAMIC polygons
                GetIntersectingPolygons(collisionMAP.POLYSdynamic[collisionMAP.lastDynamic], gridcell, ref temp, ref velocityNormal, ref colliders);
                GetIntersectingPolygons(collisionMAP.POLYSdynamic[collisionMAP.currentDynamic], gridcell, ref temp, ref velocityNormal, ref colliders);
            }

            // if hit triangle
            if (colliders.Count > 0)
            {
                // find deepest collider
                int best = 0;

                float better = 0f;

                for (int j = 0; j < colliders.Count; j++)
                {

                    if (better < colliders[j].IntersectionDepth)
                    {
                        best = j;
                        better = colliders[j].IntersectionDepth;
                    }
                }

                // slide
                Vector3 result = Vector3.Zero;

                result.X = colliders[best].IntersectionNormal.X * (colliders[best].IntersectionDepth + 0.001f);
                result.Z = colliders[best].IntersectionNormal.Z * (colliders[best].IntersectionDepth + 0.001f);

                temp.Center = temp.Center + result;

                velocity = temp.Center - sphere.Center;

            }
            
            sphereVelocity.X = velocity.X * 0.8f;
            sphereVelocity.Z = velocity.Z * 0.8f;
            
            sphere = temp;
            
        }

        public static bool GetIntersectingPolygons(Collision col, int gridcell, ref BoundingSphere sphere, ref Vector3 velocityNormal, ref List<intersection> nodes)
        {
            intersection intersectionNode;

            // all polygons grid map cell index
            if (col.index[gridcell] != null)
            {

                // check all polygons in the map
                for (int i = 0; i < col.index[gridcell].Length; i++)
                {
                    // polygon index
                    int polyIndex = col.index[gridcell][i];

                    // check if intersect
                    if (GetIntersection(col, ref sphere, ref velocityNormal, polyIndex, out intersectionNode))
                        nodes.Add(intersectionNode);
                }
            }

            //adjacent map
            if (col.adjacent[gridcell] != null)
            {
                for (int i = 0; i < col.adjacent[gridcell].Length; i++)
                {
                    int gridCell = col.adjacent[gridcell][i];

                    for (int j = 0; j < col.index[gridCell].Length; j++)
                    {
                        
                        // check if intersect
                        if (GetIntersection(col, ref sphere, ref velocityNormal, col.index[gridCell][j], out intersectionNode))
                            nodes.Add(intersectionNode);
                    }
                }
            }

            // if there are any intersections, return true
            if (nodes.Count > 0)
                return true;
            else
                return false;
        }

        // Test if sphere intersectis the polygon , return intersections struct
        public static bool GetIntersection(Collision col, ref BoundingSphere sphere, ref Vector3 velocityNormal, int polyIndex, out intersection intersection)
        {
            intersection = new intersection();

            // find distance to polygon plane
            float distance = (sphere.Center.X * col.POLYS[polyIndex].plane.Normal.X) + (sphere.Center.Y * col.POLYS[polyIndex].plane.Normal.Y) + (sphere.Center.Z * col.POLYS[polyIndex].plane.Normal.Z) + col.POLYS[polyIndex].plane.D;

            //check if the sphere intersects the polygons plane
            if (distance < 0f || distance > sphere.Radius)
            {
                // sphere outside the plane
                return false;
            }

			Vector3 v0 = col.POLYS[polyIndex].p1;
			Vector3 v1 = col.POLYS[polyIndex].p2;
			Vector3 v2 = col.POLYS[polyIndex].p3;
			
            Vector3 PointOnPlane = Vector3.Zero;

            // find the origin of the sphere relative to the plane
            PointOnPlane.X = sphere.Center.X - (col.POLYS[polyIndex].plane.Normal.X * distance);
            PointOnPlane.Y = sphere.Center.Y - (col.POLYS[polyIndex].plane.Normal.Y * distance);
            PointOnPlane.Z = sphere.Center.Z - (col.POLYS[polyIndex].plane.Normal.Z * distance);
           
            // if is in the triangle
            if (PointInTriangle(PointOnPlane, v0, v1, v2))
            {
                intersection.IntersectionPoint = PointOnPlane;
                intersection.IntersectionNormal = col.POLYS[polyIndex].plane.Normal;
                intersection.IntersectionDepth = sphere.Radius - distance;

                return true;
            }

            // if control passes control to this moment the point might be outside the triangle
            // but still do not returning true! If any edge of the triangle intersects the sphere set true
            // find closest points...
            if (sphere.Contains(v0) != ContainmentType.Disjoint)
            {
                intersection.IntersectionPoint = v0;
                intersection.IntersectionNormal = Vector3.Normalize(sphere.Center - v0);
                intersection.IntersectionDepth = sphere.Radius - Vector3.Distance(v0, sphere.Center);

                return true;
            }

            if (sphere.Contains(v1) != ContainmentType.Disjoint)
            {
                intersection.IntersectionPoint = v1;
                intersection.IntersectionNormal = Vector3.Normalize(sphere.Center - v1);
                intersection.IntersectionDepth = sphere.Radius - Vector3.Distance(v1, sphere.Center);

                return true;
            }

            if (sphere.Contains(v2) != ContainmentType.Disjoint)
            {
                intersection.IntersectionPoint = v2;
                intersection.IntersectionNormal = Vector3.Normalize(sphere.Center - v2);
                intersection.IntersectionDepth = sphere.Radius - Vector3.Distance(v2, sphere.Center);

                return true;
            }

            float t;
            Vector3 p;

            // control might come till this point, find closest points...
            ClosestPointOnSegment(sphere.Center, v0, v1, out t, out p);

            if (sphere.Contains(p) != ContainmentType.Disjoint)
            {
                intersection.IntersectionPoint = p;
                intersection.IntersectionNormal = Vector3.Normalize(sphere.Center - p);
                intersection.IntersectionDepth = sphere.Radius - Vector3.Distance(p, sphere.Center);

                return true;
            }
            
            ClosestPointOnSegment(sphere.Center, v1, v2, out t, out p);
            if (sphere.Contains(p) != ContainmentType.Disjoint)
            {
                intersection.IntersectionPoint = p;
                intersection.IntersectionNormal = Vector3.Normalize(sphere.Center - p);
                intersection.IntersectionDepth = sphere.Radius - Vector3.Distance(p, sphere.Center);

                return true;
            }
            ClosestPointOnSegment(sphere.Center, v2, v0, out t, out p);

            if (sphere.Contains(p) != ContainmentType.Disjoint)
            {
                intersection.IntersectionPoint = p;
                intersection.IntersectionNormal = Vector3.Normalize(sphere.Center - p);
                intersection.IntersectionDepth = sphere.Radius - Vector3.Distance(p, sphere.Center);

                return true;
            }

            return false;
        }

        // Intersects segment pq against triangle. Return true if other side was hit. p is set to the intersection point.
        // normals point towards the 'other side' so this will work just fine if ray hit poly on the wall!
        public static bool IntersectSegmentTriangle(Vector3 p, Vector3 q, PolyCollision tri, ref Vector3 s)
        {
            float u;
            float v;
            float w;
            float t;

            float df1 = Vector3.Dot(p, tri.plane.Normal) + tri.plane.D;

            if (df1 < 0f)
            {
                // p points the other way, doesnt matter
                return false;
            }

            float df2 = Vector3.Dot(q, tri.plane.Normal) + tri.plane.D;

            if (df2 >= 0f)
            {
                // q is in the right direction, doesnt matter
                return false;
            }

            t = df1 / (df1 - df2);

            // intersection point
            s = p + t * (q - p);

            // find PQ ray intersection with triangle

            // test arc
            u = Vector3.Dot(s, tri.edgePlaneBC.Normal) + tri.edgePlaneBC.D;
            if (u < 0f || u > 1f)
                return false;

            // test arc
            v = Vector3.Dot(s, tri.edgePlaneCA.Normal) + tri.edgePlaneCA.D;
            if (v < 0f)
                return false;

            // test arc
            w = 1f - u - v;

            if (w < 0f)
                return false;

            // did hit triangle
            return true;

        }

        public static bool testCollisionPoint(int gridcell, Vector3 p0, Vector3 p1, ref Vector3 i)
        {

            // this should be an error in other funcs!
            if (p0.X < collisionMAP.zonemin.X ||
                p0.X > collisionMAP.zonemax.X ||
                p0.Z < collisionMAP.zonemin.Z ||
                p0.Z > collisionMAP.zonemax.Z)
                return true;


            // test
            if (GetIntersectSegmentPoly(collisionMAP.POLYSstatic, gridcell, ref p0, ref p1, ref i))
                return true;

            // test movable walls
            if (collisionMAP.POLYSdynamic != null)
            {
                // Intersect first
                if (GetIntersectSegmentPoly(collisionMAP.POLYSdynamic[collisionMAP.lastDynamic], gridcell, ref p0, ref p1, ref i))
                    return true;

                // Intersect second
                if (GetIntersectSegmentPoly(collisionMAP.POLYSdynamic[collisionMAP.currentDynamic], gridcell, ref p0, ref p1, ref i))
                    return true;
            }


            return false;
        }

        // test intersection point to polygons, return first hit
        public static bool GetIntersectSegmentPoly(Collision col, Int32 gridcell, ref Vector3 p0, ref Vector3 p1, ref Vector3 inter)
        {
            // test intersect with all tris in the gridcell
            if (col.index[gridcell] != null)
            {

                // check all polygons in the map
                for (int i = 0; i < col.index[gridcell].Length; i++)
                {
                    // polygon index
                    int polyIndex = col.index[gridcell][i];

                    if (IntersectSegmentTriangle(p0, p1, col.POLYS[polyIndex], ref inter))
                        return true;
                }
            }

            //check all NEIGHBORS
            if (col.adjacent[gridcell] != null)
            {
                for (int i = 0; i < col.adjacent[gridcell].Length; i++)
                {
                    // all poly in this map
                    int gridCell = col.adjacent[gridcell][i];

                    for (int j = 0; j < col.index[gridCell].Length; j++)
                    {
                        // polygon index
                        int polyIndex = col.index[gridCell][j];

                        if (IntersectSegmentTriangle(p0, p1, col.POLYS[polyIndex], ref inter))
                            return true;

                    }
                }
            }

            return false;
        }
    }
}
