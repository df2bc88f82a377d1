/*
 * Boots to a ready game with its data loaded and stores a string. It lets the scheduled autosave
 * run, then restarts on the same data folder and reads the string back.
 */
using DriftwoodIsland;
using DriftwoodIsland.Data;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void BootReachesReadyAndSavedStringsSurviveARestart()
    {
        var root = Scene.NewDataRoot();
        Scene.Boot(root);
        Assert.True(Game.IsReady);
        Assert.True(Collection.IsGameDataLoaded);
        Assert.NotNull(Collection.GetObject<Explore>("explore_waterfall"));

        Collection.TrySetString("note", "kept");
        Game.Instance.ScheduleAutoSave();
        Engine.Run(0.2f);

        Scene.Boot(root);
        string value;
        Assert.True(Collection.TryGetString("note", out value));
        Assert.Equal("kept", value);
    }
}
