/*
 * An item kind made from a hat element; adds nothing to Item.
 */
namespace DriftwoodIsland.Data
{
	public class Hat : Item
	{
	}
}
