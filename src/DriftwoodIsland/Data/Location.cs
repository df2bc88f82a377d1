/*
 * Base of explores, builds, labors and forages: cost, amount, duration, assignment and stories.
 * Both projected times read Duration, so Countdown's rules apply.
 */
using System;
using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
	public class Location : Base
	{
		public List<ItemAmount> Cost;
		public Amount Amount = new Amount();
		public Duration Duration = new Duration();
		public Assignment Assignment;
		public List<Story> Stories;

		public TimeSpan ProjectedDuration()
		{
			return Duration.Value;
		}

		public TimeSpan ProjectedCountdown()
		{
			return Duration.Countdown();
		}
	}
}
