/*
 * Pools bombs, updates the live ones each frame under a lock and rebuilds two lists of translation
 * matrices, one per surviving bomb. Type 0 bombs go into bombsMatrix and every other type into
 * bombsMatrix2, with nMatrix and nMatrix2 giving how many leading entries of each array are filled
 * this frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CYLATO
{
    public sealed class BombCollection
    {
        readonly Pool<Bomb> bombs = new Pool<Bomb>(10, t => t.IsActive);
        public int nMatrix=0;
        public int nMatrix2 = 0;

        public Matrix[] bombsMatrix = new Matrix[16];
        public Matrix[] bombsMatrix2 = new Matrix[16];

        public Bomb Create(Vector3 pos, int type, int pindex)
        {
            lock (bombs)
            {
                // Reset fully reinitialises whichever bomb the pool hands out, so a reused one
                // carries nothing over from its previous use.
                Bomb result = bombs.New();
                result.Reset(pos, type, pindex);
                return result;
            }
        }

        public void Update(GameTime gameTime)
        {
            // The counts restart every frame, so the arrays hold only bombs that survived this
            // pass.
            nMatrix = 0;
            nMatrix2 = 0;
            lock (bombs)
            {
                for (int i = 0; i < bombs.ValidCount; i++)
                {
                    // Update returns false for a bomb that detonated or expired this frame, which
                    // keeps it out of the matrix arrays.
                    if (bombs[i].Update(gameTime))
                    {
                        if (bombs[i].type == 0)
                        {
                            bombsMatrix[nMatrix] = Matrix.CreateTranslation(bombs[i].Position);
                            nMatrix++;
                        }
                        else
                        {
                            bombsMatrix2[nMatrix2] = Matrix.CreateTranslation(bombs[i].Position);
                            nMatrix2++;
                        }
                    }
                }
                bombs.CleanUp();
            }
        }
        public void clean()
        {
            nMatrix = 0;
            nMatrix2 = 0;
            lock (bombs)
            {
                for (int i = 0; i < bombs.ValidCount; i++)
                {
                    // Deactivates each live bomb without calling explode, so no damage or effects
                    // occur.
                    bombs[i].clean();
                }
                bombs.CleanUp();
            }
        }
    }
}
