/*
 * Runs a timed island event. It keeps a small progress record as JSON in the collection, derives a
 * state from the record's start time and the visit timing, and drives explores, stories and an
 * island view from changes of that state. On each game change, OnGameChanged stops the running
 * coroutines and reloads settings and data. WaitForGameLoad then waits for the game and the clock,
 * passes the tease and activation gates, and starts TickWait, which calls Tick once per second.
 * Tick recalculates the state and acts only when its type changes. GetState also ticks on demand,
 * and onStageChange feeds CheckEnd, which records stage progress.
 */
using UnityEngine;
using GameData;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using DriftwoodIsland.Data;
using DriftwoodIsland;
using DriftwoodIsland.Logic;
using LocationExtension = DriftwoodIsland.Logic.LocationExtension;


/// <summary>
/// Progress record, serialized with JsonUtility under DAMSEL_TAG by Save and read back by LoadData.
/// </summary>
[Serializable]
public class DamselData
{
    /// <summary>
    /// Seconds after Hourglass.EPOCH. GetStart and CalculateState turn it back into a DateTime, and
    /// a value below 1 makes WaitForGameLoad start a fresh visit through ResetData.
    /// </summary>
    public double startTime;
    /// <summary>
    /// CheckEnd stores values from 2 to 8, and ResetData sets 1. SpawnIsles uses at least 1 once
    /// the castle has been shown.
    /// </summary>
    public int currentStage;
    /// <summary>
    /// Save writes nothing while this is false. LoadData and ResetData set it to true.
    /// </summary>
    public bool isInitiated;
    public bool isTeased;
    public bool isShownCastle;
    public bool isStarted;
    public bool isShownQuarries;
    public bool isCompleted;
    public bool isRewarded;
    /// <summary>
    /// Keeps the fail story to one showing per visit. Tick clears it each time the state becomes
    /// Active.
    /// </summary>
    public bool seenOutro;

    public DamselData()
    {
    }
    public override string ToString()
    {
        return string.Format("start time: {0}, current stage: {1}, isTeased: {2}, isShownCastle: {3}, isStarted: {4}, isRewarded: {5}, isCompleted: {6}, seenOutro: {7}, showQuarries: {8}", startTime, currentStage, isTeased, isShownCastle, isStarted, isRewarded, isCompleted, seenOutro, isShownQuarries);
    }
}

/// <summary>
/// Concrete subclasses of the generic UnityEvent, so the static events below can be created and
/// listened to.
/// </summary>
public class DamselStateEvent : UnityEvent<DamselState> { }
public class DamselStageEvent : UnityEvent<int> { }

public class DamselManager : MonoBehaviour
{

    /// <summary>
    /// Collection key for the DamselData JSON. SETTINGS_LOCAL holds the last settings used, and
    /// UpdateSettings prefers that copy over the global settings until ResetData forces a fresh
    /// read.
    /// </summary>
    const string DAMSEL_TAG = "damselEvent";
    const string SETTINGS_LOCAL = "localDamselSettings";

    /// <summary>
    /// ResetData removes each of these from the story manager, from the collection, from the main
    /// explore and from every quarry explore, so a new visit starts with no leftover stories.
    /// </summary>
    private List<string> damselStoryIds = new List<string>()
	{
		"story_damsel_start",
		"story_damsel_start_retry",

		"story_damsel_riddle_1",
		"story_damsel_riddle_1_return",

		"story_damsel_riddle_2",
		"story_damsel_riddle_2_return",

		"story_damsel_riddle_3",
		"story_damsel_riddle_3_return",

		"story_damsel_riddle_4",
		"story_damsel_riddle_4_return",

		"story_damsel_riddle_5",
		"story_damsel_riddle_5_return",

		"story_damsel_riddle_6",
		"story_damsel_riddle_6_return",

		"story_damsel_riddle_7",
		"story_damsel_riddle_7_return",

		"story_marble_long_1",
		"story_marble_long_2",
		"story_marble_long_3",
		"story_marble_long_1_upgrade",
		"story_marble_long_2_upgrade",
		"story_marble_long_3_upgrade",

		"story_marble_short_1",
		"story_marble_short_2",
		"story_marble_short_3",
		"story_marble_short_1_upgrade",
		"story_marble_short_2_upgrade",
		"story_marble_short_3_upgrade",

		"story_marble_manual_fight_easy",
		"story_marble_manual_fight_hard",
		"story_marble_manual_mine"
    };

