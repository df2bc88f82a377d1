/*
 * A person's value in one skill type; Person.Add creates missing ones.
 */
namespace DriftwoodIsland.Data
{
	public class Skill
	{
		public SkillType Type;
		public float Current;
	}
}
