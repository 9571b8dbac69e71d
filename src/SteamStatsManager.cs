/*
 * Mirrors a fixed set of Steam user stats in memory, counts game events into them, writes them
 * back to Steam and sets Steam achievements. The first successful initialization registers the
 * Steam callbacks and builds the event-to-stat table. Update then asks for the current stats until
 * that request call succeeds, and the received callback loads each value and marks the stats
 * valid. StateChanged and UnlockAchievement only set a dirty flag, and a later Update pushes every
 * stat and commits it, while the stored callback clears the flag.
 */
using System.Collections.Generic;
using Peglin.Achievements;
using Steamworks;
using UnityEngine;

public class SteamStatsManager : MonoBehaviour, IAchievementUnlocker
{
    protected Callback<UserStatsReceived_t> _UserStatsReceived;
    protected Callback<UserStatsStored_t> _UserStatsStored;

    /// <summary>
    /// Compared with each callback's m_nGameID, so results for other app ids are ignored.
    /// </summary>
    private CGameID _gameId;
    private SteamStat _statData;
    private int _numStats;
    private bool _initialized = false;
    /// <summary>
    /// Becomes true once RequestCurrentStats returns true; a false result leaves it clear, so
    /// Update asks again next frame.
    /// </summary>
    private bool _requestedStats = false;
    /// <summary>
    /// Set only by a successful stats-received callback. Until then StateChanged drops events and
    /// Update never stores, because the in-memory values are still their defaults.
    /// </summary>
    private bool _statsValid = false;
    /// <summary>
    /// Dirty flag. It is cleared only in the stored callback, so Update calls StoreStats every
    /// frame from the moment it is set until a store result arrives.
    /// </summary>
    private bool _storeStats = false;

    /// <summary>
    /// Maps each tracked StateChange to its stat. StateChanged indexes it directly, so only the
    /// fifteen keys added in Initialize may be passed.
    /// </summary>
    private Dictionary<StateChange, SteamStat> _steamStats;

    /// <summary>
    /// The first manager to run FullInit claims this; later ones leave it unchanged.
    /// </summary>
    public static SteamStatsManager Instance;

    private void OnEnable()
    {
        // FullInit runs on every enable until Initialize has succeeded, so re-enabling retries
        // when Steam was not ready earlier.
        if (!_initialized)
        {
            FullInit();
        }
    }

    private void FullInit()
    {
        // Persistence is requested before the Steam check, so the object survives scene loads even
        // when Steam is unavailable.
        DontDestroyOnLoad(this.gameObject);

        if (Instance == null)
        {
            Instance = this;
        }

        // Without Steam, _initialized stays false, which keeps UnlockAchievement on its local-only
        // path.
        if (!SteamManager.Initialized) { return; }

        if (!_initialized)
        {
            Initialize();
        }
    }

    private void Initialize()
    {
        _initialized = true;
        _gameId = new CGameID(SteamUtils.GetAppID());

        _UserStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
        _UserStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);

        _requestedStats = false;
        _statsValid = false;

