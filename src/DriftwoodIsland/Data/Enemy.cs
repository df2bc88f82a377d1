/*
 * Game object that an enemy element makes; a story can refer to it.
 */
namespace DriftwoodIsland.Data
{
	public class Enemy : Base
	{
	}
}
