#region File Description
//-----------------------------------------------------------------------------
// FlameThrower.cs
//-----------------------------------------------------------------------------
#endregion

#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;
#endregion

namespace CYLATO
{
    /// <summary>
    /// Vertex for one corner of a flame quad. Each particle uses four of these, which share
    /// Position and Size and differ only in Corner.
    /// </summary>
    struct FlameParticleVertex : IVertexType
    {
        /// <summary>
        /// Quad corner as ±1 on each axis. It is set once in Initialize and never rewritten, so
        /// packing particles into the buffer keeps the corner pattern correct.
        /// </summary>
        public Microsoft.Xna.Framework.Graphics.PackedVector.Short2 Corner;
        /// <summary>
        /// Particle centre in world space, with W kept at 1 by g_pos.
        /// </summary>
        public Vector4 Position;
        /// <summary>
        /// X carries the particle's size and Y its cycling slice value, both copied from
        /// FlameParticle in Update.
        /// </summary>
        public Vector2 Size;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
        /// <summary>
        /// Offsets follow the field sizes: Short2 takes 4 bytes and Vector4 takes 16. Position
        /// therefore starts at 4 and Size at 20, giving a 28-byte vertex.
        /// </summary>
        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector4, VertexElementUsage.Position, 1),
            new VertexElement(20, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0)
        );
    }


    /// <summary>
    /// Pools flame particles in a fixed array. Add spawns them, Update moves them, tests collisions
    /// and packs the living ones into a vertex buffer, and Draw renders them as quads. Initialize
    /// must run first, and Update must run before Draw in each frame, because Draw relies on the
    /// count Update leaves.
    /// </summary>
    public class FlameThrower
    {
        private ContentManager content;
        private GraphicsDevice GraphicsDevice;

        private Effect effect;
        private EffectParameter effectWorldParameter;
        private EffectParameter effectViewProjParameter;
        private EffectParameter effectViewportScaleParameter;

        private Texture3D texture;

        /// <summary>
        /// A particle starts attached to a shooter (playerindex 0-3) and follows that shooter's
        /// latest pose. It detaches (playerindex -1) on reaching the floor or hitting a wall or a
        /// target, then rises and fades.
        /// </summary>
        public struct FlameParticle
        {
            public bool isAlive;
            public Vector3 Position;
            public Vector3 VelocityNormal;
            /// <summary>
            /// Start point of the flame's path in X/Z. While the particle is attached, Position X/Z
            /// is rebuilt each frame as oldPos + VelocityNormal * distance.
            /// </summary>
            public Vector3 oldPos;
            /// <summary>
            /// Distance travelled along VelocityNormal. It starts at 1 in Add and grows by vel per
            /// second.
            /// </summary>
            public float distance;

            public float vel;
            /// <summary>
            /// Advanced by sliceInc every Update and wrapped back below 1.
            /// </summary>
            public float slice;
            public float size;
            /// <summary>
            /// Starts at 1 in Add. The particle dies at 2, so it lives for one second of
            /// accumulated time.
            /// </summary>
            public float time;
            /// <summary>
            /// Blend factor toward the shooter's latest position and direction. It starts at 1 and
            /// falls by 3 per second down to 0.
            /// </summary>
            public float weight;
            public int playerindex;
        }


        Random rand = new Random();

        const int MaxParticles = 512;
        /// <summary>
        /// Mask for wrapping free-list indices. It works only because MaxParticles is a power of
        /// two, e.g. (511 + 1) &amp; 511 = 0.
        /// </summary>
        const int MaskMaxParticles = 511;
        const float interval = 15.625f;
        /// <summary>
        /// One 128th of a slice per Update, so a slice value cycles once every 128 updates.
        /// </summary>
        const float sliceInc = 0.0078125f;

        FlameParticle[] flame;
        /// <summary>
        /// Four vertices per particle. The living particles are repacked from index 0 on every
        /// Update.
        /// </summary>
        FlameParticleVertex[] particles;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        /// <summary>
        /// Number of particles written to the vertex buffer by the last Update. Draw uses it for
        /// its vertex and triangle counts.
        /// </summary>
        int nParticles;

        int firstFree, lastFree;
        /// <summary>
        /// Ring of free particle indices. Entries from firstFree to lastFree are free, Add takes
        /// from firstFree and Update returns dead particles after lastFree.
        /// </summary>
        int[] FreeList;

        float currentTime;

        /// <summary>
        /// Scratch position for heat particles. Y stays 12 from Initialize and only X and Z are
        /// overwritten, so heat spawns at height 12.
        /// </summary>
        Vector3 g_vec = Vector3.Zero;
        Vector3 g_heat = Vector3.Zero;
        Vector4 g_pos = Vector4.Zero;
        Vector2 size = Vector2.Zero;

        /// <summary>
        /// Latest emitter position and direction for each of four players, written by Add and
        /// blended into attached particles by Update.
        /// </summary>
        Vector3[] lastpos;
        Vector3[] lastdir;

        public FlameThrower(ContentManager content, GraphicsDevice GraphicsDevice)
        {
            this.content = content;
            this.GraphicsDevice = GraphicsDevice;
        }

        /// <summary>
        /// Allocates all arrays and GPU buffers and loads the effect and texture. It must be called
        /// before Add, Update, Draw or SetCamera.
        /// </summary>
        public void Initialize()
        {
            lastpos = new Vector3[4];
            lastdir = new Vector3[4];
            g_vec.Y = 12f;
            g_heat.Y = 4f;
            g_pos.W = 1f;

            firstFree = 0;
            // The ring starts holding all 512 indices. Add stops when firstFree reaches lastFree,
            // so one entry is always held back and at most 511 particles live at once.
            lastFree = MaskMaxParticles;

            FreeList = new int[MaxParticles];

            for (int i = 0; i < MaxParticles; i++)
            {
                FreeList[i] = i;
            }

            nParticles = 0;

            particles = new FlameParticleVertex[MaxParticles * 4];
            flame = new FlameParticle[MaxParticles];
            vertexBuffer = new DynamicVertexBuffer(GraphicsDevice, FlameParticleVertex.VertexDeclaration,
                                                   (MaxParticles * 4), BufferUsage.WriteOnly);

            // Two triangles per quad, (0,1,2) and (0,2,3). The highest vertex index, 2047, fits in
            // a ushort.
            ushort[] indices = new ushort[MaxParticles * 6];
            for (int i = 0; i < MaxParticles; i++)
            {
                indices[i * 6] = (ushort)(i * 4);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);

                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(GraphicsDevice, typeof(ushort), indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            size = Vector2.Zero;

            // Corners are written once here. Update only rewrites Position and Size, so any group
            // of four vertices keeps this pattern.
            for (int i = 0; i < MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, -1);
                particles[i * 4 + 2].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, 1);
                particles[i * 4 + 3].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, 1);
            }
            LoadContent();
        }

        private void LoadContent()
        {
            effect = content.Load<Effect>("effects\\ParticleEffect3");
            EffectParameterCollection parameters = effect.Parameters;
            effectWorldParameter = parameters["World"];
            effectViewProjParameter = parameters["ViewProj"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            // The scale is computed from the aspect ratio of the viewport at load time and is not
            // recomputed later.
            effectViewportScaleParameter.SetValue(new Vector2(0.5f / GraphicsDevice.Viewport.AspectRatio, -0.5f));

            texture = content.Load<Texture3D>("textures\\flamevolume");

            parameters["Texture"].SetValue(texture);
        }


        /// <summary>
        /// Moves each living particle, retires those whose time reaches 2 and runs collisions
        /// against the map, players and enemies. Survivors are copied into consecutive vertex slots
        /// and uploaded.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;

            Vector3 oldpos;
            Vector3 collisionPoint = Vector3.Zero;
            Vector3 hitPos;
            // Reset here because survivors are repacked from slot 0, so a particle's array index
            // and its vertex slot differ.
            nParticles = 0;

            for (int i = 0; i < MaxParticles; i++)
            {
                if (flame[i].isAlive)
                {
                    // Attached branch: the particle tracks the shooter's aim, travels outward,
                    // falls and grows.
                    if (flame[i].playerindex != -1)
                    {
                        flame[i].time += elapsedTime;
                        flame[i].weight -= elapsedTime * 3f;
                        // At 60 updates per second weight drops by 0.05 per frame, reaching 0
                        // after 20 frames. From then on oldPos and VelocityNormal stop following
                        // the shooter.
                        if (flame[i].weight < 0f) flame[i].weight = 0f;

                        // Lerp toward the shooter's last pose. With weight 1 the particle takes
                        // the pose exactly, and with weight 0 it keeps its own, so new flames
                        // swing with the shooter's movement.
                        flame[i].oldPos.X = flame[i].weight * lastpos[flame[i].playerindex].X + (1f - flame[i].weight) * flame[i].oldPos.X;
                        flame[i].oldPos.Z = flame[i].weight * lastpos[flame[i].playerindex].Z + (1f - flame[i].weight) * flame[i].oldPos.Z;
                        flame[i].VelocityNormal.X = flame[i].weight * lastdir[flame[i].playerindex].X + (1f - flame[i].weight) * flame[i].VelocityNormal.X;
                        flame[i].VelocityNormal.Z = flame[i].weight * lastdir[flame[i].playerindex].Z + (1f - flame[i].weight) * flame[i].VelocityNormal.Z;

                        // With vel 200 the distance grows from 1 to 21 over 0.1 s, and X/Z are
                        // placed that far along VelocityNormal from oldPos.
                        flame[i].distance += elapsedTime * flame[i].vel;
                        oldpos = flame[i].Position;
                        flame[i].Position.X = flame[i].oldPos.X + flame[i].VelocityNormal.X * flame[i].distance;
                        flame[i].Position.Y -= elapsedTime * 20f;
                        flame[i].Position.Z = flame[i].oldPos.Z + flame[i].VelocityNormal.Z * flame[i].distance;

                        // On reaching the floor the particle is pinned at height 1, detached and
                        // leaves a heat particle at its X/Z.
                        if (flame[i].Position.Y < 1f)
                        {
                            flame[i].Position.Y = 1f;
                            flame[i].playerindex = -1;
                            g_vec.X = flame[i].Position.X;
                            g_vec.Z = flame[i].Position.Z;
                            Global.heatParticles.AddParticle(g_vec, g_heat);
                        }

                        flame[i].size += elapsedTime * 120f;

                    }
                    else
                    {
                        // Detached branch: the particle rises by 8 per second. From time 1.75 it
                        // shrinks by 120 per second over its last quarter second.
                        oldpos = flame[i].Position;
                        flame[i].time += elapsedTime;
                        flame[i].Position.Y += elapsedTime * 8f;
                        if (flame[i].time >= 1.75f) flame[i].size -= elapsedTime * 120f;

                    }

                    flame[i].slice += sliceInc;
                    if (flame[i].slice > 1f) flame[i].slice -= 1f;

                    // The particle is retired after moving but before collisions and drawing. Its
                    // index goes back into the ring after lastFree.
                    if (flame[i].time >= 2f)
                    {
                        flame[i].isAlive = false;
                        lastFree ++ ;
                        lastFree &= MaskMaxParticles;
                        FreeList[lastFree] = i;
                        continue;
                    }

                    // Converts X/Z to a grid cell. For example, with sX 100, tileX 7 and tileZ 3
                    // give index 307. The (int) cast truncates toward zero.
                    int tileX = (int)((flame[i].Position.X - Intersection.collisionMAP.zonemin.X) * Intersection.collisionMAP.factor);
                    int tileZ = (int)((flame[i].Position.Z - Intersection.collisionMAP.zonemin.Z) * Intersection.collisionMAP.factor);
                    int index = tileX + tileZ * Intersection.collisionMAP.sX;

                    #region test
                    // A hit against map geometry detaches the particle and spawns heat. The
                    // continue skips the vertex write below, so the particle stays alive but is
                    // not drawn this frame.
                    if (Intersection.testCollisionPoint(index, oldpos, flame[i].Position, ref collisionPoint))
                    {
                        flame[i].playerindex = -1;
                        g_vec.X = flame[i].Position.X;
                        g_vec.Z = flame[i].Position.Z;
                        Global.heatParticles.AddParticle(g_vec, g_heat);
                        continue;
                    }

                    if (Intersection.grid.listObjects[index] != null)
                    {
                        for (int l = 0; l < Intersection.grid.listObjects[index].Count; l++)
                        {
                            int val = Intersection.grid.listObjects[index][l];
                            // Each entry packs the object type in the high 16 bits and its number
                            // in the low 16, e.g. 0x00020005 gives type 2, number 5.
                            int no = val & 0xffff;
                            val >>= 16;

                            switch (val)
                            {
                                // Inside the switch, continue moves on to the next object in the
                                // cell list.
                                case (int)objTypes.tomys: continue;
                                case (int)objTypes.lasers: continue;
                                case (int)objTypes.players:
                                    {
                                        // A flame still attached to its shooter ignores that
                                        // shooter. Players with status 0 are also skipped.
                                        if (flame[i].playerindex == no) continue;
                                        if (Global.players[no].status == 0) continue;
                                        // Segment test from last frame's position to this one
                                        // against a 64-unit sphere. This catches fast flames that
                                        // would pass through a target between frames.
                                        if (Intersection.IntersectRaySphere(oldpos, flame[i].Position, Global.players[no].Position, 64f, out hitPos))
                                        {
                                            // The loop keeps scanning after a hit, so one particle
                                            // can damage several objects in the same frame.
                                            Global.players[no].Damages(1);
                                            flame[i].playerindex = -1;
                                            g_vec.X = flame[i].Position.X;
                                            g_vec.Z = flame[i].Position.Z;
                                            Global.heatParticles.AddParticle(g_vec, g_heat);
                                        }

                                    }
                                    break;
                                case (int)objTypes.enemies:
                                    {
                                        // Enemies have no owner check, so any player's flame
                                        // damages them.
                                        if (Global.enemies[no].status == 0) continue;
                                        if (Intersection.IntersectRaySphere(oldpos, flame[i].Position, Global.enemies[no].Position, 64f, out hitPos))
                                        {
                                            Global.enemies[no].Damages(1);
                                            flame[i].playerindex = -1;
                                            g_vec.X = flame[i].Position.X;
                                            g_vec.Z = flame[i].Position.Z;
                                            Global.heatParticles.AddParticle(g_vec, g_heat);
                                        }
                                    }
                                    break;
                            }
                        }
                    }

                    // Repeats the same type dispatch for the neighbouring cells of the particle's
                    // cell.
                    if (Intersection.collisionMAP.adjacentCells[index] != null)
                    {
                        for (int j = 0; j < Intersection.collisionMAP.adjacentCells[index].Length; j++)
                        {
                            int adjacent = Intersection.collisionMAP.adjacentCells[index][j];
                            for (int k = 0; k < Intersection.grid.listObjects[adjacent].Count; k++)
                            {
                                int val = Intersection.grid.listObjects[adjacent][k];
                                int no = val & 0xffff;
                                val >>= 16;

                                switch (val)
                                {
                                    case (int)objTypes.tomys: continue;
                                    case (int)objTypes.lasers: continue;
                                    case (int)objTypes.players:
                                        {
                                            if (flame[i].playerindex == no) continue;
                                            if (Global.players[no].status == 0) continue;
                                            if (Intersection.IntersectRaySphere(oldpos, flame[i].Position, Global.players[no].Position, 64f, out hitPos))
                                            {
                                                Global.players[no].Damages(1);
                                                flame[i].playerindex = -1;
                                                g_vec.X = flame[i].Position.X;
                                                g_vec.Z = flame[i].Position.Z;
                                                Global.heatParticles.AddParticle(g_vec, g_heat);
                                            }

                                        }
                                        break;
                                    case (int)objTypes.enemies:
                                        {
                                            if (Global.enemies[no].status == 0) continue;
                                            if (Intersection.IntersectRaySphere(oldpos, flame[i].Position, Global.enemies[no].Position, 64f, out hitPos))
                                            {
                                                Global.enemies[no].Damages(1);
                                                flame[i].playerindex = -1;
                                                g_vec.X = flame[i].Position.X;
                                                g_vec.Z = flame[i].Position.Z;
                                                Global.heatParticles.AddParticle(g_vec, g_heat);
                                            }
                                        }
                                        break;
                                }
                            }
                        }
                    }
#endregion

                    // Size.Y carries slice rather than a second dimension.
                    size.X = flame[i].size;
                    size.Y = flame[i].slice;  
                    g_pos.X = flame[i].Position.X;
                    g_pos.Y = flame[i].Position.Y;
                    g_pos.Z = flame[i].Position.Z;

                    // All four vertices get the same centre and size, and the preset Corner
                    // spreads them into a quad.
                    particles[nParticles * 4 + 0].Position = g_pos;
                    particles[nParticles * 4 + 0].Size = size;

                    particles[nParticles * 4 + 1].Position = g_pos;
                    particles[nParticles * 4 + 1].Size = size;

                    particles[nParticles * 4 + 2].Position = g_pos;
                    particles[nParticles * 4 + 2].Size = size;

                    particles[nParticles * 4 + 3].Position = g_pos;
                    particles[nParticles * 4 + 3].Size = size;

                    nParticles++;

                }
            }

            // Discard lets the driver hand over a fresh buffer instead of waiting for the previous
            // draw. Only the packed range is uploaded.
            if (nParticles > 0) vertexBuffer.SetData(particles, 0, nParticles * 4, SetDataOptions.Discard);
        }

        /// <summary>
        /// Draws nParticles quads from the buffers filled by Update. It does nothing when nothing
        /// is alive.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            GraphicsDevice device = GraphicsDevice;

            if (nParticles > 0)
            {

                device.BlendState = BlendState.Additive;
                // Additive blending with depth read but no depth write lets flames brighten each
                // other without hiding one another. Scene geometry still occludes them.
                device.DepthStencilState = DepthStencilState.DepthRead;

                device.SetVertexBuffer(vertexBuffer);
                device.Indices = indexBuffer;

                for (int pass = 0; pass < effect.CurrentTechnique.Passes.Count; pass++)
                {
                    effect.CurrentTechnique.Passes[pass].Apply();
                    // Each quad is four vertices and two triangles, e.g. 10 particles draw 40
                    // vertices and 20 triangles.
                    device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, nParticles * 4, 0, nParticles * 2);
                }
                // Afterwards the device is set to NonPremultiplied blending and default depth,
                // whatever it held before Draw.
                device.BlendState = BlendState.NonPremultiplied;
                device.DepthStencilState = DepthStencilState.Default;
            }
        }

        public void SetCamera(Matrix viewproj)
        {
            effectViewProjParameter.SetValue(viewproj);
        }

        /// <summary>
        /// Spawns one attached particle for the given player (0-3) if a free slot remains.
        /// </summary>
        public void Add(Vector3 position, Vector3 velocity, int playerindex)
        {
            // Stored before the free check, so attached particles keep following the shooter even
            // when the pool is full.
            lastpos[playerindex] = position;
            lastdir[playerindex] = velocity;

            if (firstFree != lastFree)
            {
                int i = FreeList[firstFree];

                flame[i].Position.X = position.X;
                flame[i].Position.Y = position.Y;
                flame[i].Position.Z = position.Z;

                // Path start equals the spawn point. Update places the particle distance units
                // along the direction from here.
                flame[i].oldPos = flame[i].Position;

                // Y is stored but Update only reads X and Z, so flames fall by their own rate
                // rather than following aim pitch.
                flame[i].VelocityNormal.X = velocity.X;
                flame[i].VelocityNormal.Y = velocity.Y;
                flame[i].VelocityNormal.Z = velocity.Z;

                flame[i].playerindex = playerindex;
                flame[i].distance = 1f;
                // Speed between 200 and 256 units per second, starting size between 3 and 6 and a
                // random starting slice.
                flame[i].vel = 200f + 56f * (float)rand.NextDouble();
                flame[i].slice = (float)rand.NextDouble();
                flame[i].size = 3.0f + 3.0f * (float)rand.NextDouble();
                flame[i].weight = 1f;
                // Starting time at 1 rather than 0 gives each particle one second to live, since
                // Update retires it at 2.
                flame[i].time = 1f;
                flame[i].isAlive = true;

                // Advances the ring head with wraparound, e.g. 511 becomes 0.
                firstFree++;
                firstFree &= MaskMaxParticles;

            }
        }
    }
}
