/*
 * Read-only position, forward and up vectors, and velocity that a sound source exposes so its
 * audio can be placed in 3D.
 */
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public interface IAudioEmitter
    {
        Vector3 Position
        {
            get;
        }

        Vector3 Forward
        {
            get;
        }

        Vector3 Up
        {
            get;
        }

        Vector3 Velocity
        {
            get;
        }
    }
}
