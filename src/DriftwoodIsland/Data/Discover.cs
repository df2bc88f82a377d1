/*
 * An explore's discover step, read from its discover child with costs and modifiers.
 */
using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
	public class Discover : Base
	{
		public Amount Amount = new Amount();
		public List<ItemAmount> Cost;
		public List<ItemModifier> DynamicCost;
	}
}
