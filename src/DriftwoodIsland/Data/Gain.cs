using System.Linq;
using System.Xml;

namespace DriftwoodIsland.Data
{
	public static class Gain
	{
		/// <summary>
		/// Grants a gain element's modifiers: items to the stock, energy and skills to the people
		/// each modifier's filter selects.
		/// </summary>
		public static void Parse(string xml, Base origin)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			foreach (var node in document.DocumentElement.ChildNodes.OfType<XmlElement>())
			{
				var modifier = Collection.Factory.CreateModifier(node);
				var itemModifier = modifier as ItemModifier;
				if (itemModifier != null)
				{
					itemModifier.Item.Change(itemModifier.Add(), ResourceChangeType.Gain, "gain", origin.Id);
					continue;
				}
				foreach (var person in Filter.Parse(node.OuterXml, origin).OfType<Person>())
				{
					if (modifier is EnergyModifier)
					{
						person.Add((EnergyModifier)modifier, false);
					}
					else if (modifier is SkillModifier)
					{
						person.Add((SkillModifier)modifier);
					}
				}
			}
		}
	}
}
