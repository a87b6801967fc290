/*
 * Scale functions for Interpolator: each maps the progress (0 to 1) to the fraction of the way
 * from the start value to the end value.
 */
namespace CYLATO
{
    public static class InterpolatorScales
    {
        /// <summary>
        /// Constant speed: the fraction equals the progress.
        /// </summary>
        public static readonly InterpolatorScaleDelegate Linear = LinearInterpolation;

        static float LinearInterpolation(float progress)
        {
            return progress;
        }
    }
}
