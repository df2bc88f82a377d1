using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Prices what a build lacks in gems.
	/// </summary>
	public class MissingManager
	{
		public static readonly MissingManager instance = new MissingManager();

		/// <summary>
		/// What the build's unpaid costs and parts need beyond the player's stock, in gems.
		/// </summary>
		public MissingInfo Buy(Build build)
		{
			return Price(build, true);
		}

		/// <summary>
		/// The build's whole unpaid cost and parts, in gems.
		/// </summary>
		public MissingInfo CostInGems(Build build)
		{
			return Price(build, false);
		}

		/// <summary>
		/// Merges the gem costs into one entry, first in the list.
		/// </summary>
		public MissingInfo Calculate(MissingInfo info)
		{
			var gems = new ItemModifier { Item = Collection.GetObject<Resource>("resource_gem") };
			var others = new List<ItemModifier> { gems };
			foreach (var modifier in info.cost)
			{
				if (modifier.Item == gems.Item)
				{
					gems.Change(modifier.Add());
				}
				else
				{
					others.Add(modifier);
				}
			}
			info.cost = others;
			return info;
		}

		MissingInfo Price(Build build, bool beyondStock)
		{
			var info = new MissingInfo();
			foreach (var amount in (build.Cost ?? new List<ItemAmount>()).Concat(build.Parts ?? new List<ItemAmount>()))
			{
				var need = new ItemModifier { Item = amount.Item, Current = amount.Current - amount.Max };
				if (beyondStock)
				{
					need = amount.Item.Missing(need);
				}
				if (need.Current < 0f)
				{
					info.cost.Add(InGems(need));
				}
			}
			return info;
		}

		/// <summary>
		/// Gems stay as they are; anything else is priced by what buys it in the shop.
		/// </summary>
		static ItemModifier InGems(ItemModifier need)
		{
			var price = ShopManager.instance.Requires(need);
			return price == null ? need : ShopManager.instance.CalculateCost(price);
		}
	}
}
