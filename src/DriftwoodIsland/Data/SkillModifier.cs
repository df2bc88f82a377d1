/*
 * Modifier whose Current Gain adds to one skill of each filtered person.
 */
namespace DriftwoodIsland.Data
{
	public class SkillModifier : Modifier
	{
		public SkillType Type;
	}
}
