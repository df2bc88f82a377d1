using System;

namespace DriftwoodIsland.Data
{
	public class Duration
	{
		public TimeSpan Value;
		/// <summary>
		/// When the work began; default while it has not.
		/// </summary>
		public DateTime Start;

		/// <summary>
		/// The time left on Hourglass time: the whole Value before the work began, never below 0.
		/// </summary>
		public TimeSpan Countdown()
		{
			if (Start == default(DateTime))
			{
				return Value;
			}
			var left = Start + Value - Hourglass.ProjectedNow;
			return left < TimeSpan.Zero ? TimeSpan.Zero : left;
		}
	}
}
