namespace DriftwoodIsland.Data
{
	public class ItemModifier : Modifier
	{
		public Item Item;

		public Change Remove()
		{
			return new Change(-Current, 0f);
		}

		public void Change(Change change)
		{
			Current += change.current;
		}

		/// <summary>
		/// The change with the current values; with only Item and Current to go on it is Add.
		/// </summary>
		public Change AddRecalculated()
		{
			return Add();
		}
	}
}