    /// <summary>
    /// Set in Awake. GetState returns a default state while this is null.
    /// </summary>
    public static DamselManager instance;
	
	[Header("Common Settings")]
	public DamselCommonSettings _commonSettings;

	[Header("Settings and data")]
	[SerializeField] private DamselSettings _settings;
    [SerializeField] private DamselData _data;
    /// <summary>
    /// Tick replaces this with the result of CalculateState and compares the old and new Type to
    /// detect transitions.
    /// </summary>
    private DamselState _state;

    /// <summary>
    /// The main event location. Tick does nothing while it is null or locked. The other two
    /// explores are resolved by GetExplores from the ids in the common settings.
    /// </summary>
    public Explore _explore;
    private Explore _conditionExplore;
    private Explore _teaseExplore;

    /// <summary>
    /// Rebuilt from unlockList on every call to GetExplores. Entries are stored even when the
    /// lookup returns null.
    /// </summary>
    private List<Explore> quarryExplores;

    [SerializeField] GameObject DamselIsland;
    /// <summary>
    /// Created only once, by SpawnIsles, under the explore view content.
    /// </summary>
    [HideInInspector] public DamselIsleView IsleView;

    public static DamselStateEvent onStateChange = new DamselStateEvent();
    public static DamselStageEvent onStageChange = new DamselStageEvent();

    /// <summary>
    /// Kept between calls: when no local string is found, UpdateSettings reuses the value parsed
    /// earlier.
    /// </summary>
    DamselSettings savedSettings;

    /// <summary>
    /// Handles kept so that OnGameChanged and WaitForGameLoad can stop a previous run before
    /// starting another.
    /// </summary>
    IEnumerator _waitForGameLoad;
    IEnumerator _tick;

    const float _tickWaitSeconds = 1f;

    private int slotId;

	/// <summary>
	/// False from OnGameChanged until WaitForGameLoad reaches its end. The completed path leaves it
	/// false.
	/// </summary>
	public bool isReady;

	[SerializeField] private bool up = false;
	[SerializeField] private bool down = false;

	[SerializeField] private bool reset = false;

    [SerializeField] private bool showQuarries = false;

    private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		// Registered once in Start. A global settings update reloads without forcing, so a stored
		// local copy still wins.
		GlobalSettings.OnUpdate.AddListener(() => UpdateSettings());
		Game.OnGameChanged.AddListener(OnGameChanged);

