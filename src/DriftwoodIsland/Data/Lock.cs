namespace DriftwoodIsland.Data
{
	public class Lock
	{
		public bool State;
		/// <summary>
		/// How often the model was unlocked; 0 means never.
		/// </summary>
		public int Count;
		public bool Blacklisted;
	}
}
