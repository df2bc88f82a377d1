using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// An amount of an item to be paid or held: Current counts up to Max, RawCurrent is the stored
	/// count, which may exceed Max.
	/// </summary>
	public class ItemAmount : Amount
	{
		public Item Item;
		public float RawCurrent;

		public override float Current
		{
			get { return Mathf.Min(RawCurrent, Max); }
			set { RawCurrent = value; }
		}

		public bool IsPayed()
		{
			return Current >= Max;
		}

		public bool CanPay()
		{
			return IsPayed() || Item.Amount.Current >= Max - Current;
		}

		/// <summary>
		/// Moves the remaining amount out of the item's stock.
		/// </summary>
		public void Pay()
		{
			if (IsPayed())
			{
				return;
			}
			Item.Change(new Change(Current - Max, 0f), ResourceChangeType.Cost, "pay", null);
			RawCurrent = Max;
		}
	}
}
