/*
 * Keeps pooled explosion and distortion-wave instances. Each collection takes entries from a Pool
 * of 10 with an IsActive predicate and updates them under a lock on that pool.
 * DistortExplosionCollection also draws each live wave as one sprite through Global.spriteBatch,
 * so its Draw must be called between SpriteBatch Begin and End.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public sealed class ExplosionCollection
    {
        private readonly Pool<Explosion> explo = new Pool<Explosion>(10, delegate(Explosion t) { return t.IsActive; });

        public Explosion Create(Vector3 pos)
        {
            lock (explo)
            {
                Explosion ex = explo.New();
                ex.Reset(pos);
                return ex;
            }
        }

        public void Update(GameTime gameTime)
        {
            lock (explo)
            {
                for (int i = 0; i < explo.ValidCount; i++)
                {
                    explo[i].Update(gameTime);
                }

                explo.CleanUp();
            }
        }
    }

    public sealed class DistortExplosionCollection
    {
        private readonly Pool<distortExplosionInstance> explo = new Pool<distortExplosionInstance>(10, delegate(distortExplosionInstance t) { return t.IsActive; });

        public distortExplosionInstance Create(Vector3 pos)
        {
            lock (explo)
            {
                distortExplosionInstance ex = explo.New();
                ex.Reset(pos);
                return ex;
            }
        }

        public void Update(GameTime gameTime)
        {
            lock (explo)
            {
                for (int i = 0; i < explo.ValidCount; i++)
                {
                    explo[i].Update(gameTime);
                }

                explo.CleanUp();
            }
        }

        /// <summary>
        /// Origin, in texture pixels, around which each wave sprite is rotated and scaled.
        /// </summary>
        private Vector2 pp = new Vector2(64, 64);
        private Color col = new Color();

        public void Draw( Texture2D textureExplodeWave)
        {
            lock (explo)
            {
                for (int i = 0; i < explo.ValidCount; i++)
                {
                    // The same value goes into all four channels, so a single alpha fades both
                    // brightness and opacity.
                    col.A = explo[i].alpha;
                    col.R = explo[i].alpha;
                    col.G = explo[i].alpha;
                    col.B = explo[i].alpha;
                    // Uses the screenpos, rotation, scale and alpha that each instance's Update
                    // computed.
                    Global.spriteBatch.Draw(textureExplodeWave, explo[i].screenpos, null, col, explo[i].rotation, pp, explo[i].scale, SpriteEffects.None, 0);
                }
            }
        }
    }
}
