/*
 * A ScriptableObject asset that holds the run's cruciball level and class, and answers gameplay
 * questions by comparing that level to fixed thresholds. SetRunCruciballLevelAndClass or
 * LoadCruciballData fills in the state, and each query method then tests currentCruciballLevel
 * against one CruciballLevels value. Because every test is "at or above", all effects up to the
 * current level are active together. CruciballVictoryAchieved raises the player's stored best
 * level for the class. SaveCruciballData and LoadCruciballData pass the level and class through
 * CruciballManagerSaveData using the run save type.
 */
using Peglin.Achievements;
using Peglin.ClassSystem;
using Relics;
using Saving;
using ToolBox.Serialization;
using UnityEngine;

namespace Cruciball
{
	[CreateAssetMenu(fileName = "CruciballManager", menuName = "Managers/Cruciball")]
	public class CruciballManager : ScriptableObject
	{
		public const int NUM_CRUCIBALL_LEVELS = 20;
		/// <summary>
		/// AtMaxCruciballLevel compares against this value, not against NUM_CRUCIBALL_LEVELS.
		/// </summary>
		public const int AVAILABLE_CRUCIBALL_LEVELS = 15;
		/// <summary>
		/// The values rise in order, and an effect applies once currentCruciballLevel reaches its
		/// value, so the levels stack.
		/// </summary>
		private enum CruciballLevels
		{
			NONE = 0,
			ADDITIONAL_STONES = 1,
			ELITES_IN_SCENARIO = 2,
			FEWER_CRIT_PEGS = 3,
			INCREASED_MISNAVIGATION_DAMAGE = 4,
			FEWER_REFRESH_PEGS = 5,
			REGULAR_ENEMIES_INCREASED_HEALTH = 6,
			REDUCED_POST_BATTLE_HEAL = 7,
			LESS_GOLD_AVAILABLE = 8,
			INCREASED_RIGGED_DMG = 9,
			BOSSES_INCREASED_HEALTH = 10,
			DISCARDABLE_DUD_ORB = 11,
			REDUCED_BOMB_DAMAGE = 12,
			LESS_HEALING_FROM_BOSSES = 13,
			LOWER_MAX_HEALTH = 14,
			DOUBLE_ENEMY_RELOAD_TURNS = 15,
			UNREMOVABLE_DUD_ORB = 16,
			POST_BATTLE_UPGRADE_PRICE_INCREASE = 17,
			START_DAMAGED = 18,
			REGULAR_ENEMIES_INCREASED_DAMAGE = 19,
			/// <summary>
			/// This is tied to NUM_CRUCIBALL_LEVELS, so the last entry's value equals the level
			/// count of 20.
			/// </summary>
			BOSSES_SPECIAL_MECHANICS = NUM_CRUCIBALL_LEVELS,
		}
		
		public const int NUM_STONES_TO_ADD = 1;
		public const int WEAK_STONE_DMG_REDUCTION = 0;
		public const int WEAK_STONE_CRIT_REDUCTION = -1;
		public const float ELITE_BATTLE_CHANCE = 0.09f;
		public const float INCREASED_NAV_DAMAGE = 5f;
		public const float CRUCIBALL_POST_BATTLE_HEAL = .15f;
		public const int DEFAULT_BATTLE_GOLD = 50;
		public const int CRUCIBALL_BATTLE_GOLD = 40;
		public const int DEFAULT_MINIBOSS_GOLD = 65;
		public const int CRUCIBALL_MINIBOSS_GOLD = 50;
		public const int DEFAULT_BOSS_GOLD = 100;
		public const int CRUCIBALL_BOSS_GOLD = 80;

		public Class currentClass;
		public PachinkoBall stonePrefab;
		public PachinkoBall dudOrb1Prefab;
		
		/// <summary>
		/// A value of -1 is below every threshold, so until a level is set, each query takes its
		/// non-cruciball branch.
		/// </summary>
		public int currentCruciballLevel = -1;

		/// <summary>
		/// SetRunCruciballLevelAndClass resets this for each run, and it becomes true only when a
		/// victory raises the stored record.
		/// </summary>
		private bool _cruciballVictoryThisRun = false;

		public bool CruciballVictoryThisRun => _cruciballVictoryThisRun;
		
		public void SetRunCruciballLevelAndClass(int level, Class c)
		{
			currentCruciballLevel = level;
			currentClass = c;

			_cruciballVictoryThisRun = false;
		}

		public void CruciballVictoryAchieved()
		{
			// When achievements are off, neither the stored record nor the victory flag changes.
			if(!AchievementManager.AchievementsOn)
				return;
			
			// Only a strictly higher level replaces the per-class record. For example, with a
			// record of 5, a win at level 5 changes nothing, while a win at level 6 stores 6 and
			// sets the flag.
			if (PersistentPlayerData.Instance.CruciballLevels[currentClass] < currentCruciballLevel)
			{
				PersistentPlayerData.Instance.CruciballLevels[currentClass] = currentCruciballLevel;
				_cruciballVictoryThisRun = true;
			}
		}
		
		public bool AtMaxCruciballLevel()
		{
			// This is true only when the level is exactly 15, so any level above 15 returns false.
			return currentCruciballLevel == AVAILABLE_CRUCIBALL_LEVELS;
		}