        // Every stage broadcast, including the ones sent by SpawnIsles and ResetData, passes
        // through CheckEnd.
        onStageChange.AddListener(CheckEnd);
    }

    public DateTime GetStart()
    {
        // The inverse of the startTime encoding used in ResetData.
        return Hourglass.EPOCH.Add(TimeSpan.FromSeconds(_data.startTime));
    }

    public DamselStateType GetCurrentState()
    {
        return _state.Type;
    }

    public void AddSlotID(int id)
    {
        this.slotId = id;
    }

    public int GetSlotID()
    {
        return slotId;
    }

    public bool HasStarted()
    {
        if (_data == null) return false;
        return _data.isStarted;
    }

    public bool IsCompleted()
    {
        return _data.isCompleted;
    }

    public bool IsTeased()
    {
        return _data.isTeased;
    }

    public bool ShownCastle()
    {
        return _data.isShownCastle;
    }

    /// <summary>
    /// Marks the quarries as revealed and removes their blacklist. Tick reads the same flag when it
    /// enters Active.
    /// </summary>
    public void ShowQuarry()
    {
        _data.isShownQuarries = true;

        BlacklistExplores(false);

        Save();
    }


    public void CastleWasShown()
    {
        _data.isShownCastle = true;

        // Tells the timer view to show its condition now that the castle has been seen.
        Game.ExploreView.damselTimer.ShowCondition();

        Save();
    }

    /// <summary>
    /// Stage 9 or higher marks the event complete, matching the stage 9 that SpawnIsles uses for a
    /// completed view. Stages 2 to 8 are stored, and 0 or 1 are ignored. For example, 5 saves
    /// currentStage 5, and 9 saves isCompleted.
    /// </summary>
    void CheckEnd(int stage)
    {
        if (stage > 8)
        {
            _data.isCompleted = true;
            Save();

        } else if (stage > 1 && _data != null)
        {
            _data.currentStage = stage;
            Save();
        }
    }

    /// <summary>
    /// The forced path parses the global DAMSEL_SETTINGS and falls back to a default DamselSettings
    /// when parsing throws. The unforced path uses the SETTINGS_LOCAL copy and forces only when
    /// none is available. Save later writes the chosen settings back locally.
    /// </summary>
    void UpdateSettings(bool forceUpdate = false)
    {
        if (forceUpdate)
        {
            string damselSettingsString = GlobalSettings.GetString(GlobalSettings.DAMSEL_SETTINGS, null);
            try
            {
                _settings = JsonUtility.FromJson<DamselSettings>(damselSettingsString);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                _settings = new DamselSettings();
            } 
            
        } else
        {
            string savedSettingsString = null;

            if (Collection.TryGetString(SETTINGS_LOCAL, out savedSettingsString))
            {
                try
                {
                    savedSettings = JsonUtility.FromJson<DamselSettings>(savedSettingsString);
                } catch
                {
                    savedSettings = null;
                }
            }

            if (savedSettings == null)
            {
                // Recurses only once, because the forced branch never calls back into this method.
                UpdateSettings(true);
            } else
            {
                _settings = savedSettings;
            }
        }
    }

    /// <summary>
    /// The ready argument is not read. Running coroutines are stopped first so that a wait or tick
    /// from the previous game cannot act on the new one's data.
    /// </summary>
    void OnGameChanged(bool ready)
    {
		isReady = false;

		if (_tick != null)
		{
			StopCoroutine(_tick);
			_tick = null;
		}

		if (_waitForGameLoad != null)
        {
			StopCoroutine(_waitForGameLoad);
			_waitForGameLoad = null;
		}

		if (!Hourglass.IsEnforced)
        {
            CancelAll();

            _state.Type = DamselStateType.None;

            // Only missing references are filled in, so existing values on the state are kept.
            if (_state.Common == null) _state.Common = _commonSettings;
            if (_state.Data == null) _state.Data = _data;
            if (_state.Settings == null) _state.Settings = _settings;

            onStateChange.Invoke(_state);            
        }

        // Loaded before the wait so that CheckSettings can pass.
        UpdateSettings(false);

        BeforeWaitForGameLoad();
 
        StartCoroutine(_waitForGameLoad = WaitForGameLoad());
	}

    /// <summary>
    /// Runs only when the clock is not enforced. It reloads the data and hides the main and quarry
    /// explores behind a None state. For an event that has already started, it also resolves the
    /// explores and blacklists them before the coroutine waits.
    /// </summary>
    public void BeforeWaitForGameLoad()
    {
        if (Hourglass.IsEnforced) return;

        LoadData();

        CancelAll();

        _state.Type = DamselStateType.None;

        if (_state.Common == null) _state.Common = _commonSettings;
        if (_state.Data == null) _state.Data = _data;
        if (_state.Settings == null) _state.Settings = _settings;

        if (_data.isStarted)
        {
            GetExplores();

            _explore.Blacklist(true);
            BlacklistExplores(true);

            Game.ExploreView.UpdateFogOfWar();
            Game.ExploreView.Refresh();

            if (_tick != null) StopCoroutine(_tick);
        }
        onStateChange.Invoke(_state);
    }

	/// <summary>
	/// Ticks first so callers get a state that reflects the current time.
	/// </summary>
	public static DamselState GetState()
	{
		if (instance != null)
			instance.Tick();

		return instance != null ? instance._state : default(DamselState);
	}

    private void TryToUpgradeData()
    {
        if (_data == null) return;
        if (_settings == null) return;
        if (_commonSettings == null) return;

        if (_state.Type == DamselStateType.None) return;
    }

	private void UpdateData(DamselData data, DamselSettings settings, DamselCommonSettings common)
    {
        if (data == null || settings == null || common == null) return;      

        Game.Instance.ScheduleAutoSave();
    }

    /// <summary>
    /// Passes only when the explore is present and unlocked and CheckCondition holds. The side
    /// effects below run only when the state type changes, but onStateChange fires on every tick
    /// that gets past the gates.
    /// </summary>
    private void Tick()
	{
		if (_explore == null || _explore.IsLocked())
        {
            return;
        }

        if (!CheckCondition()) return;

        // The isle view is created lazily in case this run started before SpawnIsles was reached.
        if (_data.isStarted && IsleView == null)
        {
            SpawnIsles();
        }

        TryToUpgradeData();

        DamselStateType lastStateType = _state.Type;

        _state = CalculateState(_data, _settings, _commonSettings);

		if (_state.Type != lastStateType)
		{
			if (_state.Type == DamselStateType.Finished)
            {
                _explore.Blacklist(true);
                BlacklistExplores(true);
                Game.ExploreView.UpdateFogOfWar();
                Game.ExploreView.Refresh();
                // Finished is final, so the one-second loop is stopped.
                StopCoroutine(_tick);

                onStateChange.Invoke(_state);
                return;
            }

			if (_state.Type == DamselStateType.None)
            {
                CancelAll();
                
                _explore.Blacklist(true);
                BlacklistExplores(true);
                Game.ExploreView.UpdateFogOfWar();
                Game.ExploreView.Refresh();

                StopCoroutine(_tick);

                onStateChange.Invoke(_state);

                // The offline story plays only when an active visit drops straight to None.
                if (lastStateType == DamselStateType.Active)
                {
                    StoryManager.CreateStory(_commonSettings.storyOfflineId, _explore, null, 10000, true);
                }
            }

            // Between visits, resets the view, cancels work on the main explore and hides all
            // locations. If the visit just ended, the fail story plays once.
            if (_state.Type == DamselStateType.Waiting)
            {
                if (IsleView != null)
                {
                    IsleView.Reset();
                }

                Work.Cancel(_explore);

                _explore.Blacklist(true);
                BlacklistExplores(true);


                Game.ExploreView.Refresh();

                if (!_data.seenOutro && lastStateType == DamselStateType.Active)
                {
                    _data.seenOutro = true;

                    StoryManager.CreateStory(_commonSettings.storyEndedId, _explore, null, 100, true);

                    Game.Instance.ScheduleAutoSave();
                }

            }

            // Clears seenOutro so the next ending shows the fail story. Quarries stay hidden until
            // ShowQuarry has run. Coming from Reset, the repeat intro story plays.
            if (_state.Type == DamselStateType.Active)
            {
                if (_explore != null)
                {
                    Game.ExploreView.Refresh();
                }

                _data.seenOutro = false;

                BlacklistExplores(!_data.isShownQuarries);

                if (_explore.IsBlacklisted())
                {
                    _explore.Blacklist(false);
                    Game.ExploreView.UpdateFogOfWar();
                    Game.ExploreView.Refresh();
                }

                if (lastStateType == DamselStateType.Reset)
                {
                    StoryManager.CreateStory(_commonSettings.storyRepeatId, _explore, null, 100, true);
                }
            }

            // Plays the fail story unless it has been seen, then starts a new visit. ResetData
            // puts startTime one second in the past, so the next tick computes Active and plays
            // storyRepeatId.
            if (_state.Type == DamselStateType.Reset)
            {

                if (lastStateType == DamselStateType.None || lastStateType == DamselStateType.Active)
                {
                    if (!_data.seenOutro) { 
                        StoryManager.CreateStory(_commonSettings.storyEndedId, _explore, null, 100, true);
                    }
                }

                _data = ResetData();

                if (IsleView != null)
                {
                    IsleView.Reset();
                }
            }
		}
        onStateChange.Invoke(_state);
    }

	bool CheckSettings()
	{
		return _settings != null;
	}

	/// <summary>
	/// Requires the enforced clock as well as the ratio of the tease explore's Current to Max
	/// amount reaching 0.5.
	/// </summary>
	bool CheckToTease()
	{
		return Hourglass.IsEnforced && _teaseExplore.Discover.Amount.Current / _teaseExplore.Discover.Amount.Max >= 0.5f;
	}

	/// <summary>
	/// Activation needs the condition explore to be fully discovered.
	/// </summary>
	bool CheckToActivate()
	{
		return Hourglass.IsEnforced && _conditionExplore.Discover.Amount.IsFull();
	}

	/// <summary>
	/// The shared gate for WaitForGameLoad and Tick: the game is ready and not saving, the loader
	/// exists, game data and cookbook are loaded, no upgrade is pending, and the clock is checked
	/// and enforced.
	/// </summary>
	bool CheckCondition()
	{
		return Game.Instance != null && Game.IsReady && !Game.IsSaving &&
			Loader.Instance != null &&
			Collection.IsGameDataLoaded && Collection.IsCookBookLoaded && !Collection.DoUpgrade &&
			Hourglass.IsChecked && Hourglass.IsEnforced;
	}

    void ResetTriggers()
    {
        _explore.Memory = null;
    }

    /// <summary>
    /// A reward counts as unlocked when any person in rewardList is unlocked. When the event is
    /// completed but no reward is unlocked, the win story is created again on the tease explore. An
    /// unlocked reward marks the event completed, but nothing is saved here.
    /// </summary>
    void CheckRewards()
    {
        bool isUnlocked = false;

        foreach (string rewardId in _commonSettings.rewardList)
        {
            isUnlocked = isUnlocked || !Collection.GetObject<Person>(rewardId).IsLocked();
        }

        if (_data.isCompleted && !isUnlocked)
        {
            StoryManager.CreateStory(_commonSettings.rewardStoryId, _teaseExplore, null, 0, true);
        }

        if (!_data.isCompleted && isUnlocked)
        {
            _data.isCompleted = true;
        }
    }

	/// <summary>
	/// Works in seconds after the start. With the default 300 s duration and 310 s delay, 100 s
	/// after start gives Active, 305 s gives Waiting, 320 s gives Reset, and a start in the future
	/// gives Waiting. A completed record always ends as Finished. Common is left unset on the
	/// returned state.
	/// </summary>
	public DamselState CalculateState(DamselData data, DamselSettings settings, DamselCommonSettings common)
	{
		DamselState state = new DamselState();
		state.Data = data;
		state.Settings = settings;

		if (!Hourglass.IsEnforced || data == null)
        {
            state.Type = DamselStateType.None;
        } else
        {
            DateTime now = Hourglass.ProjectedNow;

            DateTime startTime = Hourglass.EPOCH.AddSeconds(data.startTime);

            double delayTime = settings.Visit._delay - (now.Subtract(Hourglass.EPOCH).TotalSeconds - data.startTime);
            double durationTime = settings.Visit._duration - (now.Subtract(Hourglass.EPOCH).TotalSeconds - data.startTime);

            // The TimeSpan fields are rebuilt on every call from the double seconds, and the
            // comparisons below read them.
            settings.Visit.Delay = TimeSpan.FromSeconds(settings.Visit._delay);
            settings.Visit.Duration = TimeSpan.FromSeconds(settings.Visit._duration);

            if (startTime < now && now < startTime.Add(settings.Visit.Duration) && !_data.isCompleted)
            {
                state.Type = DamselStateType.Active;
            } else if (startTime < now && now > startTime.Add(settings.Visit.Delay) && now < startTime.Add(settings.Visit.Delay))
            {
                state.Type = DamselStateType.Waiting;
            } else if (startTime < now && now > startTime.Add(settings.Visit.Delay))
            {
                state.Type = DamselStateType.Reset;
            } else
            {
                state.Type = DamselStateType.Waiting;
            }

            if (data.isCompleted)
            {
                state.Type = DamselStateType.Finished;
            }
        }
		
		return state;
	}

    /// <summary>
    /// Each single explore is looked up only while its field is null. The quarry list is rebuilt on
    /// every call.
    /// </summary>
    void GetExplores()
    {
        if (_teaseExplore == null)
        {
            _teaseExplore = Collection.GetObject<Explore>(_commonSettings.teaseExploreid);
        }

        if (_conditionExplore == null)
        {
            _conditionExplore = Collection.GetObject<Explore>(_commonSettings.unlockExploreId);
        }

        if (_explore == null)
        {
            _explore = Collection.GetObject<Explore>(_commonSettings.damselExploreId);
        }

        quarryExplores = new List<Explore>();
        foreach (string exploreId in _commonSettings.unlockList)
        {
            Explore exp = Collection.GetObject<Explore>(exploreId);
            quarryExplores.Add(exp);
        }
        
    }

    /// <summary>
    /// The steps wait in order: the game, then settings, then the tease, then activation. Each gate
    /// sets its flag and saves before creating its story, so a reload skips gates already passed.
    /// </summary>
    IEnumerator WaitForGameLoad()
    {
        GetExplores();

        yield return new WaitUntil(CheckCondition);
		    yield return new WaitUntil(CheckSettings);

        LoadData();

        CheckRewards();

        // A completed event shows the stage 9 isle and stops here, without registering the
        // interrupt check or starting the tick.
        if (_data.isCompleted)
        {
            _state.Type = DamselStateType.Finished;
            _state.Data = _data;
            _state.Common = _commonSettings;

            SpawnIsles();

            onStateChange.Invoke(_state);
            yield break;
        }

        if (!_data.isTeased)
        {
            yield return new WaitUntil(CheckToTease);

            _data.isTeased = true;

            Save();

            StoryManager.CreateStory(_commonSettings.storyTeaseId, _teaseExplore, null, 0, true);
        }

        // A castle already shown implies at least stage 1.
        if (_data.isShownCastle && _data.currentStage == 0)
        {
            _data.currentStage = 1;
        }

        SpawnIsles();

        if (!_data.isStarted && _data.isTeased)
        {
            yield return new WaitUntil(CheckToActivate);

            _data.isStarted = true;

            Save();
            StoryManager.CreateStory(_commonSettings.storyIntroId, _conditionExplore, null, 0, true);

			// SpawnIsles above has already created IsleView.
			IsleView.JustShow();
			AnalyticsManager.DamselStart();
        }

		if (_tick != null)
		{
			StopCoroutine(_tick);
			_tick = null;
		}

        // Registered each time the sequence reaches this point.
        StoryManager.AddInteruptable(CheckInterupt);

        Load();

        // Fresh data has startTime 0, so the first visit begins here.
        if (_data.startTime < 1)
        {
            _data = ResetData();
        }

        StartCoroutine(_tick = TickWait());

	    isReady = true;
	}

    /// <summary>
    /// Returns true only for interruptible books located at the main explore or a quarry while the
    /// state is None or Waiting. The win story is always excluded. Calling GetState also runs a
    /// tick.
    /// </summary>
    bool CheckInterupt(StoryBook book)
    {
        if (!book.HasInteruptable) return false;

        DamselState state = GetState();

        if (book.Location != null && book.Id == "story_damsel_win") return false;

        if (state.Data != null && book.Location != null)
        {
            if (book.Location.Id == _explore.Id || _commonSettings.unlockList.Contains(book.Location.Id))
            {
                if (state.Type == DamselStateType.None || state.Type == DamselStateType.Waiting)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Unlocks the main explore and every non-null quarry, then rereads the data from the
    /// collection before refreshing the game.
    /// </summary>
    void Load()
	{
        GetExplores();

        if (_explore != null && _explore.IsLocked())
        {
            _explore.Unlock();
        }

        foreach (Explore exp in quarryExplores)
        {
            if (exp != null && exp.IsLocked())
            {
                exp.Unlock();
            }
        }

		LoadData();

		Game.Instance.Refresh();
	}

    /// <summary>
    /// Parses the same stored record as LoadData but leaves _data untouched and returns null when
    /// the record is missing or cannot be parsed.
    /// </summary>
    DamselData TryToLoadData()
    {
        DamselData tempData = null;
        string dataString = null;

        if (Collection.TryGetString(DAMSEL_TAG, out dataString))
        {
            try
            {
                tempData = JsonUtility.FromJson<DamselData>(dataString);
            }
            catch
            {

            }
        }

        return tempData;
    }

	/// <summary>
	/// When the record is missing or cannot be parsed, new data is created with isInitiated set, so
	/// Save will write it, and seenOutro set, so no fail story plays before the first active visit.
	/// </summary>
	void LoadData()
	{
		_data = null;

		string dataString = null;

		if (Collection.TryGetString(DAMSEL_TAG, out dataString))
		{
			try
			{
				_data = JsonUtility.FromJson<DamselData>(dataString);
			} catch
			{

			}
		}

		if (_data == null)
		{
			_data = new DamselData();
            _data.isInitiated = true;
            _data.seenOutro = true;
        }
	}

    /// <summary>
    /// Pulls fresh global settings, removes every event story and resets the progress fields. It
    /// then restarts the clock, clears the explore memory and saves. The same _data object is
    /// changed and returned.
    /// </summary>
    DamselData ResetData()
    {
        UpdateSettings(true);

        foreach (string storyId in damselStoryIds)
        {
            StoryManager.DestroyStory(storyId);
            Collection.RemoveStory(storyId);
            LocationExtension.RemoveStory(_explore, storyId);

            foreach (Explore exp in quarryExplores)
            {
                LocationExtension.RemoveStory(exp, storyId);
            }
        }

        _data.isInitiated = true;
        _data.currentStage = 1;
        _data.isShownQuarries = false;

        
        // With the castle shown, the view restarts at stage 1. Otherwise the view goes to 0 and
        // stage 1 is broadcast, which CheckEnd ignores.
        if (IsleView != null && _data != null)
        if (_data.isShownCastle) {
                IsleView.currentStage =  1;
        } else {
                IsleView.currentStage = 0;
                onStageChange.Invoke(_data.currentStage);
                
        }
        // One second in the past, so startTime < now already holds on the next CalculateState.
        _data.startTime = Hourglass.ProjectedNow.Subtract(Hourglass.EPOCH).TotalSeconds - 1;

        _explore.IsNew = true;

        ResetTriggers();
		
        Save();
        return _data;
    }

    /// <summary>
    /// One WaitForSeconds object is reused, and the loop runs until StopCoroutine ends it.
    /// </summary>
    IEnumerator TickWait()
	{
		WaitForSeconds waitSeconds = new WaitForSeconds(_tickWaitSeconds);

		while (true)
		{
			Tick();
			yield return waitSeconds;
		}
	}

	/// <summary>
	/// Writes only when settings and data exist and the data is initiated. Each JSON string is
	/// parsed back as a check before it is stored. The data is stored only under the enforced
	/// clock, while the settings are stored either way. An autosave is scheduled only when the
	/// settings check passes.
	/// </summary>
	public void Save()
	{
		if (_settings == null) return;

		if (_data == null) return;

        if (!_data.isInitiated) return;

		string dataString = JsonUtility.ToJson(_data);

        DamselData dataTest = null;

        try
        {
            dataTest = JsonUtility.FromJson<DamselData>(dataString);
        }
        catch (Exception e)
        {
            dataTest = null;
        }
        
        if (dataTest == null) return;

        if (Hourglass.IsEnforced)
        {
            Collection.TrySetString(DAMSEL_TAG, dataString);
        }

        string settingsString = JsonUtility.ToJson(_settings);

        DamselSettings settingsTest = null;

        try
        {
            settingsTest = JsonUtility.FromJson<DamselSettings>(settingsString);
        }
        catch (Exception e)
        {
            settingsTest = null;
        }
        
        if (settingsTest == null) return;

        Collection.TrySetString(SETTINGS_LOCAL, settingsString);

        Game.Instance.ScheduleAutoSave();        
    }

	/// <summary>
	/// Creates at most one view. A completed event starts at stage 9, a shown castle at
	/// currentStage but at least 1, and a teased event at 0 with stage 1 broadcast. Other cases are
	/// not initialised. Moving the view to the first sibling draws it behind the other content.
	/// </summary>
	void SpawnIsles()
    {
        if (IsleView != null) return;

		IsleView = Instantiate(DamselIsland, Game.ExploreView.GetContent()).GetComponent<DamselIsleView>();

		if (_data.isCompleted)
		{
			IsleView.Init(9);
		}
		else if (_data.isShownCastle)
		{
			IsleView.Init(Mathf.Max(1, _data.currentStage));
		}
		else if (_data.isTeased && !_data.isShownCastle)
		{
			IsleView.Init(0);

            onStageChange.Invoke(1);
		}

		IsleView.rectTransform.SetAsFirstSibling();
	}

	/// <summary>
	/// The nested conditions reduce to a change only where the current blacklist status differs
	/// from state. For example, a blacklisted quarry with state false is unblacklisted.
	/// Blacklisting also cancels work on that quarry.
	/// </summary>
	void BlacklistExplores(bool state)
	{
        if (quarryExplores == null) return;

            foreach (Explore exp in quarryExplores)
            {

                bool isBlacklisted = exp.IsBlacklisted();

                if (exp != null)
                if (isBlacklisted || state)
                if (!isBlacklisted || !state)
                {
                    exp.Blacklist(state);
                    if (state)
                    {
                        Work.Cancel(exp);

                    }
                }

            }
	}

    /// <summary>
    /// Stops work on the main explore and hides it and all quarries, then refreshes the fog of war
    /// and the view.
    /// </summary>
    void CancelAll()
    {
        Work.Cancel(_explore);

        _explore.Blacklist(true);
        BlacklistExplores(true);

        Game.ExploreView.UpdateFogOfWar();
        Game.ExploreView.Refresh();
    }
}
