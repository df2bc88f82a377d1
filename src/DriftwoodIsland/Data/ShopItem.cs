using System.Xml;

namespace DriftwoodIsland.Data
{
	public class ShopItem : Base
	{
		/// <summary>
		/// The item's element with its cost and gain.
		/// </summary>
		public XmlNode Node;
	}
}
