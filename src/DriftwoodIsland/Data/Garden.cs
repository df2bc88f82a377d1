/*
 * Game object that a garden element makes; a story can refer to it.
 */
namespace DriftwoodIsland.Data
{
	public class Garden : Base
	{
	}
}
