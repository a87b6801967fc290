/*
 * One pooled interpolation: Value moves from a start value to an end value over a length in
 * seconds, shaped by a scale delegate. Every Update advances the progress by the frame's elapsed
 * time, sets Value and calls the step callback; the update that reaches the end sets Value to the
 * end value, calls step, then completed (if any), and leaves the interpolator inactive so its pool
 * can hand it out again.
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public sealed class Interpolator
    {
        #region Variables
        bool valid;
        float progress;
        float start;
        float end;
        float range;
        float speed;
        float value;
        InterpolatorScaleDelegate scale;
        Action<Interpolator> step;
        Action<Interpolator> completed;
        #endregion

        #region Properties
        /// <summary>
        /// True from Reset until the update that reaches the end.
        /// </summary>
        public bool IsActive
        {
            get { return valid; }
        }

        /// <summary>
        /// Current value, from start (at Reset) to end (on the last update).
        /// </summary>
        public float Value
        {
            get { return value; }
        }
        #endregion

        #region Function
        internal Interpolator()
        {
        }

        /// <summary>
        /// Starts a new interpolation; a null scale means linear, and a length of zero or less
        /// reaches the end on the first update.
        /// </summary>
        public void Reset(float start, float end, float length, InterpolatorScaleDelegate scale, Action<Interpolator> step, Action<Interpolator> completed)
        {
            valid = true;
            progress = 0f;
            this.start = start;
            this.end = end;
            range = end - start;
            speed = length > 0f ? 1f / length : float.PositiveInfinity;
            value = start;
            this.scale = scale ?? InterpolatorScales.Linear;
            this.step = step;
            this.completed = completed;
        }

        public void Update(GameTime gameTime)
        {
            if (!valid)
                return;

            progress += speed * (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (progress >= 1f)
            {
                progress = 1f;
                value = end;
                // Inactive before the callbacks, so a callback that creates a new interpolator
                // never sees this one as still running.
                valid = false;
                if (step != null)
                    step(this);
                if (completed != null)
                    completed(this);
                // Drop the callbacks so a finished item does not keep their targets alive.
                step = null;
                completed = null;
                scale = null;
            }
            else
            {
                value = start + range * scale(progress);
                if (step != null)
                    step(this);
            }
        }
        #endregion
    }
}
