/*
 * Builds a looping swirl of spark particles entirely on the CPU. Initialize simulates 128
 * particles rising and spiralling inward over 60 frames, gives each particle a random phase, and
 * bakes every frame into its own vertex buffer of four-vertex quads, all sharing one index buffer.
 * Update steps currentFrame through those frames at 60 per second, and Draw renders the
 * selected buffer with the loaded particle effect. Callers must call Initialize first and set
 * effectWorldParameter and effectViewProjParameter before each Draw.
 */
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

namespace CYLATO
{
    public class TeleporterObj
    {
        /// <summary>
        /// 128 particles of 4 vertices each gives 512 vertices per frame, well within 16-bit
        /// indices.
        /// </summary>
        const int MaxParticles = 128;
        const int nFrames = 60;
        /// <summary>
        /// One baked frame lasts 1/60 s, so the whole loop replays once per second.
        /// </summary>
        const float incTime = (1.0f / nFrames);

        ContentManager content;
        GraphicsDevice GraphicsDevice;

        Effect particleEffect;
        public EffectParameter effectWorldParameter;
        public EffectParameter effectViewProjParameter;
        EffectParameter effectViewportScaleParameter;

        /// <summary>
        /// Staging array reused for every frame; its contents are copied into that frame's vertex
        /// buffer.
        /// </summary>
        teleporterParticleVertex[] particles;
        VertexBuffer[] vertexBuffer;
        IndexBuffer indexBuffer;
        /// <summary>
        /// Index of the baked frame being drawn, always in 0..59.
        /// </summary>
        public int currentFrame;
        private Random random = new Random();
        private float time = 0.0f;

        public TeleporterObj(ContentManager content, GraphicsDevice GraphicsDevice)
        {
            this.content = content;
            this.GraphicsDevice = GraphicsDevice;
        }

        public void Initialize()
        {
            currentFrame = 0;
            // Frame-major layout: entry j * MaxParticles + i is particle i at frame j, with frame
            // 0 in the first 128 entries.
            teleporterParticle[] _parts = new teleporterParticle[MaxParticles * nFrames];

            for (int i = 0; i < MaxParticles; i++)
            {
                // Each particle starts on a ring of radius 10 to 15 at a random angle, at height
                // 0.
                _parts[i].rayon = 10.0f + 5.0f * (float)random.NextDouble();
                _parts[i].angle = 2 * MathHelper.Pi * (float)random.NextDouble();
                _parts[i].angularVelocity = MathHelper.Pi / (32.0f + 32.0f * (float)random.NextDouble());
                _parts[i].gravity = 16.0f;
                _parts[i].alpha = 1.0f;

                _parts[i].Position.X = _parts[i].rayon * (float)Math.Cos(_parts[i].angle);
                _parts[i].Position.Y = 0.0f;
                _parts[i].Position.Z = _parts[i].rayon * (float)Math.Sin(_parts[i].angle);
            }

            for (int j = 1; j < nFrames; j++)
            {
                float elaps = j * incTime;                
                for (int i = 0; i < MaxParticles; i++)
                {
                    int q = j * MaxParticles + i;

                    // With elaps = j/60 the radius shrinks by 12 per second and the spin speeds
                    // up.
                    _parts[q].rayon = _parts[i].rayon - 12.0f * elaps;
                    _parts[q].angularVelocity = _parts[i].angularVelocity + (3.0f * MathHelper.Pi) * elaps;
                    _parts[q].angle = _parts[i].angle + _parts[q].angularVelocity * elaps;

                    _parts[q].gravity = _parts[i].gravity + 64.0f * elaps;
                    // Alpha falls linearly from 1 at frame 0 to 1/60 at frame 59.
                    _parts[q].alpha = 1.0f - (1.0f * (elaps / 1.0f));

                    _parts[q].Position.X = _parts[q].rayon * (float)Math.Cos(_parts[q].angle);
                    _parts[q].Position.Y = _parts[q].gravity * elaps;
                    _parts[q].Position.Z = _parts[q].rayon * (float)Math.Sin(_parts[q].angle);
                }
            }

            vertexBuffer = new VertexBuffer[nFrames];
            particles = new teleporterParticleVertex[4 * MaxParticles];

            for (int i = 0; i < MaxParticles; i++)
            {
                // All four vertices of a quad share one position and differ only in Corner,
                // marking which corner of the square each vertex is.
                particles[i * 4 + 0].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, -1);
                particles[i * 4 + 2].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(1, 1);
                particles[i * 4 + 3].Corner = new Microsoft.Xna.Framework.Graphics.PackedVector.Short2(-1, 1);
            }

