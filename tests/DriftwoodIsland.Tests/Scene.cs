using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using Kongregate;
using TMPro;
using UnityEngine;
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
        // A new process: the static state of the game's classes begins anew.
        foreach (var type in new[] { typeof(GlobalSettings), typeof(DamselManager), typeof(Game), typeof(ShopManager) })
            type.TypeInitializer.Invoke(null, null);
        typeof(BillingManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        beforeScene?.Invoke();
        var title = Program.CreateScene();
        Engine.Run(1f);
        return title;
    }
}
