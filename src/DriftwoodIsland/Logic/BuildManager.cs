using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
	public class BuildManager
	{
		public static readonly BuildManager Instance = new BuildManager();

		/// <summary>
		/// Raised when work on a build is about to start, with the people going to work.
		/// </summary>
		public static UnityEvent<Build, List<Person>> OnBeforeWork = new UnityEvent<Build, List<Person>>();

		/// <summary>
		/// The highest tier level among the game data's builds of the same kind.
		/// </summary>
		public int GetMaxLevel(Build build)
		{
			int level = build.Tier.Level;
			foreach (var other in Collection.GameData.Objects.Values.OfType<Build>().Where(b => b.Tier.Kind == build.Tier.Kind))
			{
				level = Mathf.Max(level, other.Tier.Level);
			}
			return level;
		}
	}
}
