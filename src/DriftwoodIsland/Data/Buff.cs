/*
 * An item kind made from a buff element; adds nothing to Item.
 */
namespace DriftwoodIsland.Data
{
	public class Buff : Item
	{
	}
}
