/*
 * Static helpers on a person's work window: Cancel frees everyone at a location by resetting their
 * start and end to default(DateTime), and IsProducing tests a time against the half-open window.
 */
using System;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	public static class Work
	{
		/// <summary>
		/// Frees the people at the location and clears its assignment.
		/// </summary>
		public static void Cancel(Location location)
		{
			if (location == null || location.Assignment == null)
			{
				return;
			}
			foreach (var person in location.Assignment.People)
			{
				person.WorkStart = default(DateTime);
				person.WorkEnd = default(DateTime);
			}
			location.Assignment = null;
			location.Duration.Start = default(DateTime);
			Debug.Log("work cancelled at " + location.Id);
		}

		public static bool IsProducing(Person person, DateTime time)
		{
			// After Cancel, start equals end, so this is false for every time.
			return person.WorkStart <= time && time < person.WorkEnd;
		}

		public static DateTime WorkStart(Person person)
		{
			return person.WorkStart;
		}

		public static DateTime WorkEnd(Person person)
		{
			return person.WorkEnd;
		}
	}
}
