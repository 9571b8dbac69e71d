/*
 * Holds the player's progress across runs as a singleton built on first access: cruciball levels
 * per class, unlocked and queued orbs and relics, the full-game purchase flag and achievement
 * flags. InitFromSaveFile loads the PersistentSaveData stored under SAVE_KEY in the base file and
 * passes it to the loading constructor. If the key or data is missing, or loading throws, it uses
 * the default constructor instead. Construction reconciles achievements, writes to the base save
 * and raises OnAchievementsLoaded. SavePersistentData turns the live lists back into arrays in a
 * new PersistentSaveData and caches it, so UpdateAchievements can rewrite only the achievement
 * flags without reloading the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Peglin.Achievements;
using Peglin.ClassSystem;
using ToolBox.Serialization;
using UnityEngine;

namespace Saving
{
    public class PersistentPlayerData
    {
        public delegate void PersistentPlayerDataEvent();
        
        public static readonly string SAVE_KEY = "PersistentPlayerSaveData";

        /// <summary>
        /// Raised from inside a constructor, right after AchievementsLoaded is set and before
        /// _instance is assigned.
        /// </summary>
        public static PersistentPlayerDataEvent OnAchievementsLoaded;

        //static because we should never spawn more than one
        private static PersistentPlayerData _instance;
        public static PersistentPlayerData Instance
        {
            get
            {
                // Built on the first read; every later read returns the same object.
                if (_instance == null)
                {
                    _instance = InitFromSaveFile();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Merged with IAPManager.FullGamePurchased on load and on save, so if either source is
        /// true, the unlock is kept.
        /// </summary>
        public bool HasPurchasedFullGameUnlock;
        
        /// <summary>
        /// Maps each Class to its cruciball level. -1 marks a class with no level, and
        /// AnyCruciballUnlocked counts any value of 0 or more as unlocked.
        /// </summary>
        public Dictionary<Class, int> CruciballLevels = new Dictionary<Class, int>();
        public List<string> UnlockedOrbs = new List<string>();
        /// <summary>
        /// Queued lists hold unlocks the player has not yet been shown; SetOrbUnlocked and
        /// SetRelicUnlocked add to both the unlocked and the queued list.
        /// </summary>
        public List<string> QueuedOrbUnlocks = new List<string>();
        public List<Relics.RelicEffect> UnlockedRelics = new List<Relics.RelicEffect>();
        public List<Relics.RelicEffect> QueuedRelicUnlocks = new List<Relics.RelicEffect>();
        public List<Class> QueuedClassUnlocks = new List<Class>();

        public bool AchievementsLoaded = false;

        /// <summary>
        /// Orb names that the loading constructor adds to UnlockedOrbs when they are absent.
        /// </summary>
        private const string DAGGER_NAME = "dagger";
        private const string STONE_NAME = "stone";
        
        //cached so that we can save without loading from the file
        private PersistentSaveData _cachedData;

        private PersistentPlayerData(PersistentSaveData loadData)
        {
            // Returning here leaves every collection empty and _cachedData null, so
            // UpdateAchievements does nothing and AchievementsLoaded stays false.
            if (loadData == null)
            {
                Debug.LogWarning("Error loading saved data, cannot init loaded data.");
                return;
            }
            
            CruciballLevels.Clear();
            // The saved array is read by position: entry i becomes the level of (Class)i.
            for (int i = 0; i < loadData.CruciballLevels.Length; i++)
            {
                CruciballLevels.Add((Class)i, loadData.CruciballLevels[i]);
            }

            int enumLength = Enum.GetValues(typeof(Class)).Length;
            // Classes beyond the saved array get -1. For example, a 3-entry array with 5 enum
            // values fills (Class)3 and (Class)4 with -1.
            for (int i = loadData.CruciballLevels.Length; i < enumLength; i++)
            {
                CruciballLevels.Add((Class)i, -1);
            }

            UnlockedOrbs.Clear();
            if (loadData.UnlockedOrbs != null)
            {
                UnlockedOrbs.AddRange(loadData.UnlockedOrbs);
            }

            UnlockedRelics.Clear();
            if (loadData.UnlockedRelics != null)
            {
                for (int i = 0; i < loadData.UnlockedRelics.Length; i++)
                {
                    // Relics are stored as ints and cast back here, the inverse of
                    // RelicEffectsToInt.
                    UnlockedRelics.Add((Relics.RelicEffect)loadData.UnlockedRelics[i]);
                }
            }

            //Add in any previously queued relic unlocks that have not yet been seen by the player
            if (loadData.QueuedRelicUnlocks != null)
            {
                for (int i = 0; i < loadData.QueuedRelicUnlocks.Length; i++)
                {
                    QueuedRelicUnlocks.Add((Relics.RelicEffect)loadData.QueuedRelicUnlocks[i]);
                }
            }

            //Add any previously queued orb unlocks that have not yet been seen by the player
            if (loadData.QueuedOrbUnlocks != null)
            {
                QueuedOrbUnlocks.AddRange(loadData.QueuedOrbUnlocks);
            }

            // OR-ing in both directions keeps the two flags in agreement: if either was true, both
            // end up true.
            HasPurchasedFullGameUnlock = loadData.HasPurchasedFullGameUnlock || IAPManager.FullGamePurchased;
            IAPManager.FullGamePurchased = IAPManager.FullGamePurchased || HasPurchasedFullGameUnlock;

            if (!UnlockedOrbs.Contains(STONE_NAME))
            {
                UnlockedOrbs.Add(STONE_NAME);
            }
            if (!UnlockedOrbs.Contains(DAGGER_NAME))
            {
                UnlockedOrbs.Add(DAGGER_NAME);
            }
            
            
            // Starter relics are added if absent, just like the starter orbs above.
            if (!UnlockedRelics.Contains(Relics.RelicEffect.ADDITIONAL_PEGLIN_CHOICES))
                UnlockedRelics.Add(Relics.RelicEffect.ADDITIONAL_PEGLIN_CHOICES);
            
            if (!UnlockedRelics.Contains(Relics.RelicEffect.IMMORTAL))
                UnlockedRelics.Add(Relics.RelicEffect.IMMORTAL);
            
            // Backwards compatibility
            if (loadData.AchievementData == null)
            {
                // The current in-memory achievement state is written into the loaded object and
                // persisted, so the next load takes the verification branch.
                Debug.Log("Setting up one time achievement data");
                loadData.AchievementData = GetAchievementData();
                loadData.Save();
                SaveManager.SaveBase();

                AchievementsLoaded = true;
                OnAchievementsLoaded?.Invoke();
            }
            else
            {
                // Verification also sets AchievementsLoaded and raises the event, so both branches
                // end with achievements marked loaded.
                VerifyAchievementData(loadData.AchievementData);
                SaveManager.SaveBase();
            }
            
            // Cached so later saves of achievements can reuse the loaded data.
            _cachedData = loadData;
        }

        /// <summary>
        /// Save data failed or does not exist, init to default data
        /// </summary>
        private PersistentPlayerData()
        {
            // Every Class starts at -1. Defaults are then saved at once, which also fills
            // _cachedData and writes a SAVE_KEY entry.
            CruciballLevels.Clear();

            Class[] classes = (Class[])Enum.GetValues(typeof(Class));
            foreach (var kind in classes)
            {
                CruciballLevels.Add(kind, -1);
            }
            SavePersistentData();

            AchievementsLoaded = true;
            OnAchievementsLoaded?.Invoke();
        }

        private static PersistentPlayerData InitFromSaveFile()
        {
            try
            {
                //Used to Force migration of data
                DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.BASE);
                DataSerializer.FetchAllData<SaveObjectData>(DataSerializer.SaveType.RUN);

                // With no stored entry, the default constructor creates and saves fresh data.
                if (!DataSerializer.HasKey(SAVE_KEY, DataSerializer.SaveType.BASE))
                {
                    return new PersistentPlayerData();
                }
                
                PersistentSaveData saveData = (PersistentSaveData)DataSerializer.Load<SaveObjectData>(SAVE_KEY, DataSerializer.SaveType.BASE);
                if (saveData == null)
                {
                    return new PersistentPlayerData();
                }
                
                return new PersistentPlayerData(saveData);
            }
            catch (Exception e)
            {
                // On any exception, the base file is backed up before the default constructor
                // saves new data.
                DataSerializer.BackupBaseFile();
                Debug.LogError("Error loading save data! " + e.Message + ", backing up save file...");
                return new PersistentPlayerData();
            }
        }

        public void SavePersistentData()
        {
            // The array is sized to the Class enum count. Slot i takes the level of (Class)i, the
            // same layout the loading constructor reads back.
            int[] saveCruciballLevels = new int[Enum.GetValues(typeof(Class)).Length];
            for (int i = 0; i < CruciballLevels.Values.Count; i++)
            {
                saveCruciballLevels[i] = CruciballLevels[(Class)i];
            }

            int[] unlockedRelics = RelicEffectsToInt(UnlockedRelics);
            int[] queuedRelics = RelicEffectsToInt(QueuedRelicUnlocks);

            // Either source being true persists the purchase.
            bool savedFullGamePurchased = IAPManager.FullGamePurchased || HasPurchasedFullGameUnlock;
            
            // Each call replaces the cache with a new object, and the achievement flags are read
            // again from AchievementData.Achievements.
            _cachedData = new PersistentSaveData(saveCruciballLevels, unlockedRelics, UnlockedOrbs.ToArray(), 
                queuedRelics, QueuedOrbUnlocks.ToArray(), GetAchievementData(), savedFullGamePurchased);
            _cachedData.Save();
            
            SaveManager.SaveBase();
        }

        public void UpdateAchievements()
        {
            // Only the achievement flags are refreshed; the rest of the cached data stays as it
            // was last loaded or saved.
            if (_cachedData != null)
            {
                _cachedData.AchievementData = GetAchievementData();
                _cachedData.Save();
                SaveManager.SaveBase();
            }
        }

        /// <summary>
        /// Converts enum values to ints in list order; an empty list gives an empty array.
        /// </summary>
        private int[] RelicEffectsToInt(List<Relics.RelicEffect> effects)
        {
            
            int[] arrayEffect = new int[effects.Count];
            for (int i = 0; i < arrayEffect.Length; i++)
            {
                arrayEffect[i] = (int)effects[i];
            }

            return arrayEffect;
        }
        
        private bool[] GetAchievementData()
        {
            // Slot i holds the unlocked state of (AchievementId)i, so ids are read as consecutive
            // values starting at 0.
            bool[] achievements = new bool[Enum.GetNames(typeof(AchievementData.AchievementId)).Length];
            for (int i = 0; i < achievements.Length; i++)
            {
                AchievementData.AchievementId achievementId = (AchievementData.AchievementId)i;
                achievements[i] = AchievementData.Achievements[achievementId].Unlocked;
            }

            return achievements;
        }

        private void VerifyAchievementData(bool[] loadedAchievementData)
        {
            if (loadedAchievementData == null)
            {
                return;
            }
            
            Debug.Log("Verifying local achievement data against the remote...");
            
            // Only flags that are true in the save but false locally are acted on. The reverse is
            // left alone, so this method never re-locks a local achievement.
            for (int i = 0; i < loadedAchievementData.Length; i++)
            {
                AchievementData.AchievementId id = (AchievementData.AchievementId)i;
                bool localAchievement = AchievementData.Achievements[id].Unlocked;
                if (loadedAchievementData[i] && !localAchievement)
                {
                    AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[id], false);
                }
                
            }

            AchievementsLoaded = true;
            OnAchievementsLoaded?.Invoke();
        }
        
        public void SetRelicUnlocked(Relics.RelicEffect relic)
        {
            // Repeat unlocks are ignored, so a relic enters the queue only the first time.
            if (!UnlockedRelics.Contains(relic))
            {
                //both unlocked and queued need to be true to show in the encyclopedia
                UnlockedRelics.Add(relic);
                QueuedRelicUnlocks.Add(relic);
            }
        }

        public void SetOrbUnlocked(string orbName)
        {
            // Same rule as relics: a repeat orb name adds nothing to either list.
            if (!UnlockedOrbs.Contains(orbName))
            {
                //both unlocked and queued need to be true to show in the encyclopedia
                UnlockedOrbs.Add(orbName);
                QueuedOrbUnlocks.Add(orbName);
            }
        }

        /// <summary>
        /// Returns true at the first class with a level of 0 or more; an empty dictionary or all -1
        /// gives false.
        /// </summary>
        public bool AnyCruciballUnlocked()
        {
            foreach (Class kind in CruciballLevels.Keys)
            {
                if (CruciballLevels[kind] >= 0)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
