using System;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The damsel event's timer on the map.
	/// </summary>
	[Serializable]
	public class DamselTimer
	{
		public bool showsCondition;

		public void ShowCondition()
		{
			showsCondition = true;
			Debug.Log("damsel timer shows the unlock condition");
		}
	}
}
