using UnityEngine;

namespace DriftwoodIsland.Data
{
	public class Item : Base
	{
		public Amount Amount = new Amount();

		/// <summary>
		/// Applies the change to the stock. A limited stock never rises above its max.
		/// </summary>
		public void Change(Change change, ResourceChangeType type, string context, string contextId)
		{
			Amount.Current += change.current;
			Amount.Max += change.max;
			if (!Amount.Unlimited && Amount.Current > Amount.Max)
			{
				Amount.Current = Amount.Max;
			}
			Debug.Log(string.Format("{0} {1} {2}: now {3} ({4} {5})", type, Id, change.current, Amount.Current, context, contextId));
		}

		/// <summary>
		/// The part of the modifier's cost the stock cannot pay, as a negative change of this item (0
		/// when the stock is enough). For example, stock 30 and a cost of -50 give -20.
		/// </summary>
		public ItemModifier Missing(ItemModifier modifier)
		{
			return new ItemModifier { Item = this, Current = Mathf.Min(0f, Amount.Current + modifier.Current) };
		}
	}
}
