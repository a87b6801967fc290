/*
 * One GPU particle effect ("effects/ParticleEffect"): particles are quads whose motion, fading,
 * rotation and growth the vertex shader computes from their start position, velocity, random
 * values and creation time, so the CPU only adds and retires them. The particles live in a
 * circular array that holds four ranges in order: active (drawn), new (added since the last Draw,
 * not yet in the vertex buffer), free, and retired (past their lifetime, kept a few draws before
 * reuse so the GPU is never still reading a slot being overwritten).
 * Update runs on the game's worker thread and only does CPU bookkeeping; AddParticle, SetCamera
 * and Draw run on the game thread, and Draw alone touches the GPU. One lock guards the array and
 * the range indices.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace CYLATO
{
    public class ParticleSystem
    {
        #region Variables
        readonly ParticleSettings settings;
        readonly object sync = new object();
        readonly Random random = new Random();

        Effect particleEffect;
        EffectParameter effectViewProjParameter;
        EffectParameter effectProjectionParameter;
        EffectParameter effectViewportScaleParameter;
        EffectParameter effectTimeParameter;
        EffectTechnique particlesTechnique;
        EffectTechnique glowParticlesTechnique;

        /// <summary>
        /// Four vertices per particle, all four carrying the same particle data.
        /// </summary>
        ParticleVertex[] particles;
        DynamicVertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;

        int firstActiveParticle;
        int firstNewParticle;
        int firstFreeParticle;
        int firstRetiredParticle;

        /// <summary>
        /// Seconds since the system was created (reset to 0 whenever it is empty).
        /// </summary>
        float currentTime;
        /// <summary>
        /// Number of Draw calls so far; retired particles remember it to know when to be freed.
        /// </summary>
        int drawCounter;
        /// <summary>
        /// Duration in seconds, as the shader reads it.
        /// </summary>
        float duration;
        /// <summary>
        /// Age at which a particle is retired: Duration stretched by the most the random
        /// lifetime factor (1 + random * DurationRandomness) can give, so none vanishes early.
        /// </summary>
        float retireAge;
        #endregion

        #region Function
        public ParticleSystem(ParticleSettings settings)
        {
            this.settings = settings;
            duration = (float)settings.Duration.TotalSeconds;
            retireAge = duration * (1f + Math.Max(settings.DurationRandomness, 0f));

            particles = new ParticleVertex[settings.MaxParticles * 4];
            for (int i = 0; i < settings.MaxParticles; i++)
            {
                particles[i * 4 + 0].Corner = new Short2(-1, -1);
                particles[i * 4 + 1].Corner = new Short2(1, -1);
                particles[i * 4 + 2].Corner = new Short2(1, 1);
                particles[i * 4 + 3].Corner = new Short2(-1, 1);
            }
        }

        /// <summary>
        /// Loads the effect (its own copy, since every system sets its own parameters) and the
        /// texture, and creates the GPU buffers on Global.graphicsDevice.
        /// </summary>
        public void LoadContent(ContentManager content)
        {
            GraphicsDevice device = Global.graphicsDevice;

            // A second load (a new match) replaces what the first one made.
            if (particleEffect != null)
            {
                lock (sync)
                {
                    particleEffect.Dispose();
                    vertexBuffer.Dispose();
                    indexBuffer.Dispose();
                    particleEffect = null;
                }
            }

            particleEffect = content.Load<Effect>("effects/ParticleEffect").Clone();

            effectViewProjParameter = GetParameter("ViewProj");
            effectProjectionParameter = GetParameter("Projection");
            effectViewportScaleParameter = GetParameter("ViewportScale");
            effectTimeParameter = GetParameter("CurrentTime");

            GetParameter("Duration").SetValue(duration);
            GetParameter("DurationRandomness").SetValue(settings.DurationRandomness);
            GetParameter("Gravity").SetValue(settings.Gravity);
            GetParameter("EndVelocity").SetValue(settings.EndVelocity);
            GetParameter("MinColor").SetValue(settings.MinColor.ToVector4());
            GetParameter("MaxColor").SetValue(settings.MaxColor.ToVector4());
            GetParameter("RotateSpeed").SetValue(new Vector2(settings.MinRotateSpeed, settings.MaxRotateSpeed));
            GetParameter("StartSize").SetValue(new Vector2(settings.MinStartSize, settings.MaxStartSize));
            GetParameter("EndSize").SetValue(new Vector2(settings.MinEndSize, settings.MaxEndSize));
            GetParameter("Texture").SetValue(content.Load<Texture2D>("textures/" + settings.TextureName));

            particlesTechnique = particleEffect.Techniques["Particles"];
            glowParticlesTechnique = particleEffect.Techniques["GlowParticles"] ?? particlesTechnique;

            vertexBuffer = new DynamicVertexBuffer(device, ParticleVertex.VertexDeclaration, particles.Length, BufferUsage.WriteOnly);

            int nIndices = settings.MaxParticles * 6;
            if (particles.Length <= ushort.MaxValue + 1)
            {
                ushort[] indices = new ushort[nIndices];
                for (int i = 0; i < settings.MaxParticles; i++)
                {
                    indices[i * 6 + 0] = (ushort)(i * 4 + 0);
                    indices[i * 6 + 1] = (ushort)(i * 4 + 1);
                    indices[i * 6 + 2] = (ushort)(i * 4 + 2);
                    indices[i * 6 + 3] = (ushort)(i * 4 + 0);
                    indices[i * 6 + 4] = (ushort)(i * 4 + 2);
                    indices[i * 6 + 5] = (ushort)(i * 4 + 3);
                }
                indexBuffer = new IndexBuffer(device, IndexElementSize.SixteenBits, nIndices, BufferUsage.WriteOnly);
                indexBuffer.SetData(indices);
            }
            else
            {
                int[] indices = new int[nIndices];
                for (int i = 0; i < settings.MaxParticles; i++)
                {
                    indices[i * 6 + 0] = i * 4 + 0;
                    indices[i * 6 + 1] = i * 4 + 1;
                    indices[i * 6 + 2] = i * 4 + 2;
                    indices[i * 6 + 3] = i * 4 + 0;
                    indices[i * 6 + 4] = i * 4 + 2;
                    indices[i * 6 + 5] = i * 4 + 3;
                }
                indexBuffer = new IndexBuffer(device, IndexElementSize.ThirtyTwoBits, nIndices, BufferUsage.WriteOnly);
                indexBuffer.SetData(indices);
            }

            lock (sync)
            {
                // The new buffer is empty: the next Draw uploads every live particle.
                firstNewParticle = firstActiveParticle;
            }
        }

        EffectParameter GetParameter(string name)
        {
            EffectParameter parameter = particleEffect.Parameters[name];
            if (parameter == null)
                throw new InvalidOperationException("effects/ParticleEffect has no parameter " + name);
            return parameter;
        }

        /// <summary>
        /// Adds one particle at position. The velocity is scaled by EmitterVelocitySensitivity and
        /// gets a random horizontal push in a random direction plus a random vertical one, within
        /// the settings' ranges. When the array is full the particle is dropped.
        /// </summary>
        public void AddParticle(Vector3 position, Vector3 velocity)
        {
            lock (sync)
            {
                int nextFreeParticle = firstFreeParticle + 1;
                if (nextFreeParticle >= settings.MaxParticles)
                    nextFreeParticle = 0;
                if (nextFreeParticle == firstRetiredParticle)
                    return;

                velocity *= settings.EmitterVelocitySensitivity;

                float horizontalVelocity = MathHelper.Lerp(settings.MinHorizontalVelocity, settings.MaxHorizontalVelocity, (float)random.NextDouble());
                double horizontalAngle = random.NextDouble() * MathHelper.TwoPi;
                velocity.X += horizontalVelocity * (float)Math.Cos(horizontalAngle);
                velocity.Z += horizontalVelocity * (float)Math.Sin(horizontalAngle);
                velocity.Y += MathHelper.Lerp(settings.MinVerticalVelocity, settings.MaxVerticalVelocity, (float)random.NextDouble());

                Color randomValues = new Color((byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255), (byte)random.Next(255));

                for (int i = 0; i < 4; i++)
                {
                    int v = firstFreeParticle * 4 + i;
                    particles[v].Position = position;
                    particles[v].Velocity = velocity;
                    particles[v].Random = randomValues;
                    particles[v].Time = currentTime;
                }

                firstFreeParticle = nextFreeParticle;
            }
        }

        /// <summary>
        /// Advances the system's clock, retires particles older than Duration and frees those
        /// retired long enough ago. CPU work only: safe on the worker thread.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            if (gameTime == null)
                return;

            lock (sync)
            {
                currentTime += (float)gameTime.ElapsedGameTime.TotalSeconds;

                RetireActiveParticles();
                FreeRetiredParticles();

                // With nothing alive the clock restarts, which keeps the float precise.
                if (firstActiveParticle == firstFreeParticle)
                    currentTime = 0;
                // Retired slots keep their draw counter in Time; once freed the counter may restart.
                if (firstRetiredParticle == firstActiveParticle)
                    drawCounter = 0;
            }
        }

        void RetireActiveParticles()
        {
            while (firstActiveParticle != firstNewParticle)
            {
                // Particles are in creation order, so the first young one ends the search.
                float particleAge = currentTime - particles[firstActiveParticle * 4].Time;
                if (particleAge < retireAge)
                    break;

                // Remember when it was retired, to know when the GPU is done with it.
                particles[firstActiveParticle * 4].Time = drawCounter;

                firstActiveParticle++;
                if (firstActiveParticle >= settings.MaxParticles)
                    firstActiveParticle = 0;
            }
        }

        void FreeRetiredParticles()
        {
            while (firstRetiredParticle != firstActiveParticle)
            {
                // Kept for three draws, which is longer than the GPU can lag behind.
                int age = drawCounter - (int)particles[firstRetiredParticle * 4].Time;
                if (age < 3)
                    break;

                firstRetiredParticle++;
                if (firstRetiredParticle >= settings.MaxParticles)
                    firstRetiredParticle = 0;
            }
        }

        /// <summary>
        /// Sets the camera matrices the vertex shader projects the particles with.
        /// </summary>
        public void SetCamera(Matrix viewProj, Matrix projection)
        {
            if (particleEffect == null)
                return;
            lock (sync)
            {
                effectViewProjParameter.SetValue(viewProj);
                effectProjectionParameter.SetValue(projection);
            }
        }

        /// <summary>
        /// Uploads the particles added since the last call and draws the live ones, with the
        /// "GlowParticles" technique when glow is true (it also writes the glow target), else
        /// "Particles". Uses the settings' blend state and a read-only depth buffer, and puts
        /// back the blend state, depth state and index buffer it changed.
        /// </summary>
        public void Draw(GameTime gameTime, bool glow)
        {
            if (particleEffect == null)
                return;

            GraphicsDevice device = Global.graphicsDevice;

            lock (sync)
            {
                if (vertexBuffer.IsContentLost)
                {
                    vertexBuffer.SetData(particles);
                    firstNewParticle = firstFreeParticle;
                }

                if (firstNewParticle != firstFreeParticle)
                    AddNewParticlesToVertexBuffer();

                if (firstActiveParticle != firstFreeParticle)
                {
                    BlendState oldBlendState = device.BlendState;
                    DepthStencilState oldDepthStencilState = device.DepthStencilState;
                    IndexBuffer oldIndices = device.Indices;

                    device.BlendState = settings.BlendState;
                    device.DepthStencilState = DepthStencilState.DepthRead;

                    effectViewportScaleParameter.SetValue(new Vector2(0.5f / device.Viewport.AspectRatio, -0.5f));
                    effectTimeParameter.SetValue(currentTime);
                    particleEffect.CurrentTechnique = glow ? glowParticlesTechnique : particlesTechnique;

                    device.SetVertexBuffer(vertexBuffer);
                    device.Indices = indexBuffer;

                    foreach (EffectPass pass in particleEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();

                        if (firstActiveParticle < firstFreeParticle)
                        {
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (firstFreeParticle - firstActiveParticle) * 2);
                        }
                        else
                        {
                            // The live range wraps past the end of the array: two draws.
                            device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, firstActiveParticle * 6, (settings.MaxParticles - firstActiveParticle) * 2);
                            if (firstFreeParticle > 0)
                                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, firstFreeParticle * 2);
                        }
                    }

                    device.BlendState = oldBlendState;
                    device.DepthStencilState = oldDepthStencilState;
                    device.Indices = oldIndices;
                    // MonoGame cannot report the vertex buffer bound before, so the particles'
                    // stays bound; every other draw binds its own first.
                }

                drawCounter++;
            }
        }

        void AddNewParticlesToVertexBuffer()
        {
            int stride = ParticleVertex.SizeInBytes;

            if (firstNewParticle < firstFreeParticle)
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles, firstNewParticle * 4, (firstFreeParticle - firstNewParticle) * 4, stride, SetDataOptions.NoOverwrite);
            }
            else
            {
                vertexBuffer.SetData(firstNewParticle * stride * 4, particles, firstNewParticle * 4, (settings.MaxParticles - firstNewParticle) * 4, stride, SetDataOptions.NoOverwrite);
                if (firstFreeParticle > 0)
                    vertexBuffer.SetData(0, particles, 0, firstFreeParticle * 4, stride, SetDataOptions.NoOverwrite);
            }

            // Uploaded particles join the active range.
            firstNewParticle = firstFreeParticle;
        }
        #endregion
    }
}
