/*
 * An item kind from a part element, with a type that is Single when absent.
 */
namespace DriftwoodIsland.Data
{
	public class Part : Item
	{
		public PartType Type;
	}
}
