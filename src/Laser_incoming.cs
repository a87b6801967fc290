/*
 * Builds, for up to four players, an animated beam made of 95 textured quads per shot, tests it
 * against the collision map and the grid's players and enemies as it is built, and draws all
 * queued quads in one indexed call. Initialize precomputes 16 frames of 96 beam points in a local
 * space along +X, plus a fixed index buffer of two triangles per quad. Each Generate call rotates
 * one frame's points by per-point angles that ease toward the aim direction, stops at the first
 * wall or target hit, and appends quads to pVertices. SetBuffer then advances the animation frame,
 * updates the per-player easing state and uploads the quads, and Draw renders them and empties the
 * batch. The calls therefore go Generate, then SetBuffer, then Draw, each cycle.
 */
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    /// <summary>
    /// Sequential layout keeps Position at byte 0 and TextureCoordinate at byte 16, the offsets
    /// given in VertexDeclaration, for a 24-byte stride.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    struct laserVertex : IVertexType
    {
        public Vector4 Position;
        public Vector2 TextureCoordinate;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Vector4, VertexElementUsage.Position, 0),
            new VertexElement(16, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
        );
    }

    public class Laser
    {
        /// <summary>
        /// 96 points per beam, quad capacity for the whole batch, and the number of precomputed
        /// animation frames.
        /// </summary>
        const int maxPoints = 96;
        const int maxPolys = 2048;
        const int nFrames = 16;

        
        private ContentManager content;
        private GraphicsDevice GraphicsDevice;
        /***********************************************************/
        public Laser(ContentManager content, GraphicsDevice GraphicsDevice)
        {
            this.content = content;
            this.GraphicsDevice = GraphicsDevice;
        }
        /***********************************************************/
        struct laserParticle
        {
            public Vector3 Position;
            /// <summary>
            /// Runs from 1 at the beam's base to 0.3 at its tip, and is used in Generate as the
            /// SmoothStep amount for easing each point's angle.
            /// </summary>
            public float weight;
        }
        /***********************************************************/
        laserParticle[] p;
        /// <summary>
        /// Counts quads, not vertices: each quad takes four slots of pVertices, and Draw resets it
        /// to 0.
        /// </summary>
        int nVertices;
        /***********************************************************/
        laserVertex[] pVertices;
        /// <summary>
        /// Dynamic, so SetBuffer can replace its contents with Discard on each upload.
        /// </summary>
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        /***********************************************************/
        bool[] player_active;
        /// <summary>
        /// 0 means the next Generate call for that player snaps every point angle to the aim; 1
        /// means it eases them. SetBuffer sets it back to 0 for a player that did not fire since
        /// the previous SetBuffer.
        /// </summary>
        int[] player_pt;
        /// <summary>
        /// One angle per beam point per player, kept between calls so the beam bends toward a new
        /// aim instead of jumping.
        /// </summary>
        float[][] player_rot;
        /***********************************************************/
        Effect effect;
        EffectParameter effectWorldParameter;
        EffectParameter effectViewProjParameter;
        /***********************************************************/
        Texture2D tex;
        /***********************************************************/
        public void Initialize()
        {
            // Room for four players, indexed by Generate's pindex argument.
            player_active = new bool[4];
            player_active[0] = false;
            player_active[1] = false;
            player_active[2] = false;
            player_active[3] = false;

            player_pt = new int[4];
            player_rot = new float[4][];
            player_rot[0] = new float[maxPoints];
            player_rot[1] = new float[maxPoints];
            player_rot[2] = new float[maxPoints];
            player_rot[3] = new float[maxPoints];

            // 16 frames of 96 points each, 1536 in total; frame k occupies indices k * 96 to k *
            // 96 + 95.
            p = new laserParticle[maxPoints * nFrames];
            Vector3 Start = Vector3.Zero;
            Vector2 Direction = Vector2.UnitX;
            
            // Spacing between points along +X, so point 95 sits 190 units from the start.
            float startRadius = 2.0f;
            
            double timestep_x = MathHelper.Pi / 8.0f;

            double timestep_y = MathHelper.Pi / nFrames;
            double y = 0.0;
            double offset_y = 0.0;

            double t = MathHelper.Pi / 8.0f;
            double rot = MathHelper.Pi / 3.0f;

            double offset_y_2;
            for (int lframe = 0; lframe < nFrames; lframe++)
            {
                // Each frame starts its wave phase 2π/16 further back, and the phase advances π/16
                // per point. Consecutive frames are therefore shifted copies of the same wave.
                y = -lframe * 2.0f * MathHelper.Pi / nFrames;

                p[lframe * maxPoints].Position = Start;
                p[lframe * maxPoints].weight = 1.0f;

                offset_y_2 = offset_y;
                for (int lparticle = 1; lparticle < maxPoints; lparticle++)
                {
                    float px = lparticle;
                    px = px / (float)maxPoints;

                    // Wave amplitude oscillates between 2 and 6 as offset_y advances by π/8 per
                    // point.
                    float valRadius = 4.0f + 2.0f * (float)System.Math.Cos(offset_y);

                    // The amplitude ramps from 1 at the base to valRadius at the tip, so the beam
                    // starts narrow and widens its wobble.
                    float rad = MathHelper.SmoothStep(1.0f, valRadius, px);
                    
                    p[lframe * maxPoints + lparticle].Position = Vector3.Zero;
                    p[lframe * maxPoints + lparticle].Position.X = Start.X + Direction.X * lparticle * startRadius;
                    p[lframe * maxPoints + lparticle].Position.Y = 12.0f;
                    // Height is fixed at 12. rot is never reset between frames, so each frame
                    // continues the sin(rot) modulation where the previous frame stopped.
                    p[lframe * maxPoints + lparticle].Position.Z = Start.Z + Direction.Y * lparticle * startRadius
                        + rad * (float)System.Math.Sin(y) * (float)System.Math.Sin(rot);

                    y += timestep_y;
                    offset_y += timestep_x;
                    rot += t;

                    // Example: point 48 has px = 0.5, which gives a weight of 0.65.
                    p[lframe * maxPoints + lparticle].weight = MathHelper.Lerp(1.0f, 0.3f, px);
                }

                // Frame k therefore starts with offset_y = k·π/8 rather than continuing from the
                // previous frame's last point.
                offset_y = offset_y_2 + timestep_x;
            }

            // 2048 quads of four vertices each, 8192 in all. Only the positions change later.
            pVertices = new laserVertex[maxPolys * 4];

            Vector2 leftTop = new Vector2(0, 0);
            Vector2 rightTop = new Vector2(1, 0);
            Vector2 rightBottom = new Vector2(1, 1);
            Vector2 leftBottom = new Vector2(0, 1);


            // Every quad keeps the same corner texture coordinates, so the texture is stretched
            // across each segment.
            for (int i = 0; i < maxPolys; i++)
            {
                pVertices[i * 4 + 0].Position = Vector4.Zero;
                pVertices[i * 4 + 0].TextureCoordinate = leftTop;
                pVertices[i * 4 + 1].Position = Vector4.Zero;
                pVertices[i * 4 + 1].TextureCoordinate = rightTop;
                pVertices[i * 4 + 2].Position = Vector4.Zero;
                pVertices[i * 4 + 2].TextureCoordinate = rightBottom;
                pVertices[i * 4 + 3].Position = Vector4.Zero;
                pVertices[i * 4 + 3].TextureCoordinate = leftBottom;
            }

            vertexBuffer = new DynamicVertexBuffer(GraphicsDevice, laserVertex.VertexDeclaration,
                pVertices.Length, BufferUsage.WriteOnly);
            
            // Quad i uses the triangles (4i, 4i+1, 4i+2) and (4i, 4i+2, 4i+3). The largest index
            // is 8191, which fits in 16 bits.
            short[] idxs = new short[maxPolys * 6];
            for (int i = 0; i < maxPolys; i++)
            {
                idxs[i * 6] = (short)(i * 4);
                idxs[i * 6 + 1] = (short)(i * 4 + 1);
                idxs[i * 6 + 2] = (short)(i * 4 + 2);
                idxs[i * 6 + 3] = (short)(i * 4);
                idxs[i * 6 + 4] = (short)(i * 4 + 2);
                idxs[i * 6 + 5] = (short)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(GraphicsDevice, typeof(ushort), idxs.Length, BufferUsage.WriteOnly);

            indexBuffer.SetData(idxs);

            // The effect and texture are loaded here, so Initialize alone is enough before
            // Generate and Draw.
            LoadContent();
        }
        /***********************************************************/
        private void LoadContent()
        {
            // World, ViewProj and Texture parameters are looked up by name once and then reused in
            // Draw.
            effect = content.Load<Effect>("effects\\BelbedorGlow");
            EffectParameterCollection ep = effect.Parameters;
            this.effectWorldParameter = ep["World"];
            this.effectViewProjParameter = ep["ViewProj"];

            tex = content.Load<Texture2D>("textures\\lightning2");
            EffectParameter textureParameter = ep["Texture"];
            textureParameter.SetValue(tex);
        }
        /***********************************************************/
        int startframe;
        /***********************************************************/
        public void Generate(Vector3 startPoint, Vector2 direction, int pindex)
        {
            // Marks the player as firing in this cycle, so SetBuffer keeps their easing state.
            player_active[pindex] = true;
            direction.Normalize();
            // The rotation below maps a point at distance L on +X to (L·cosθ, −L·sinθ) in XZ, so
            // the beam follows direction with its Y component mapped to −Z.
            float rot = (float)System.Math.Atan2(direction.Y, direction.X);
            // Base index of the animation frame chosen by startframe, which SetBuffer advances.
            int frame = startframe * maxPoints;

            // First shot after a pause: every point takes the aim angle at once.
            if (player_pt[pindex] == 0)
            {
                player_pt[pindex] = 1;
                for (int i = 0; i < maxPoints; i++)
                {
                    player_rot[pindex][i] = rot;
                }
            }
            else
            {
                for (int i = 0; i < maxPoints; i++)
                {
                    float r = player_rot[pindex][i];
                    // Wraps the difference into [−π, π] so each point turns the short way round.
                    float diff = r - rot;
                    while (diff > MathHelper.Pi) diff -= MathHelper.TwoPi;
                    while (diff < -MathHelper.Pi) diff += MathHelper.TwoPi;
                    float rdiff = System.Math.Abs(diff);

                    // Both branches target the aim angle, r − diff. SmoothStep gives a fraction of
                    // 3w² − 2w³: the base (w = 1) snaps fully, a mid point (w = 0.65) moves about
                    // 72%, and the tip (w = 0.3) moves 21.6%, which makes the beam trail behind
                    // the turn.
                    if (diff < 0)
                    {
                        player_rot[pindex][i] = MathHelper.SmoothStep(r, r + System.Math.Min(rdiff, -diff), p[frame + i].weight);
                    }
                    else
                    {
                        player_rot[pindex][i] = MathHelper.SmoothStep(r, r - System.Math.Min(rdiff, diff), p[frame + i].weight);
                    }
                 }
            }

            // Each iteration builds the segment from point i − 1 to point i, giving 95 segments
            // for a full beam.
            for (int i = 1; i < maxPoints; i++)
            {
                float px = i;
                px /= maxPoints;
                // Half-width of the quad, growing from 1 near the base to almost 2 at the tip.
                float size = MathHelper.Lerp(1.0f, 2.0f, px);

                Vector3 pos_prev = p[frame + i - 1].Position;
                Vector3 pos = p[frame + i].Position;

                float cos = (float)System.Math.Cos(player_rot[pindex][i - 1]);
                float sin = (float)System.Math.Sin(player_rot[pindex][i - 1]);

                Vector3 rotate_pos_prev = Vector3.Zero; 
                // Each end is rotated by its own point's angle, so neighbouring segments can bend
                // relative to each other.
                rotate_pos_prev.X = pos_prev.X * cos + pos_prev.Z * sin;
                rotate_pos_prev.Y = pos_prev.Y;
                rotate_pos_prev.Z = -pos_prev.X * sin + pos_prev.Z * cos;

                cos = (float)System.Math.Cos(player_rot[pindex][i]);
                sin = (float)System.Math.Sin(player_rot[pindex][i]);

                Vector3 rotate_pos = Vector3.Zero; 
                rotate_pos.X = pos.X * cos + pos.Z * sin;
                rotate_pos.Y = pos.Y;
                rotate_pos.Z = -pos.X * sin + pos.Z * cos;

                pos_prev = rotate_pos_prev;
                pos = rotate_pos;

                // Only the copies used for collision are moved into world space here; pos and
                // pos_prev stay relative to the start point for the quad build.
                rotate_pos_prev.X += startPoint.X;
                rotate_pos_prev.Z += startPoint.Z;

                rotate_pos.X += startPoint.X;
                rotate_pos.Z += startPoint.Z;

                // Same cell formula the item and grid code use, applied to the segment's far end.
                int tileX = (int)((rotate_pos.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                int tileZ = (int)((rotate_pos.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);

                int index = tileX + tileZ * Intersection.collisionMAP.sX;

                Vector3 col = Vector3.Zero;

                // A wall hit ends the beam. Quads already added for earlier segments stay in the
                // batch.
                if (Intersection.testCollisionPoint(index, rotate_pos_prev, rotate_pos, ref col))
                {
                    return;
                }


                // Checks objects registered in the cell containing the segment end.
                if (Intersection.grid.listObjects[index] != null)
                {
                    for (int j = 0; j < Intersection.grid.listObjects[index].Count; j++)
                    {
                        int valGrid = Intersection.grid.listObjects[index][j];
                        // Grid entries pack a type in the bits above 16 and an index in the low 16
                        // bits. Types without a case are skipped.
                        int id = valGrid & 0xffff;                  // Calculamos su indice en las tablas
                        valGrid >>= 16;
                        switch (valGrid)
                        {
                            case (int)objTypes.tomys: { } break;
                            case (int)objTypes.lasers: { } break;
                            // Only players with a non-zero status are tested. A hit deals 10
                            // damage and ends the beam, so each Generate call damages at most one
                            // target.
                            case (int)objTypes.players:
                                {
                                    if (Global.players[id].status != 0)
                                    {
                                        Vector3 enemyPos = Global.players[id].Position;

                                        float A = rotate_pos.X - enemyPos.X;
                                        float B = rotate_pos.Z - enemyPos.Z;

                                        float dist = A * A + B * B;

                                        // 64 is 8 squared, so the hit radius is 8 units on the XZ
                                        // plane.
                                        if (dist < 64.0f)
                                        {
                                            Global.players[id].Damages(10);
                                            return;
                                        }
                                    }
                                } break;
                            case (int)objTypes.enemies:
                                {
                                    if (Global.enemies[id].status != 0)
                                    {
                                        Vector3 enemyPos = Global.enemies[id].Position;

                                        float A = rotate_pos.X - enemyPos.X;
                                        float B = rotate_pos.Z - enemyPos.Z;

                                        float dist = A * A + B * B;

                                        if (dist < 64.0f)
                                        {
                                            Global.enemies[id].Damages(10);
                                            return;
                                        }
                                    }
                                } break;
                        }
                    }
                }


                // Visitar las regiones adyacentes
                if (Intersection.collisionMAP.adjacentCells[index] != null)
                {
                    // Neighbouring cells are scanned with the same rules, so targets just across a
                    // cell border are still hit.
                    for (int _i = 0; _i < Intersection.collisionMAP.adjacentCells[index].Length; _i++)
                    {
                        int _index = Intersection.collisionMAP.adjacentCells[index][_i];

                        for (int j = 0; j < Intersection.grid.listObjects[_index].Count; j++)
                        {
                            int valGrid = Intersection.grid.listObjects[_index][j];
                            int id = valGrid & 0xffff;                  // Calculamos su indice en las tablas
                            valGrid >>= 16;

                            switch (valGrid)
                            {
                                case (int)objTypes.tomys: { } break;
                                case (int)objTypes.lasers: { } break;
                                case (int)objTypes.players:
                                    {
                                        if (Global.players[id].status != 0)
                                        {
                                            Vector3 enemyPos = Global.players[id].Position;

                                            float A = rotate_pos.X - enemyPos.X;
                                            float B = rotate_pos.Z - enemyPos.Z;

                                            float dist = A * A + B * B;

                                            if (dist < 64.0f)
                                            {
                                                Global.players[id].Damages(10);
                                                return;
                                            }
                                        }
                                    } break;
                                case (int)objTypes.enemies:
                                    {
                                        if (Global.enemies[id].status != 0)
                                        {
                                            Vector3 enemyPos = Global.enemies[id].Position;

                                            float A = rotate_pos.X - enemyPos.X;
                                            float B = rotate_pos.Z - enemyPos.Z;

                                            float dist = A * A + B * B;

                                            if (dist < 64.0f)
                                            {
                                                Global.enemies[id].Damages(10);
                                                return;
                                            }
                                        }
                                    } break;
                            }
                        }
                    }
                }




                // Perpendicular to the segment on the XZ plane, (dz, −dx), normalized so the quad
                // width depends only on size.
                Vector2 s = Vector2.Zero;
                s.X = pos.Z - pos_prev.Z;
                s.Y = -(pos.X - pos_prev.X);
                s.Normalize();

                // The four corners lie at each end plus or minus the perpendicular times size, in
                // the order base-left, base-right, tip-right, tip-left, matching the index
                // pattern. startPoint is added here because pos and pos_prev are still local.
                pVertices[nVertices * 4].Position.X = startPoint.X + pos_prev.X - s.X * size;
                pVertices[nVertices * 4].Position.Y = 12.0f;
                pVertices[nVertices * 4].Position.Z = startPoint.Z + pos_prev.Z - s.Y * size;
                pVertices[nVertices * 4].Position.W = 1.0f;

                pVertices[nVertices * 4 + 1].Position.X = startPoint.X + pos_prev.X + s.X * size;
                pVertices[nVertices * 4 + 1].Position.Y = 12.0f;
                pVertices[nVertices * 4 + 1].Position.Z = startPoint.Z + pos_prev.Z + s.Y * size;
                pVertices[nVertices * 4 + 1].Position.W = 1.0f;

                pVertices[nVertices * 4 + 2].Position.X = startPoint.X + pos.X + s.X * size;
                pVertices[nVertices * 4 + 2].Position.Y = 12.0f;
                pVertices[nVertices * 4 + 2].Position.Z = startPoint.Z + pos.Z + s.Y * size;
                pVertices[nVertices * 4 + 2].Position.W = 1.0f;

                pVertices[nVertices * 4 + 3].Position.X = startPoint.X + pos.X - s.X * size;
                pVertices[nVertices * 4 + 3].Position.Y = 12.0f;
                pVertices[nVertices * 4 + 3].Position.Z = startPoint.Z + pos.Z - s.Y * size;
                pVertices[nVertices * 4 + 3].Position.W = 1.0f;

                // Advances by one quad. 2048 quads hold 21 full 95-segment beams per batch.
                nVertices++;
            }
        }
        /***********************************************************/
        public void SetBuffer()
        {
            // Moves to the next precomputed frame, wrapping after 16, so the beam wave animates
            // once per cycle.
            startframe++;
            if (startframe == nFrames) startframe = 0;
            for (int i = 0; i < 4; i++)
            {
                // A player who fired keeps their easing state for one more cycle; a player who did
                // not fire is set back to snap on their next shot.
                if (player_active[i])
                {
                    player_active[i] = false;
                }
                else
                {
                    player_pt[i] = 0;
                }

            }
            // With no quads, the buffer keeps its old contents, and Draw also returns early.
            if (nVertices == 0) return;
            // Uploads only the quads written in this cycle. Discard lets the driver replace the
            // buffer instead of waiting on its previous use.
            vertexBuffer.SetData(pVertices, 0, nVertices * 4, SetDataOptions.Discard);
        }
        /***********************************************************/
        public void Draw(Matrix World, Matrix ViewProj)
        {
            // Draw needs SetBuffer to have uploaded this batch first, since it renders from the
            // GPU buffer, not from pVertices.
            if (nVertices == 0) return;

            GraphicsDevice device = this.GraphicsDevice;

            // The texture is set again here, as well as in LoadContent.
            effect.Parameters["Texture"].SetValue(tex);
            effectWorldParameter.SetValue(World);
            effectViewProjParameter.SetValue(ViewProj);

            // Alpha blending, with the depth test on but no depth writes, so the beam is hidden
            // behind geometry but does not hide other transparent draws.
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.DepthRead;

            device.SetVertexBuffer(vertexBuffer);        // Fijamos el vertexBuffer
            device.Indices = indexBuffer;                     // Fijamos el indexBuffer

            for (int pass = 0; pass < effect.CurrentTechnique.Passes.Count; pass++)
            {
                effect.CurrentTechnique.Passes[pass].Apply();

                // Draws four vertices and two triangles per queued quad, starting at the buffer's
                // beginning.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, nVertices * 4, 0, nVertices * 2);
            }
            // Only the depth state is restored; the blend state stays NonPremultiplied for later
            // draws.
            device.DepthStencilState = DepthStencilState.Default;
            // Empties the batch so the next cycle's Generate calls start writing at quad 0.
            nVertices = 0;
        }
    }
}
