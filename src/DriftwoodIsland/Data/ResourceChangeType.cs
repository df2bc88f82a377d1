/*
 * Whether an Item.Change pays a cost or grants a gain; it is only logged.
 */
namespace DriftwoodIsland.Data
{
	public enum ResourceChangeType
	{
		Cost,
		Gain
	}
}
