/*
 * Tutorial settings; Enabled only when the tutorial element says enabled="true".
 */
namespace DriftwoodIsland.Data
{
	public class Tutorial
	{
		public bool Enabled;
	}
}
