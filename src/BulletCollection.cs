/*
 * Pools Bullet objects behind a lock: Create reinitialises a pooled bullet with position, velocity
 * and index, and Update advances each live one once per frame before calling the pool's CleanUp.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public sealed class BulletCollection
    {
        readonly Pool<Bullet> bullets = new Pool<Bullet>(10, t => t.IsActive);

        public Bullet Create(Vector3 pos, Vector3 vel, int pindex)
        {
            lock (bullets)
            {
                Bullet result = bullets.New();
                result.Reset(pos, vel, pindex);
                return result;
            }
        }

        public void Update(GameTime gameTime)
        {
            lock (bullets)
            {
                for (int i = 0; i < bullets.ValidCount; i++)
                {
                    bullets[i].Update(gameTime);
                }
                bullets.CleanUp();
            }
        }
    }
}
