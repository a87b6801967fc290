/*
 * One pooled timer: after tickLength seconds of updates it calls its tick callback. A repeating
 * timer then starts its next period (keeping the time left over); a one-shot timer becomes
 * inactive so its pool can hand it out again.
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{
    public sealed class Timer
    {
        #region Variables
        bool valid;
        bool repeats;
        float tickLength;
        float time;
        Action<Timer> tick;
        #endregion

        #region Properties
        /// <summary>
        /// True from Reset until a one-shot timer has ticked.
        /// </summary>
        public bool IsActive
        {
            get { return valid; }
        }
        #endregion

        #region Function
        internal Timer()
        {
        }

        public void Reset(float tickLength, bool repeats, Action<Timer> tick)
        {
            valid = true;
            time = 0f;
            this.tickLength = tickLength;
            this.repeats = repeats;
            this.tick = tick;
        }

        public void Update(GameTime gameTime)
        {
            if (!valid)
                return;

            time += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (time < tickLength)
                return;

            Action<Timer> callback = tick;
            if (repeats)
            {
                // One tick per update at most; a long frame leaves the rest for the next ones.
                time -= tickLength;
                if (time > tickLength)
                    time = tickLength;
            }
            else
            {
                // Inactive before the callback, so the callback may create timers freely.
                valid = false;
                tick = null;
            }

            if (callback != null)
                callback(this);
        }
        #endregion
    }
}
