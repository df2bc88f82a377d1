/*
 * A labor's kind, read from its type attribute; Production when it is absent.
 */
namespace DriftwoodIsland.Data
{
	public enum LaborType
	{
		Production,
		Service
	}
}
