/*
 * Drives the damsel event through a booted scene: two explore locations' discover amounts are
 * raised to start it, then its state is moved through timed windows by pushing the game clock
 * forward with Hourglass.Check and running the engine. Each test instance redirects Console output
 * into its own StringWriter, so lines the game prints through Debug.Log can be counted, and
 * restores the console on Dispose. Boot reuses one data root per instance, so a second Boot in a
 * test acts as a restart that reads back what the earlier run saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DriftwoodIsland;
using DriftwoodIsland.Data;
using DriftwoodIsland.Logic;
using Kongregate;
using UnityEngine;
using Xunit;

public class DamselTests : IDisposable
{
    static readonly string[] Quarries = { "explore_marble_short", "explore_marble_manual", "explore_marble_long" };
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Shared by every Boot of this instance, so later boots in the same test start from what
    /// earlier ones left.
    /// </summary>
    readonly string root = Scene.NewDataRoot();

    public DamselTests()
    {
        Console.SetOut(log);
    }

    public void Dispose()
    {
        Console.SetOut(console);
    }

    static DamselManager Damsel { get { return DamselManager.instance; } }
    static Explore Get(string id) { return Collection.GetObject<Explore>(id); }

    /// <summary>
    /// Counts whole lines equal to line. Escaping makes dots and other regex characters match
    /// literally, and Multiline makes the anchors match at each line's start and end. The count
    /// covers everything printed since this instance was created, across all boots.
    /// </summary>
    int Logged(string line)
    {
        return Regex.Matches(log.ToString(), "^" + Regex.Escape(line) + "$", RegexOptions.Multiline).Count;
    }

    /// <summary>
    /// A start whose remote settings hold the event's settings (here its defaults).
    /// </summary>
    void Boot()
    {
        // A fresh Analytics on each boot, so its Events list holds only what this boot reported.
        Analytics.Instance = new Analytics();
        PlayfabConnection.TitleData = new Dictionary<string, string> { { GlobalSettings.DAMSEL_SETTINGS, "{}" } };
        Scene.Boot(root);
    }

    /// <summary>
    /// The same two steps that open EventRunsFromTeaseToFinished: the waterfall at 5 gives the
    /// tease story and the valley at 10 the intro that starts the event, each followed by an engine
    /// run so it is handled before the next.
    /// </summary>
    static void Discover()
    {
        Get("explore_waterfall").Discover.Amount.Current = 5;
        Engine.Run(0.5f);
        Get("explore_valley").Discover.Amount.Current = 10;
        Engine.Run(0.5f);
    }

    /// <summary>
    /// Moves game time to this many seconds from now and lets the event tick.
    /// </summary>
    static void At(double seconds)
    {
        // The offset counts from the real clock at each call, not from the previous At, so At(301)
        // then At(312) mean about 301 and 312 seconds after the event started.
        Hourglass.Check(DateTime.UtcNow.AddSeconds(seconds));
        Engine.Run(1.5f);
    }

    /// <summary>
    /// True when every id is blacklisted, and true for no ids at all.
    /// </summary>
    static bool Hidden(params string[] ids) { return ids.All(id => Get(id).IsBlacklisted()); }

    [Fact]
    public void EventRunsFromTeaseToFinished()
    {
        Boot();
        Engine.Run(1f);
        // Before any discovery the event is not even teased.
        Assert.False(Damsel.IsTeased());
        Get("explore_waterfall").Discover.Amount.Current = 5;
        Engine.Run(0.5f);
        Assert.Equal(1, Logged("story story_damsel_tease at explore_waterfall"));
        // The tease alone neither advances the riddle stage nor starts the event.
        Assert.Equal(0, Damsel.IsleView.currentStage);
        Assert.False(Damsel.HasStarted());

        Get("explore_valley").Discover.Amount.Current = 10;
        Engine.Run(0.5f);
        Assert.Equal(1, Logged("story story_damsel_intro at explore_valley"));
        Assert.True(Damsel.IsleView.shown);
        Assert.Contains("damsel_start", Analytics.Instance.Events);
        Assert.Equal(DamselStateType.Active, Damsel.GetCurrentState());
        Assert.Equal(1, Logged("damsel event: Active"));
        // Starting unlocks the three quarries and the damsel location, but only the damsel
        // location is shown; ShowQuarry then reveals the first quarry.
        Assert.All(Quarries.Append("explore_damsel"), id => Assert.False(Get(id).IsLocked()));
        Assert.False(Get("explore_damsel").IsBlacklisted());
        Assert.True(Hidden(Quarries));
        Damsel.ShowQuarry();
        Assert.False(Get(Quarries[0]).IsBlacklisted());

        // With default settings the active part lasts about 300 seconds (see
        // StateFollowsTheVisitWindow), so at 301 s the event waits, hides all four locations and
        // plays the fail story once.
        At(301);
        Assert.Equal(DamselStateType.Waiting, Damsel.GetCurrentState());
        Assert.True(Hidden(Quarries.Append("explore_damsel").ToArray()));
        Assert.Equal(1, Logged("story story_damsel_fail at explore_damsel"));

        // Past about 310 s the window resets and a new one opens at once: the retry intro plays,
        // the fail story is not repeated, and the damsel location is shown again with the quarries
        // hidden.
        At(312);
        Assert.Equal(DamselStateType.Active, Damsel.GetCurrentState());
        Assert.Equal(1, Logged("damsel event: Reset"));
        Assert.Equal(1, Logged("story story_damsel_intro_retry at explore_damsel"));
        Assert.Equal(1, Logged("story story_damsel_fail at explore_damsel"));
        Assert.False(Get("explore_damsel").IsBlacklisted());
        Assert.True(Hidden(Quarries));

        Damsel.CastleWasShown();
        Assert.True(Game.ExploreView.damselTimer.showsCondition);
        // Eight solved riddles leave the event active; the ninth completes it and hides every
        // location.
        for (int stage = 1; stage <= 8; stage++)
            Damsel.IsleView.SolveRiddle();
        Engine.Run(1.5f);
        Assert.Equal(DamselStateType.Active, Damsel.GetCurrentState());
        Damsel.IsleView.SolveRiddle();
        Engine.Run(1.5f);
        Assert.True(Damsel.IsCompleted());
        Assert.Equal(DamselStateType.Finished, Damsel.GetCurrentState());
        Assert.True(Hidden(Quarries.Append("explore_damsel").ToArray()));
    }

    [Fact]
    public void StateFollowsTheVisitWindow()
    {
        Boot();
        var settings = new DamselSettings();
        // Builds data whose start lies ago seconds before the projected now, counted in seconds
        // since Hourglass.EPOCH; a negative ago puts the start in the future.
        Func<double, DamselStateType> state = ago => Damsel.CalculateState(
            new DamselData { startTime = (Hourglass.ProjectedNow - Hourglass.EPOCH).TotalSeconds - ago }, settings, new DamselCommonSettings()).Type;
        // With default settings, a start still 5 s ahead waits, 1 and 299 s ago are active, 301
        // and 309 s ago wait, and 311 s ago resets.
        Assert.Equal(new[] { DamselStateType.Waiting, DamselStateType.Active, DamselStateType.Active, DamselStateType.Waiting, DamselStateType.Waiting, DamselStateType.Reset },
            new double[] { -5, 1, 299, 301, 309, 311 }.Select(state));
        // A 10-second visit makes a start 11 s ago a waiting time, where the default would still
        // be active.
        settings.Visit._duration = 10;
        Assert.Equal(DamselStateType.Waiting, state(11));
        // Completion wins over the clock even with null common settings, and no data at all gives
        // None.
        Assert.Equal(DamselStateType.Finished, Damsel.CalculateState(new DamselData { isCompleted = true }, settings, null).Type);
        Assert.Equal(DamselStateType.None, Damsel.CalculateState(null, settings, null).Type);
    }

    [Fact]
    public void EndStoryOncePerWindowAndInterruptionsOutsideIt()
    {
        Boot();
        Discover();
        var closed = new List<string>();
        var damsel = Get("explore_damsel");
        // Riddle stories on the damsel location, the valley and the first quarry, each recording
        // its name when it closes; the win story stands for the reward.
        StoryManager.CreateStory("story_damsel_riddle_1", damsel, () => closed.Add("riddle"), 0, true);
        StoryManager.CreateStory("story_damsel_win", damsel, () => closed.Add("win"), 0, true);
        StoryManager.CreateStory("story_damsel_riddle_2", damsel, () => closed.Add("fixed"), 0, false);
        StoryManager.CreateStory("story_damsel_riddle_3", Get("explore_valley"), () => closed.Add("valley"), 0, true);
        StoryManager.CreateStory("story_damsel_riddle_4_return", Get(Quarries[0]), () => closed.Add("quarry"), 0, false);
        StoryManager.CreateStory("story_damsel_riddle_5", damsel, () => closed.Add("fifth"), 0, false);
        Engine.Run(0.5f);
        // Nothing closes while the window is open.
        Assert.Empty(closed);

        At(305);
        // Ending the window closes only the first riddle story and plays the fail story once.
        Assert.Equal(new[] { "riddle" }, closed);
        Assert.Equal(1, Logged("story story_damsel_fail at explore_damsel"));
        At(330);
        // At 330 s a new window is active and the fail story has not played again.
        Assert.Equal(DamselStateType.Active, Damsel.GetCurrentState());
        Assert.Equal(1, Logged("story story_damsel_fail at explore_damsel"));
        // Straight from an open window to the next one: the end story once, then the retry.
        At(700);
        Assert.Equal(2, Logged("story story_damsel_fail at explore_damsel"));
        Assert.Equal(2, Logged("story story_damsel_intro_retry at explore_damsel"));
        // The reset destroyed the window's riddles and took them off the map; the reward stays.
        Assert.Equal(new[] { "riddle", "fixed", "valley", "quarry", "fifth" }, closed);
        // The quarry's story is gone and the damsel location keeps only the end story, the retry
        // and the win story.
        Assert.False(Get(Quarries[0]).HasStories());
        Assert.Equal(new[] { "story_damsel_fail", "story_damsel_intro_retry", "story_damsel_win" }, damsel.Stories.Select(story => story.Id).OrderBy(id => id));
    }

    [Fact]
    public void RestartKeepsTheEventAndAnUnenforcedClockTurnsItOff()
    {
        Boot();
        Discover();
        Damsel.ShowQuarry();
        Engine.Run(0.5f);

        // A second Boot on the same root is a restart: the event is still active and the intro is
        // not replayed, the count staying at 1 across both runs.
        Boot();
        Engine.Run(1f);
        Assert.True(Damsel.HasStarted());
        Assert.Equal(DamselStateType.Active, Damsel.GetCurrentState());
        Assert.Equal(1, Logged("story story_damsel_intro at explore_valley"));
        // After the restart the second quarry is the one not hidden.
        Assert.False(Get(Quarries[1]).IsBlacklisted());

        // A null clock, announced through OnGameChanged, turns the event off: state None and every
        // location hidden.
        Hourglass.Check(null);
        Game.OnGameChanged.Invoke(true);
        Engine.Run(1f);
        Assert.Equal(DamselStateType.None, DamselManager.GetState().Type);
        Assert.True(Hidden(Quarries.Append("explore_damsel").ToArray()));
    }

    [Fact]
    public void RewardsDecideCompletion()
    {
        Boot();
        Discover();
        // Unlocking the reward person alone, announced through OnGameChanged, counts as
        // completion.
        Collection.GetObject<Person>("person_damsel_witch").Unlock();
        Game.OnGameChanged.Invoke(true);
        Engine.Run(1f);
        Assert.True(Damsel.IsCompleted());
        Assert.Equal(DamselStateType.Finished, Damsel.GetCurrentState());

        // Completed by the riddles, saved, and no reward person unlocked after a restart.
        Boot();
        Damsel.CastleWasShown();
        // Nine riddles from stage 0 complete the event; the next Boot reads that back, so the win
        // story plays once at the waterfall and the stage stays 9.
        for (int stage = 0; stage < 9; stage++)
            Damsel.IsleView.SolveRiddle();
        Engine.Run(0.5f);
        Boot();
        Engine.Run(1f);
        Assert.Equal(1, Logged("story story_damsel_win at explore_waterfall"));
        Assert.Equal(9, Damsel.IsleView.currentStage);
        Assert.Equal(DamselStateType.Finished, Damsel.GetCurrentState());
    }
}
