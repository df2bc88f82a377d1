/*
 * Map component holding the handle of the build the player has open.
 */
using UnityEngine;

namespace DriftwoodIsland
{
	public class BuildView : MonoBehaviour
	{
		public BuildHandleView HandleView;
	}
}
