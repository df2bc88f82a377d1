/*
 * A UnityEvent whose listeners each receive a CostGain; it adds no members of its own.
 */
using UnityEngine.Events;

namespace DriftwoodIsland.Logic
{
	public class ShopManagerEvent : UnityEvent<CostGain>
	{
	}
}
