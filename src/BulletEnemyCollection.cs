/*
 * Pools enemy bullets under a lock: Create hands a pooled BulletEnemy its start position, velocity
 * and enemy index, and Update advances every live bullet each frame and then calls the pool's
 * CleanUp.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public sealed class BulletEnemyCollection
    {
        readonly Pool<BulletEnemy> bullets = new Pool<BulletEnemy>(10, t => t.IsActive);

        public BulletEnemy Create(Vector3 pos, Vector3 vel, int eindex)
        {
            lock (bullets)
            {
                BulletEnemy result = bullets.New();
                result.Reset(pos, vel, eindex);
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
