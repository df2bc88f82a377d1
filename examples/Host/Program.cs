// The scene, playing Unity's part: creates the scene's objects with their components, sets the
// inspector references Unity would set, runs frames for the seconds given on the command line and
// prints the title label. The game's own log goes to the console as it runs.
using System;
using System.Globalization;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using TMPro;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        var title = CreateScene();
        Engine.Run(args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 5f);
        Console.WriteLine("title label: " + title.text);
    }

    /// <summary>
    /// Creates the scene's objects and returns its title label.
    /// </summary>
    public static TextMeshProUGUI CreateScene()
    {
        new GameObject("Loader").AddComponent<Loader>();
        new GameObject("Game").AddComponent<Game>();
        new GameObject("StoryManager").AddComponent<StoryManager>();

        var island = new GameObject("DamselIsland");
        island.AddComponent<DamselIsleView>();
        var damsel = new GameObject("DamselManager").AddComponent<DamselManager>();
        Engine.SetField(damsel, "DamselIsland", island);

        var shop = new GameObject("ShopManager").AddComponent<ShopManager>();
        Engine.SetField(shop, "buildCostCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        new GameObject("BillingManager").AddComponent<BillingManager>();
        new GameObject("ValuePackManager").AddComponent<ValuePackManager>();

        var title = new GameObject("Title").AddComponent<Localize>();
        title.SetText(1000);
        return title.GetComponent<TextMeshProUGUI>();
    }
}
