/*
 * Settings the cookbook element overrides: whether to use a half rush cost, and that cost.
 */
namespace DriftwoodIsland.Data
{
	public class VersionOverride
	{
		public bool UseHalfRushCost;
		public float HalfRushCost;
	}
}
