/*
 * Holds the game's tunable integer settings and a set of named configuration strings, and keeps
 * both in PlayerPrefs. Each integer setting is read from one of three parallel arrays indexed by
 * Category: values from ParseSwrve win, then values from ParsePlayfab, then the built-in defaults,
 * with -1 meaning "not set". The static constructor marks both remote arrays as unset and calls
 * Load. Load restores the strings and the two remote arrays from PlayerPrefs, and Save writes them
 * back. ParsePlayfab ends with Save and then OnUpdate, so listeners are notified only after the
 * new values have been stored.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using System.Linq;
using Kongregate;

public class GlobalSettings
{
	/// <summary>
	/// Each member's integer value is used directly as an index into valuesDefault, valuesSwrve and
	/// valuesPlayfab. Some values are assigned out of order, so the declaration order is not the
	/// index order. Adding or renumbering a member means valuesDefault must change to match.
	/// </summary>
	public enum Category
	{
		GARDEN_BOMB_COST,
		GARDEN_NEW_TILE_COST,
		GARDEN_MOVES_COST,
		GARDEN_WINTER_BOMB_COST,
		GARDEN_WINTER_NEW_TILE_COST,
		GARDEN_WINTER_MOVES_COST,
		GARDEN_WINTER_RAIN_COST,
		GARDEN_WINTER_SUNSHINE_COST,
		STEAM_ENGINE_COST,
		STEAM_ENGINE_DURATION,
		STEAM_ENGINE_COOLDOWN,
		/// <summary>
		/// Explicitly 12, so index 11 is skipped here and taken by RUSH_CONFIRM_THRESHOLD below.
		/// AD_HEAL_TIME through VALUE_PACK_REPEAT_CYCLE_DELAY then count up to 40.
		/// </summary>
		CARD_PACK_COST = 12,
		AD_HEAL_TIME,
		AD_PARADROP_LIMIT,
		AD_PARADROP_MIN,
		AD_PARADROP_MAX,
		AD_PARADROP_EXP,
		SHOP_TIER_1,
		SHOP_TIER_2,
		SHOP_TIER_3,
		SHOP_TIER_4,
		SHOP_TIER_5,
		SHOP_TIER_6,
		SHOP_TIER_7,
		SHOP_PERSON_MONKEY,
		SHOP_PERSON_HANK,
		SHOP_PERSON_BEAR,
		SHOP_PERSON_SARA,
		SHOP_PERSON_VOLTAIRE,
		SHOP_PERSON_WILLY,
		SHOP_PERSON_LUCY,
		SHOP_PERSON_JONATHAN,
		SHOP_PERSON_JOSEPH,
		SHOP_PERSON_TEDDY,
		SHOP_PERSON_BRUNHILD,
		SHOP_PERSON_FLAKE,
		SHOP_PERSON_CHARON,
		VALUE_PACK_DISCOUNT_DURATION,
		VALUE_PACK_DISCOUNT_DELAY,
        VALUE_PACK_REPEAT_CYCLE_DELAY,
        /// <summary>
        /// Pinned to 11, the slot that CARD_PACK_COST leaves free. valuesDefault[11] (26) is its
        /// default.
        /// </summary>
        RUSH_CONFIRM_THRESHOLD = 11,
		/// <summary>
		/// Restarts counting at 41, right after VALUE_PACK_REPEAT_CYCLE_DELAY (40). The rest run up
		/// to SHOP_TIER_EXTRA_3 = 82.
		/// </summary>
		RUSH_RANGE_1 = 41,
		RUSH_RANGE_2,
		RUSH_RANGE_3,
		RUSH_FACTOR_1,
		RUSH_FACTOR_2,
		RUSH_FACTOR_3,
		RESOURCE_FACTOR_FOOD,
		RESOURCE_FACTOR_WOOD,
		RESOURCE_FACTOR_ROPE,
		RESOURCE_FACTOR_STONE,
		RESOURCE_FACTOR_METAL,
		RESOURCE_FACTOR_COAL,
		RESOURCE_RANGE_1,
		RESOURCE_RANGE_2,
		RESOURCE_RANGE_3,
		RESOURCE_RANGE_4,
		RESOURCE_RANGE_5,
		RESOURCE_RANGE_6,
		RESOURCE_RANGE_7,
		GEM_RANGE_1,
		GEM_RANGE_2,
		GEM_RANGE_3,
		GEM_RANGE_4,
		GEM_RANGE_5,
		GEM_RANGE_6,
		GEM_RANGE_7,
		SEARCH_GEM_BASE_AMOUNT,
		SEARCH_GEM_RANDOM_PERCENT,
		SEARCH_RESOURCE_MIN_PERCENT,
		SEARCH_RESOURCE_MAX_PERCENT,
		SEARCH_RESOURCE_RANDOM_PERCENT,
		LABOR_MAX_DURATION,
        CUPID_DELAY,
        CUPID_REWARD_MIN,
        CUPID_REWARD_MAX,
        INSTANT_BUY_FACTOR,
        INSTANT_BUY_MIN,
        INSTANT_BUY_MAX,
        RUSH_HALF_COST,
        SHOP_TIER_EXTRA_1,
        SHOP_TIER_EXTRA_2,
        SHOP_TIER_EXTRA_3
    }

    /// <summary>
    /// Each member's integer value is a position in valuesABTest, which holds one character per
    /// resource. The 15 members use positions 0 to 14 of the 32-character string.
    /// </summary>
    public enum SwrveResourceId
    {
        GARDEN,
        GARDEN_WINTER,
        STEAM_ENGINE,
        CARD_PACK,
        AD_HEAL,
        AD_PARADROP,
        SHOP_TIERS,
        SHOP_PEOPLE,
        VALUE_PACK,
        RUSH,
        RESOURCE_FACTORS,
        RESOURCE_CONVERSION,
        SEARCH,
        LABOR,
        CUPID
    }

    /// <summary>
    /// Invoked at the end of Load and of ParsePlayfab. The static constructor calls Load, so the
    /// first invocation happens before any outside code can add a listener.
    /// </summary>
    public static UnityEvent OnUpdate = new UnityEvent();

    /// <summary>
    /// Holds every named string setting. Save writes each entry to PlayerPrefs under the same key,
    /// and Load reads a fixed set of those keys back.
    /// </summary>
    public static Dictionary<string, string> customStrings = new Dictionary<string, string>();

    /// <summary>
    /// One default per Category index, 83 entries for indexes 0 to 82. For example, index 11
    /// (RUSH_CONFIRM_THRESHOLD) defaults to 26 and index 12 (CARD_PACK_COST) defaults to 600. This
    /// length also sets the size of the two remote arrays.
    /// </summary>
    private static int[] valuesDefault = new int[]
    {
        250,
        50,
        300,
        250,
        50,
        300,
        300,
        300,
        100,
        2700,
        10800,
        26,
        600,
        7200,
        10,
        10,
        10,
        4,
        250,
        550,
        1400,
        3000,
        6200,
        16000,
        35000,
        250,
        490,
        700,
        990,
        1990,
        1300,
        2990,
        4990,
        9900,
        50,
        500,
        10000,
        30000,
        259200,
        259200,
        259200,
        20,
        60,
        3600,
        100,
        25,
        10,
        100,
        90,
        80,
        50,
        30,
        20,
        0,
        100,
        400,
        1000,
        4000,
        20000,
        130000,
        0,
        25,
        100,
        125,
        250,
        600,
        1950,
        10,
        40,
        2,
        5,
        40,
        28800,
        1200,
        1,
        1,
        3,
        10,
        1000,
        9,
        3000,
        6200,
        16000,
    };

    /// <summary>
    /// Sized from valuesDefault, which is declared above it, so it is already filled when this
    /// initializer runs. Static initializers run in text order, so moving this above valuesDefault
    /// would break the sizing. The static constructor then sets every slot to -1.
    /// </summary>
    private static int[] valuesSwrve = new int[valuesDefault.Length];

    /// <summary>
    /// Same layout and -1 "unset" marker as valuesSwrve, but one step lower in GetValue's order.
    /// </summary>
    private static int[] valuesPlayfab = new int[valuesDefault.Length];
    
    /// <summary>
    /// These names are used both as customStrings keys and as PlayerPrefs keys, so renaming one
    /// changes which stored data is found.
    /// </summary>
    public const string GARDEN_SETTINGS = "gardenSettings";
    public const string GARDEN_WINTER_SETTINGS = "gardenWinterSettings";
    public const string LIVE_EVENTS = "liveEvents";
    public const string SHOP_ITEMS_HIDE = "shopItemsHide";
    public const string DAILY_REWARD_ID = "dailyRewardId";
    public const string DAILY_REWARD_DATA = "dailyRewardData";
    public const string DAILY_REWARD_CONTENT = "dailyRewardContent";
    /// <summary>
    /// Holds the valuesABTest characters as a single string. Save refreshes it from the array.
    /// </summary>
    public const string AB_TEST = "global_settings_abtest";
    public const string SCENARIO_GROUP_ID = "global_settings_scenario";
    /// <summary>
    /// The stored text is a comma-separated list of valuesSwrve, written in index order by Save.
    /// </summary>
    public const string SWERVE = "global_settings_swrve";
    public const string PLAYFAB = "global_settings_playfab";

    public const string DEFAULT_SCENARIO = "original";

    public const string LOCALIZATION_UPDATE_INTERVAL = "localizationUpdateInterval";
    public const string GARDEN_REWARDS = "gardenRewards";
    public const string HUNT_SETTINGS = "huntSettings";
    public const string PIRATE_SETTINGS = "pirateSettings";
    public const string VALUE_PACK_TEST = "valuePackTest";
    public const string XMAS_REWARDS = "xmasRewards";
    public const string LIVEPACK_DATA = "livePackData";
    public const string LIVEPACK_BUTTON = "livePackButton";
    public const string DAMSEL_SETTINGS = "damselEventSettings";

    /// <summary>
    /// Always contains the three gem_shop_item_disc entries, plus whatever the comma-separated
    /// SHOP_ITEMS_HIDE string lists. It is rebuilt in Load and in ParsePlayfab.
    /// </summary>
    public static HashSet<string> shopItemsHide = new HashSet<string>();

    private static string abTest;
    /// <summary>
    /// Edited in place by ParseSwrve through SetValue. It only becomes the abTest string when Save
    /// runs.
    /// </summary>
    private static char[] valuesABTest;

    /// <summary>
    /// Field initializers have already run when this body starts, so customStrings and
    /// shopItemsHide exist before Load uses them.
    /// </summary>
    static GlobalSettings()
    {
        for (int i = 0; i < valuesDefault.Length; ++i)
        {
            // -1 is the "unset" marker that GetValue skips. A remote value that really is -1
            // therefore can never override the fallback.
            valuesSwrve[i] = -1;
            valuesPlayfab[i] = -1;
        }

        // Every position starts as 'x', the same fallback ParseSwrve uses when a resource has no
        // version.
        abTest = new string('x', 32);
        valuesABTest = abTest.ToCharArray();

        // Load overwrites these -1 markers with any lists previously saved to PlayerPrefs.
        Load();
    }

    /// <summary>
    /// Changes only the in-memory dictionary. Nothing reaches PlayerPrefs until Save is called.
    /// </summary>
    public static void SetString(string key, string value)
    {
        UpdateString(key, value);
    }

    /// <summary>
    /// The default is returned only when the key is absent. A key that is present but holds null
    /// returns null, and Load adds every key it reads, so after Load those keys are always present.
    /// </summary>
    public static string GetString(string key, string defaultValue = null)
    {
        string result = null;
        if (!customStrings.TryGetValue(key, out result))
        {
            return defaultValue;
        }
        return result;
    }

    /// <summary>
    /// Writes to the slot given by the category's integer value, with no range or value check.
    /// Passing -1 puts the slot back to "unset".
    /// </summary>
    public static void SetValue(int[] dict, Category category, int value)
    {
        dict[(int)category] = value;
    }

    /// <summary>
    /// Stores only the first character of the value. For example, "b2" is recorded as 'b'. The
    /// value must have at least one character, or indexing it throws.
    /// </summary>
    public static void SetValue(char[] dict, SwrveResourceId resourceId, string value)
    {
        dict[(int)resourceId] = value[0];
    }

    /// <summary>
    /// Checks the layers in order valuesSwrve, valuesPlayfab, valuesDefault. For example, for
    /// CARD_PACK_COST (index 12): if valuesSwrve[12] is -1 and valuesPlayfab[12] is 450, the result
    /// is 450. If both are -1, the result is the default 600.
    /// </summary>
    public static int GetValue(Category category)
    {
        int index = (int)category;
        if (valuesSwrve[index] != -1)
        {
            return valuesSwrve[index];
        }
        else if (valuesPlayfab[index] != -1)
        {
            return valuesPlayfab[index];
        }
        else
        {
            return valuesDefault[index];
        }
    }

    /// <summary>
    /// Returns the parsed number times multiply, or -1 when the field is missing or not an integer.
    /// int.TryParse also rejects text outside the int range, which gives -1 too. A -1 result makes
    /// the target slot fall back to the next layer.
    /// </summary>
    private static int GetInt(Dictionary<string, string> data, string field, int multiply = 1)
    {
        string value;
        int result;
        if (data.TryGetValue(field, out value) && int.TryParse(value, out result))
        {
            return result * multiply;
        }
        return -1;
    }

    /// <summary>
    /// Same as above for parsed JSON, where values are objects and are converted through ToString
    /// before parsing. If data is null, TryGetValue throws, and the callers in ParsePlayfab catch
    /// that.
    /// </summary>
    private static int GetInt(Dictionary<string, object> data, string field, int multiply = 1)
    {
        object value;
        int result;
        if (data.TryGetValue(field, out value) && int.TryParse(value.ToString(), out result))
        {
            return result * multiply;
        }
        return -1;
    }

    /// <summary>
    /// Reads the string last written by Save or Load, not the live valuesABTest array. Changes made
    /// by ParseSwrve show here only after Save.
    /// </summary>
    public static string AbTest
    {
        get
        {
            return GetString(AB_TEST);
        }
    }

    /// <summary>
    /// Falls back to DEFAULT_SCENARIO only when the key is missing. Once Load has added the key, a
    /// stored null is returned as null.
    /// </summary>
    public static string ScenarioGroupId
    {
        get
        {
            return GetString(SCENARIO_GROUP_ID, DEFAULT_SCENARIO);
        }
    }

    /// <summary>
    /// Inserts the key or overwrites it, so each key appears at most once.
    /// </summary>
    private static void UpdateString(string key, string value)
    {
        string result = null;
        if (!customStrings.TryGetValue(key, out result))
        {
            customStrings.Add(key, value);
        }
        else
        {
            customStrings[key] = value;
        }
    }

    /// <summary>
    /// Copies each listed key from PlayerPrefs into customStrings. It then rebuilds shopItemsHide
    /// and refills the two remote arrays from their saved comma lists, and finally raises OnUpdate.
    /// </summary>
    public static void Load()
    {
        UpdateString(GARDEN_SETTINGS, PlayerPrefs.GetString(GARDEN_SETTINGS, null));
        UpdateString(GARDEN_WINTER_SETTINGS, PlayerPrefs.GetString(GARDEN_WINTER_SETTINGS, null));
        UpdateString(LIVE_EVENTS, PlayerPrefs.GetString(LIVE_EVENTS, null));
        UpdateString(SHOP_ITEMS_HIDE, PlayerPrefs.GetString(SHOP_ITEMS_HIDE, "gem_shop_item_2,gem_shop_item_1,gem_shop_item_disc_05,gem_shop_item_disc_10,gem_shop_item_disc_20"));
        UpdateString(DAILY_REWARD_ID, PlayerPrefs.GetString(DAILY_REWARD_ID, null));
        UpdateString(DAILY_REWARD_CONTENT, PlayerPrefs.GetString(DAILY_REWARD_CONTENT, null));
        UpdateString(DAILY_REWARD_DATA, PlayerPrefs.GetString(DAILY_REWARD_DATA, null));
        UpdateString(AB_TEST, PlayerPrefs.GetString(AB_TEST, null));
        UpdateString(SCENARIO_GROUP_ID, PlayerPrefs.GetString(SCENARIO_GROUP_ID, null));
        UpdateString(SWERVE, PlayerPrefs.GetString(SWERVE, null));
        UpdateString(PLAYFAB, PlayerPrefs.GetString(PLAYFAB, null));
        UpdateString(HUNT_SETTINGS, PlayerPrefs.GetString(HUNT_SETTINGS, null));
        UpdateString(PIRATE_SETTINGS, PlayerPrefs.GetString(PIRATE_SETTINGS, null));
        // When nothing is stored yet, the default is the JSON form of
        // ValuePackTestSettings.DefaultSettings.
        UpdateString(VALUE_PACK_TEST, PlayerPrefs.GetString(VALUE_PACK_TEST, JsonUtility.ToJson(ValuePackTestSettings.DefaultSettings)));
        UpdateString(XMAS_REWARDS, PlayerPrefs.GetString(XMAS_REWARDS, null));
        UpdateString(DAMSEL_SETTINGS, PlayerPrefs.GetString(DAMSEL_SETTINGS, null));

        // string.Split does not trim entries. So "a, b" adds "a" and " b", and ",," adds empty
        // strings. The three disc entries are added first, so they stay even when the stored list
        // leaves them out.
        string value = GetString(SHOP_ITEMS_HIDE, "gem_shop_item_2,gem_shop_item_1,gem_shop_item_disc_05,gem_shop_item_disc_10,gem_shop_item_disc_20");
        shopItemsHide.Clear();
        shopItemsHide.Add("gem_shop_item_disc_05");
        shopItemsHide.Add("gem_shop_item_disc_10");
        shopItemsHide.Add("gem_shop_item_disc_20");
        if (!string.IsNullOrEmpty(value))
        {
            var splittedValue = value.Split(',');
            foreach (var subValue in splittedValue)
            {
                Debug.Log(subValue);
                shopItemsHide.Add(subValue);
            }
        }

        // Slot i takes the i-th entry. Extra entries beyond the array are ignored. Slots with no
        // entry, or with a non-integer entry, keep their current value, which at startup is -1.
        // For example, "-1,-1,300" sets only GARDEN_MOVES_COST (index 2) to 300.
        value = GetString(PLAYFAB);
        if (!string.IsNullOrEmpty(value))
        {
            var splittedValue = value.Split(',');
            for (int i = 0; i < valuesPlayfab.Length && i < splittedValue.Length; ++i)
            {
                int intValue;
                if (int.TryParse(splittedValue[i], out intValue))
                {
                    valuesPlayfab[i] = intValue;
                }
            }
        }

        // Parsed the same way as the valuesPlayfab list, into valuesSwrve. The two arrays are
        // separate, so the order of these two blocks does not affect the result.
        value = GetString(SWERVE);
        if (!string.IsNullOrEmpty(value))
        {
            var splittedValue = value.Split(',');
            for (int i = 0; i < valuesSwrve.Length && i < splittedValue.Length; ++i)
            {
                int intValue;
                if (int.TryParse(splittedValue[i], out intValue))
                {
                    valuesSwrve[i] = intValue;
                }
            }
        }
        // Runs on every Load, including the first one from the static constructor.
        OnUpdate.Invoke();
    }

    /// <summary>
    /// Converts both arrays to comma lists, including -1 markers, so Load can restore exactly which
    /// slots were unset. Those lists, the A/B string and the hidden items are put into
    /// customStrings. Then every entry is written to PlayerPrefs.
    /// </summary>
    public static void Save()
    {
        if (valuesPlayfab.Length == 0 || valuesSwrve.Length == 0)
        {
            return;
        }
        var playFab = string.Join(",", Array.ConvertAll(valuesPlayfab, Convert.ToString));
        var swrve = string.Join(",", Array.ConvertAll(valuesSwrve, Convert.ToString));
        // This is the only place abTest is refreshed from the characters that ParseSwrve set.
        abTest = new string(valuesABTest);
        SetString(PLAYFAB, playFab);
        SetString(SWERVE, swrve);
        SetString(AB_TEST, abTest);
        // HashSet order is not defined, so the saved item order may differ from the order
        // received. Load reads it back as a set, so the order does not matter.
        SetString(SHOP_ITEMS_HIDE, string.Join(",", shopItemsHide.ToArray()));

        // Writes every key in customStrings, including keys set only by ParsePlayfab, not just the
        // ones Load reads.
        foreach (var item in customStrings)
        {
            PlayerPrefs.SetString(item.Key, item.Value);
        }

        // Flushes the values set above to disk.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Copies remote values into valuesSwrve and one version character per resource into
    /// valuesABTest, then saves. Each missing integer comes back as -1, which clears that slot so a
    /// value from an earlier run no longer overrides. This method does not raise OnUpdate.
    /// </summary>
    public static void ParseSwrve(IAnalytics analytics)
    {
        if (analytics == null)
        {
            return;
        }

        // Each line maps one (resource, field) pair to one Category slot. The CUPID and
        // INSTANT_BUY categories are never set here, so they always come from valuesPlayfab or the
        // defaults.
        SetValue(valuesSwrve, Category.GARDEN_BOMB_COST, analytics.GetResourceAsInt("garden", "bomb", -1));
        SetValue(valuesSwrve, Category.GARDEN_NEW_TILE_COST, analytics.GetResourceAsInt("garden", "new_tile", -1));
        SetValue(valuesSwrve, Category.GARDEN_MOVES_COST, analytics.GetResourceAsInt("garden", "moves", -1));
        // A missing version gives "x", which matches the initial fill. So a resource without a
        // version reads the same as one never fetched.
        SetValue(valuesABTest, SwrveResourceId.GARDEN, analytics.GetResourceAsString("garden", "version", "x"));

        SetValue(valuesSwrve, Category.GARDEN_WINTER_BOMB_COST, analytics.GetResourceAsInt("garden_winter", "bomb", -1));
        SetValue(valuesSwrve, Category.GARDEN_WINTER_NEW_TILE_COST, analytics.GetResourceAsInt("garden_winter", "new_tile", -1));
        SetValue(valuesSwrve, Category.GARDEN_WINTER_MOVES_COST, analytics.GetResourceAsInt("garden_winter", "moves", -1));
        SetValue(valuesSwrve, Category.GARDEN_WINTER_RAIN_COST, analytics.GetResourceAsInt("garden_winter", "rain", -1));
        SetValue(valuesSwrve, Category.GARDEN_WINTER_SUNSHINE_COST, analytics.GetResourceAsInt("garden_winter", "sunshine", -1));
        SetValue(valuesABTest, SwrveResourceId.GARDEN_WINTER, analytics.GetResourceAsString("garden_winter", "version", "x"));

        SetValue(valuesSwrve, Category.STEAM_ENGINE_COST, analytics.GetResourceAsInt("steam_engine", "cost", -1));
        SetValue(valuesSwrve, Category.STEAM_ENGINE_DURATION, analytics.GetResourceAsInt("steam_engine", "duration", -1));
        SetValue(valuesSwrve, Category.STEAM_ENGINE_COOLDOWN, analytics.GetResourceAsInt("steam_engine", "cooldown", -1));
        SetValue(valuesABTest, SwrveResourceId.STEAM_ENGINE, analytics.GetResourceAsString("steam_engine", "version", "x"));

        SetValue(valuesSwrve, Category.CARD_PACK_COST, analytics.GetResourceAsInt("card_pack", "cost", -1));
        SetValue(valuesABTest, SwrveResourceId.CARD_PACK, analytics.GetResourceAsString("card_pack", "version", "x"));

        SetValue(valuesSwrve, Category.AD_HEAL_TIME, analytics.GetResourceAsInt("ad_heal", "time", -1));
        SetValue(valuesABTest, SwrveResourceId.AD_HEAL, analytics.GetResourceAsString("ad_heal", "version", "x"));

        SetValue(valuesSwrve, Category.AD_PARADROP_LIMIT, analytics.GetResourceAsInt("ad_paradrop", "limit", -1));
        SetValue(valuesSwrve, Category.AD_PARADROP_MIN, analytics.GetResourceAsInt("ad_paradrop", "min", -1));
        SetValue(valuesSwrve, Category.AD_PARADROP_MAX, analytics.GetResourceAsInt("ad_paradrop", "max", -1));
        SetValue(valuesSwrve, Category.AD_PARADROP_EXP, analytics.GetResourceAsInt("ad_paradrop", "exp", -1));
        SetValue(valuesABTest, SwrveResourceId.AD_PARADROP, analytics.GetResourceAsString("ad_paradrop", "version", "x"));

        SetValue(valuesSwrve, Category.SHOP_TIER_1, analytics.GetResourceAsInt("shop_tiers", "tier_1", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_2, analytics.GetResourceAsInt("shop_tiers", "tier_2", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_3, analytics.GetResourceAsInt("shop_tiers", "tier_3", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_4, analytics.GetResourceAsInt("shop_tiers", "tier_4", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_5, analytics.GetResourceAsInt("shop_tiers", "tier_5", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_6, analytics.GetResourceAsInt("shop_tiers", "tier_6", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_7, analytics.GetResourceAsInt("shop_tiers", "tier_7", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_EXTRA_1, analytics.GetResourceAsInt("shop_tiers", "extra_1", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_EXTRA_2, analytics.GetResourceAsInt("shop_tiers", "extra_2", -1));
        SetValue(valuesSwrve, Category.SHOP_TIER_EXTRA_3, analytics.GetResourceAsInt("shop_tiers", "extra_3", -1));
        SetValue(valuesABTest, SwrveResourceId.SHOP_TIERS, analytics.GetResourceAsString("shop_tiers", "version", "x"));

        SetValue(valuesSwrve, Category.SHOP_PERSON_MONKEY, analytics.GetResourceAsInt("shop_people", "monkey", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_HANK, analytics.GetResourceAsInt("shop_people", "hank", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_BEAR, analytics.GetResourceAsInt("shop_people", "bear", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_SARA, analytics.GetResourceAsInt("shop_people", "sara", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_VOLTAIRE, analytics.GetResourceAsInt("shop_people", "voltaire", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_WILLY, analytics.GetResourceAsInt("shop_people", "willy", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_LUCY, analytics.GetResourceAsInt("shop_people", "lucy", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_JONATHAN, analytics.GetResourceAsInt("shop_people", "jonathan", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_JOSEPH, analytics.GetResourceAsInt("shop_people", "joseph", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_TEDDY, analytics.GetResourceAsInt("shop_people", "teddy", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_BRUNHILD, analytics.GetResourceAsInt("shop_people", "brunhild", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_FLAKE, analytics.GetResourceAsInt("shop_people", "flake", -1));
        SetValue(valuesSwrve, Category.SHOP_PERSON_CHARON, analytics.GetResourceAsInt("shop_people", "charon", -1));
        SetValue(valuesABTest, SwrveResourceId.SHOP_PEOPLE, analytics.GetResourceAsString("shop_people", "version", "x"));

        SetValue(valuesSwrve, Category.VALUE_PACK_DISCOUNT_DURATION, analytics.GetResourceAsInt("value_pack", "duration", -1));
        SetValue(valuesSwrve, Category.VALUE_PACK_DISCOUNT_DELAY, analytics.GetResourceAsInt("value_pack", "delay", -1));
        SetValue(valuesSwrve, Category.VALUE_PACK_REPEAT_CYCLE_DELAY, analytics.GetResourceAsInt("value_pack", "repeat_cycle", -1));
        SetValue(valuesABTest, SwrveResourceId.VALUE_PACK, analytics.GetResourceAsString("value_pack", "version", "x"));

        // Writes to index 11, because RUSH_CONFIRM_THRESHOLD is pinned to that value.
        SetValue(valuesSwrve, Category.RUSH_CONFIRM_THRESHOLD, analytics.GetResourceAsInt("rush", "threshold", -1));
        SetValue(valuesSwrve, Category.RUSH_RANGE_1, analytics.GetResourceAsInt("rush", "range_1", -1));
        SetValue(valuesSwrve, Category.RUSH_RANGE_2, analytics.GetResourceAsInt("rush", "range_2", -1));
        SetValue(valuesSwrve, Category.RUSH_RANGE_3, analytics.GetResourceAsInt("rush", "range_3", -1));
        SetValue(valuesSwrve, Category.RUSH_FACTOR_1, analytics.GetResourceAsInt("rush", "factor_1", -1));
        SetValue(valuesSwrve, Category.RUSH_FACTOR_2, analytics.GetResourceAsInt("rush", "factor_2", -1));
        SetValue(valuesSwrve, Category.RUSH_FACTOR_3, analytics.GetResourceAsInt("rush", "factor_3", -1));
        SetValue(valuesSwrve, Category.RUSH_HALF_COST, analytics.GetResourceAsInt("rush", "half_price", -1));
        SetValue(valuesABTest, SwrveResourceId.RUSH, analytics.GetResourceAsString("rush", "version", "x"));

        SetValue(valuesSwrve, Category.RESOURCE_FACTOR_FOOD, analytics.GetResourceAsInt("resource_factors", "factor_food", -1));
        SetValue(valuesSwrve, Category.RESOURCE_FACTOR_WOOD, analytics.GetResourceAsInt("resource_factors", "factor_wood", -1));
        SetValue(valuesSwrve, Category.RESOURCE_FACTOR_ROPE, analytics.GetResourceAsInt("resource_factors", "factor_rope", -1));
        SetValue(valuesSwrve, Category.RESOURCE_FACTOR_STONE, analytics.GetResourceAsInt("resource_factors", "factor_stone", -1));
        SetValue(valuesSwrve, Category.RESOURCE_FACTOR_METAL, analytics.GetResourceAsInt("resource_factors", "factor_metal", -1));
        SetValue(valuesSwrve, Category.RESOURCE_FACTOR_COAL, analytics.GetResourceAsInt("resource_factors", "factor_coal", -1));
        SetValue(valuesABTest, SwrveResourceId.RESOURCE_FACTORS, analytics.GetResourceAsString("resource_factors", "version", "x"));

        SetValue(valuesSwrve, Category.RESOURCE_RANGE_1, analytics.GetResourceAsInt("resource_conversion", "resource_range_1", -1));
        SetValue(valuesSwrve, Category.RESOURCE_RANGE_2, analytics.GetResourceAsInt("resource_conversion", "resource_range_2", -1));
        SetValue(valuesSwrve, Category.RESOURCE_RANGE_3, analytics.GetResourceAsInt("resource_conversion", "resource_range_3", -1));
        SetValue(valuesSwrve, Category.RESOURCE_RANGE_4, analytics.GetResourceAsInt("resource_conversion", "resource_range_4", -1));
        SetValue(valuesSwrve, Category.RESOURCE_RANGE_5, analytics.GetResourceAsInt("resource_conversion", "resource_range_5", -1));
        SetValue(valuesSwrve, Category.RESOURCE_RANGE_6, analytics.GetResourceAsInt("resource_conversion", "resource_range_6", -1));
        SetValue(valuesSwrve, Category.RESOURCE_RANGE_7, analytics.GetResourceAsInt("resource_conversion", "resource_range_7", -1));

        SetValue(valuesSwrve, Category.GEM_RANGE_1, analytics.GetResourceAsInt("resource_conversion", "gem_range_1", -1));
        SetValue(valuesSwrve, Category.GEM_RANGE_2, analytics.GetResourceAsInt("resource_conversion", "gem_range_2", -1));
        SetValue(valuesSwrve, Category.GEM_RANGE_3, analytics.GetResourceAsInt("resource_conversion", "gem_range_3", -1));
        SetValue(valuesSwrve, Category.GEM_RANGE_4, analytics.GetResourceAsInt("resource_conversion", "gem_range_4", -1));
        SetValue(valuesSwrve, Category.GEM_RANGE_5, analytics.GetResourceAsInt("resource_conversion", "gem_range_5", -1));
        SetValue(valuesSwrve, Category.GEM_RANGE_6, analytics.GetResourceAsInt("resource_conversion", "gem_range_6", -1));
        SetValue(valuesSwrve, Category.GEM_RANGE_7, analytics.GetResourceAsInt("resource_conversion", "gem_range_7", -1));
        // Both the RESOURCE_RANGE and GEM_RANGE slots above share this single version character.
        SetValue(valuesABTest, SwrveResourceId.RESOURCE_CONVERSION, analytics.GetResourceAsString("resource_conversion", "version", "x"));

        SetValue(valuesSwrve, Category.SEARCH_GEM_BASE_AMOUNT, analytics.GetResourceAsInt("search", "gem_base_amount", -1));
        SetValue(valuesSwrve, Category.SEARCH_GEM_RANDOM_PERCENT, analytics.GetResourceAsInt("search", "gem_random_percent", -1));
        SetValue(valuesSwrve, Category.SEARCH_RESOURCE_MIN_PERCENT, analytics.GetResourceAsInt("search", "resource_min_percent", -1));
        SetValue(valuesSwrve, Category.SEARCH_RESOURCE_MAX_PERCENT, analytics.GetResourceAsInt("search", "resource_max_percent", -1));
        SetValue(valuesSwrve, Category.SEARCH_RESOURCE_RANDOM_PERCENT, analytics.GetResourceAsInt("search", "resource_random_percent", -1));
        SetValue(valuesABTest, SwrveResourceId.SEARCH, analytics.GetResourceAsString("search", "version", "x"));

        SetValue(valuesSwrve, Category.LABOR_MAX_DURATION, analytics.GetResourceAsInt("labor", "max_duration", -1));
        // No version is read for CUPID, so position 14 stays at 'x' unless something else changes
        // it.
        SetValue(valuesABTest, SwrveResourceId.LABOR, analytics.GetResourceAsString("labor", "version", "x"));

        // Stored as a string, not in the integer arrays. The default here means a missing tag
        // resets the group to DEFAULT_SCENARIO.
        SetString(SCENARIO_GROUP_ID, analytics.GetResourceAsString("scenario_two", "tag", DEFAULT_SCENARIO));

        // Save turns valuesABTest into abTest and writes everything to PlayerPrefs.
        Save();
        Debug.Log("GOT DATA FROM SWRVE");
    }

    /// <summary>
    /// Fills valuesPlayfab from flat string values and from several JSON-encoded entries. It also
    /// stores the raw text of named string settings, then saves and raises OnUpdate. Any integer
    /// key missing from data is written as -1, which clears that slot back to the default.
    /// </summary>
    public static void ParsePlayfab(Dictionary<string, string> data)
    {
        SetValue(valuesPlayfab, Category.AD_PARADROP_LIMIT, GetInt(data, "paradropAdLimit"));
        SetValue(valuesPlayfab, Category.AD_PARADROP_MIN, GetInt(data, "paradropAdMin"));
        SetValue(valuesPlayfab, Category.AD_PARADROP_MAX, GetInt(data, "paradropAdMax"));
        SetValue(valuesPlayfab, Category.AD_PARADROP_EXP, GetInt(data, "paradropAdExp"));
        SetValue(valuesPlayfab, Category.RUSH_CONFIRM_THRESHOLD, GetInt(data, "rushConfirmation"));
        SetValue(valuesPlayfab, Category.STEAM_ENGINE_COST, GetInt(data, "steamEngineCost"));
        SetValue(valuesPlayfab, Category.CARD_PACK_COST, GetInt(data, "cardPackCost"));
        // The value is multiplied by 3600. For example, healHours "2" becomes 7200.
        SetValue(valuesPlayfab, Category.AD_HEAL_TIME, GetInt(data, "healHours", 3600));
        // The value is multiplied by 24 * 3600 = 86400. For example, "3" becomes 259200, the same
        // as the built-in default for this slot.
        SetValue(valuesPlayfab, Category.VALUE_PACK_REPEAT_CYCLE_DELAY, GetInt(data, "valuePackResetDays", 24 * 3600));

        string temp;
        // The raw JSON is stored whether or not it parses. If it is not a JSON object, the `as`
        // cast gives null and the first GetInt throws. The empty catch then leaves all three
        // garden slots unchanged.
        if (data.TryGetValue(GARDEN_SETTINGS, out temp))
        {
            SetString(GARDEN_SETTINGS, temp);
            try
            {
                var json = Utils.MiniJSON.Json.Deserialize(temp) as Dictionary<string, object>;
                SetValue(valuesPlayfab, Category.GARDEN_BOMB_COST, GetInt(json, "priceBomb"));
                SetValue(valuesPlayfab, Category.GARDEN_NEW_TILE_COST, GetInt(json, "priceNewTile"));
                SetValue(valuesPlayfab, Category.GARDEN_MOVES_COST, GetInt(json, "priceMoves"));
            }
            catch
            {

            }
        }

        // Same handling as the garden block, with two extra price fields for sun and rain.
        if (data.TryGetValue(GARDEN_WINTER_SETTINGS, out temp))
        {
            SetString(GARDEN_WINTER_SETTINGS, temp);
            try
            {
                var json = Utils.MiniJSON.Json.Deserialize(temp) as Dictionary<string, object>;
                SetValue(valuesPlayfab, Category.GARDEN_WINTER_BOMB_COST, GetInt(json, "priceBomb"));
                SetValue(valuesPlayfab, Category.GARDEN_WINTER_NEW_TILE_COST, GetInt(json, "priceNewTile"));
                SetValue(valuesPlayfab, Category.GARDEN_WINTER_MOVES_COST, GetInt(json, "priceMoves"));
                SetValue(valuesPlayfab, Category.GARDEN_WINTER_SUNSHINE_COST, GetInt(json, "priceSun"));
                SetValue(valuesPlayfab, Category.GARDEN_WINTER_RAIN_COST, GetInt(json, "priceRain"));
            }
            catch
            {

            }
        }

        // Only the parsed numbers are kept. The JSON text for this key is not stored in
        // customStrings.
        if (data.TryGetValue("cupid", out temp))
        {
            try
            {
                var json = Utils.MiniJSON.Json.Deserialize(temp) as Dictionary<string, object>;
                SetValue(valuesPlayfab, Category.CUPID_DELAY, GetInt(json, "delay"));
                SetValue(valuesPlayfab, Category.CUPID_REWARD_MIN, GetInt(json, "minReward"));
                SetValue(valuesPlayfab, Category.CUPID_REWARD_MAX, GetInt(json, "maxReward"));
            }
            catch
            {

            }
        }

        // Like the cupid entry, only the three numbers go into valuesPlayfab.
        if (data.TryGetValue("instantBuy", out temp))
        {
            try
            {
                var json = Utils.MiniJSON.Json.Deserialize(temp) as Dictionary<string, object>;
                SetValue(valuesPlayfab, Category.INSTANT_BUY_FACTOR, GetInt(json, "factor"));
                SetValue(valuesPlayfab, Category.INSTANT_BUY_MIN, GetInt(json, "min"));
                SetValue(valuesPlayfab, Category.INSTANT_BUY_MAX, GetInt(json, "max"));
            }
            catch
            {

            }
        }

        // The following blocks copy raw text into customStrings under the same key. Each is
        // applied only when the key is present, so a missing key keeps the earlier value.
        if (data.TryGetValue(DAILY_REWARD_CONTENT, out temp))
        {
            try
            {
                SetString(DAILY_REWARD_CONTENT, temp);
            }
            catch
            {

            }
        }

        if (data.TryGetValue(DAILY_REWARD_ID, out temp))
        {
            try
            {
                SetString(DAILY_REWARD_ID, temp);
            }
            catch
            {

            }
        }

        if (data.TryGetValue(DAILY_REWARD_DATA, out temp))
        {
            try
            {
                SetString(DAILY_REWARD_DATA, temp);
            }
            catch
            {

            }
        }

        if (data.TryGetValue(LIVE_EVENTS, out temp))
        {
            try
            {
                SetString(LIVE_EVENTS, temp);
            }
            catch
            {

            }
        }

        // The hidden-item set is rebuilt right away instead of waiting for the next Load. The
        // three disc entries are always added back first.
        if (data.TryGetValue(SHOP_ITEMS_HIDE, out temp))
        {
            try
            {
                SetString(SHOP_ITEMS_HIDE, temp);
                // The value was just stored, so GetString returns temp here and this default is
                // not what gets used.
                string value = GetString(SHOP_ITEMS_HIDE, "gem_shop_item_2,gem_shop_item_1");
                shopItemsHide.Clear();
                shopItemsHide.Add("gem_shop_item_disc_05");
                shopItemsHide.Add("gem_shop_item_disc_10");
                shopItemsHide.Add("gem_shop_item_disc_20");
                if (!string.IsNullOrEmpty(value))
                {
                    var splittedValue = value.Split(',');
                    foreach (var subValue in splittedValue)
                    {
                        shopItemsHide.Add(subValue);
                    }
                }
            }
            catch
            {

            }
        }

        // From here on, a failure is logged through Debug.LogException instead of being silently
        // ignored.
        if (data.TryGetValue(HUNT_SETTINGS, out temp))
        {
            try
            {
                SetString(HUNT_SETTINGS, temp);
            }
            catch(Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (data.TryGetValue(PIRATE_SETTINGS, out temp))
        {
            try
            {
                SetString(PIRATE_SETTINGS, temp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (data.TryGetValue(VALUE_PACK_TEST, out temp))
        {
            try
            {
                SetString(VALUE_PACK_TEST, temp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }



        if (data.TryGetValue(XMAS_REWARDS, out temp))
        {
            try
            {
                SetString(XMAS_REWARDS, temp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (data.TryGetValue(DAMSEL_SETTINGS, out temp))
        {
            try
            {
                SetString(DAMSEL_SETTINGS, temp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Stored and written out by Save, but Load does not read this key back.
        if (data.TryGetValue(LIVEPACK_DATA, out temp))
        {
            try
            {
                SetString(LIVEPACK_DATA, temp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (data.TryGetValue(LIVEPACK_BUTTON, out temp))
        {
            try
            {
                SetString(LIVEPACK_BUTTON, temp);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        // Saving before OnUpdate means listeners that react by reading PlayerPrefs or calling
        // GetValue see the new values.
        Save();
        OnUpdate.Invoke();
    }
}
