namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The game version's recipe: its tag ("G", "H") and the settings it overrides.
	/// </summary>
	public class CookBook
	{
		public string Tag;
		public VersionOverride VersionOverride = new VersionOverride();
	}
}
