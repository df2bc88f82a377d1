/*
 * Work at a location: its progress state and the assigned people.
 */
using System.Collections.Generic;

namespace DriftwoodIsland.Data
{
	public class Assignment
	{
		public AssignmentState State;
		public List<Person> People = new List<Person>();
	}
}
