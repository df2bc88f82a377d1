/*
 * The values an Assignment's State takes: Ready, Busy or Done.
 */
namespace DriftwoodIsland.Data
{
	public enum AssignmentState
	{
		Ready,
		Busy,
		Done
	}
}
