/*
 * A location with one item amount, taken from its first item child.
 */
namespace DriftwoodIsland.Data
{
	public class Forage : Location
	{
		public ItemAmount ItemAmount;
	}
}
