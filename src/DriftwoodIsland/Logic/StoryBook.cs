using System;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// A story being told at a location.
	/// </summary>
	public class StoryBook
	{
		public string Id;
		public Location Location;
		public int Priority;
		public bool HasInteruptable;
		public Action OnClose;
	}
}
