/*
 * An item kind made from a tool element; adds nothing to Item.
 */
namespace DriftwoodIsland.Data
{
	public class Tool : Item
	{
	}
}
