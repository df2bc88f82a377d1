/*
 * Keeps the open stories as books and closes them when asked or when a registered check matches
 * one. The static calls all go through the instance set in Awake, so a StoryManager must have
 * woken first. Closing removes the book, logs the reason, then calls OnClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DriftwoodIsland.Data;
using UnityEngine;

namespace DriftwoodIsland.Logic
{
	/// <summary>
	/// Tells the stories: each created story is put on its location and kept as a book until it is
	/// destroyed, or interrupted by one of the interruption checks consulted every frame.
	/// </summary>
	public class StoryManager : MonoBehaviour
	{
		static StoryManager instance;

		readonly List<StoryBook> books = new List<StoryBook>();
		readonly List<Func<StoryBook, bool>> interuptables = new List<Func<StoryBook, bool>>();

		void Awake()
		{
			instance = this;
		}

		void Update()
		{
			// The copy lets Close remove books, and OnClose start or end stories, while this loop
			// runs.
			foreach (var book in books.ToList())
			{
				if (interuptables.Any(check => check(book)))
				{
					Close(book, "interrupted");
				}
			}
		}

		public static StoryBook CreateStory(string id, Location location, Action onClose, int priority, bool interruptable)
		{
			var story = Collection.GetObject<Story>(id);
			if (story == null)
			{
				Debug.LogWarning("Unknown story: " + id);
				return null;
			}
			location.AddStory(story);
			// Priority and HasInteruptable are only stored; this class never reads them.
			var book = new StoryBook { Id = id, Location = location, OnClose = onClose, Priority = priority, HasInteruptable = interruptable };
			instance.books.Add(book);
			Debug.Log(string.Format("story {0} at {1}", id, location.Id));
			return book;
		}

		public static void DestroyStory(string id)
		{
			// FindAll returns a new list, so closing is safe mid-loop; every book with the id
			// closes, none if there is none.
			foreach (var book in instance.books.FindAll(b => b.Id == id))
			{
				Close(book, "destroyed");
			}
		}

		public static void AddInteruptable(Func<StoryBook, bool> check)
		{
			// Delegates compare by target and method, so registering the same object's method
			// twice keeps one.
			if (!instance.interuptables.Contains(check))
			{
				instance.interuptables.Add(check);
			}
		}

		public static Enemy GetEnemy(Story story)
		{
			return story.Enemy;
		}

		public static Garden GetGarden(Story story)
		{
			return story.Garden;
		}

		static void Close(StoryBook book, string reason)
		{
			instance.books.Remove(book);
			Debug.Log(string.Format("story {0} {1}", book.Id, reason));
			if (book.OnClose != null)
			{
				book.OnClose();
			}
		}
	}
}
