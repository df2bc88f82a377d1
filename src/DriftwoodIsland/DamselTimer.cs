using System;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The damsel event's timer on the map: follows the event's state.
	/// </summary>
	[Serializable]
	public class DamselTimer
	{
		public bool showsCondition;
		public DamselStateType state;

		public void Show(DamselState damsel)
		{
			if (damsel.Type == state)
			{
				return;
			}
			state = damsel.Type;
			Debug.Log("damsel event: " + state);
		}

		public void ShowCondition()
		{
			showsCondition = true;
			Debug.Log("damsel timer shows the unlock condition");
		}
	}
}
