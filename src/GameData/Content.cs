using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace GameData
{
	/// <summary>
	/// The loaded game data: every object by id, and the world, tutorial and cookbook settings.
	/// </summary>
	public class Content
	{
		public Dictionary<string, Base> Objects = new Dictionary<string, Base>();
		public World World = new World();
		public Tutorial Tutorial = new Tutorial();
		public CookBook CookBook = new CookBook();
	}
}
