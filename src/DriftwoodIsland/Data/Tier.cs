namespace DriftwoodIsland.Data
{
	public class Tier
	{
		public int Level;
		/// <summary>
		/// Builds of one kind are the tiers of one building.
		/// </summary>
		public string Kind;
	}
}
