using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	public class ShopCostGain : CostGain
	{
		public ShopItem ShopItem;

		public ShopCostGain(ShopItem shopItem, Base origin) : base(shopItem.Node, origin)
		{
			ShopItem = shopItem;
		}

		/// <summary>
		/// A new modifier for the gained item on every read, so a caller may change it.
		/// </summary>
		public ItemModifier GainItemModifier
		{
			get { return FirstItemModifier(gainNode); }
		}

		public ItemModifier CostItemModifier
		{
			get { return modifierDictionary.Values.OfType<ItemModifier>().FirstOrDefault(); }
		}
	}
}
