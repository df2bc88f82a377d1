/*
 * Prices and carries out shop purchases for the game. Load builds lookup tables of shop entries
 * from the collection and subscribes to billing callbacks. Each entry's pay and buy flags are
 * recomputed at most once per frame by UpdateCostGain. Real-money entries go through billing first
 * and are granted later in OnPurchase; all other entries are charged and granted at once by
 * PayInternal. Conversion helpers map resource amounts to gems using configured bands, price
 * rushing by remaining time, and chain missing requirements into an ordered purchase queue.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using DriftwoodIsland.Data;
using DriftwoodIsland;
using System.Collections.Generic;
using System.Xml;
using System;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Shop logic component; Load must run before any lookup, because the item dictionaries stay
	/// null until then.
	/// </summary>
	public class ShopManager : MonoBehaviour
	{
		/// <summary>
		/// Evaluated at the build's tier fraction in GetCostOfTimeAndHp to blend between the
		/// instant-buy min and max settings.
		/// </summary>
		[SerializeField]
		private AnimationCurve buildCostCurve;
		/// <summary>
		/// Set in Awake, so the most recently awakened component wins. UpdateCostGain also calls
		/// CanBuy through this field.
		/// </summary>
		public static ShopManager instance;

		/// <summary>
		/// Raised at the start of PayInternal, before any cost is deducted or any gain is applied.
		/// </summary>
		public static ShopManagerEvent onBuy = new ShopManagerEvent();

		/// <summary>
		/// Maps resource ids to the setting that holds their weight. Ids missing here get the food
		/// weight in GetResourceWeight, and CalculateCost(ItemModifier) returns them unconverted.
		/// </summary>
		private static Dictionary<string,GlobalSettings.Category> resourceFactors = new Dictionary<string, GlobalSettings.Category>()
		{
			{"resource_food",GlobalSettings.Category.RESOURCE_FACTOR_FOOD},
			{"resource_wood",GlobalSettings.Category.RESOURCE_FACTOR_WOOD},
			{"resource_rope",GlobalSettings.Category.RESOURCE_FACTOR_ROPE},
			{"resource_stone",GlobalSettings.Category.RESOURCE_FACTOR_STONE},
			{"resource_metal",GlobalSettings.Category.RESOURCE_FACTOR_METAL},
			{"resource_coal",GlobalSettings.Category.RESOURCE_FACTOR_COAL}
		};
		
		/// <summary>
		/// Resource band edges, parallel to gemRanges by index: edge i of one list pairs with edge
		/// i of the other. Seven edges give six bands for the interpolations in CalculateGain and
		/// CalculateCost.
		/// </summary>
		private static List<GlobalSettings.Category> resourceRanges = new List<GlobalSettings.Category>()
		{
			GlobalSettings.Category.RESOURCE_RANGE_1,
			GlobalSettings.Category.RESOURCE_RANGE_2,
			GlobalSettings.Category.RESOURCE_RANGE_3,
			GlobalSettings.Category.RESOURCE_RANGE_4,
			GlobalSettings.Category.RESOURCE_RANGE_5,
			GlobalSettings.Category.RESOURCE_RANGE_6,
			GlobalSettings.Category.RESOURCE_RANGE_7
		};
		
		/// <summary>
		/// Gem band edges paired by index with resourceRanges.
		/// </summary>
		private static List<GlobalSettings.Category> gemRanges = new List<GlobalSettings.Category>()
		{
			GlobalSettings.Category.GEM_RANGE_1,
			GlobalSettings.Category.GEM_RANGE_2,
			GlobalSettings.Category.GEM_RANGE_3,
			GlobalSettings.Category.GEM_RANGE_4,
			GlobalSettings.Category.GEM_RANGE_5,
			GlobalSettings.Category.GEM_RANGE_6,
			GlobalSettings.Category.GEM_RANGE_7
		};
		
		/// <summary>
		/// Relative weights for GenerateGems(); their order decides how many gems each random slice
		/// yields.
		/// </summary>
		private static List<float> gemGenerationChance = new List<float>()
		{
			0.6f,
			0.3f,
			0.1f
		};
		
		/// <summary>
		/// Cost/gain state for each shop item, created once in Load and reused afterwards.
		/// </summary>
		private Dictionary<ShopItem, ShopCostGain> shopItemToCostGain;
		private List<ShopItem> shopItems;
		/// <summary>
		/// Index by item Id; Load throws if two shop items share an Id.
		/// </summary>
		private Dictionary<string, ShopItem> shopItemIDs;

		private void Awake()
		{
			instance = this;
			Init();
		}
		
		private void Init()
		{
		}

		/// <summary>
		/// Rebuilds all three tables from the collection. Dictionary.Add throws on a duplicate Id
		/// or a repeated model. It only hooks billing if a BillingManager already exists; otherwise
		/// RegisterBillingManager has to be called later.
		/// </summary>
		public void Load ()
		{
			shopItems = Collection.GetShopItems();
			shopItemToCostGain = new Dictionary<ShopItem, ShopCostGain>();
			shopItemIDs = new Dictionary<string, ShopItem>();
			shopItems.ForEach((ShopItem model) =>
			{
				var costGain = new ShopCostGain(model, model);
				shopItemIDs.Add(model.Id, model);
				shopItemToCostGain.Add(model, costGain);
			});
			if (BillingManager.instance != null)
			{
				RegisterBillingManager();
			}
		}

		/// <summary>
		/// Removing the listener before adding it keeps exactly one subscription. Without that,
		/// repeated Load calls would make OnPurchase run, and pay out, several times per purchase.
		/// </summary>
		public void RegisterBillingManager()
		{
			BillingManager.instance.OnPurchase.RemoveListener(OnPurchase);
			BillingManager.instance.OnPurchase.AddListener(OnPurchase);
		}

		public List<ShopItem> ShopItems
		{
			get
			{
				return shopItems;
			}
		}

		#region Get
		/// <summary>
		/// Linear scan over all entries that have an SKU. Returns the first match, or null for an
		/// empty id or no match.
		/// </summary>
		public ShopItem GetBySku(string id)
		{
			if(string.IsNullOrEmpty(id))
			{
				return null;
			}

			foreach(var entry in shopItemToCostGain)
			{
				if(entry.Value.HasSKU && entry.Value.sku == id)
				{
					return entry.Key;
				}
			}

			return null;
		}

		public ShopItem Get(string id)
		{
			if(string.IsNullOrEmpty(id))
			{
				return null;
			}	

			ShopItem item = null;
			shopItemIDs.TryGetValue(id, out item);
			return item;
		}

		/// <summary>
		/// Returns null for unknown models. For a known model, the entry's canPay/canBuy flags are
		/// refreshed before it is returned.
		/// </summary>
		public ShopCostGain Get(ShopItem model)
		{
			ShopCostGain costGain = null;
			if (shopItemToCostGain.TryGetValue(model, out costGain))
			{
				UpdateCostGain(costGain);
			}
			return costGain;
		}

		/// <summary>
		/// Among entries that grant the modifier's item, picks the one with the lowest value of
		/// abs(gain) minus abs(modifier amount). The difference is signed, so the lowest value can
		/// be negative. gainValue is parsed with float.Parse, which throws on non-numeric text.
		/// </summary>
		private CostGain FindClosestByGainId(ItemModifier modifier)
		{
			List<ShopCostGain> costGains = FindByGainId(modifier.Item);
			CostGain closestGain = null;
			float closestValue = float.MaxValue;
			foreach (ShopCostGain costGain in costGains)
			{
				float value = Mathf.Abs(float.Parse(costGain.gainValue)) - Mathf.Abs(modifier.Current);
				if (value < closestValue)
				{
					closestValue = value;
					closestGain = costGain;
				}
			}
			return closestGain;
		}

		/// <summary>
		/// Same selection as FindClosestByGainId, but compares costValue against entries that cost
		/// the modifier's item.
		/// </summary>
		private CostGain FindClosestByCostId(ItemModifier modifier)
		{
			List<ShopCostGain> costGains = FindByCostId(modifier.Item);
			CostGain closestGain = null;
			float closestValue = float.MaxValue;
			foreach (ShopCostGain costGain in costGains)
			{
				float value = Mathf.Abs(float.Parse(costGain.costValue)) - Mathf.Abs(modifier.Current);
				if (value < closestValue)
				{
					closestValue = value;
					closestGain = costGain;
				}
			}
			return closestGain;
		}

		/// <summary>
		/// Compares ids only, so every entry granting the same item is returned, in dictionary
		/// order.
		/// </summary>
		private List<ShopCostGain> FindByGainId(Base obj)
		{
			List<ShopCostGain> costGains = new List<ShopCostGain>();
			foreach (var keyValue in shopItemToCostGain)
			{
				var costGain = keyValue.Value;
				if (costGain.gainId == obj.Id)
				{
					costGains.Add(costGain);
				}
			}
			return costGains;
		}

		private List<ShopCostGain> FindByCostId(Base obj)
		{
			List<ShopCostGain> costGains = new List<ShopCostGain>();
			foreach (var keyValue in shopItemToCostGain)
			{
				var costGain = keyValue.Value;
				if (costGain.costId == obj.Id)
				{
					costGains.Add(costGain);
				}
			}
			return costGains;
		}

		/// <summary>
		/// Returns the first entry that grants obj, or null; CanBuy and Requires treat null as "not
		/// sold".
		/// </summary>
		public ShopCostGain GetCostGainForObject(Base obj)
		{
			List<ShopCostGain> costGains = FindByGainId(obj);
			return costGains.Count > 0 ? costGains[0] : null;
		}

		/// <summary>
		/// Finds the gem pack whose gain exceeds the requested gems by the smallest positive
		/// margin. For example, with packs of 100 and 500 and 120 gems requested, it returns the
		/// 500 pack. A request of exactly 100 also returns 500, because a margin of 0 is rejected.
		/// Returns null if no pack is larger.
		/// </summary>
		public ShopCostGain GetClosestGemIAP(float gems)
		{
			var gemModel = Collection.GetObject<Resource>("resource_gem");
			List<ShopCostGain> costGains = FindByGainId(gemModel);
			
			float minValue = float.MaxValue;
			float currentValue = 0f;
			ShopCostGain closestCostGain = null;
			foreach(var gemCostGain in costGains)
			{
				// Items are hidden only when a Loader instance exists and the hide list is set;
				// otherwise every gem pack is a candidate.
				if(gemCostGain != null && gemCostGain.ShopItem != null && Loader.Instance !=null && GlobalSettings.shopItemsHide != null && GlobalSettings.shopItemsHide.Contains(gemCostGain.ShopItem.Id))
					continue;
				currentValue = gemCostGain.GainItemModifier.Current - gems;
				if(currentValue > 0 && currentValue < minValue)
				{
					minValue = currentValue;
					closestCostGain = gemCostGain;					
				}
			}
			return closestCostGain;
		}
		#endregion

		#region Pay
		/// <summary>
		/// Recomputes pay/buy flags, skipping work when they were already computed this frame
		/// (lastUpdate holds the frame count).
		/// </summary>
		private void UpdateCostGain(CostGain costGain)
		{
			if(costGain == null)
				return;

			if(costGain.lastUpdate == Time.frameCount)
			{
				return;
			}			
			// canPay starts true and is ANDed over each item modifier. canBuy is only assigned
			// once some modifier is unaffordable, so a later unaffordable modifier overwrites the
			// verdict of an earlier one.
			costGain.canPay = true;
			costGain.canBuy = false;
			
			foreach (var keyValue in costGain.modifierDictionary)
			{
				Modifier modifier = keyValue.Value;
				ItemModifier itemModifier = modifier as ItemModifier;
				if (itemModifier != null)
				{
					costGain.canPay &= CanPay(itemModifier);
					if(!costGain.canPay)
					{
						costGain.canBuy = ShopManager.instance.CanBuy(itemModifier);
					}
					// Any Key item in the cost makes the entry unbuyable, even when the other
					// items could be bought.
					costGain.canBuy &= !(itemModifier.Item is Key);
				}
			}
			// Entries with an SKU always count as payable: billing is used instead of the player's
			// items.
			if(!string.IsNullOrEmpty(costGain.sku))
			{
				costGain.canPay = true;
			}
			costGain.lastUpdate = Time.frameCount;
		}

		/// <summary>
		/// Strips every cost from the entry: node, value, id and modifiers. HasCost then governs
		/// whether PayInternal charges anything.
		/// </summary>
		public void RemoveCost(CostGain costGain)
		{
			costGain.costNode = null;
			costGain.costValue = null;
			costGain.costId = null;
			costGain.modifierDictionary.Clear();

			UpdateCostGain(costGain);
		}

		/// <summary>
		/// For SKU entries this only starts a store purchase; the gain is granted later in
		/// OnPurchase. Other entries are settled immediately.
		/// </summary>
		private void Pay(CostGain costGain)
		{
			if (costGain.HasSKU)
			{
				BillingManager.instance.Purchase(costGain.sku);
			}
			else
			{
				PayInternal(costGain);
			}
		}

		/// <summary>
		/// Failed purchases and null products are ignored. Value-pack SKUs go to ValuePackManager.
		/// Any other SKU pays out every shop entry that carries it, through PayInternal, which
		/// skips the billing branch of Pay so the purchase is not repeated.
		/// </summary>
		public void OnPurchase(bool SUCCESS, BillingProduct PRODUCT)
		{
			if(SUCCESS == false)
				return;

			if(PRODUCT != null)
			{
				var purchaseParams = new Dictionary<string, object>();
				purchaseParams["store_specific_id"] = PRODUCT.product.definition.storeSpecificId;
				purchaseParams["id"] = PRODUCT.product.definition.id;
				purchaseParams["tinkerisland_id"] = PRODUCT.sku;
				
				// Reports the sale to Facebook, using the store's localized price and currency
				// code.
				Facebook.Unity.FB.LogPurchase((float)PRODUCT.product.metadata.localizedPrice, PRODUCT.product.metadata.isoCurrencyCode, purchaseParams);

				var packData = ValuePackManager.instance.GetValuePackBySku(PRODUCT.sku);
				if(packData != null)
				{
					ValuePackManager.instance.OnPurchase(SUCCESS, packData);
				}
				else
				{
					foreach(var entry in shopItemToCostGain)
					{
						if(entry.Value.HasSKU && PRODUCT.sku == entry.Value.sku)
						{
							PayInternal(entry.Value);
						}
					}
				}
				// Runs even when no entry matched the SKU.
				StartCoroutine(OnPurchaseDelay(5f));
			}
		}

		/// <summary>
		/// After the delay, enables saving on the social connection and schedules an autosave, so
		/// the purchase result gets stored.
		/// </summary>
		private IEnumerator OnPurchaseDelay(float DELAY)
		{
			yield return new WaitForSeconds(DELAY);
			PlayfabConnection connection = SocialManager.GetConnection<PlayfabConnection>();
			connection.CanSave = true;
            Game.Instance.ScheduleAutoSave();
		}

		/// <summary>
		/// Charges every cost node, then applies the gain node. Costs are processed in dictionary
		/// order, keyed by XML node name. The "sku" node charges nothing, since money was handled
		/// by billing.
		/// </summary>
		protected virtual void PayInternal(CostGain costGain, string context = null, string contextId = null)
		{
			string gainStr = null;
			onBuy.Invoke(costGain);

			if (costGain.HasCost)
			{
				foreach (var keyValue in costGain.modifierDictionary)
				{
					XmlNode xmlNode = keyValue.Key;
					Modifier modifier = keyValue.Value;
					switch (xmlNode.Name)
					{
						case "sku":
							{
								break;
							}
						case "itemModifier":
							{
								// The node's XML string is kept in gainStr, but item costs only
								// use the parsed modifier.
								gainStr = Collection.Factory.CreateXmlString(xmlNode);
								ItemModifier itemModifier = modifier as ItemModifier;
								TryToPay(itemModifier, context, contextId);
								break;
							}
						case "energyModifier":
							{
								gainStr = Collection.Factory.CreateXmlString(xmlNode);
								EnergyModifier energyModifier = modifier as EnergyModifier;
								// Filter.Parse selects targets from the node's XML relative to
								// origin. Only Person targets receive the modifier; any other
								// target is skipped.
								var targets = Filter.Parse(gainStr, costGain.origin);
								for (int i = 0; i < targets.Count; i++)
								{
									Person person = targets[i] as Person;
									if (person != null)
									{
										person.Add(energyModifier, false);
									}
								}
								break;
							}
						case "skillModifier":
							{
								gainStr = Collection.Factory.CreateXmlString(xmlNode);
								SkillModifier skillModifier = modifier as SkillModifier;
								var targets = Filter.Parse(gainStr, costGain.origin);
								for (int i = 0; i < targets.Count; i++)
								{
									Person person = targets[i] as Person;
									if (person != null)
									{
										person.Add(skillModifier);
									}
								}
								break;
							}
					}
				}
			}

			// The gain is applied from its XML through Gain.Parse, after all costs.
			if (costGain.HasGain)
			{
				gainStr = Collection.Factory.CreateXmlString(costGain.gainNode);
				Gain.Parse(gainStr, costGain.origin);
			}
		}
		
		
		/// <summary>
		/// Display data for one cost line. mod links back to the modifier it was built from.
		/// </summary>
		[Serializable]
		public struct PriceTag
		{
			public float value;
			public string text;
			public Sprite icon;
			public Modifier mod;
			public override string ToString()
			{
				return $"[PriceTag text={text} value={value} icon={icon}]";
			}
		}
		
		public List<PriceTag> GetPriceTags(CostGain costGain)
		{
			return GetPriceTags(costGain.Modifiers);
		}
		
		/// <summary>
		/// Builds one tag per modifier except Key items, which are left out entirely. The icon
		/// comes from the item (its group icon for group parts), or a fixed icon for energy and for
		/// each of the four skill types.
		/// </summary>
		public List<PriceTag> GetPriceTags (List<Modifier> modifiers)
		{
			var priceTags = new List<PriceTag>();
			foreach(var modifier in modifiers)
			{
				PriceTag priceTag = new PriceTag();
				priceTag.mod = modifier;
				
				ItemModifier itemModifier = modifier as ItemModifier;
				if (itemModifier != null)
				{
					if (itemModifier.Item is Key)
					{
						continue;
					}

					Part part = itemModifier.Item as Part;
					if(part != null && part.Type == PartType.Group)
					{
						priceTag.icon = Collection.GetIcon<Item>(itemModifier.Item, Collection.IconType.Group);
					}
					else
					{
						priceTag.icon = Collection.GetIcon<Item>(itemModifier.Item, Collection.IconType.Id);
					}					
				}
				
				EnergyModifier energyModifier = modifier as EnergyModifier;
				if(energyModifier != null)
				{
					priceTag.icon = Collection.GetIcon("enT");
				}
				
				SkillModifier skillModifier = modifier as SkillModifier;
				if(skillModifier != null)
				{
					switch(skillModifier.Type)
					{
						case SkillType.Exploration:
							priceTag.icon = Collection.GetIcon("exT");
							break;
						case SkillType.Fight:
							priceTag.icon = Collection.GetIcon("frT");
							break;
						case SkillType.Business:
							priceTag.icon = Collection.GetIcon("buT");
							break;
						case SkillType.Fish:
							priceTag.icon = Collection.GetIcon("fiT");
							break;
					}

				}
				
				// Item modifiers use their own Add override; other modifiers use the base Add.
				Change change;
				if(itemModifier != null)
				{
					change = itemModifier.Add();
				}
				else
				{
					change = modifier.Add();
				}
				
				// The value shown is current if non-zero, else max. If both are about zero, value
				// stays 0 and text stays null.
				if(!Mathf.Approximately(change.current, 0f))
				{
					priceTag.value = change.current;
					priceTag.text = change.current.ToString();
				}
				else if(!Mathf.Approximately(change.max, 0f))
				{
					priceTag.value = change.max;
					priceTag.text = change.max.ToString();
				}
				priceTags.Add(priceTag);
			}
			return priceTags;
		}
		#endregion
		
		#region Pay Helpers
		
		/// <summary>
		/// Deducts the modifier as a Cost change only when CanPay allows it. Nothing changes on
		/// failure.
		/// </summary>
		public bool TryToPay(ItemModifier modifier, string context = null, string contextId = null)
		{
			if(CanPay(modifier))
			{
				modifier.Item.Change(modifier.Add(), ResourceChangeType.Cost, context, contextId);
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Pays the queue in order and stops at the first failure. Earlier entries stay paid, and
		/// the failing entry has already been dequeued. A null or empty queue returns true.
		/// </summary>
		public bool TryToPay(Queue<ItemModifier> queue, string context = null, string contextId = null)
		{
			while(queue != null && queue.Count > 0)
			{
				ItemModifier modifier = queue.Dequeue();
				bool success = TryToPay(modifier, context, contextId);
				if(!success)
				{
					return false;
				}			
			}
			return true;
		}

		/// <summary>
		/// Returns true only when Pay ran. For SKU entries that means a store purchase was started,
		/// not that it finished. Null and unaffordable entries both return false.
		/// </summary>
		public bool TryToPay(CostGain costGain, string context = null, string contextId = null)
		{
			if (costGain == null)
			{
				return false;
			}
			UpdateCostGain(costGain);
			if (CanPay(costGain))
			{
				Pay(costGain);
				return true;
			}
			else if (costGain.canBuy)
			{
				return false;
			}
			return false;
		}

		/// <summary>
		/// Gems always count as buyable. Any other item is buyable only if some shop entry grants
		/// it.
		/// </summary>
		public virtual bool CanBuy (ItemModifier itemModifier)
		{
			if (itemModifier.Item.Id == "resource_gem")
			{
				return true;
			}
			return GetCostGainForObject(itemModifier.Item) != null;
		}

		public bool CanBuy(CostGain costGain)
		{
			UpdateCostGain(costGain);
			return costGain.canBuy;
		}

		public bool CanPay(CostGain costGain)
		{
			UpdateCostGain(costGain);
			return costGain.canPay;
		}

		/// <summary>
		/// Costs are negative amounts. Example: holding 10 with a cost of -15 gives -5, so this
		/// returns false. A cost of about zero is always payable.
		/// </summary>
		public bool CanPay(ItemModifier modifier)
		{
			float amount = modifier.Item.Amount.Current + modifier.Current;
			return amount >= 0f || Mathf.Approximately(modifier.Current, 0);
		}
		
		/// <summary>
		/// Only the head is checked, because TryToPay(queue) pays the entries in order.
		/// </summary>
		public bool CanPay(Queue<ItemModifier> queue)
		{
			if(queue.Count == 0)
			{
				return true;
			}
			return CanPay(queue.Peek());
		}
		
		#endregion
		
		#region Instant Buy
		/// <summary>
		/// Starts from the plain missing-items purchase. Unpaid builds that either can't be paid or
		/// include a gem cost are switched to a full gem price. The time-and-HP rush cost is then
		/// added, and MissingManager calculates the total.
		/// </summary>
		public MissingInfo GetInstantBuyFull(Build build)
		{
			MissingInfo missingInfo = MissingManager.instance.Buy(build);
			if(!build.IsPayed() && !build.CanPay())
			{
				missingInfo = MissingManager.instance.CostInGems(build);
			}
			else if(build.ContainsGemCost() && build.CanPay() && !build.IsPayed())
			{
				missingInfo = MissingManager.instance.CostInGems(build);
			}
			ItemModifier timeCost = GetCostOfTimeAndHp(build);
			missingInfo.cost.Add(timeCost);
			missingInfo = MissingManager.instance.Calculate(missingInfo);
			return missingInfo;
		}

		/// <summary>
		/// Like GetInstantBuyFull, but it always keeps the missing-items purchase rather than
		/// converting the whole cost to gems.
		/// </summary>
		public MissingInfo GetInstantBuyMissing(Build build)
		{
			MissingInfo missingInfo = MissingManager.instance.Buy(build);
			ItemModifier timeCost = GetCostOfTimeAndHp(build);
			missingInfo.cost.Add(timeCost);
			missingInfo = MissingManager.instance.Calculate(missingInfo);
			return missingInfo;
		}
		
		/// <summary>
		/// Prices finishing a build in gems. A single-level build uses 0.3 as its tier fraction
		/// instead of 1. Example: tier 2 of 4 gives 0.5. With a min of 5, a max of 25 and a curve
		/// value of 0.5, workCost is ceil(15) = 15. With 600 s left and half of 100 work remaining,
		/// gemCost is 600 × 50 / 15 = 2000, which is passed to CalculateRushCost as its duration.
		/// </summary>
		public ItemModifier GetCostOfTimeAndHp(Build build)
		{
			//HP
			float minTierPercent = 0.3f;

			int maxLevel = BuildManager.Instance.GetMaxLevel(build);
			float instantBuyMin = GlobalSettings.GetValue(GlobalSettings.Category.INSTANT_BUY_MIN);
			float instantBuyMax = GlobalSettings.GetValue(GlobalSettings.Category.INSTANT_BUY_MAX);
			float instantBuyFactor = GlobalSettings.GetValue(GlobalSettings.Category.INSTANT_BUY_FACTOR);
			int tierLevel = build.Tier.Level;
			if(tierLevel < 1)
			{
				tierLevel = 1;
			}
			float tierPercent = (float)tierLevel / maxLevel;
			if(tierLevel == maxLevel && tierLevel == 1)
			{
				tierPercent = minTierPercent;
			}
			
			//Time
			float workDuration = (float)build.Duration.Countdown().TotalSeconds;
			float progressAmount = build.Amount.Progress();
			float remainingAmount = 1f - progressAmount;
			float maxProgressAmount = build.Amount.Max;
			float workAmountLeft = remainingAmount * maxProgressAmount;

			float instantBuyPow = buildCostCurve.Evaluate(tierPercent);
			float workCost = Mathf.Ceil((instantBuyMin + (instantBuyMax - instantBuyMin) * instantBuyPow));
			int gemCost = Mathf.CeilToInt(workDuration * workAmountLeft / workCost);

			ItemModifier rush = CalculateRushCost(gemCost);
			rush.Current = rush.Current * instantBuyFactor;
			// The result is negative (a cost) and kept between -35000 and -instantBuyMin.
			rush.Current = Mathf.Clamp(rush.Current, -35000f, -instantBuyMin);

			return rush;
		}
		
		/// <summary>
		/// Only waits; BuyInstantly queues it so the burn effect plays before the view closes.
		/// </summary>
		private IEnumerator Delay(float delay)
		{
			yield return new WaitForSeconds(delay);
		}
		
		/// <summary>
		/// Starts the burn effect and queues the animation. For an unpaid build it fills every cost
		/// and part. It then fills the build's progress, cancels the running work and fires
		/// OnBeforeWork with an empty list of people.
		/// </summary>
		public void BuyInstantly (Build build)
        {
			Game.BuildView.HandleView.Model = build;
			Game.BuildView.HandleView.StartBurning();

            AnimationSequence.Add(Delay(2f));
            AnimationSequence.Add(Game.CloseToMain ());
            if (!build.IsPayed())
            {
                if (build.Cost != null)
                {
                    foreach (var item in build.Cost)
                    {
                        item.ChangeToFull();
                    }
                }
                if (build.Parts != null)
                {
                    foreach (var part in build.Parts)
                    {
                        part.ChangeToFull();
                    }
                }
            }
            
			build.Amount.ChangeToFull ();
			Work.Cancel (build);

            BuildManager.OnBeforeWork.Invoke(build, new List<Person>());
            Game.ResourcesView.Refresh ();
        }

		/// <summary>
		/// Says what must be paid to obtain a missing amount. Gems end the chain (null). Resources
		/// convert to gems. Parts use their shop cost per unit times the amount. Anything else
		/// returns null.
		/// </summary>
		public ItemModifier Requires (ItemModifier modifier)
		{
			Resource resource = modifier.Item as Resource;
			if (resource != null && resource.Id == "resource_gem")
			{
				return null;
			}

			if (resource != null)
			{
				return CalculateCost(modifier);
			}
			
			Part part = modifier.Item as Part;
			if (part != null)
			{
				ShopCostGain costGain = GetCostGainForObject(part);
				if (costGain != null && costGain.CostItemModifier != null)
				{
					var newModifier = new ItemModifier();
					newModifier.Item = costGain.CostItemModifier.Item;
					newModifier.Current = costGain.CostItemModifier.Current * Mathf.Abs(modifier.Current);
					return newModifier;
				}
				return null;
			}
			return null;
        }
		
		public Queue<ItemModifier> PurchaseQueue(ItemModifier input)
		{
			return PurchaseQueue(new List<ItemModifier>(){ input });
		}
		
		/// <summary>
		/// Works out what to pay, in what order, to afford the input. Copies of the non-gem inputs
		/// form stage 0. Each unpayable entry is cut down to its missing part, and its requirement
		/// goes into the next stage. The list grows while it is being walked, so conversion chains
		/// are followed to their end. Stages are then drained from the last one back, merging
		/// entries of the same item into one queued modifier, so the deepest requirements come out
		/// first.
		/// </summary>
		public Queue<ItemModifier> PurchaseQueue(List<ItemModifier> input)
		{
			List<List<ItemModifier>> inputStack = new List<List<ItemModifier>>();
			List<ItemModifier> gemList = new List<ItemModifier>();
			List<ItemModifier> otherList = new List<ItemModifier>();
			for (int i = 0, c = input.Count; i < c; i++)
			{
				var original = input[i];
				var modifier = new ItemModifier();
				modifier.Item = original.Item;
				modifier.Current = original.Current;
				if(original.Item.Id == "resource_gem")
				{
					gemList.Add(modifier);
				}
				else
				{
					otherList.Add(modifier);
				}
			}

			// Gem inputs are not staged here; they are merged into gem accumulators during the
			// drain.
			inputStack.Add(otherList);

			for (int si = 0; si < inputStack.Count; si++)
			{
				List<ItemModifier> step = inputStack[si];
				List<ItemModifier> newStep = null;
				foreach (var modifier in step)
				{
					if (!CanPay(modifier))
					{
						var missing = modifier.Item.Missing(modifier);
						var requirement = Requires(missing);
						modifier.Current = missing.Current;
						if (requirement != null)
						{
							if (newStep == null)
							{
								newStep = new List<ItemModifier>();
								inputStack.Add(newStep);
							}
							newStep.Add(requirement);
						}
					}
				}
			}
			Queue<ItemModifier> queue = new Queue<ItemModifier>();
			ItemModifier first = null;
			while (inputStack.Count > 0)
			{
				for (int s = inputStack.Count - 1; s >= 0; s--)
				{
					List<ItemModifier> step = inputStack[s];
					bool found = false;
					if (first == null && step.Count > 0)
					{
						first = new ItemModifier();
						first.Item = step[step.Count - 1].Item;
						// The accumulator is queued before it is filled, since it is a reference
						// and later Change calls still update the queued entry.
						queue.Enqueue(first);
					}
					else if(gemList.Count > 0)
					{
						first = new ItemModifier();
						first.Item = Collection.GetObject<Resource>("resource_gem");
						queue.Enqueue(first);
					}
					
					if(first != null && gemList.Count > 0)
					{
						for (int j = gemList.Count - 1; j >= 0; j--)
						{
							var m = gemList[j];
							if(m.Item == first.Item && m.Item.Id == "resource_gem")
							{
								first.Change(m.Add());
								gemList.Remove(m);
							}
						}
					}
					
					for (int i = step.Count - 1; i >= 0; i--)
					{
						var modifier = step[i];
						if (modifier.Item == first.Item)
						{
							found = true;
							// Gem amounts are summed with Add; other items are collected with
							// Remove.
							if (first.Item.Id == "resource_gem")
							{
								first.Change(modifier.Add());
							}
							else
							{
								first.Change(modifier.Remove());
							}	
							step.Remove(modifier);
						}
					}
					if (step.Count == 0)
					{
						inputStack.Remove(step);
					}
					// When nothing in this stage matched, the next stage starts a fresh
					// accumulator.
					if (!found && inputStack.Count > 0)
					{
						first = null;
					}
				}
				if (inputStack.Count == 0)
				{
					break;
				}
			}
			inputStack.Clear();
			return queue;
		}
		
		/// <summary>
		/// Returns the setting as a fraction: a setting of 50 gives 0.5.
		/// </summary>
		public float GetResourceWeight(Resource resource)
		{
			GlobalSettings.Category category;
			if(!resourceFactors.TryGetValue(resource.Id, out category))
			{
				category = GlobalSettings.Category.RESOURCE_FACTOR_FOOD;
			}
			return GlobalSettings.GetValue(category) / 100f;
		}

		/// <summary>
		/// Converts a gem cost into a resource amount by linear interpolation within the matching
		/// gem band. If no band matches, the last pair of edges is used. Example: weight 1, gem
		/// band 10–50 and resource band 100–500; a cost of 30 gives (30 − 10) × 400 / 40 + 100 =
		/// 300, rounded down.
		/// </summary>
		public ItemModifier CalculateGain(float cost, Resource resource)
		{
			ItemModifier result = new ItemModifier(){ Item = resource, Current = 0f};
			int index0 = 0;
			int index1 = 0;
			float resourceMin = 0f;
			float resourceMax = 0f;
			float gemMin = 0f;
			float gemMax = 0f;

			float weight = GetResourceWeight(resource);
			cost = cost * weight;
			for (int i = 1; i < resourceRanges.Count; i++)
			{
				index0 = index1;
				index1 = i;
				resourceMin = GlobalSettings.GetValue(resourceRanges[index0]);
				resourceMax = GlobalSettings.GetValue(resourceRanges[index1]);
				gemMin = GlobalSettings.GetValue(gemRanges[index0]);
				gemMax = GlobalSettings.GetValue(gemRanges[index1]);
				if (cost >= gemMin && cost < gemMax)
				{
					break;
				}
			}
			float gain = (cost - gemMin) * ((resourceMax - resourceMin)/(gemMax - gemMin)) + resourceMin;
			gain = Mathf.Floor(gain);

			result.Current = gain;
			return result;
		}

		/// <summary>
		/// The inverse of CalculateGain, with the band matched on the resource amount, upper edge
		/// included. Example with the same bands: 300 resources gives (300 − 100) / (400 / 40) + 10
		/// = 30 gems, divided by the weight, rounded up and returned negative. The game tag "H"
		/// halves the result.
		/// </summary>
		public ItemModifier CalculateCost(ItemModifier modifier)
		{
			if(!resourceFactors.ContainsKey(modifier.Item.Id))
			{
				return modifier;
			}

			float amount = Mathf.Abs(modifier.Current);
			int index0 = 0;
			int index1 = 0;
			float resourceMin = 0f;
			float resourceMax = 0f;
			float gemMin = 0f;
			float gemMax = 0f;
			float weight = GetResourceWeight(modifier.Item as Resource);

			for (int i = 1; i < resourceRanges.Count; i++)
			{
				index0 = index1;
				index1 = i;
				resourceMin = GlobalSettings.GetValue(resourceRanges[index0]);
				resourceMax = GlobalSettings.GetValue(resourceRanges[index1]);
				gemMin = GlobalSettings.GetValue(gemRanges[index0]);
				gemMax = GlobalSettings.GetValue(gemRanges[index1]);
				if (amount >= resourceMin && amount <= resourceMax)
				{
					break;
				}
			}

			//GEM Multiplier
			float gemMultiplier = 1f;
			switch(Game.Instance.Tag)
		    {
		        case "G":
		            gemMultiplier = 1f;
		            break;
		        case "H":
		            gemMultiplier = 0.5f;
		            break;
		        default:
		            gemMultiplier = 1f;
		            break;
		    }

			float gem = Mathf.Ceil(gemMultiplier * (((amount - resourceMin) / ((resourceMax - resourceMin)/(gemMax - gemMin)) + gemMin) / weight));
			ItemModifier result = new ItemModifier(){ Item = Collection.GetObject<Resource>("resource_gem"), Current = - gem};
			return result;
		}

		/// <summary>
		/// Same conversion as CalculateCost(ItemModifier), but the band upper edge is exclusive,
		/// there is no tag multiplier, and the resource is always weighted.
		/// </summary>
		public ItemModifier CalculateCost(float amount, Resource resource)
		{
			int index0 = 0;
			int index1 = 0;
			float resourceMin = 0f;
			float resourceMax = 0f;
			float gemMin = 0f;
			float gemMax = 0f;
			float weight = GetResourceWeight(resource);

			for (int i = 1; i < resourceRanges.Count; i++)
			{
				index0 = index1;
				index1 = i;
				resourceMin = GlobalSettings.GetValue(resourceRanges[index0]);
				resourceMax = GlobalSettings.GetValue(resourceRanges[index1]);
				gemMin = GlobalSettings.GetValue(gemRanges[index0]);
				gemMax = GlobalSettings.GetValue(gemRanges[index1]);
				if (amount >= resourceMin && amount < resourceMax)
				{
					break;
				}
			}
			float cost = ((amount - resourceMin) / ((resourceMax - resourceMin)/(gemMax - gemMin)) + gemMin);
			cost /= weight;
			ItemModifier result = new ItemModifier(){ Item = Collection.GetObject<Resource>("resource_gem")};
			cost = Mathf.Ceil(cost);
			result.Current = -cost;
			return result;
		}

		/// <summary>
		/// Only ShopCostGain entries are supported; others and null give null. Flags are refreshed
		/// first.
		/// </summary>
		public ItemModifier CalculateRefill (CostGain costGain, float percent = 1f)
		{
			if (costGain == null)
			{
				return null;
			}
			var shopCostGain = costGain as ShopCostGain;
			if (shopCostGain != null)
			{
				UpdateCostGain(shopCostGain);
				return CalculateRefill(shopCostGain.GainItemModifier, percent);
			}
			return null;
		}

		/// <summary>
		/// Fills percent of max, capped at the free space, and writes the result into the given
		/// modifier. Example: max 100, current 80, percent 0.5 gives min(50, 20) = 20.
		/// </summary>
		public ItemModifier CalculateRefill (ItemModifier modifier, float percent = 1f)
		{
			float amount = modifier.Item.Amount.Max * percent;
			float gain = Mathf.Min (amount, modifier.Item.Amount.Max - modifier.Item.Amount.Current);
			modifier.Current = gain;
			return modifier;
        }

		/// <summary>
		/// The half cost comes from the version override when the cookbook has a tag and the
		/// override enables it; otherwise from settings. It is charged only when duration exceeds
		/// RUSH_RANGE_1, and is returned as a negative gem amount or 0.
		/// </summary>
		public ItemModifier CalculateHalfCost(int duration)
		{
			float halfCost = 9f;

			if(!string.IsNullOrEmpty(Collection.CookBook.Tag) && Collection.CookBook.VersionOverride != null && Collection.CookBook.VersionOverride.UseHalfRushCost)
			{
				halfCost = Collection.CookBook.VersionOverride.HalfRushCost;
			}
			else
			{
				halfCost = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_HALF_COST);
			}
			
			int tresholdSeconds = GlobalSettings.GetValue(GlobalSettings.Category.RUSH_RANGE_1);
			ItemModifier result = new ItemModifier();
			result.Item = Collection.GetObject<Resource> ("resource_gem");
			result.Current = duration > tresholdSeconds ? -halfCost : 0f;
			return result;
		}
		
		/// <summary>
		/// Uses the live countdown when people are assigned, otherwise the projected full duration.
		/// </summary>
		public ItemModifier CalculateHalfCost (Location location)
		{
			if (location == null)
			{
				return null;
			}

			int duration = (int)location.ProjectedDuration().TotalSeconds;
			if (location.Assignment != null && location.Assignment.People != null && location.Assignment.People.Count > 0)
			{
				duration = (int)location.ProjectedCountdown().TotalSeconds;
			}

			return CalculateHalfCost(duration);
		}


		public ItemModifier CalculateRushCost(Location location)
		{
			if (location == null)
			{
				return null;
			}

			int duration = (int)location.ProjectedDuration().TotalSeconds;
			if (location.Assignment != null && location.Assignment.People != null && location.Assignment.People.Count > 0)
			{
				duration = (int)location.ProjectedCountdown().TotalSeconds;
			}

			return CalculateRushCost(duration);
		}

		/// <summary>
		/// Tiered pricing where range1 is the highest threshold. Example with thresholds
		/// 60/600/3600 and factors 10/20/30 from top to bottom: 4000 s costs 400×10 + 3000×20 +
		/// 540×30 = 80200. Times scale 2 divided by 6000, that is 26.7, rounded up to -27.
		/// Durations at or below the lowest threshold cost 0.
		/// </summary>
		public ItemModifier CalculateRushCost(int duration, int scale = 2)
		{
			var result = new ItemModifier();
			result.Item = Collection.GetObject<Resource> ("resource_gem");
			int value = 0, range1 = 0, range2 = 0, range3 = 0, factor1 = 0, factor2 = 0, factor3 = 0;
			range1 = GlobalSettings.GetValue (GlobalSettings.Category.RUSH_RANGE_3);
			factor1 = GlobalSettings.GetValue (GlobalSettings.Category.RUSH_FACTOR_3);
			range2 = GlobalSettings.GetValue (GlobalSettings.Category.RUSH_RANGE_2);
			factor2 = GlobalSettings.GetValue (GlobalSettings.Category.RUSH_FACTOR_2);
			range3 = GlobalSettings.GetValue (GlobalSettings.Category.RUSH_RANGE_1);
			factor3 = GlobalSettings.GetValue (GlobalSettings.Category.RUSH_FACTOR_1);
			if (duration > range1)
			{
				value = value + factor1 * (duration - range1);
				duration = range1;
			}
			if (range2 < duration && duration <= range1)
			{
				value = value + factor2 * (duration - range2);
				duration = range2;
			}
			if (range3 < duration && duration <= range2)
			{
				value = value + factor3 * (duration - range3);
				duration = 0;
			}

			result.Current = -Mathf.Ceil(value * scale / 6000f);
			return result;
		}

		/// <summary>
		/// Inverts the triangular number y(y+1)/2 = val/scale. Example: val 30, scale 10 gives g =
		/// 3, sqrt(25) = 5, y = 2, so it returns 20. Negative input is mirrored.
		/// </summary>
		private float RushCostDiminishingReturns(float val, float scale)
		{
			if (val < 0)
				return -RushCostDiminishingReturns(-val, scale);
			var g = val / scale; // how much of the linear value to counterbalance
			var y = (Mathf.Sqrt(8f * g + 1f) - 1f) / 2f; // solution of quadratic formula to 2nd order
			return y * scale;
		}
		
		/// <summary>
		/// Each chance slice whose start lies below the roll adds a gem. With weights 0.6/0.3/0.1,
		/// a roll up to 0.6 gives 1, up to 0.9 gives 2, above that 3. A roll of exactly 0 gives 0.
		/// </summary>
		public ItemModifier GenerateGems()
		{
			ItemModifier result = new ItemModifier();
			result.Item = Collection.GetObject<Resource>("resource_gem");
			float amount = 0f;
			float maxChance = 0f;
			gemGenerationChance.ForEach(chance => maxChance += chance);
			float random = UnityEngine.Random.Range(0f, maxChance);
			float currentChance = 0f;
			gemGenerationChance.ForEach(chance =>
			    {
			        amount += currentChance < random ? 1f : 0f;
			        currentChance += chance;
			    });

			result.Current = amount;
			return result;
		}
		
		/// <summary>
		/// Raising the random value to the exponent skews results toward min. Example: min 10, max
		/// 50, exponent 4, roll 0.8 gives 10 + 40 × 0.4096 = 26.4, which rounds to 26. Negative min
		/// becomes 0, and max is raised to min if lower.
		/// </summary>
		public ItemModifier GenerateGems(int min, int max, int exponent = 4)
		{
			ItemModifier result = new ItemModifier();
			result.Item = Collection.GetObject<Resource>("resource_gem");
			min = Mathf.Max(0, min);
			max = Mathf.Max(min, max);
			result.Current = Mathf.RoundToInt(min + ((max - min) * Mathf.Pow(UnityEngine.Random.value, Mathf.Clamp(exponent, 0, 100))));
			return result;
		}
		#endregion
	}
}
