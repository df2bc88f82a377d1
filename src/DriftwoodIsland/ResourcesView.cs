/*
 * Refresh swaps Shown for a new dictionary of every Resource's current amount by id and logs it;
 * before the game data is loaded it keeps what it had.
 */
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The resource bar: each resource with its stock.
	/// </summary>
	public class ResourcesView : MonoBehaviour
	{
		public Dictionary<string, float> Shown = new Dictionary<string, float>();

		public void Refresh()
		{
			if (!Collection.IsGameDataLoaded)
			{
				return;
			}
			Shown = Collection.GameData.Objects.Values.OfType<Resource>().ToDictionary(r => r.Id, r => r.Amount.Current);
			Debug.Log("resources: " + string.Join(", ", Shown.Select(r => r.Key + " " + r.Value)));
		}
	}
}
