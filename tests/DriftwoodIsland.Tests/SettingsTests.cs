/*
 * Checks how remote settings reach GlobalSettings across restarts that share one data folder.
 * PlayFab title data is converted into category values and saved to PlayerPrefs.json. Analytics
 * resources pushed through Scene.Settings override title data, set A/B letters and the scenario
 * group, and are saved too. Each Boot with the same root is a restart that reads what the previous
 * start saved.
 */
using System.Collections.Generic;
using System.IO;
using Kongregate;
using UnityEngine;
using Xunit;
using Category = GlobalSettings.Category;

public class SettingsTests
{
    [Fact]
    public void PlayfabTitleDataReachesValuesAndDisk()
    {
        var root = Scene.NewDataRoot();
        Analytics.Instance = new Analytics();
        PlayfabConnection.TitleData = new Dictionary<string, string>
        {
            { "healHours", "2" }, { "valuePackResetDays", "3" }, { "cardPackCost", "700" },
            { "cupid", "{\"delay\": 5, \"minReward\": 1, \"maxReward\": 9}" },
            { GlobalSettings.SHOP_ITEMS_HIDE, "gem_shop_item_3" }, { GlobalSettings.LIVE_EVENTS, "spring" }
        };
        int updates = 0;
        // Boot replaces GlobalSettings.OnUpdate, so the counter is attached in beforeScene to
        // catch the single update raised during start.
        Scene.Boot(root, () => GlobalSettings.OnUpdate.AddListener(() => updates++));

        // Hours and days become seconds: 2 hours is 7200 and 3 days is 259200; the cupid JSON
        // supplies its delay of 5.
        Assert.Equal(7200, GlobalSettings.GetValue(Category.AD_HEAL_TIME));
        Assert.Equal(259200, GlobalSettings.GetValue(Category.VALUE_PACK_REPEAT_CYCLE_DELAY));
        Assert.Equal(700, GlobalSettings.GetValue(Category.CARD_PACK_COST));
        Assert.Equal(5, GlobalSettings.GetValue(Category.CUPID_DELAY));
        Assert.Equal("spring", GlobalSettings.GetString(GlobalSettings.LIVE_EVENTS));
        // The hidden list keeps its three discount items and appends the one from title data.
        Assert.Equal(new[] { "gem_shop_item_disc_05", "gem_shop_item_disc_10", "gem_shop_item_disc_20", "gem_shop_item_3" }, GlobalSettings.shopItemsHide);
        Assert.Equal(1, updates);
        var prefs = File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"));
        Assert.Contains("7200", prefs);
        Assert.Contains("spring", prefs);

        // A later start whose title data lacks a key drops that override; a malformed block keeps
        // the values it would set.
        PlayfabConnection.TitleData = new Dictionary<string, string> { { "cupid", "{\"delay\": " } };
        Scene.Boot(root);
        // Card pack cost returns to 600, while the heal time stays 7200 and the cupid delay stays
        // 5.
        Assert.Equal(600, GlobalSettings.GetValue(Category.CARD_PACK_COST));
        Assert.Equal(7200, GlobalSettings.GetValue(Category.AD_HEAL_TIME));
        Assert.Equal(5, GlobalSettings.GetValue(Category.CUPID_DELAY));
        Assert.Equal("spring", GlobalSettings.GetString(GlobalSettings.LIVE_EVENTS));
    }

    [Fact]
    public void AnalyticsResourcesOverridePlayfabAndFallThroughWhenCleared()
    {
        var root = Scene.NewDataRoot();
        Analytics.Instance = new Analytics();
        PlayfabConnection.TitleData = new Dictionary<string, string> { { "rushConfirmation", "40" } };
        Scene.Boot(root);
        Assert.Equal(40, GlobalSettings.GetValue(Category.RUSH_CONFIRM_THRESHOLD));

        Scene.Settings("rush.threshold", 12, "rush.version", "b", "scenario_two.tag", "winter");
        Assert.Equal(12, GlobalSettings.GetValue(Category.RUSH_CONFIRM_THRESHOLD));
        // rush.version sets the letter in the RUSH slot of the 32-letter A/B string, while GARDEN
        // keeps the 'x' that Boot filled in.
        Assert.Equal('b', GlobalSettings.AbTest[(int)GlobalSettings.SwrveResourceId.RUSH]);
        Assert.Equal('x', GlobalSettings.AbTest[(int)GlobalSettings.SwrveResourceId.GARDEN]);
        Assert.Equal("winter", GlobalSettings.ScenarioGroupId);

        // Null analytics data changes nothing.
        GlobalSettings.ParseSwrve(null);
        Assert.Equal(12, GlobalSettings.GetValue(Category.RUSH_CONFIRM_THRESHOLD));

        // The overrides are saved: a new start without analytics resources still has them.
        PlayfabConnection.TitleData = new Dictionary<string, string>();
        Scene.Boot(root);
        Assert.Equal(12, GlobalSettings.GetValue(Category.RUSH_CONFIRM_THRESHOLD));

        Scene.Settings("rush.version", "c");
        // Once the resources no longer carry rush.threshold, the saved 12 gives way to 26; without
        // scenario_two, the group returns to DEFAULT_SCENARIO.
        Assert.Equal(26, GlobalSettings.GetValue(Category.RUSH_CONFIRM_THRESHOLD));
        Assert.Equal(GlobalSettings.DEFAULT_SCENARIO, GlobalSettings.ScenarioGroupId);
    }
}
