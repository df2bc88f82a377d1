/*
 * Keeps lock state for any Base model in its Lock record: a locked flag, a blacklist flag and an
 * unlock count. Unlock clears the flag, restamps CreationTime from Hourglass.ProjectedNow while
 * the count is still zero, then raises the count, so LifeDuration and IsOldEnough measure age from
 * the first unlock.
 */
using UnityEngine;
using System;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	public static class LockExtension
	{
		public static bool IsLocked(this Base model)
		{
			return model != null ? model.Lock.State : false;
		}

		public static bool IsSealed(this Base model)
		{
			return model != null ? Mathf.Approximately(model.Lock.Count, 0) : false;
		}

		public static void Lock(this Base model)
		{
			if (model == null)
			{
				return;
			}

			model.Lock.State = true;
		}
			
		public static bool IsBlacklisted(this Base model)
		{
			if (model == null)
			{
				return false;
			}

			return model.Lock.Blacklisted;
		}

		public static void Blacklist(this Base model, bool isBlacklisted)
		{
			if (model == null)
			{
				return;
			}

			if (model.Lock == null)
			{
				return;
			}

			model.Lock.Blacklisted = isBlacklisted;
		}

		public static void Unlock(this Base model)
		{
			if (model == null)
			{
				return;
			}

			model.Lock.State = false;

			//Recycle (Resets model) if opened for the first time
			if (model.IsSealed())
			{
				model.CreationTime = Hourglass.ProjectedNow;
			}

			// The count rises only after the IsSealed check, which is what limits the restamp to
			// the first unlock.
			model.Lock.Count++;
		}

		public static TimeSpan LifeDuration(this Base model)
		{
			return Hourglass.ProjectedNow.Subtract(model.CreationTime);
		}

		public static bool IsOldEnough(this Base model, TimeSpan duration)
		{
			if (model == null)
			{
				return false;
			}

			var lifeTime = model.LifeDuration();

			// The comparison is strict, so an age exactly equal to duration is not old enough.
			return lifeTime > duration;
		}
	}
}
