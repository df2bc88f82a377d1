using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DriftwoodIsland.Logic;

namespace DriftwoodIsland.Data
{
	public static class Filter
	{
		/// <summary>
		/// The objects a modifier element selects with its filter attribute: "people" for every
		/// unlocked person, else a comma list of ids; without a filter, the origin.
		/// </summary>
		public static List<Base> Parse(string xml, Base origin)
		{
			var document = new XmlDocument();
			document.LoadXml(xml);
			var filter = document.DocumentElement.GetAttribute("filter");
			if (filter.Length == 0)
			{
				return new List<Base> { origin };
			}
			if (filter == "people")
			{
				return Collection.GameData.Objects.Values.OfType<Person>().Where(p => !p.IsLocked()).Cast<Base>().ToList();
			}
			return filter.Split(',').Select(Collection.GetObject<Base>).Where(m => m != null).ToList();
		}
	}
}
