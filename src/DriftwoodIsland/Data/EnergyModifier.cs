/*
 * Modifier whose Current Gain adds to each filtered person's energy.
 */
namespace DriftwoodIsland.Data
{
	public class EnergyModifier : Modifier
	{
	}
}
