using System.Collections.Generic;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// What buying something takes, as a list of costs.
	/// </summary>
	public class MissingInfo
	{
		public List<ItemModifier> cost = new List<ItemModifier>();
	}
}
