using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
	public class Explore : Location
	{
		public Discover Discover;
		public Search Search;
		/// <summary>
		/// Ids of the triggers already fired here.
		/// </summary>
		public List<string> Memory;
		public bool IsNew;
	}
}