            // A random starting frame per particle, so the particles are spread across the loop
            // instead of moving in step.
            int[] rnd = new int[MaxParticles];
            for (int i = 0; i < MaxParticles; i++)
            {
                rnd[i] = random.Next(nFrames);
            }

            for (int t = 0; t < nFrames; t++)
            {
                for (int i = 0; i < MaxParticles; i++)
                {
                    int j = rnd[i] + t;
                    // Wraps past the last frame.
                    if (j >= nFrames) j -= nFrames;

                    // Alpha is carried in the W component of the vertex position.
                    Vector4 pos = new Vector4(_parts[j * MaxParticles + i].Position, _parts[j * MaxParticles + i].alpha);
                    particles[i * 4 + 0].Position = pos;
                    particles[i * 4 + 1].Position = pos;
                    particles[i * 4 + 2].Position = pos;
                    particles[i * 4 + 3].Position = pos;
                }

                vertexBuffer[t] = new VertexBuffer(GraphicsDevice, typeof(teleporterParticleVertex), 4 * MaxParticles, BufferUsage.None);
                // SetData copies the array into the buffer, which is why particles can be
                // overwritten for the next frame.
                vertexBuffer[t].SetData(particles);
            }

            // Two triangles per quad, (0,1,2) and (0,2,3); one buffer serves every frame because
            // the vertex layout never changes.
            ushort[] indices = new ushort[3 * 2 * MaxParticles];
            for (int i = 0; i < MaxParticles; i++)
            {
                indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                indices[i * 6 + 5] = (ushort)(i * 4 + 3);
            }

            indexBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, indices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData(indices);

            LoadContent();
        }

        private void LoadContent()
        {
            particleEffect = content.Load<Effect>("effects\\ParticleEffect2");

            EffectParameterCollection parameters = particleEffect.Parameters;
            effectWorldParameter = parameters["World"];
            effectViewProjParameter = parameters["ViewProj"];
            effectViewportScaleParameter = parameters["ViewportScale"];
            // Uses the viewport's aspect ratio at load time; a later resolution change is not
            // picked up here.
            effectViewportScaleParameter.SetValue(new Vector2(0.5f / GraphicsDevice.Viewport.AspectRatio, -0.5f));
            EffectParameter effectParameter = parameters["Size"];
            effectParameter.SetValue(10.0f);

            Texture2D texture = content.Load<Texture2D>("textures\\spark");
            effectParameter = parameters["Texture"];
            effectParameter.SetValue(texture);
        }
        
        public void Update(GameTime gameTime)
        {
            time += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // At most one frame is advanced per call; leftover time is carried over in time rather
            // than reset.
            if (time >= incTime)
            {
                time -= incTime;

                currentFrame++;
                
                if (currentFrame == nFrames)
                {
                    currentFrame = 0;
                }
            }
        }

        public void Draw(GameTime gameTime)
        {
            GraphicsDevice device = GraphicsDevice;

            // Depth is read but not written, so sparks are hidden behind scene geometry without
            // hiding each other; the depth state is reset afterwards.
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.SetVertexBuffer(vertexBuffer[currentFrame]);
            device.Indices = indexBuffer;

            for (int i = 0; i < particleEffect.CurrentTechnique.Passes.Count; i++)
            {
                particleEffect.CurrentTechnique.Passes[i].Apply();
                // Draws all 512 vertices as 256 triangles, once for each pass of the current
                // technique.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 4 * MaxParticles, 0, 2 * MaxParticles);
            }

            device.DepthStencilState = DepthStencilState.Default;
        }
    }
}
