/*
 * Hands out Interpolator objects from a pool and advances every live one once per frame. The
 * shorter Create overloads default the length to 1 and the scale to InterpolatorScales.Linear,
 * then reset a pooled item with the given callbacks; Update steps the first ValidCount items with
 * the frame's GameTime and then calls CleanUp. Both take the same lock, so a Create from another
 * thread never runs in the middle of a frame update.
 */
using System;
using Microsoft.Xna.Framework;

namespace CYLATO
{
	public sealed class InterpolatorCollection
	{
		#region Variables
		readonly Pool<Interpolator> interpolators = new Pool<Interpolator>(10, i => i.IsActive);
		#endregion

		#region Function
		public Interpolator Create(float start, float end, Action<Interpolator> step, Action<Interpolator> completed)
		{
			return Create(start, end, 1f, InterpolatorScales.Linear, step, completed);
		}

		public Interpolator Create(float start, float end, float length, Action<Interpolator> step, Action<Interpolator> completed)
		{
            return Create(start, end, length, InterpolatorScales.Linear, step, completed);
		}

		public Interpolator Create(float start, float end, float length, InterpolatorScaleDelegate scale, Action<Interpolator> step, Action<Interpolator> completed)
		{
			lock (this.interpolators)
			{
                Interpolator interpolator = this.interpolators.New();
                interpolator.Reset(start, end, length, scale, step, completed);
				return interpolator;
			}
		}

		public void Update(GameTime gameTime)
		{
			lock (this.interpolators)
			{
				int i;
				for (i = 0; i < this.interpolators.ValidCount; i++)
					this.interpolators[i].Update(gameTime);
				// CleanUp runs only after every item has been updated for this frame.
				this.interpolators.CleanUp();
			}
		}
		#endregion
	}
}
