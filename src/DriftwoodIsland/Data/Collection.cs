/*
 * Holds the loaded game data and a cache of saved strings. Load parses the gamedata text asset
 * through Factory, sets each object's name, empties the string cache and marks data and cookbook
 * as loaded. The World, Tutorial and CookBook shortcuts and the object lookups throw until Load
 * has run, as GameData is null before it. Strings are cached when read or set and reach
 * PlayerPrefs only when Save runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using DriftwoodIsland.Logic;
using UnityEngine;

namespace DriftwoodIsland.Data
{
	/// <summary>
	/// The game data and the game's saved strings. Strings are read from PlayerPrefs when first
	/// asked for after a load, and written back by Save.
	/// </summary>
	public static class Collection
	{
		public enum IconType
		{
			Id,
			Group
		}

		const string STRING_PREFIX = "collection.";

		static Dictionary<string, string> strings = new Dictionary<string, string>();

		public static Factory Factory = new Factory();

		public static bool IsGameDataLoaded { get; private set; }
		public static bool IsCookBookLoaded { get; private set; }
		public static bool DoUpgrade { get; private set; }
		public static GameData.Content GameData { get; private set; }

		public static World World { get { return GameData.World; } }
		public static Tutorial Tutorial { get { return GameData.Tutorial; } }
		public static CookBook CookBook { get { return GameData.CookBook; } }

		public static void Load()
		{
			var document = new XmlDocument();
			document.LoadXml(Resources.Load<TextAsset>("gamedata").text);
			GameData = Factory.Create(document);
			Factory.Localize(GameData);
			// Dropping the cache makes the next TryGetString read each key from PlayerPrefs again;
			// values set but not saved are lost.
			strings = new Dictionary<string, string>();
			IsGameDataLoaded = true;
			IsCookBookLoaded = true;
		}

		public static void Save()
		{
			foreach (var entry in strings)
			{
				PlayerPrefs.SetString(STRING_PREFIX + entry.Key, entry.Value);
			}
			PlayerPrefs.Save();
		}

		public static bool TryGetString(string key, out string value)
		{
			if (!strings.TryGetValue(key, out value))
			{
				// Keys are stored with the prefix, so "level" is read as "collection.level"; a key
				// that is not found gives null and is not cached.
				value = PlayerPrefs.GetString(STRING_PREFIX + key, null);
				if (value != null)
				{
					strings[key] = value;
				}
			}
			return value != null;
		}

		public static bool TrySetString(string key, string value)
		{
			strings[key] = value;
			return true;
		}

		public static T GetObject<T>(string id) where T : Base
		{
			Base model;
			// Null for a null id, an unknown id or an object of another type.
			return id != null && GameData.Objects.TryGetValue(id, out model) ? model as T : null;
		}

		public static List<ShopItem> GetShopItems()
		{
			return GameData.Objects.Values.OfType<ShopItem>().ToList();
		}

		/// <summary>
		/// Removes the story from every location that holds it.
		/// </summary>
		public static void RemoveStory(string storyId)
		{
			foreach (var location in GameData.Objects.Values.OfType<Location>())
			{
				location.RemoveStory(storyId);
			}
		}

		public static Sprite GetIcon<T>(T item, IconType type) where T : Base
		{
			// Group icons all load icons/group; the others load icons/ plus the item's id.
			return GetIcon(type == IconType.Group ? "group" : item.Id);
		}

		public static Sprite GetIcon(string name)
		{
			return Resources.Load<Sprite>("icons/" + name);
		}
	}
}
