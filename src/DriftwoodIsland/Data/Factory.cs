/*
 * Turns the gamedata XML into the game's objects. Create walks the root's child elements in
 * document order and maps each by its name to a model; world, tutorial and cookbook instead fill
 * settings on the content. Each model gets its id, name id and lock from its element and goes into
 * content.Objects, which Find searches, so a reference resolves only to an object whose element
 * came earlier and later ones come out null. Gain reuses CreateModifier through
 * Collection.Factory, and Collection.Load calls Localize after Create.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// Builds the game data from gamedata.xml: one element per object, attributes for its values,
	/// children for its costs, parts and skills. An object refers to items defined above it.
	/// </summary>
	public class Factory
	{
		GameData.Content content = new GameData.Content();

		public GameData.Content Create(XmlDocument document)
		{
			// A fresh content for each call, so Find in this run sees only this document's
			// objects.
			content = new GameData.Content();
			foreach (var node in Elements(document.DocumentElement))
			{
				var model = Create(node);
				if (model != null)
				{
					model.Id = node.GetAttribute("id");
					// A missing name attribute gives 0, which Localize skips.
					model.NameId = (int)Number(node, "name");
					SetLock(model, node);
					// Dictionary.Add throws ArgumentException on a duplicate id, which stops the
					// whole load.
					content.Objects.Add(model.Id, model);
				}
			}
			return content;
		}

		/// <summary>
		/// Sets each object's name from its text id in the current language.
		/// </summary>
		public void Localize(GameData.Content data)
		{
			// Objects with a name id of 0 or below keep a null Name.
			foreach (var model in data.Objects.Values.Where(m => m.NameId > 0))
			{
				model.Name = Localization.Get(model.NameId);
			}
		}

		public string CreateXmlString(XmlNode node)
		{
			return node.OuterXml;
		}

		/// <summary>
		/// An itemModifier, energyModifier or skillModifier element; null for any other.
		/// </summary>
		public Modifier CreateModifier(XmlElement node)
		{
			switch (node.Name)
			{
				case "itemModifier":
					// An item id not yet defined, or naming something that is not an Item, leaves
					// Item null.
					return new ItemModifier { Item = Find<Item>(node.GetAttribute("item")), Current = Number(node, "current") };
				case "energyModifier":
					return new EnergyModifier { Current = Number(node, "current") };
				case "skillModifier":
					return new SkillModifier { Type = Enum<SkillType>(node, "type"), Current = Number(node, "current") };
			}
			return null;
		}

		Base Create(XmlElement node)
		{
			switch (node.Name)
			{
				case "world":
					// Only the exact text true switches a flag on; True or 1 count as false.
					content.World.UseParts = node.GetAttribute("useParts") == "true";
					return null;
				case "tutorial":
					content.Tutorial.Enabled = node.GetAttribute("enabled") == "true";
					return null;
				case "cookbook":
					content.CookBook.Tag = node.GetAttribute("tag");
					content.CookBook.VersionOverride.UseHalfRushCost = node.GetAttribute("useHalfRushCost") == "true";
					content.CookBook.VersionOverride.HalfRushCost = Number(node, "halfRushCost");
					return null;
				case "resource": return Item(new Resource(), node);
				case "part": return Item(new Part { Type = Enum<PartType>(node, "type") }, node);
				case "key": return Item(new Key(), node);
				case "tool": return Item(new Tool(), node);
				case "buff": return Item(new Buff(), node);
				case "hat": return Item(new Hat(), node);
				case "enemy": return new Enemy();
				case "garden": return new Garden();
				case "story":
					// A story can name its enemy and garden only if their elements came before it.
					return new Story { Enemy = Find<Enemy>(node.GetAttribute("enemy")), Garden = Find<Garden>(node.GetAttribute("garden")) };
				case "person":
					// Energy comes from the person's own current and max attributes; each skill
					// child adds one Skill.
					return new Person
					{
						Energy = Amount(node),
						Skills = Elements(node, "skill").Select(s => new Skill { Type = Enum<SkillType>(s, "type"), Current = Number(s, "current") }).ToList()
					};
				case "explore":
					var explore = Location(new Explore(), node);
					// The indexer returns the first child element with that name, or null when
					// there is none.
					var discover = node["discover"];
					if (discover != null)
					{
						explore.Discover = new Discover { Amount = Amount(discover), Cost = Costs(discover, "cost"), DynamicCost = Modifiers(discover) };
						// The discover and search steps read their own locked attribute, apart
						// from the explore's.
						SetLock(explore.Discover, discover);
					}
					var search = node["search"];
					if (search != null)
					{
						explore.Search = new Search { Parts = Costs(search, "part"), Cost = Costs(search, "cost"), DynamicCost = Modifiers(search), Duration = Duration(search) };
						SetLock(explore.Search, search);
					}
					return explore;
				case "build":
					var build = Location(new Build(), node);
					build.Parts = Costs(node, "part");
					build.DynamicCost = Modifiers(node);
					build.Tier = new Tier { Level = (int)Number(node, "tier"), Kind = node.GetAttribute("kind") };
					return build;
				case "labor":
					var labor = Location(new Labor(), node);
					labor.Type = Enum<LaborType>(node, "type");
					labor.ItemModifier = (ItemModifier)CreateModifier(node["itemModifier"]);
					labor.SkillFactor = Number(node, "skillFactor");
					labor.BaseFactor = Number(node, "baseFactor");
					return labor;
				case "forage":
					var forage = Location(new Forage(), node);
					// Only the first item child counts; with none, ItemAmount is null.
					forage.ItemAmount = Costs(node, "item").FirstOrDefault();
					return forage;
				case "shopItem":
					// Shop items and value packs keep their XML for later parsing.
					return new ShopItem { Node = node };
				case "valuePack":
					return new ValuePack { Sku = node.GetAttribute("sku"), Gain = node["gain"] };
			}
			// Any element name not matched above aborts the load with FormatException.
			throw new FormatException("Unknown game data element: " + node.Name);
		}

		/// <summary>
		/// Locked as the element says; an open object counts as unlocked once.
		/// </summary>
		static void SetLock(Base model, XmlElement node)
		{
			model.Lock.State = node.GetAttribute("locked") == "true";
			model.Lock.Count = model.Lock.State ? 0 : 1;
		}

		T Item<T>(T item, XmlElement node) where T : Item
		{
			item.Amount = Amount(node);
			return item;
		}

		T Location<T>(T location, XmlElement node) where T : Location
		{
			location.Amount = Amount(node);
			location.Duration = Duration(node);
			var costs = Costs(node, "cost");
			// An empty cost list becomes null, so callers must test Cost for null rather than for
			// emptiness.
			location.Cost = costs.Count > 0 ? costs : null;
			return location;
		}

		List<ItemAmount> Costs(XmlElement node, string name)
		{
			// RawCurrent is set directly, so a current above max is kept: current 7 and max 5
			// store 7, while Current reads 5.
			return Elements(node, name).Select(c => new ItemAmount { Item = Find<Item>(c.GetAttribute("item")), RawCurrent = Number(c, "current"), Max = Number(c, "max") }).ToList();
		}

		List<ItemModifier> Modifiers(XmlElement node)
		{
			return Elements(node, "itemModifier").Select(m => (ItemModifier)CreateModifier(m)).ToList();
		}

		static Amount Amount(XmlElement node)
		{
			return new Amount { Current = Number(node, "current"), Max = Number(node, "max"), Unlimited = node.GetAttribute("unlimited") == "true" };
		}

		static Duration Duration(XmlElement node)
		{
			// The duration attribute is in seconds, so 90 gives one minute thirty; Start stays
			// default, so Countdown returns the whole value.
			return new Duration { Value = TimeSpan.FromSeconds(Number(node, "duration")) };
		}

		T Find<T>(string id) where T : Base
		{
			Base model;
			// Null for a missing or empty id, an id not yet added, or an object of another type.
			return !string.IsNullOrEmpty(id) && content.Objects.TryGetValue(id, out model) ? model as T : null;
		}

		static IEnumerable<XmlElement> Elements(XmlNode node, string name = null)
		{
			// Only direct children, never deeper descendants; a null name takes every element
			// child.
			return node.ChildNodes.OfType<XmlElement>().Where(e => name == null || e.Name == name);
		}

		static float Number(XmlElement node, string attribute)
		{
			var text = node.GetAttribute(attribute);
			// A missing attribute reads as 0; any other text is parsed in the invariant culture,
			// so 1.5 means one and a half everywhere, and text that is not a number throws
			// FormatException.
			return text.Length > 0 ? float.Parse(text, CultureInfo.InvariantCulture) : 0f;
		}

		static T Enum<T>(XmlElement node, string attribute) where T : struct
		{
			var text = node.GetAttribute(attribute);
			// Enum.Parse here is case-sensitive and throws ArgumentException for an unknown name;
			// a missing attribute gives default(T), the value 0.
			return text.Length > 0 ? (T)System.Enum.Parse(typeof(T), text) : default(T);
		}
	}
}
