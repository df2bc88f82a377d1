/*
 * Map view that keeps the ids of the explores on show and forwards damsel state changes to its
 * timer. Refresh rebuilds that list from the loaded data and does nothing before Collection.Load
 * has run.
 */
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The island map: shows the explores that are unlocked and not blacklisted.
	/// </summary>
	public class ExploreView : MonoBehaviour
	{
		public DamselTimer damselTimer;
		public List<string> Shown = new List<string>();

		void Awake()
		{
			DamselManager.onStateChange.AddListener(damselTimer.Show);
		}

		public Transform GetContent()
		{
			return transform;
		}

		public void UpdateFogOfWar()
		{
			Debug.Log("fog of war updated");
		}

		public void Refresh()
		{
			if (!Collection.IsGameDataLoaded)
			{
				return;
			}
			// The list is replaced on each refresh, so it follows the current locks and blacklist.
			Shown = Collection.GameData.Objects.Values.OfType<Explore>().Where(e => !e.IsLocked() && !e.IsBlacklisted()).Select(e => e.Id).ToList();
			Debug.Log("map shows: " + string.Join(", ", Shown));
		}
	}
}