        // All fifteen stats are INT, so StoreStats and OnUserStatsReceived take only their integer
        // branches for these entries.
        _steamStats = new Dictionary<StateChange, SteamStat>()
        {
            { StateChange.ENCOUNTER_BEATEN,     CreateSteamStat("encounters_beaten",        SteamStatTypes.INT) },
            { StateChange.LEVEL_1_BEATEN,       CreateSteamStat("tb_level1",                SteamStatTypes.INT) },
            { StateChange.LEVEL_2_BEATEN,       CreateSteamStat("tb_level2",                SteamStatTypes.INT) },
            { StateChange.ENEMY_BEATEN,         CreateSteamStat("enemies_beaten",           SteamStatTypes.INT) },
            { StateChange.DIED,                 CreateSteamStat("t_died",                   SteamStatTypes.INT) },
            { StateChange.BRAMBLE_ORB_ADDED,    CreateSteamStat("t_bramble_orb_added",      SteamStatTypes.INT) },
            { StateChange.CRIT_ORB_ADDED,       CreateSteamStat("t_crit_orb_added",         SteamStatTypes.INT) },
            { StateChange.FIRE_ORB_ADDED,       CreateSteamStat("t_fire_orb_added",         SteamStatTypes.INT) },
            { StateChange.GHOST_ORB_ADDED,      CreateSteamStat("t_ghost_orb_added",        SteamStatTypes.INT) },
            { StateChange.HEALING_ORB_ADDED,    CreateSteamStat("t_healing_orb_added",      SteamStatTypes.INT) },
            { StateChange.ICE_ORB_ADDED,        CreateSteamStat("t_ice_orb_added",          SteamStatTypes.INT) },
            { StateChange.LIGHTNING_ORB_ADDED,  CreateSteamStat("t_lightning_orb_added",    SteamStatTypes.INT) },
            { StateChange.SKIPPED_ORBS,         CreateSteamStat("t_skipped_orbs",           SteamStatTypes.INT) },
            { StateChange.MATRYOSHKA_ORB_ADDED, CreateSteamStat("t_matryoshka_orb_added",   SteamStatTypes.INT) },
            { StateChange.RUBBER_ORB_ADDED,     CreateSteamStat("t_rubber_orb_added",       SteamStatTypes.INT) },
        };
    }

    private void Update()
    {
        if (!SteamManager.Initialized) { return; }

        if (!_requestedStats)
        {
            if (!SteamManager.Initialized)
            {
                _requestedStats = true;
                return;
            }

            _requestedStats = SteamUserStats.RequestCurrentStats();
        }

        if (!_statsValid) { return; }

        if (_storeStats)
        {
            StoreStats();
        }
    }

    private bool StoreStats()
    {
        // Every stat is written, not just changed ones. Failures for single stats only log, and
        // the return value reflects just the final StoreStats commit.
        foreach (var stat in _steamStats.Values)
        {
            bool success;

            if (stat.Type == SteamStatTypes.INT)
            {
                success = SteamUserStats.SetStat(stat.Name, stat.IntValue);
            }
            else if (stat.Type == SteamStatTypes.FLOAT)
            {
                success = SteamUserStats.SetStat(stat.Name, stat.FloatValue);
            }
            else
            {
                // Remaining type (AVGRATE): updates the average-rate stat from numerator and
                // denominator, then reads the computed value back into FloatValue.
                success = SteamUserStats.UpdateAvgRateStat(stat.Name, stat.AvgNumerator, stat.AvgDenominator);
                if (success) { SteamUserStats.GetStat(stat.Name, out stat.FloatValue); }
            }

            if (!success) { Debug.LogWarning("SteamStatsManager::StoreStats(): Storing state for " + stat.Name + " failed."); }
        }

        return SteamUserStats.StoreStats();
    }

    private void OnUserStatsReceived(UserStatsReceived_t callback)
    {
        // Drops results while Steam is down or when they belong to another app id.
        if (!SteamManager.Initialized || (ulong)_gameId != callback.m_nGameID) { return; }

        if (callback.m_eResult != EResult.k_EResultOK)
        {
            Debug.LogError("RequestStats failed - " + callback.m_eResult);
            return;
        }

        // Stats count as valid once the result is OK, even if single GetStat reads below fail and
        // only log warnings.
        _statsValid = true;

        foreach (var stat in _steamStats.Values)
        {
            bool success;

            if (stat.Type == SteamStatTypes.INT)
            {
                success = SteamUserStats.GetStat(stat.Name, out stat.IntValue);
            }
            else
            {
                success = SteamUserStats.GetStat(stat.Name, out stat.FloatValue);
            }

            if (!success)
            {
                Debug.LogWarning("SteamStatsManager::OnUserStatsReceived(): Failed to get value for " + stat.Name);
            }
        }
    }

    private void OnUserStatsStored(UserStatsStored_t callback)
    {
        if (!SteamManager.Initialized || (ulong)_gameId != callback.m_nGameID) { return; }

        if (callback.m_eResult != EResult.k_EResultOK)
        {
            // InvalidParam means Steam rejected some values. A synthetic OK result carrying this
            // game id passes the id check and re-reads Steam's current values over the in-memory
            // ones.
            if (callback.m_eResult == EResult.k_EResultInvalidParam)
            {
                Debug.LogWarning("StoreStats - some stats failed to validate");
                var userStatsReceived = new UserStatsReceived_t()
                {
                    m_eResult = EResult.k_EResultOK,
                    m_nGameID = (ulong)_gameId
                };

                OnUserStatsReceived(userStatsReceived);
            }
            else
            {
                Debug.LogError("StoreStats failed - " + callback.m_eResult);
            }
        }

        // Cleared after any result, failures included, so a failed store is not retried until the
        // next event or unlock sets the flag again.
        _storeStats = false;
    }

    private static SteamStat CreateSteamStat(string name, SteamStatTypes type)
    {
        return new SteamStat()
        {
            Name = name,
            Type = type
        };
    }

    public void StateChanged(StateChange state)
    {
        if (!_statsValid) { return; }

        SteamStat stat_data = _steamStats[state];

        switch (stat_data.Type)
        {
            case SteamStatTypes.INT:
                // Each event adds exactly one. For example, three ENEMY_BEATEN events after stats
                // are valid raise enemies_beaten by 3 at the next store.
                stat_data.IntValue++;
                break;
            case SteamStatTypes.FLOAT:
            case SteamStatTypes.AVGRATE:
                // FLOAT and AVGRATE both add one to FloatValue; AvgNumerator and AvgDenominator
                // are not touched here.
                stat_data.FloatValue++;
                break;
        }

        _storeStats = true;
    }

    public void UnlockAchievement(Achievement a)
    {
        // Without Steam initialization the achievement is only marked locally, and "unlocked!" is
        // logged only when it was not already unlocked.
        if (!_initialized)
        {
            Debug.Log($"Requested Achievement {a.Id} unlock...");

            if (!a.Unlocked)
            {
                Debug.Log($"Achievement {a.Id} unlocked!");

                a.Unlocked = true;
            }
            
            return;
        }

        a.Unlocked = true;
        // The Steam achievement name is a.Id.ToString(), the same string SetupAchievementData
        // reads back.
        SteamUserStats.SetAchievement(a.Id.ToString());

        // The Steam commit happens through StoreStats on a later Update, and only once stats are
        // valid.
        _storeStats = true;
    }

    public void SetupAchievementData()
    {
        // May trigger initialization itself, so it works even if OnEnable has not yet succeeded.
        if (!_initialized)
        {
            FullInit();
        }
        
        if (_initialized)
        {
            foreach (var ach in AchievementData.Achievements)
            {
                // Overwrites each achievement's local Unlocked flag with Steam's state.
                SteamUserStats.GetAchievement(ach.Value.Id.ToString(), out ach.Value.Unlocked);
            }
        }
        else
        {
            Debug.Log("Failed to initialize steam, ignoring achievement data...");
        }
    }
}

/// <summary>
/// Mutable holder for one stat's name, type and last known values. The public fields let GetStat
/// write straight into them as out arguments, and CreateSteamStat sets only Name and Type.
/// </summary>
public class SteamStat
{
    public int Id;
    public SteamStatTypes Type;
    public string Name;

    public int IntValue;
    public float FloatValue;
    public float AvgNumerator;
    public float AvgDenominator;
}
