/*
 * Defines the fixed catalogue of achievements: an enum of ids and one static dictionary that maps
 * each id to a shared Achievement object. That object's Unlocked flag is the in-memory record of
 * progress. Other components look an entry up by id through the dictionary indexer and hand the
 * object to AchievementManager, which checks the flag and then passes the request to an unlocker.
 * Every caller gets the same instance for a given id, so a flag set in one place is seen
 * everywhere.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Peglin.Achievements
{
    public class AchievementData
    {
        /// <summary>
        /// Values take implicit ordinals 0 to 24 in declaration order. Unity serializes enum fields
        /// such as AchievementToUnlock as those integers, so inserting or reordering a member
        /// silently changes which achievement already-saved scenes and assets refer to.
        /// </summary>
        public enum AchievementId
        {
            DEFEAT_MOLE_BOSS,
            DEFEAT_SLIME_BOSS,
            DEFEAT_WALL_BOSS,
            DEFEAT_BALLISTA_BOSS,
            DEFEAT_ANY_BOSS_FIRST_TURN,
            DIE_IN_TEXT_SCENARIO,
            DEAL_EXACTLY_ONE_DAMAGE,
            DEAL_X_DAMAGE_IN_ONE_SHOT,
            DEAL_EXACT_DAMAGE_TO_ENEMY,
            CLEAR_PEGBOARD,
            HIT_X_PEGS_IN_ONE_SHOT,
            LEAVE_ENEMY_WITH_ONE_HEALTH,
            BRAMBLE_ENEMY_FOR_X_TURNS,
            DEFEAT_MOLE_TREE,
            DEFEAT_BRICK_BOSS,
            DEFEAT_SAPPER_BOSS,
            REACH_CRUCIBALL_5,
            REACH_CRUCIBALL_10,
            REACH_CRUCIBALL_15,
            MULTIPLE_SLIME_BOUNCES,
            POISON_AMOUNT_ON_ENEMY,
            SHIELD_AMOUNT_AT_END_OF_BATTLE,
            DEFEAT_FOREST_BOSS3,
            DEFEAT_CASTLE_BOSS3,
            DEFEAT_DRAGON_BOSS
        }

        /// <summary>
        /// Being const, this value is copied into each caller at compile time rather than read at
        /// run time.
        /// </summary>
        public const int POISON_UNLOCK_AMOUNT = 50;

        /// <summary>
        /// Holds exactly one entry per enum member, each built with the same id as its key. Lookups
        /// go through the indexer, which throws KeyNotFoundException for a missing key, so a new
        /// enum member needs a matching entry here. Entry order differs from the enum, which does
        /// not matter for keyed access. Every description is empty. The field is public and not
        /// readonly, so the whole map can be replaced at run time.
        /// </summary>
        public static Dictionary<AchievementId, Achievement> Achievements = new Dictionary<AchievementId, Achievement>
        {
            { AchievementId.DEFEAT_MOLE_BOSS, new Achievement(AchievementId.DEFEAT_MOLE_BOSS, "Defeat Mole Boss", "") },
            { AchievementId.DEFEAT_SLIME_BOSS, new Achievement(AchievementId.DEFEAT_SLIME_BOSS, "Defeat Slime Boss", "") },
            { AchievementId.DEFEAT_WALL_BOSS, new Achievement(AchievementId.DEFEAT_WALL_BOSS, "Defeat Wall Boss", "") },
            { AchievementId.DEFEAT_BALLISTA_BOSS, new Achievement(AchievementId.DEFEAT_BALLISTA_BOSS, "Defeat Ballista Boss", "") },
            { AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN, new Achievement(AchievementId.DEFEAT_ANY_BOSS_FIRST_TURN, "Defeat any boss on the first turn", "") },
            { AchievementId.DIE_IN_TEXT_SCENARIO, new Achievement(AchievementId.DIE_IN_TEXT_SCENARIO, "Die in a Text Scenario", "") },
            { AchievementId.DEAL_EXACTLY_ONE_DAMAGE, new Achievement(AchievementId.DEAL_EXACTLY_ONE_DAMAGE, "Deal exactly one damage", "") },
            { AchievementId.DEAL_X_DAMAGE_IN_ONE_SHOT, new Achievement(AchievementId.DEAL_X_DAMAGE_IN_ONE_SHOT, "Deal X damage in one shot", "") },
            { AchievementId.DEAL_EXACT_DAMAGE_TO_ENEMY, new Achievement(AchievementId.DEAL_EXACT_DAMAGE_TO_ENEMY, "Deal the exact damage to kill the enemy", "") },
            { AchievementId.CLEAR_PEGBOARD, new Achievement(AchievementId.CLEAR_PEGBOARD, "Clear a pegboard", "") },
            { AchievementId.HIT_X_PEGS_IN_ONE_SHOT, new Achievement(AchievementId.HIT_X_PEGS_IN_ONE_SHOT, "Hit X pegs in one shot", "") },
            { AchievementId.LEAVE_ENEMY_WITH_ONE_HEALTH, new Achievement(AchievementId.LEAVE_ENEMY_WITH_ONE_HEALTH, "Leave an enemy with just 1 health point", "") },
            { AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS, new Achievement(AchievementId.BRAMBLE_ENEMY_FOR_X_TURNS, "Bramble the enemy for X turns", "") },
            { AchievementId.DEFEAT_MOLE_TREE, new Achievement(AchievementId.DEFEAT_MOLE_TREE, "Wood you kindly?", "") },
            { AchievementId.DEFEAT_BRICK_BOSS, new Achievement(AchievementId.DEFEAT_BRICK_BOSS, "Four is a party", "") },
            { AchievementId.DEFEAT_SAPPER_BOSS, new Achievement(AchievementId.DEFEAT_SAPPER_BOSS, "Sapper Sweeper", "") },
            { AchievementId.DEFEAT_DRAGON_BOSS, new Achievement(AchievementId.DEFEAT_DRAGON_BOSS, "Vanquish Thesaurosus", "") },
            { AchievementId.REACH_CRUCIBALL_5, new Achievement(AchievementId.REACH_CRUCIBALL_5, "Reach Cruciball 5", "") },
            { AchievementId.REACH_CRUCIBALL_10, new Achievement(AchievementId.REACH_CRUCIBALL_10, "Reach Cruciball 10", "") },
            { AchievementId.REACH_CRUCIBALL_15, new Achievement(AchievementId.REACH_CRUCIBALL_15, "Reach Cruciball 15", "") },
            { AchievementId.MULTIPLE_SLIME_BOUNCES, new Achievement(AchievementId.MULTIPLE_SLIME_BOUNCES, "Bounce off 5 different slimed pegs without activating an unslimed peg", "") },
            { AchievementId.POISON_AMOUNT_ON_ENEMY, new Achievement(AchievementId.POISON_AMOUNT_ON_ENEMY, "Have X amount of poison inflicted on an enemy", "") },
            { AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE, new Achievement(AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE, "Finish a battle with at least X shield", "") },
            { AchievementId.DEFEAT_FOREST_BOSS3, new Achievement(AchievementId.DEFEAT_FOREST_BOSS3, "Defeat forest boss 3", "") },
            { AchievementId.DEFEAT_CASTLE_BOSS3, new Achievement(AchievementId.DEFEAT_CASTLE_BOSS3, "Defeat castle boss 3", "") },
        };

    }



    /// <summary>
    /// Shared record for one achievement: Id, Name and Description are set once by the constructor,
    /// and Unlocked is the only state meant to change.
    /// </summary>
    public class Achievement
    {
        public AchievementData.AchievementId Id;
        public string Name;
        public string Description;
        /// <summary>
        /// Starts false; once it is true, AchievementManager skips any further unlock request for
        /// this achievement.
        /// </summary>
        public bool Unlocked;
        public Achievement(AchievementData.AchievementId id, string name, string description)
        {
            Id = id;
            Name = name;
            Description = description;
            Unlocked = false;
        }
    }
}
