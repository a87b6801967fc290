/*
 * Animates one screen distortion ripple for 750 ms after an explosion. Each Update advances the
 * elapsed time, projects the world position to screen coordinates with the global camera, and
 * derives fade, growth and spin that a drawing pass reads from the public fields.
 */
using Microsoft.Xna.Framework;
#region Using Statements
#endregion
namespace CYLATO
{
    public class distortExplosionInstance
    {
        private bool valid = false;
        public bool IsActive
        {
            get { return valid; }
        }

        public int time;
        public float scale;
        public float rotation;
        public byte alpha;
        public Vector3 pos;
        public Vector2 screenpos;

        internal distortExplosionInstance()
        {
        }

        public distortExplosionInstance(Vector3 p)
        {
            Reset(p);
        }


        internal void Reset(Vector3 p)
        {
            valid = true;
            screenpos = Vector2.Zero;
            pos = p;
            time = 0;
            scale = 0;
            rotation = 0;
            alpha = 0;
        }


        public bool Update(GameTime gameTime)
        {
            if (!valid)
                return false;

            time += gameTime.ElapsedGameTime.Milliseconds;

            // Past 750 ms the instance deactivates, and Update returns false from then on.
            if (time > 750)
            {
                valid = false;
                return false;
            }

            // f runs from 0 to 1 over the lifetime, so alpha fades from 16 to 0 while scale grows
            // to 4.
            float f = (float)time / 750f;
            float n = 1 - f;

            Vector3 projPos = Global.graphicsDevice.Viewport.Project(
                pos, Global.cam.projection, Global.cam.view, Matrix.Identity);
            screenpos.X = projPos.X;
            screenpos.Y = projPos.Y;

            alpha = (byte)(n * 16);
            scale = f * 4f;
            // Fixed step per call, so the spin follows the number of frames rather than elapsed
            // time.
            rotation += 0.012271847f;

            return true;
        }
    }
}
