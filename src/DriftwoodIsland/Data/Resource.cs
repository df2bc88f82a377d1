/*
 * An item kind made from a resource element; adds nothing to Item.
 */
namespace DriftwoodIsland.Data
{
	public class Resource : Item
	{
	}
}
