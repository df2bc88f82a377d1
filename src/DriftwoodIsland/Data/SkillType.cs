/*
 * Skill kinds that a skill or skillModifier type attribute names exactly.
 */
namespace DriftwoodIsland.Data
{
	public enum SkillType
	{
		Exploration,
		Fight,
		Business,
		Fish,
		Digging
	}
}
