/*
 * An explore's search step: parts, costs, modifiers and duration, read from its search child.
 */
using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
	public class Search : Base
	{
		public List<ItemAmount> Parts;
		public List<ItemAmount> Cost;
		public List<ItemModifier> DynamicCost;
		public Duration Duration = new Duration();
	}
}
