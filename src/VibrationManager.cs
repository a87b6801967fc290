/*
 * Rumbles a player's controller: Vibrate sets the left (low-frequency) and right (high-frequency)
 * motor speeds, 0 to 1, for a duration in seconds, and a one-shot timer from Global.timers turns
 * the motors off afterwards. A newer call on the same pad replaces the older one, and the older
 * timer then leaves the motors alone.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CYLATO
{
    public static class VibrationManager
    {
        #region Variables
        static readonly object sync = new object();
        /// <summary>
        /// Number of the latest Vibrate call per pad, so only its timer stops the motors.
        /// </summary>
        static readonly int[] generation = new int[4];
        #endregion

        #region Function
        public static void Vibrate(PlayerIndex playerIndex, float leftMotor, float rightMotor, float duration)
        {
            int pad = (int)playerIndex;
            int thisGeneration;
            lock (sync)
            {
                thisGeneration = ++generation[pad];
            }

            GamePad.SetVibration(playerIndex, MathHelper.Clamp(leftMotor, 0f, 1f), MathHelper.Clamp(rightMotor, 0f, 1f));

            if (Global.timers == null || duration <= 0f)
            {
                if (duration <= 0f)
                    GamePad.SetVibration(playerIndex, 0f, 0f);
                return;
            }

            Global.timers.Create(duration, false, delegate(Timer timer)
            {
                lock (sync)
                {
                    if (generation[pad] != thisGeneration)
                        return;
                }
                GamePad.SetVibration(playerIndex, 0f, 0f);
            });
        }
        #endregion
    }
}
