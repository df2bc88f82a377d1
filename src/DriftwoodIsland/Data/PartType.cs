/*
 * Values of a part element's type attribute, matched by exact name.
 */
namespace DriftwoodIsland.Data
{
	public enum PartType
	{
		Single,
		Group
	}
}
