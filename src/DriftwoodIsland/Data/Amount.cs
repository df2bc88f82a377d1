namespace DriftwoodIsland.Data
{
	public class Amount
	{
		public float Max;
		/// <summary>
		/// An unlimited amount has no max: it is never full nor empty.
		/// </summary>
		public bool Unlimited;

		public virtual float Current { get; set; }

		public bool IsFull()
		{
			return !Unlimited && Current >= Max;
		}

		public bool IsEmpty()
		{
			return !Unlimited && Current <= 0f;
		}

		public float Progress()
		{
			return Max > 0f ? Current / Max : 0f;
		}

		public void ChangeToFull()
		{
			Current = Max;
		}
	}
}
