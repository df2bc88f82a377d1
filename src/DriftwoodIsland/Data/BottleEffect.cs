using System;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Doubles labor production from EffectStart until EffectEnd.
	/// </summary>
	public class BottleEffect
	{
		public DateTime EffectStart;
		public DateTime EffectEnd;

		public bool IsActive(DateTime time)
		{
			return EffectStart <= time && time < EffectEnd;
		}
	}
}
