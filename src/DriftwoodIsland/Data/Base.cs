using System;

namespace DriftwoodIsland.Data
{
	public class Base
	{
		public string Id;
		public Lock Lock = new Lock();
		public DateTime CreationTime;
		/// <summary>
		/// Text id of the name; Collection.Factory.Localize sets Name from it.
		/// </summary>
		public int NameId;
		public string Name;
	}
}
