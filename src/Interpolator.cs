/*
 * Maps a progress value to a scale factor used in interpolation.
 */
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public delegate float InterpolatorScaleDelegate(float progress);
}