		public int AdditionalStarterStones()
		{
			// For example, level 0 gives no extra stones, while level 1 or higher gives
			// NUM_STONES_TO_ADD, which is 1.
			return currentCruciballLevel >= (int)CruciballLevels.ADDITIONAL_STONES ? NUM_STONES_TO_ADD : 0;
		}
		
		public bool WeakStones()
		{
			return currentCruciballLevel >= (int)CruciballLevels.ADDITIONAL_STONES;
		}

		public bool ShouldAddCursedOrb()
		{
			return currentCruciballLevel >= (int)CruciballLevels.DISCARDABLE_DUD_ORB;
		}

		public float GetUnknownMapEliteChance()
		{
			return currentCruciballLevel >= (int)CruciballLevels.ELITES_IN_SCENARIO ? ELITE_BATTLE_CHANCE : 0;
		}

		public bool EnemyShouldUseImprovedHealth(bool boss = false, bool miniboss = false)
		{
			// The boss flag picks the threshold: bosses need level 10 and other enemies need level
			// 6. At level 7, for example, a regular enemy gets improved health but a boss does
			// not.
			return (boss && currentCruciballLevel >= (int)CruciballLevels.BOSSES_INCREASED_HEALTH) || 
			       (!boss && currentCruciballLevel >= (int)CruciballLevels.REGULAR_ENEMIES_INCREASED_HEALTH);
		}

		public float GetModifiedMisnavigationDamage()
		{
			// From level 4 upward this returns INCREASED_NAV_DAMAGE (5); below level 4 it returns
			// 2.
			return currentCruciballLevel >= (int)CruciballLevels.INCREASED_MISNAVIGATION_DAMAGE
				? INCREASED_NAV_DAMAGE
				: 2f;
		}

		public float GetModifiedPostBattleHeal(float defaultHeal)
		{
			// The reduced value replaces the caller's value instead of scaling it, so a
			// defaultHeal of 0.3 at level 7 becomes 0.15.
			return currentCruciballLevel >= (int)CruciballLevels.REDUCED_POST_BATTLE_HEAL
				? CRUCIBALL_POST_BATTLE_HEAL
				: defaultHeal;
		}

		public bool FewerRefreshPegs()
		{
			return currentCruciballLevel >= (int)CruciballLevels.FEWER_REFRESH_PEGS;
		}
		
		public bool FewerCritPegs()
		{
			return currentCruciballLevel >= (int)CruciballLevels.FEWER_CRIT_PEGS;
		}

		public int GetStartingGold()
		{
			// Below level 8 this returns 15, the value of AVAILABLE_CRUCIBALL_LEVELS; at level 8
			// or above it returns 0.
			return currentCruciballLevel < (int)CruciballLevels.LESS_GOLD_AVAILABLE ? AVAILABLE_CRUCIBALL_LEVELS : 0;
		}

		public int GetAvailableBattleGold(RelicRarity battleRarity)
		{
			// A single threshold at level 8 chooses between the default and reduced amounts for
			// all three battle tiers.
			bool reducedGold = currentCruciballLevel >= (int)CruciballLevels.LESS_GOLD_AVAILABLE;
			
			// RARE uses the miniboss amounts, BOSS uses the boss amounts, and any other rarity
			// gets the regular battle amount. For example, a RARE battle at level 8 gives 50
			// instead of 65.
			switch (battleRarity)
			{
				case RelicRarity.RARE:
					return reducedGold ? CRUCIBALL_MINIBOSS_GOLD : DEFAULT_MINIBOSS_GOLD;
				case RelicRarity.BOSS:
					return reducedGold ? CRUCIBALL_BOSS_GOLD : DEFAULT_BOSS_GOLD;
				default:
					return reducedGold ? CRUCIBALL_BATTLE_GOLD : DEFAULT_BATTLE_GOLD;
			}
		}

		public bool IncreasedRiggedDamage()
		{
			return currentCruciballLevel >= (int)CruciballLevels.INCREASED_RIGGED_DMG;
		}

		public bool DecreasedBombDamage()
		{
			return currentCruciballLevel >= (int)CruciballLevels.REDUCED_BOMB_DAMAGE;
		}
		
		public bool ShouldReduceMaxHP()
		{
			return currentCruciballLevel >= (int)CruciballLevels.LOWER_MAX_HEALTH;
		}

		public bool EnemiesGetExtraReloadTurn()
		{
			return currentCruciballLevel >= (int)CruciballLevels.DOUBLE_ENEMY_RELOAD_TURNS;
		}
		
		public bool LessHealingFromBosses()
		{
			return currentCruciballLevel >= (int)CruciballLevels.LESS_HEALING_FROM_BOSSES;
		}
		
		public void SaveCruciballData()
		{
			// Only the level and class are written, so the victory flag is not kept between loads.
			CruciballManagerSaveData data = new (currentCruciballLevel, currentClass);
			data.Save();
		}

		public void LoadCruciballData()
		{
			// This reads the run-scoped entry stored under CruciballManagerSaveData.KEY and casts
			// it to that type.
			CruciballManagerSaveData data = (CruciballManagerSaveData)DataSerializer.Load<SaveObjectData>(CruciballManagerSaveData.KEY, DataSerializer.SaveType.RUN);
			
			// If there is no saved data, the current level and class stay as they were.
			if (data != null)
			{
				currentCruciballLevel = data.CruciballLevel;
				currentClass = data.Class;
			}
		}
	}
}
