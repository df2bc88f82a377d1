using System;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// The handle on the build the player has open.
	/// </summary>
	[Serializable]
	public class BuildHandleView
	{
		public Build Model;
		public bool Burning;

		public void StartBurning()
		{
			Burning = true;
			Debug.Log("build " + Model.Id + " burns to completion");
		}
	}
}
