using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// What buying something costs and gives, read from its cost and gain elements. A cost is
	/// either an sku (paid in the store) or modifiers paid in game.
	/// </summary>
	public class CostGain
	{
		public string sku;
		public XmlNode costNode;
		public string costId;
		public string costValue;
		public XmlNode gainNode;
		public string gainId;
		public string gainValue;
		public Dictionary<XmlNode, Modifier> modifierDictionary = new Dictionary<XmlNode, Modifier>();
		public Base origin;
		public bool canPay;
		public bool canBuy;
		public int lastUpdate = -1;

		public CostGain(XmlNode node, Base origin)
		{
			this.origin = origin;
			costNode = node["cost"];
			gainNode = node["gain"];
			if (costNode != null)
			{
				foreach (var child in costNode.ChildNodes.OfType<XmlElement>())
				{
					var modifier = Collection.Factory.CreateModifier(child);
					modifierDictionary.Add(child, modifier);
					var itemModifier = modifier as ItemModifier;
					if (child.Name == "sku")
					{
						sku = child.GetAttribute("id");
					}
					else if (itemModifier != null && costId == null)
					{
						costId = itemModifier.Item.Id;
						costValue = itemModifier.Current.ToString();
					}
				}
			}
			var gain = FirstItemModifier(gainNode);
			if (gain != null)
			{
				gainId = gain.Item.Id;
				gainValue = gain.Current.ToString();
			}
		}

		public bool HasSKU { get { return !string.IsNullOrEmpty(sku); } }
		public bool HasCost { get { return costNode != null; } }
		public bool HasGain { get { return gainNode != null; } }

		/// <summary>
		/// The cost's modifiers, the sku left out.
		/// </summary>
		public List<Modifier> Modifiers
		{
			get { return modifierDictionary.Values.Where(m => m != null).ToList(); }
		}

		protected static ItemModifier FirstItemModifier(XmlNode node)
		{
			return node == null ? null : node.ChildNodes.OfType<XmlElement>().Select(Collection.Factory.CreateModifier).OfType<ItemModifier>().FirstOrDefault();
		}
	}
}
