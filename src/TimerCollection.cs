/*
 * Hands out pooled Timer objects and advances them once per frame, using the same locked pattern
 * as the interpolator pool. Create checks its arguments before taking a pooled timer, so a
 * rejected call leaves the pool unchanged.
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{

	public sealed class TimerCollection
	{
		#region Variables
		readonly Pool<Timer> timers = new Pool<Timer>(10, t => t.IsActive);
		#endregion

		#region Function
		public Timer Create(float tickLength, bool repeats, Action<Timer> tick)
		{
			if (tickLength <= 0f)
				throw new ArgumentException("tickLength must be greater than zero.");
			if (tick == null)
				throw new ArgumentNullException("tick");

			lock (this.timers)
			{
				Timer timer = this.timers.New();
				timer.Reset(tickLength, repeats, tick);
				return timer;
			}
		}

		public void Update(GameTime gameTime)
		{
			lock (this.timers)
			{
				int i;
				for (i = 0; i < this.timers.ValidCount; i++)
					this.timers[i].Update(gameTime);
				this.timers.CleanUp();
			}
		}
		#endregion
	}
}
