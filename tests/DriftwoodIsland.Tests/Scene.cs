using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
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

    public static TextMeshProUGUI Boot(string dataRoot = null)
    {
        Engine.Reset();
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
        Engine.DataRoot = dataRoot ?? NewDataRoot();
        // A new process: the static state of the game's classes begins anew.
        foreach (var type in new[] { typeof(GlobalSettings), typeof(DamselManager), typeof(Game), typeof(ShopManager) })
            type.TypeInitializer.Invoke(null, null);
        typeof(BillingManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        var title = Program.CreateScene();
        Engine.Run(1f);
        return title;
    }
}
