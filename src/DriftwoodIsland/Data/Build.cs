/*
 * A location whose parts, item modifiers and tier Factory reads from a build element.
 */
using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
	public class Build : Location
	{
		public List<ItemAmount> Parts;
		public List<ItemModifier> DynamicCost;
		public Tier Tier = new Tier();
	}
}
