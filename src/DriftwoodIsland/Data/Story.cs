/*
 * Game object linking an enemy and a garden defined earlier in the data.
 */
namespace DriftwoodIsland.Data
{
	public class Story : Base
	{
		public Enemy Enemy;
		public Garden Garden;
	}
}
