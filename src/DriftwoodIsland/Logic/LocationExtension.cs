using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using DriftwoodIsland.Data;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Location extension,
	/// Used to find different aspects of a <code>Location</code> and its sub sections.
	/// </summary>
	public static class LocationExtension
	{
		/// <summary>
		/// Gets the enemy.
		/// </summary>
		/// <returns>The enemy.</returns>
		/// <param name="location">Location.</param>
		public static Enemy GetEnemy(this Explore location)
		{
			if (location.HasStories())
			{
				// Only the first story is consulted. A location without stories has no enemy.
				var enemy = StoryManager.GetEnemy(location.Stories[0]);
				if (enemy != null)
				{
					return enemy;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets the garden.
		/// </summary>
		/// <returns>The garden.</returns>
		/// <param name="location">Location.</param>
		public static Garden GetGarden(this Explore location)
		{
			if (location.HasStories())
			{
				// Only the first story is consulted, as in GetEnemy.
				var garden = StoryManager.GetGarden(location.Stories[0]);
				if (garden != null)
				{
					return garden;
				}
			}
			return null;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Explore"/> has search.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Explore"/> has search; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool HasSearch(this Explore location)
		{
			return location.Search != null;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Explore"/> location is the active search option.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Explore"/> is search; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool IsSearch(this Explore location)
		{
			var hasSearch = location.HasSearch();
			// This requires a Search that is not locked. Both IsSearch and IsDiscover can be true
			// at the same time.
			return hasSearch && !location.Search.IsLocked();
		}

		/// <summary>
		/// Checks if an explore location has a discover sub location.
		/// </summary>
		/// <returns><c>true</c> if the <see cref="DriftwoodIsland.Data.Explore"/> location has discover; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool HasDiscover(this Explore location)
		{
			return location.Discover != null;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Explore"/> location is the active discover option.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Explore"/> is discover; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool IsDiscover(this Explore location)
		{
			var hasDiscover = location.HasDiscover();
			return hasDiscover && !location.Discover.IsLocked();
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Forage"/> location has consumables.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Forage"/> has consumables; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool HasConsumables(this Forage location)
		{
			if (location.ItemAmount == null || location.ItemAmount.Item == null)
			{
				return false;
			}
			Item genericItem = location.ItemAmount.Item;

			// Only Buff, Tool, Hat and Key items count as consumables. Any other item type, or a
			// missing item, reports none.
			return genericItem is Buff || genericItem is Tool || genericItem is Hat || genericItem is Key;
		}

		/// <summary>
		/// Nums the of consumables.
		/// </summary>
		/// <returns>The of consumables.</returns>
		/// <param name="location">Location.</param>
		public static float NumOfConsumables(this Forage location)
		{
			// The result is 0 whenever HasConsumables is false, even if an amount is set.
			return location.HasConsumables() ? location.ItemAmount.Current : 0;
		}

		/// <summary>
		/// Changes from discover to search and extends search timer / resets timmer if already searched.
		/// </summary>
		/// <param name="location">Location.</param>
		public static void ChangeFromDiscoverToSearch(this Explore location)
		{
			// Discover is locked before costs are recalculated. CreateDynamicCost checks Discover
			// first, so an unlocked Discover would recompute its own cost instead of the Search
			// cost.
			if (location.HasDiscover())
			{
				location.Discover.Lock();
			}
			if (location.HasSearch())
			{
				location.Search.Unlock();
			}

			// Search must be non-null here, because its Duration and Cost are read
			// unconditionally. The location's Cost is copied from Search only after
			// CreateDynamicCost has refreshed it.
			location.Duration = location.Search.Duration;
			location.Amount = new Amount();
			location.Amount.Unlimited = true;
			location.CreateDynamicCost();
			location.Cost = location.Search.Cost;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Search"/> has available search parts.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Search"/> has available parts; otherwise, <c>false</c>.</returns>
		/// <param name="search">Search.</param>
		public static bool HasAvailableParts(this Search search)
		{
			if (search.Parts == null)
			{
				return false;
			}

			if (search.Parts.Count == 0)
			{
				return false;
			}

			for (int i = 0; i < search.Parts.Count; i++)
			{
				// One non-empty part is enough. A null or empty list counts as nothing available.
				if (!search.Parts[i].IsEmpty())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Explore"/> has available search parts.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Explore"/> has available search parts; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool HasAvailableParts(this Explore location)
		{
			if (!location.HasSearch())
			{
				return false;
			}

			if (location.Search.Parts == null)
			{
				return false;
			}

			if (location.Search.Parts.Count == 0)
			{
				return false;
			}

			for (int i = 0; i < location.Search.Parts.Count; i++)
			{
				if (!location.Search.Parts[i].IsEmpty())
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Location"/> is occupied.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Location"/> is occupied; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool IsOccupied(this Location location)
		{
			if(location == null)
			{
				return false;
			}
			// Occupied means only that an Assignment exists, whatever its state. A null location
			// counts as unoccupied.
			var hasAssignment = location.Assignment != null;


			return hasAssignment;
		}

		/// <summary>
		/// Determines whether the people assigned to the specified <see cref="DriftwoodIsland.Data.Location"/> are currently busy working.
		/// </summary>
		/// <returns><c>true</c> if people are working in location; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool IsBusyWorking(this Location location)
		{
			var isOccupied = location.IsOccupied();
			// The occupancy check comes first so that Assignment is never read when it is null.
			return isOccupied && location.Assignment.State == AssignmentState.Busy;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Location"/> is ready for assignment.
		/// </summary>
		/// <returns><c>true</c> if the location is ready for work to start; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool IsReadyForWork(this Location location)
		{
			var isOccupied = location.IsOccupied();
			return isOccupied && location.Assignment.State == AssignmentState.Ready;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Location"/> has completed all work and is ready to dismiss staff and collect rewards.
		/// </summary>
		/// <returns><c>true</c> if work has completed; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool IsDoneWorking(this Location location)
		{
			var isOccupied = location.IsOccupied();
			return isOccupied && location.Assignment.State == AssignmentState.Done;
		}

		/// <summary>
		/// Determines whether the location cost has gem cost.
		/// </summary>
		/// <returns><c>true</c> if the location cost contains gem cost; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool ContainsGemCost(this Location location)
		{
			if(location.Cost!=null)
			{
				for (int i = 0; i < location.Cost.Count; i++)
				{
					// This compares the cost item id exactly. A null Cost reports no gems.
					if(location.Cost[i].Item.Id == "resource_gem")
					{
						return true;
					}
				}
			}
			
			return false;
		}

		/// <summary>
		/// Determines whether the location cost is payed.
		/// </summary>
		/// <returns><c>true</c> if is payed the specified location; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool IsPayed(this Location location)
		{
			// A null or empty Cost counts as paid. A Build must also have every part paid.
			if(location.Cost!=null)
			{
				for (int i = 0; i < location.Cost.Count; i++)
				{
					var cost = location.Cost[i];
					if (!cost.IsPayed())
					{
						return false;
					}
				}
			}
			Build build = location as Build;
			if(build!=null)
			{
				if(build.Parts!=null)
				{
					for (int i = 0; i < build.Parts.Count; i++)
					{
						var cost = build.Parts[i];
						if (!cost.IsPayed())
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Location"/> location can pay the cost.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Location"/> can pay; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool CanPay(this Location location)
		{
			//Cost
			if (location.Cost != null)
			{
				for (int i = 0; i < location.Cost.Count; i++)
				{
					var cost = location.Cost[i];
					if (!cost.CanPay())
					{
						return false;
					}
				}
			}

			//Search parts
			Explore explore = location as Explore;
			if (explore != null)
			{
				// In a world with parts, an Explore in search mode can only be paid for while it has
				// parts left to find.
				if (explore.IsSearch() && Collection.World.UseParts && !explore.HasAvailableParts())
				{
					return false;
				}
			}
				
			//Build parts
			Build build = location as Build;
			if (build != null)
			{
				if(build.Parts!=null)
				{
					for (int i = 0; i < build.Parts.Count; i++)
					{
						var cost = build.Parts[i];
						if (!cost.CanPay())
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Pay the cost of location.
		/// </summary>
		/// <returns><c>true</c> if the location could be payed (Check with <code>CanPay</code> first); otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool Pay(this Location location)
		{
			// Payment is all or nothing: nothing is deducted unless every cost and build part can
			// be paid. The return value tells callers whether anything happened.
			var canPay = location.CanPay();

			if (canPay)
			{
				if (location.Cost != null)
				{
					for (int i = 0; i < location.Cost.Count; i++)
					{
						var cost = location.Cost[i];
						cost.Pay();
					}
				}

				Build build = location as Build;
				if (build != null)
				{
					if (build.Parts != null)
					{
						for (int i = 0; i < build.Parts.Count; i++)
						{
							var cost = build.Parts[i];
							cost.Pay();
						}
					}
				}

				// The resources view is refreshed only after a successful payment.
				Game.ResourcesView.Refresh();
			}

			return canPay;
		}

		/// <summary>
		/// Nums the number of parts.
		/// </summary>
		/// <returns>The of parts.</returns>
		/// <param name="location">Location.</param>
		public static int NumberOfParts(this Build location)
		{
			return location.Parts != null ? location.Parts.Count : 0;
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Labor"/> location has production.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Labor"/> has production; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool HasProduction(this Labor location)
		{
			return location.Type == LaborType.Production;
		}

		/// <summary>
		/// Calculate the production output at the specifed time.
		/// </summary>
		/// <returns>The calculated produced item modifyer.</returns>
		/// <param name="location">Location.</param>
		/// <param name="time">Time.</param>
		public static ItemModifier Calculate(this Labor location, System.DateTime time)
		{
			if (!location.HasProduction())
			{
				return null;
			}

			// Non-production labor returns null. Production with no one assigned returns a zero
			// amount for the same item.
			var delta = new ItemModifier { Item = location.ItemModifier.Item, Current = 0 };

			delta.Current = 0;

			if (location.IsOccupied() && location.Assignment.People != null && location.Assignment.People.Count > 0)
			{
				var numOfStaff = 0;
				for (int i = 0; i < location.Assignment.People.Count; i++)
				{
					var person = location.Assignment.People[i];
					if (Work.IsProducing(person, time))
					{
						// Each producing person adds Digging times SkillFactor. For example,
						// skills 3 and 5 with SkillFactor 0.5 and BaseFactor 2 give 6, or 12 with
						// the bottle active.
						delta.Current = delta.Current + person.FindSkill(SkillType.Digging).Current * location.SkillFactor;
						numOfStaff++;
					}
				}

				// BaseFactor is added once per location and only when at least one person is
				// producing. Otherwise the rate is exactly 0, so an empty crew produces nothing
				// even when the bottle effect doubles the rate.
				if (numOfStaff > 0)
				{
					//Constant for location
					delta.Current = delta.Current + location.BaseFactor;
				}
				else
				{
					delta.Current = 0;
				}
			}

			//Bottle Influence
			delta.Current = delta.Current * ((Collection.World.BottleEffect != null && Collection.World.BottleEffect.IsActive(time)) ? 2.0f : 1.0f);

			return delta;
		}

		/// <summary>
		/// Calculate the production between the specified times.
		/// </summary>
		/// <returns>The produced item modifyer.</returns>
		/// <param name="location">Location.</param>
		/// <param name="start">Start time of calcualted interval.</param>
		/// <param name="end">End time of calcualted interval.</param>
		public static ItemModifier Production(this Labor location, System.DateTime start, System.DateTime end)
		{
			ItemModifier total = new ItemModifier { Item = location.ItemModifier.Item, Current = 0 };

			if (location.Assignment == null || location.Assignment.People == null)
			{
				//return 0
				return total;
			}

			// Production only changes at these breakpoints: the interval bounds, the bottle effect
			// bounds and the work bounds of busy people. Splitting here lets each piece use a
			// single rate. For example, 2 hours at 5 per hour with the bottle active for the first
			// hour gives 10 + 5 = 15.
			var times = new List<System.DateTime>();
			//Add start and end times
			times.Add(start);
			times.Add(end);
			if (Collection.World.BottleEffect != null)
			{
				//Add bottle influence times
				times.Add(Collection.World.BottleEffect.EffectStart);
				times.Add(Collection.World.BottleEffect.EffectEnd);
			}

			//Add work times for all people working
			foreach (var person in location.Assignment.People)
			{
				if (!person.IsBusy())
				{
					continue;
				}
				times.Add(Work.WorkStart(person));
				times.Add(Work.WorkEnd(person));
			}

			//Cleanup 
			//Remove duplicates
			//Sort Ascending
			//Remove times outside of time interval
			times = times.Distinct().ToList().FindAll(arg => start <= arg && arg <= end).OrderBy(arg => arg.Ticks).ToList();

			//Calculate intervals
			for (int i = 1; i < times.Count; i++)
			{
				var prevTime = times[i - 1];
				var currTime = times[i];
				System.TimeSpan interval = currTime - prevTime;
				var part = Calculate(location, prevTime);
				//Calculate production
				total.Current = total.Current + (part.Current * (float)interval.TotalSeconds / 3600.0f);
			}

			return total;
		}

		/// <summary>
		/// Adds the story.
		/// </summary>
		/// <param name="location">Location.</param>
		/// <param name="story">Story.</param>
		public static void AddStory(this Location location, Story story)
		{
			if (location == null)
			{
				return;
			}

			if (location.Stories == null)
			{
				location.Stories = new List<Story>();
			}

			// Duplicate stories are ignored, and the list is created on first use.
			if (location.Stories.Contains(story))
			{
				return;
			}

			location.Stories.Add(story);
		}

		/// <summary>
		/// Removes the story.
		/// </summary>
		/// <param name="location">Location.</param>
		/// <param name="storyId">Story identifier.</param>
		public static void RemoveStory(this Location location, string storyId)
		{
			if (location == null)
			{
				return;
			}

			if (location.Stories == null)
			{
				return;
			}

			foreach (var story in location.Stories)
			{
				if (story.Id == storyId)
				{
					// Breaking right after the removal is required, since removing from the list
					// being enumerated would make the next iteration throw. Only the first story
					// with a matching id is removed.
					location.RemoveStory(story);
					break;
				}
			}
		}

		/// <summary>
		/// Removes the story.
		/// </summary>
		/// <param name="location">Location.</param>
		/// <param name="story">Story.</param>
		public static void RemoveStory(this Location location, Story story)
		{
			if (location == null)
			{
				return;
			}

			if (location.Stories == null)
			{
				return;
			}

			if (!location.Stories.Contains(story))
			{
				return;
			}

			location.Stories.Remove(story);

			if (location.Stories != null)
			{
				if (location.Stories.Count == 0)
				{
					// The list is set back to null when emptied, which is why HasStories checks
					// for both null and an empty list.
					location.Stories = null;
				}
			}
		}

		/// <summary>
		/// Determines whether the specified <see cref="DriftwoodIsland.Data.Location"/> has stories.
		/// </summary>
		/// <returns><c>true</c> if the specified <see cref="DriftwoodIsland.Data.Location"/> has stories; otherwise, <c>false</c>.</returns>
		/// <param name="location">Location.</param>
		public static bool HasStories(this Location location)
		{
			if (location == null)
			{
				return false;
			}
			if (location.Stories == null)
			{
				return false;
			}

			return location.Stories.Count > 0;
		}

		/// <summary>
		/// Unlock the specified <see cref="DriftwoodIsland.Data.Location"/>.
		/// </summary>
		/// <param name="location">Location.</param>
		public static void Unlock(this Location location)
		{
			//Dynamic costs
			location.CreateDynamicCost();

			// This calls LockExtension explicitly because location.Unlock() would bind back to
			// this method and recurse forever.
			LockExtension.Unlock(location);
		}

		/// <summary>
		/// Lock the specified <see cref="DriftwoodIsland.Data.Location"/>.
		/// </summary>
		/// <param name="location">Location.</param>
		public static void Lock(this Location location)
		{
			if (location == null)
			{
				return;
			}

			//Special handling for end nodes find location
			if(location is Explore && location.Amount != null && location.Amount.Unlimited && location.IsOccupied())
			{
				Work.Cancel(location);
			}

			// This is called explicitly for the same reason as in Unlock, to avoid recursion into
			// this overload.
			LockExtension.Lock(location);
		}

		/// <summary>
		/// Creates the dynamic cost and updates constant cost for the location.
		/// </summary>
		/// <param name="location">Location.</param>
		public static void CreateDynamicCost(this Location location)
		{
			Explore explore = location as Explore;
			if (explore != null)
			{
				// When both Discover and Search are unlocked, only Discover gets its cost
				// recalculated.
				if (explore.IsDiscover())
				{
					if (explore.Discover.DynamicCost != null && explore.Discover.DynamicCost.Count > 0)
					{
						explore.Discover.Cost = CalculateCostFromDynamicCost(explore.Discover.DynamicCost);
					}
				}
				else if (explore.IsSearch())
				{
					if (explore.Search.DynamicCost != null && explore.Search.DynamicCost.Count > 0)
					{
						explore.Search.Cost = CalculateCostFromDynamicCost(explore.Search.DynamicCost);
					}
				}
			}

			Build build = location as Build;
			if (build != null)
			{
				// An empty or null dynamic cost keeps the existing constant Cost.
				if (build.DynamicCost != null && build.DynamicCost.Count > 0)
				{
					build.Cost = CalculateCostFromDynamicCost(build.DynamicCost);
				}
			}
		}

		private static List<ItemAmount> CalculateCostFromDynamicCost(List<ItemModifier> itemModifers)
		{
			var cost = new List<ItemAmount>();
			foreach (var itemModifer in itemModifers)
			{
				var itemAmount = new ItemAmount();
				var actualChange = itemModifer.AddRecalculated();
				itemAmount.Item = itemModifer.Item;
				// Each cost starts unpaid, and its target is the size of the change regardless of
				// sign. For example, a change of -15 becomes a Max of 15.
				itemAmount.RawCurrent = 0;
				itemAmount.Max = Mathf.Abs(actualChange.current);
				cost.Add(itemAmount);
			}
			return cost;
		}
	}
}
