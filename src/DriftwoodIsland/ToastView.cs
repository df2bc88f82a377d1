/*
 * Keeps each toast's text, in order, in Messages and logs it with its seconds, which are not kept.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DriftwoodIsland
{
	/// <summary>
	/// Short messages over the game.
	/// </summary>
	public static class ToastView
	{
		public static readonly List<string> Messages = new List<string>();

		public static void AddToastMessage(string text, float seconds)
		{
			Messages.Add(text);
			Debug.Log(string.Format("toast ({0}s): {1}", seconds, text));
		}
	}
}
