/*
 * A value to apply; Add turns Current into a change of current only.
 */
namespace DriftwoodIsland.Data
{
	public class Modifier
	{
		public float Current;

		public Change Add()
		{
			return new Change(Current, 0f);
		}
	}
}
