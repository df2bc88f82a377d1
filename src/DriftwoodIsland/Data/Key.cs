/*
 * An item kind made from a key element; adds nothing to Item.
 */
namespace DriftwoodIsland.Data
{
	public class Key : Item
	{
	}
}
