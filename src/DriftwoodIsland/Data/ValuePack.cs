/*
 * A sku with its raw gain element, read from a valuePack element.
 */
using System.Xml;

namespace DriftwoodIsland.Data
{
	public class ValuePack : Base
	{
		public string Sku;
		public XmlNode Gain;
	}
}
