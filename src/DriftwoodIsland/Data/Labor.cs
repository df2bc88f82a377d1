/*
 * A location whose type, item modifier and two factors come from its element.
 */
namespace DriftwoodIsland.Data
{
	public class Labor : Location
	{
		public LaborType Type;
		public ItemModifier ItemModifier;
		public float SkillFactor;
		public float BaseFactor;
	}
}
