/*
 * Builds jagged lightning bolts in the XZ ground plane, damages nearby targets at segment ends
 * unless the wall test blocks the segment, and renders every bolt as textured quads. Each Generate
 * variant starts from one straight segment, splits it four times with shrinking random midpoint
 * displacement and sometimes adds fainter branches, then appends one quad per segment to a shared
 * vertex array. Quads accumulate across Generate calls, so several bolts share one batch. The
 * required order is Initialize once, then per frame any Generate calls, SetBuffer to upload, and
 * Draw, which renders and resets the batch.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace CYLATO
{
    /// <summary>
    /// Vertex layout for lightning quads: a four-component position whose W holds the segment's
    /// alpha, and one texture coordinate, 24 bytes per vertex.
    /// </summary>
    struct lightningVertex : IVertexType
    {
        #region IVertexType Members

        public Vector4 Position;
        public Vector2 TextureCoordinate;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        /// <summary>
        /// The texture coordinate starts at byte 16 because the Vector4 before it takes four 4-byte
        /// floats; the element order must match the field order of the struct.
        /// </summary>
        public readonly static VertexDeclaration VertexDeclaration = new VertexDeclaration(new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0), new VertexElement(16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0));

        #endregion
    }

    public class Lightning2
    {
        #region Structures

        /// <summary>
        /// One straight piece of the bolt: its two ends, a unit direction across it in the XZ plane
        /// used both to displace midpoints and to give the quad its width, and an alpha written
        /// into each vertex's W.
        /// </summary>
        struct Segment
        {
            public Vector3 p1;
            public Vector3 p2;
            public Vector2 perp;
            public float alpha;
            /// <summary>
            /// perp is (dz, -dx) normalized with Y ignored. It only has a direction when the
            /// endpoints differ in X or Z.
            /// </summary>
            public Segment(Vector3 start, Vector3 end, float a)
            {
                alpha = a;
                p1 = start;
                p2 = end;
                perp = Vector2.Zero;
                perp.X = end.Z - start.Z;
                perp.Y = -(end.X - start.X);
                perp.Normalize();
            }
        }

        #endregion
        // Constants
        const int maxPolys = 8192;
        /// <summary>
        /// Midpoint displacement on the first split in Generate and Generate3; it halves every
        /// pass, giving 20, 10, 5 and 2.5. maxPolys fixes how many quads the vertex and index
        /// buffers hold.
        /// </summary>
        const float maximumOffset = 20.0f;
        
        // Fields

        ContentManager content;
        GraphicsDevice GraphicsDevice;

        /// <summary>
        /// Counts quads, one per segment, not vertices: slot n uses vertices 4n to 4n+3 and
        /// triangles 2n and 2n+1. It grows across Generate calls and returns to zero only in Draw,
        /// so the quads generated between draws must stay within maxPolys.
        /// </summary>
        int nVertices = 0;

        /// <summary>
        /// CPU copy of every quad corner; texture coordinates are written once in Initialize and
        /// only positions change afterwards, so SetBuffer can upload the filled prefix directly.
        /// </summary>
        lightningVertex[] pVertices;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        Vector2[] points;

        Effect effect;
        EffectParameter effectWorldParameter;
        EffectParameter effectViewProjParameter;

        Texture2D tex;

        Random rand = new Random();

        /// <summary>
        /// Work queue for subdivision: segments are taken from the front and their pieces appended
        /// at the back. It is cleared at the start of each Generate call, so only the quads already
        /// in pVertices carry over between bolts.
        /// </summary>
        List<Segment> segmentList;

        /// <summary>
        /// Only stores the device and content manager; Initialize must run before any Generate or
        /// Draw, since it creates the segment list, arrays and buffers.
        /// </summary>
        public Lightning2(ContentManager content, GraphicsDevice GraphicsDevice)
        {
            this.content = content;
            this.GraphicsDevice = GraphicsDevice;
        }


        /// <summary>
        /// Allocates all per-quad storage once at maximum size, fills the constant index buffer,
        /// then loads the effect and texture.
        /// </summary>
        public void Initialize()
        {
            segmentList = new List<Segment>();
            points = new Vector2[maxPolys];

            pVertices = new lightningVertex[maxPolys * 4];

            Vector2 uv00 = new Vector2(0, 0);
            Vector2 uv10 = new Vector2(1, 0);
            Vector2 uv11 = new Vector2(1, 1);
            Vector2 uv01 = new Vector2(0, 1);

            // Corner k of every quad gets a fixed UV: 0 at (0,0), 1 at (1,0), 2 at (1,1), 3 at
            // (0,1). Corners 0 and 1 sit at the segment's start and 2 and 3 at its end, so U runs
            // across the bolt and V along it.
            for (int i = 0; i < maxPolys; i++)
            {
                pVertices[i * 4].Position = Vector4.Zero;
                pVertices[i * 4].TextureCoordinate = uv00;
                pVertices[i * 4 + 1].Position = Vector4.Zero;
                pVertices[i * 4 + 1].TextureCoordinate = uv10;
                pVertices[i * 4 + 2].Position = Vector4.Zero;
                pVertices[i * 4 + 2].TextureCoordinate = uv11;
                pVertices[i * 4 + 3].Position = Vector4.Zero;
                pVertices[i * 4 + 3].TextureCoordinate = uv01;
            }

            // Create a dynamic vertex buffer.
            vertexBuffer = new DynamicVertexBuffer(GraphicsDevice, lightningVertex.VertexDeclaration, maxPolys * 4, BufferUsage.WriteOnly);

            // Create and fill out the index buffer.
            ushort[] indices = new ushort[maxPolys * 6];

            // Each quad becomes triangles (4i, 4i+1, 4i+2) and (4i, 4i+2, 4i+3), sharing the
            // diagonal from corner 0 to corner 2.
            for (int i = 0; i < maxPolys; i++)
            {
                indices[(i * 6)] = (ushort)(i * 4);
                indices[(i * 6) + 1] = (ushort)(i * 4 + 1);
                indices[(i * 6) + 2] = (ushort)(i * 4 + 2);

                indices[(i * 6) + 3] = (ushort)(i * 4);
                indices[(i * 6) + 4] = (ushort)(i * 4 + 2);
                indices[(i * 6) + 5] = (ushort)(i * 4 + 3);
            }
            // 16-bit indices suffice because the highest vertex index is 8191*4+3 = 32767.
            indexBuffer = new IndexBuffer(GraphicsDevice, typeof(ushort), indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            LoadContent();
        }

        private void LoadContent()
        {
            // The effect must expose World, ViewProj and Texture parameters; the first two are
            // looked up once here and kept for Draw.
            effect = content.Load<Effect>("effects\\BelbedorGlow");
            EffectParameterCollection parameters = effect.Parameters;
            effectWorldParameter = parameters["World"];
            effectViewProjParameter = parameters["ViewProj"];
            tex = content.Load<Texture2D>(@"textures\lightning");
            parameters["Texture"].SetValue(tex);
        }

        /// <summary>
        /// Builds a branching bolt, damages live players and non-medic enemies near the ends of
        /// unblocked segments, and appends one quad per drawn segment. One call adds at most 81
        /// quads, because each pass turns a segment into two halves plus at most one branch: 1, 3,
        /// 9, 27, 81.
        /// </summary>
        public void Generate(Vector3 startPoint, Vector3 endPoint)
        {
            segmentList.Clear();
            segmentList.Add(new Segment(startPoint, endPoint, 1));
            float offset = maximumOffset;
            double angleVariation = Math.PI / 128.0f;

            for (int iteration = 0; iteration < 4; iteration++)
            {
                // The count is taken before the pass so only segments present at its start are
                // split, and pieces appended during the pass wait for the next one. Each segment
                // is replaced by its halves in order, so trunk pieces stay ordered from startPoint
                // to endPoint.
                int currentNumSegments = segmentList.Count;

                for (int i = 0; i < currentNumSegments; i++)
                {
                    Segment seg = segmentList[0];
                    segmentList.RemoveAt(0);

                    Vector3 mid = Vector3.Zero;
                    // Y is only interpolated, never displaced, so the bolt zigzags sideways in XZ
                    // while its height changes linearly.
                    mid.X = seg.p1.X + (seg.p2.X - seg.p1.X) * 0.5f;
                    mid.Y = seg.p1.Y + (seg.p2.Y - seg.p1.Y) * 0.5f;
                    mid.Z = seg.p1.Z + (seg.p2.Z - seg.p1.Z) * 0.5f;

                    // Displace the midpoint along the perpendicular.
                    float displ = 2 * ((float)rand.NextDouble() - 0.5f) * offset;
                    // displ is uniform in [-offset, offset).
                    mid.X += seg.perp.X *displ;
                    mid.Z += seg.perp.Y * displ;

                    segmentList.Add(new Segment(seg.p1, mid, seg.alpha));
                    segmentList.Add(new Segment(mid, seg.p2, seg.alpha));

                    // With a certain probability, add a branch.
                    float prob = (float)rand.NextDouble();
                    if (prob > 0.5f)
                    {
                        // Create a branch.
                        Vector3 v1 = mid - seg.p1;
                        // theta is PI/128 * 48 * (r - 0.5), so it stays within about 0.59 radians
                        // (33.75 degrees) either side of the first half's direction.
                        double theta = angleVariation * (rand.NextDouble() - 0.5) * 48.0f;
                        float cos = (float)Math.Cos(theta);
                        float sin = (float)Math.Sin(theta);
                        Vector3 v2 = Vector3.Zero;
                        // Rotation of v1 about the Y axis; v2.Y stays zero, so the branch ends at
                        // the midpoint's height.
                        v2.X = v1.X * cos - v1.Z * sin;
                        v2.Z = v1.X * sin + v1.Z * cos;

                        // The branch is 0.7 times as long as the first half and 0.7 times as
                        // opaque as its parent, so a branch of a branch has alpha 0.49; only trunk
                        // pieces keep alpha exactly 1, which the blocked test below relies on.
                        Vector3 bEnd = mid + v2 * 0.7f;

                        // Append the branch to the vector.
                        segmentList.Add(new Segment(mid, bEnd, seg.alpha * 0.7f));
                    }
                }
                offset = offset / 2;
            }

            // For each final segment, find the collision cell holding its far end p2, test the
            // segment against walls there, then either stop, or apply damage around p2, and write
            // its quad.
            foreach (Segment seg in segmentList)
            {
                // Cell coordinates are p2's offset from zonemin scaled by factor and truncated,
                // then flattened row by row with width sX.
                int x = (int)((seg.p2.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                int z = (int)((seg.p2.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
                int indexCase = x + z * Intersection.collisionMAP.sX;

                Vector3 contact = Vector3.Zero;
                if (Intersection.testCollisionPoint(indexCase, seg.p1, seg.p2, ref contact))
                {
                    // A blocked trunk piece ends the whole loop before its quad is written, so it
                    // and every later segment are neither drawn nor able to deal damage; since
                    // trunk pieces run start to end, the bolt is cut at the wall. A blocked branch
                    // is still drawn but hurts no one.
                    if (seg.alpha == 1.0f) break;
                }
                else
                {
                    if (Intersection.grid.listObjects[indexCase] != null)
                    {
                        for (int i = 0; i < Intersection.grid.listObjects[indexCase].Count; i++)
                        {
                            int idx = Intersection.grid.listObjects[indexCase][i];
                            // Grid entries pack a type in the upper 16 bits and an array index in
                            // the lower 16.
                            int j = idx & 0xFFFF;
                            idx = idx >> 16;

                            switch (idx)
                            {
                                case (int)TypeObj.TYPEOBJ_MEDIC1:
                                case (int)TypeObj.TYPEOBJ_MEDIC2:
                                    break;

                                case (int)TypeObj.TYPEOBJ_PLAYER:
                                    if (Global.players[j].status != 0)
                                    {
                                        Vector3 dest1 = Global.players[j].Position;

                                        float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                        float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                        // Only targets with nonzero status are tested; the squared
                                        // XZ distance is compared with 64, so anything within 8
                                        // units of p2, at any height, takes 10, and a target near
                                        // several segment ends is hit once per end in the same
                                        // call.
                                        if (distance1 < 64)
                                            Global.players[j].Damages(10);
                                    }
                                    break;

                                case (int)TypeObj.TYPEOBJ_ENEMY:
                                    // Enemies of type TYPE_MUTANT_MEDIC are exempt, like the medic
                                    // objects.
                                    if (Global.enemies[j].status != 0 && Global.enemies[j].Type != (int)EnemyObject.TYPE_MUTANT_MEDIC)
                                    {
                                        Vector3 dest1 = Global.enemies[j].Position;

                                        float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                        float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                        if (distance1 < 64)
                                            Global.enemies[j].Damages(10);
                                    }
                                    break;
                            }
                        }
                    }

                    // Targets registered in neighbouring cells are checked too, so a segment
                    // ending near a cell border can still reach them, under the same rules.
                    if (Intersection.collisionMAP.adjacentCells[indexCase] != null)
                    {
                        for (int k = 0; k < Intersection.collisionMAP.adjacentCells[indexCase].Length; k++)
                        {
                            int idxCase = Intersection.collisionMAP.adjacentCells[indexCase][k];
                            for (int h = 0; h < Intersection.grid.listObjects[idxCase].Count; h++)
                            {
                                int idx = Intersection.grid.listObjects[idxCase][h];
                                int j = idx & 0xFFFF;
                                idx = idx >> 16;

                                switch (idx)
                                {
                                    case (int)TypeObj.TYPEOBJ_MEDIC1:
                                    case (int)TypeObj.TYPEOBJ_MEDIC2:
                                        break;

                                    case (int)TypeObj.TYPEOBJ_PLAYER:
                                        if (Global.players[j].status != 0)
                                        {
                                            Vector3 dest1 = Global.players[j].Position;

                                            float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                            float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                            if (distance1 < 64)
                                                Global.players[j].Damages(10);
                                        }
                                        break;

                                    case (int)TypeObj.TYPEOBJ_ENEMY:
                                        if (Global.enemies[j].status != 0 && Global.enemies[j].Type != (int)EnemyObject.TYPE_MUTANT_MEDIC)
                                        {
                                            Vector3 dest1 = Global.enemies[j].Position;

                                            float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                            float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                            if (distance1 < 64)
                                                Global.enemies[j].Damages(10);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                // Corners 0 and 1 are p1 shifted by -0.5 and +0.5 along perp, corners 2 and 3 are
                // p2 shifted by +0.5 and -0.5, giving a flat ribbon one unit wide.
                pVertices[nVertices * 4].Position.X = seg.p1.X - seg.perp.X * 0.5f;
                pVertices[nVertices * 4].Position.Y = seg.p1.Y;
                pVertices[nVertices * 4].Position.Z = seg.p1.Z - seg.perp.Y * 0.5f;
                pVertices[nVertices * 4].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 1].Position.X = seg.p1.X + seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 1].Position.Y = seg.p1.Y;
                pVertices[nVertices * 4 + 1].Position.Z = seg.p1.Z + seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 1].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 2].Position.X = seg.p2.X + seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 2].Position.Y = seg.p2.Y;
                pVertices[nVertices * 4 + 2].Position.Z = seg.p2.Z + seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 2].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 3].Position.X = seg.p2.X - seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 3].Position.Y = seg.p2.Y;
                pVertices[nVertices * 4 + 3].Position.Z = seg.p2.Z - seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 3].Position.W = seg.alpha;

                nVertices++;
            }
        }

        /// <summary>
        /// Unbranched bolt: the same four-pass subdivision always yields 16 segments and 16 quads,
        /// and only live players take damage. Blocked segments do not stop the loop; they are drawn
        /// but deal no damage.
        /// </summary>
        public void Generate2(Vector3 startPoint, Vector3 endPoint)
        {
            segmentList.Clear();
            segmentList.Add(new Segment(startPoint, endPoint, 1));
            // Starting displacement is half that of Generate, so passes use 10, 5, 2.5 and 1.25
            // and the bolt stays straighter.
            float offset = 10.0f;

            for (int iteration = 0; iteration < 4; iteration++)
            {
                int currentNumSegments = segmentList.Count;

                for (int i = 0; i < currentNumSegments; i++)
                {
                    Segment seg = segmentList[0];
                    segmentList.RemoveAt(0);

                    Vector3 mid = Vector3.Zero;
                    mid.X = seg.p1.X + (seg.p2.X - seg.p1.X) * 0.5f;
                    mid.Y = seg.p1.Y + (seg.p2.Y - seg.p1.Y) * 0.5f;
                    mid.Z = seg.p1.Z + (seg.p2.Z - seg.p1.Z) * 0.5f;

                    // Displace the midpoint along the perpendicular.
                    float displ = 2 * ((float)rand.NextDouble() - 0.5f) * offset;
                    mid.X += seg.perp.X * displ;
                    mid.Z += seg.perp.Y * displ;

                    segmentList.Add(new Segment(seg.p1, mid, seg.alpha));
                    segmentList.Add(new Segment(mid, seg.p2, seg.alpha));
                }
                offset = offset / 2;
            }

            for (int i = 0; i < segmentList.Count; i++)
            {
                Segment seg = segmentList[i];
                int x = (int)((seg.p2.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                int z = (int)((seg.p2.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
                int indexCase = x + z * Intersection.collisionMAP.sX;

                Vector3 contact = Vector3.Zero;
                // Damage is applied only when the wall test returns false; the quad below is
                // written either way.
                if (!Intersection.testCollisionPoint(indexCase, seg.p1, seg.p2, ref contact))
                {
                    if (Intersection.grid.listObjects[indexCase] != null)
                    {
                        for (int j = 0; j < Intersection.grid.listObjects[indexCase].Count; j++)
                        {
                            int idx = Intersection.grid.listObjects[indexCase][j];
                            int j2 = idx & 0xFFFF;
                            idx = idx >> 16;

                            switch (idx)
                            {
                                case (int)TypeObj.TYPEOBJ_PLAYER:
                                    if (Global.players[j2].status != 0)
                                    {
                                        Vector3 dest1 = Global.players[j2].Position;

                                        float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                        float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                        if (distance1 < 64)
                                            Global.players[j2].Damages(10);
                                    }
                                    break;
                                // Enemies and medics are matched here only to be ignored.
                                case (int)TypeObj.TYPEOBJ_MEDIC1:
                                case (int)TypeObj.TYPEOBJ_MEDIC2:
                                case (int)TypeObj.TYPEOBJ_ENEMY:
                                    break;
                            }
                        }
                    }

                    if (Intersection.collisionMAP.adjacentCells[indexCase] != null)
                    {
                        for (int j = 0; j < Intersection.collisionMAP.adjacentCells[indexCase].Length; j++)
                        {
                            int idxCase = Intersection.collisionMAP.adjacentCells[indexCase][j];
                            for (int h = 0; h < Intersection.grid.listObjects[idxCase].Count; h++)
                            {
                                int idx = Intersection.grid.listObjects[idxCase][h];
                                int j2 = idx & 0xFFFF;
                                idx = idx >> 16;

                                switch (idx)
                                {
                                    case (int)TypeObj.TYPEOBJ_PLAYER:
                                        if (Global.players[j2].status != 0)
                                        {
                                            Vector3 dest1 = Global.players[j2].Position;

                                            float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                            float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                            if (distance1 < 64)
                                                Global.players[j2].Damages(10);
                                        }
                                        break;
                                    case (int)TypeObj.TYPEOBJ_MEDIC1:
                                    case (int)TypeObj.TYPEOBJ_MEDIC2:
                                    case (int)TypeObj.TYPEOBJ_ENEMY:
                                        break;
                                }
                            }
                        }
                    }
                }

                pVertices[nVertices * 4].Position.X = seg.p1.X - seg.perp.X * 0.5f;
                pVertices[nVertices * 4].Position.Y = seg.p1.Y;
                pVertices[nVertices * 4].Position.Z = seg.p1.Z - seg.perp.Y * 0.5f;
                pVertices[nVertices * 4].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 1].Position.X = seg.p1.X + seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 1].Position.Y = seg.p1.Y;
                pVertices[nVertices * 4 + 1].Position.Z = seg.p1.Z + seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 1].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 2].Position.X = seg.p2.X + seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 2].Position.Y = seg.p2.Y;
                pVertices[nVertices * 4 + 2].Position.Z = seg.p2.Z + seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 2].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 3].Position.X = seg.p2.X - seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 3].Position.Y = seg.p2.Y;
                pVertices[nVertices * 4 + 3].Position.Z = seg.p2.Z - seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 3].Position.W = seg.alpha;

                nVertices++;
            }
        }


        /// <summary>
        /// Same branching bolt as Generate, including the cut at a blocked trunk piece, but only
        /// live players are hurt, for 6 per nearby segment end instead of 10; enemies and medics
        /// are ignored.
        /// </summary>
        public void Generate3(Vector3 startPoint, Vector3 endPoint)
        {
            segmentList.Clear();
            segmentList.Add(new Segment(startPoint, endPoint, 1));
            float offset = maximumOffset;
            double angleVariation = Math.PI / 128.0f;

            for (int iteration = 0; iteration < 4; iteration++)
            {
                int currentNumSegments = segmentList.Count;

                for (int i = 0; i < currentNumSegments; i++)
                {
                    Segment seg = segmentList[0];
                    segmentList.RemoveAt(0);

                    Vector3 mid = Vector3.Zero;
                    mid.X = seg.p1.X + (seg.p2.X - seg.p1.X) * 0.5f;
                    mid.Y = seg.p1.Y + (seg.p2.Y - seg.p1.Y) * 0.5f;
                    mid.Z = seg.p1.Z + (seg.p2.Z - seg.p1.Z) * 0.5f;

                    // Displace the midpoint along the perpendicular.
                    float displ = 2 * ((float)rand.NextDouble() - 0.5f) * offset;
                    mid.X += seg.perp.X *displ;
                    mid.Z += seg.perp.Y * displ;

                    segmentList.Add(new Segment(seg.p1, mid, seg.alpha));
                    segmentList.Add(new Segment(mid, seg.p2, seg.alpha));

                    // With a certain probability, add a branch.
                    float prob = (float)rand.NextDouble();
                    if (prob > 0.5f)
                    {
                        // Create a branch.
                        Vector3 v1 = mid - seg.p1;
                        double theta = angleVariation * (rand.NextDouble() - 0.5) * 48.0f;
                        float cos = (float)Math.Cos(theta);
                        float sin = (float)Math.Sin(theta);
                        Vector3 v2 = Vector3.Zero;
                        v2.X = v1.X * cos - v1.Z * sin;
                        v2.Z = v1.X * sin + v1.Z * cos;

                        Vector3 bEnd = mid + v2 * 0.7f;

                        // Append the branch to the vector.
                        segmentList.Add(new Segment(mid, bEnd, seg.alpha * 0.7f));
                    }
                }
                offset = offset / 2;
            }

            foreach (Segment seg in segmentList)
            {
                int x = (int)((seg.p2.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                int z = (int)((seg.p2.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
                int indexCase = x + z * Intersection.collisionMAP.sX;

                Vector3 contact = Vector3.Zero;
                if (Intersection.testCollisionPoint(indexCase, seg.p1, seg.p2, ref contact))
                {
                    if (seg.alpha == 1.0f) break;
                }
                else
                {
                    if (Intersection.grid.listObjects[indexCase] != null)
                    {
                        for (int i = 0; i < Intersection.grid.listObjects[indexCase].Count; i++)
                        {
                            int idx = Intersection.grid.listObjects[indexCase][i];
                            int j = idx & 0xFFFF;
                            idx = idx >> 16;

                            switch (idx)
                            {
                                case (int)TypeObj.TYPEOBJ_PLAYER:
                                    if (Global.players[j].status != 0)
                                    {
                                        Vector3 dest1 = Global.players[j].Position;

                                        float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                        float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                        if (distance1 < 64)
                                            Global.players[j].Damages(6);
                                    }
                                    break;

                                case (int)TypeObj.TYPEOBJ_MEDIC1:
                                case (int)TypeObj.TYPEOBJ_MEDIC2:
                                case (int)TypeObj.TYPEOBJ_ENEMY:
                                    break;
                            }
                        }
                    }

                    if (Intersection.collisionMAP.adjacentCells[indexCase] != null)
                    {
                        for (int k = 0; k < Intersection.collisionMAP.adjacentCells[indexCase].Length; k++)
                        {
                            int idxCase = Intersection.collisionMAP.adjacentCells[indexCase][k];
                            for (int h = 0; h < Intersection.grid.listObjects[idxCase].Count; h++)
                            {
                                int idx = Intersection.grid.listObjects[idxCase][h];
                                int j = idx & 0xFFFF;
                                idx = idx >> 16;

                                switch (idx)
                                {
                                    case (int)TypeObj.TYPEOBJ_PLAYER:
                                        if (Global.players[j].status != 0)
                                        {
                                            Vector3 dest1 = Global.players[j].Position;

                                            float dist2x1 = seg.p2.X - dest1.X; float dist2z1 = seg.p2.Z - dest1.Z;
                                            float distance1 = (dist2x1 * dist2x1) + (dist2z1 * dist2z1);

                                            if (distance1 < 64)
                                                Global.players[j].Damages(6);
                                        }
                                        break;

                                    case (int)TypeObj.TYPEOBJ_MEDIC1:
                                    case (int)TypeObj.TYPEOBJ_MEDIC2:
                                    case (int)TypeObj.TYPEOBJ_ENEMY:
                                        break;
                                }
                            }
                        }
                    }
                }
                pVertices[nVertices * 4].Position.X = seg.p1.X - seg.perp.X * 0.5f;
                pVertices[nVertices * 4].Position.Y = seg.p1.Y;
                pVertices[nVertices * 4].Position.Z = seg.p1.Z - seg.perp.Y * 0.5f;
                pVertices[nVertices * 4].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 1].Position.X = seg.p1.X + seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 1].Position.Y = seg.p1.Y;
                pVertices[nVertices * 4 + 1].Position.Z = seg.p1.Z + seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 1].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 2].Position.X = seg.p2.X + seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 2].Position.Y = seg.p2.Y;
                pVertices[nVertices * 4 + 2].Position.Z = seg.p2.Z + seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 2].Position.W = seg.alpha;

                pVertices[nVertices * 4 + 3].Position.X = seg.p2.X - seg.perp.X * 0.5f;
                pVertices[nVertices * 4 + 3].Position.Y = seg.p2.Y;
                pVertices[nVertices * 4 + 3].Position.Z = seg.p2.Z - seg.perp.Y * 0.5f;
                pVertices[nVertices * 4 + 3].Position.W = seg.alpha;

                nVertices++;
            }
        }

        /// <summary>
        /// Uploads the quads collected since the last Draw; call it after the frame's Generate
        /// calls and before Draw, because Draw renders whatever this last uploaded. Nothing is sent
        /// when no quad was generated.
        /// </summary>
        public void SetBuffer()
        {
            if (nVertices == 0) return;
            // Discard lets the driver drop the buffer's previous contents instead of waiting on
            // draws still using them; only the first nVertices*4 vertices are copied.
            vertexBuffer.SetData(pVertices, 0, nVertices * 4, SetDataOptions.Discard);

        }

        /// <summary>
        /// Renders every collected quad with one indexed draw per effect pass, then clears the quad
        /// count so each batch is drawn once.
        /// </summary>
        public void Draw(Matrix World, Matrix ViewProj)
        {
            if (nVertices == 0) return;

            GraphicsDevice device = GraphicsDevice;
            effect.Parameters["Texture"].SetValue(tex);
            effectWorldParameter.SetValue(World);
            effectViewProjParameter.SetValue(ViewProj);

            // Non-premultiplied blending uses source alpha as it is, and DepthRead tests against
            // scene depth without writing it, so bolts are hidden by solid geometry but never hide
            // each other.
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.SetVertexBuffer(vertexBuffer);

            device.Indices = indexBuffer;

            for (int pass = 0; pass < effect.CurrentTechnique.Passes.Count; pass++)
            {
                effect.CurrentTechnique.Passes[pass].Apply();
                // Two triangles per quad from index 0, matching the pattern built in Initialize.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, nVertices * 4, 0, nVertices * 2);
            }

            // Depth state is restored to the default, but the blend state stays NonPremultiplied
            // for whatever draws next.
            device.DepthStencilState = DepthStencilState.Default;
            // The next batch starts again at quad slot 0; older data beyond the new count is never
            // uploaded.
            nVertices = 0;
        }
    }
}
