using System.Collections;
using System.Collections.Generic;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Plays animations one after another on the game.
	/// </summary>
	public static class AnimationSequence
	{
		static readonly Queue<IEnumerator> queue = new Queue<IEnumerator>();
		static Game player;

		public static void Add(IEnumerator animation)
		{
			// A new game starts with an empty sequence.
			if (player != Game.Instance)
			{
				queue.Clear();
				player = Game.Instance;
			}
			queue.Enqueue(animation);
			if (queue.Count == 1)
			{
				player.StartCoroutine(Play());
			}
		}

		static IEnumerator Play()
		{
			while (queue.Count > 0)
			{
				yield return queue.Peek();
				queue.Dequeue();
			}
		}
	}
}
