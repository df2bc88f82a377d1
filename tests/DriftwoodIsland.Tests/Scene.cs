using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using Kongregate;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

// The game keeps static state (Collection, GlobalSettings, Localization): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program anew on the Host's scene, with its saved data in the given folder.
/// </summary>
public static class Scene
{
    public static string NewDataRoot()
    {
        return Path.Combine(Path.GetTempPath(), "DriftwoodIsland.Tests", Guid.NewGuid().ToString("N"));
    }

    /// <summary>
    /// Without a data folder, a new player in a new world: the services' stand-ins start empty.
    /// With one, a restart: they keep what a test handed them. beforeScene runs on the new
    /// static state, before the scene starts.
    /// </summary>
    public static TextMeshProUGUI Boot(string dataRoot = null, Action beforeScene = null)
    {
        if (dataRoot == null)
        {
            PlayfabConnection.TitleData = new Dictionary<string, string>();
            Analytics.Instance = new Analytics();
        }
        Engine.Reset();
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        Engine.DataRoot = dataRoot ?? NewDataRoot();
        // A new process: the game's static state as its static constructors leave it.
        foreach (var field in new[] { "valuesSwrve", "valuesPlayfab" })
            Array.Fill((int[])Static(typeof(GlobalSettings), field).GetValue(null), -1);
        Static(typeof(GlobalSettings), "valuesABTest").SetValue(null, new string('x', 32).ToCharArray());
        Static(typeof(BillingManager), "_instance").SetValue(null, null);
        GlobalSettings.customStrings.Clear();
        GlobalSettings.OnUpdate = new UnityEvent();
        Localization.OnUpdate = new UnityEvent();
        Game.OnGameChanged = new UnityEvent<bool>();
        DamselManager.onStateChange = new DamselStateEvent();
        DamselManager.onStageChange = new DamselStageEvent();
        ShopManager.onBuy = new ShopManagerEvent();
        BuildManager.OnBeforeWork = new UnityEvent<Build, List<Person>>();
        GlobalSettings.Load();
        beforeScene?.Invoke();
        var title = Program.CreateScene();
        Engine.Run(1f);
        return title;
    }

    /// <summary>
    /// Hands the analytics stand-in its resources as "resource.attribute", value pairs.
    /// </summary>
    public static void Settings(params object[] pairs)
    {
        var resources = new Dictionary<string, Dictionary<string, string>>();
        for (int i = 0; i < pairs.Length; i += 2)
        {
            var key = ((string)pairs[i]).Split('.');
            if (!resources.ContainsKey(key[0])) resources[key[0]] = new Dictionary<string, string>();
            resources[key[0]][key[1]] = pairs[i + 1].ToString();
        }
        Analytics.Instance.SetResources(resources);
    }

    public static FieldInfo Static(Type type, string name)
    {
        return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static);
    }
}
