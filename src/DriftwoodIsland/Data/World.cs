/*
 * World settings from the world element, plus the bottle effect's time span.
 */
namespace DriftwoodIsland.Data
{
	public class World
	{
		public bool UseParts;
		public BottleEffect BottleEffect = new BottleEffect();
	}
}
