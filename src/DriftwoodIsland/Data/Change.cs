/*
 * A change to an amount: added to its current value and to its max.
 */
namespace DriftwoodIsland.Data
{
	public struct Change
	{
		public float current;
		public float max;

		public Change(float current, float max)
		{
			this.current = current;
			this.max = max;
		}
	}
}
