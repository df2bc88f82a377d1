/*
 * Plain serializable settings that DamselManager reads. They hold explore, story and reward person
 * ids, plus per-visit timing that CalculateState turns into TimeSpans.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class DamselCommonSettings
{
    [Header("Switch event state")]
    public bool forceSwitch;
    public DamselStateType forcedType = DamselStateType.None;

    [Header("Setup")]
    public string teaseExploreid = "explore_waterfall";
    public string unlockExploreId = "explore_valley";

    public string damselExploreId = "explore_damsel";

    [Header("Stories")]
    public string storyTeaseId = "story_damsel_tease";
    public string storyIntroId = "story_damsel_intro";
    public string storyRepeatId = "story_damsel_intro_retry";
    public string storyEndedId = "story_damsel_fail";
    public string storyOfflineId = "story_damsel_offline";

    /// <summary>
    /// Quarry explores that Load unlocks and that stay blacklisted except during an active visit
    /// after ShowQuarry. Stories located at them count in CheckInterupt.
    /// </summary>
    [Header("Unlock list")]
    public List<string> unlockList = new List<string>()
	{
		"explore_marble_short",
		"explore_marble_manual",
		"explore_marble_long"
	};

    /// <summary>
    /// CheckRewards treats any unlocked person here as completion of the event.
    /// </summary>
    [Header("Reward list")]
    public List<string> rewardList = new List<string>()
	{
		"person_damsel_witch",
		"person_damsel_princess"
	};

    public string rewardStoryId = "story_damsel_win";

}

[Serializable]
public class DamselVisitSettings
{
    /// <summary>
    /// Rebuilt by CalculateState from the seconds fields below, which are the ones read from the
    /// settings JSON.
    /// </summary>
    public TimeSpan Duration;

	public TimeSpan Delay;

	/// <summary>
	/// Seconds after the visit start. The state is Active until _duration has passed, Reset after
	/// _delay, and Waiting in the gap between them.
	/// </summary>
	public double _delay = 310;
	public double _duration = 300;

    public override string ToString()
    {
        return "_settings";
    }
}

[Serializable]
public class DamselSettings
{
	public DamselVisitSettings Visit = new DamselVisitSettings();

	public override string ToString()
	{
		return string.Format("[DamselSettings] - {0}", Visit);
	}
}
