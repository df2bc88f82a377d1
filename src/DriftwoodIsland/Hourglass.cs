using System;

namespace DriftwoodIsland
{
	/// <summary>
	/// Game time: the machine clock moved by the offset to the server time that Check was given.
	/// Without a server time the clock is checked but not enforced.
	/// </summary>
	public static class Hourglass
	{
		public static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		static TimeSpan offset;

		public static bool IsChecked { get; private set; }
		public static bool IsEnforced { get; private set; }

		public static DateTime ProjectedNow
		{
			get { return DateTime.UtcNow + offset; }
		}

		public static void Check(DateTime? serverTime)
		{
			IsChecked = true;
			IsEnforced = serverTime.HasValue;
			offset = serverTime.HasValue ? serverTime.Value - DateTime.UtcNow : TimeSpan.Zero;
		}
	}
}
