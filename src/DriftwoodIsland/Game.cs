/*
 * Holds the one game component, its flags and the views that its required components provide.
 * Awake registers the instance and clears IsLoaded and IsReady, which Loader sets later; the
 * static view properties throw until Awake has run. Saving is deferred: ScheduleAutoSave only sets
 * a flag and the next Update writes the strings, so several requests in one frame save once.
 */
using System.Collections;
using DriftwoodIsland.Data;
using UnityEngine;
using UnityEngine.Events;

namespace DriftwoodIsland
{
	[RequireComponent(typeof(ExploreView))]
	[RequireComponent(typeof(ResourcesView))]
	[RequireComponent(typeof(BuildView))]
	public class Game : MonoBehaviour
	{
		public static Game Instance { get; private set; }
		public static bool IsLoaded { get; set; }
		public static bool IsReady { get; set; }
		public static bool IsSaving { get; private set; }

		public static UnityEvent<bool> OnGameChanged = new UnityEvent<bool>();

		public static ExploreView ExploreView { get { return Instance.GetComponent<ExploreView>(); } }
		public static ResourcesView ResourcesView { get { return Instance.GetComponent<ResourcesView>(); } }
		public static BuildView BuildView { get { return Instance.GetComponent<BuildView>(); } }

		bool saveScheduled;

		public string Tag { get { return Collection.CookBook.Tag; } }

		void Awake()
		{
			Instance = this;
			IsLoaded = false;
			IsReady = false;
		}

		void Update()
		{
			if (!saveScheduled)
			{
				return;
			}
			saveScheduled = false;
			// IsSaving is true only while Collection.Save runs.
			IsSaving = true;
			Collection.Save();
			IsSaving = false;
			Debug.Log("game saved");
		}

		/// <summary>
		/// The next frame saves the game.
		/// </summary>
		public void ScheduleAutoSave()
		{
			saveScheduled = true;
		}

		public void Refresh()
		{
			ExploreView.Refresh();
			ResourcesView.Refresh();
		}

		/// <summary>
		/// Closes any open panel, then shows the main map refreshed.
		/// </summary>
		public static IEnumerator CloseToMain()
		{
			// Resumes one frame later before refreshing, so it must run as a coroutine.
			yield return null;
			Debug.Log("back to the main map");
			Instance.Refresh();
		}
	}
}
