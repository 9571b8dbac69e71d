using System;
using System.Collections.Generic;
using Peglin.ClassSystem;
using PeglinUI.LoadoutManager;
using ToolBox.Serialization;
using UnityEngine;

namespace Relics
{
    /// <summary>
    /// The relics the player holds and the pools new ones are drawn from. One asset is shared by
    /// every scene that deals with relics; the held relics and the run's pools are runtime state,
    /// cleared by Reset and kept between scenes through the run save.
    /// </summary>
    [CreateAssetMenu(fileName = "RelicManager", menuName = "Relics/RelicManager")]
    public class RelicManager : ScriptableObject
    {
        #region Tuning

        /// <summary>
        /// Damage to every enemy per reload of the battle with DAMAGE_ENEMIES_ON_RELOAD: the first
        /// reload deals 5, the second 10.
        /// </summary>
        public const int RELOAD_DAMAGE = 5;
        /// <summary>
        /// Share of the previous attack's damage that ALL_ATTACKS_ECHO adds, rounded down.
        /// </summary>
        public const float ECHO_CHAMBER_PERCENT = 0.5f;
        /// <summary>
        /// Health fraction at or below which LOW_HEALTH_INCREASED_DAMAGE doubles peg damage; the
        /// same quarter that the extra basic pegs use.
        /// </summary>
        public const float LOW_HEALTH_DOUBLE_DAMAGE = 0.25f;
        /// <summary>
        /// Health fraction at or below which LOW_HEALTH_GUARANTEED_CRIT makes every shot crit.
        /// </summary>
        public const float GUARANTEED_CRIT_HEALTH_PERCENT = 0.25f;
        /// <summary>
        /// ALL_ORBS_BUFF: each peg hit buffs that peg by this much, paid for by a lower per-peg
        /// damage on every orb (crits lose twice as much, as crits deal twice as much).
        /// </summary>
        public const int ALL_ORBS_BUFF_AMOUNT = 1;
        public const int ALL_ORBS_BUFF_DMG_REDUCTION = 1;
        public const int ALL_ORBS_BUFF_CRIT_REDUCTION = 2;
        /// <summary>
        /// Bombs placed on the board at the start of each battle by ADDITIONAL_STARTING_BOMBS.
        /// </summary>
        public const int ADDITIONAL_BOMB_AMOUNT = 2;
        /// <summary>
        /// Share of the health lost that DAMAGE_RETURN deals back to every enemy.
        /// </summary>
        public const float DAMAGE_RETURN_MODIFIER = 0.5f;
        /// <summary>
        /// Self damage per peg hit for DOUBLE_DAMAGE_HURT_ON_PEG, which doubles peg damage.
        /// </summary>
        public const int SKULL_WAND_SELF_DMG = 1;
        /// <summary>
        /// Chance that a chest without its own map data holds a rare relic.
        /// </summary>
        public const float CHEST_RARE_CHANCE = 0.3f;

        [Header("Tuning")]
        public float REFRESH_POTION_HEAL_AMOUNT = 5f;
        /// <summary>
        /// Chance for each dead peg to come back as a bomb on a refresh with PEG_TO_BOMB.
        /// </summary>
        public float PEG_TO_BOMB_CHANCE = 0.1f;
        /// <summary>
        /// Splits that MATRYOSHKA gives every orb: one split makes one extra ball.
        /// </summary>
        public int MATRYOSHKA_MULTIBALL_LEVEL = 1;

        /// <summary>
        /// Max health (and health) gained when a max health relic is taken.
        /// </summary>
        private static readonly Dictionary<RelicEffect, int> MAX_HEALTH_GAINS = new Dictionary<RelicEffect, int>
        {
            { RelicEffect.MAX_HEALTH_SMALL, 10 },
            { RelicEffect.MAX_HEALTH_MEDIUM, 20 },
            { RelicEffect.MAX_HEALTH_LARGE, 30 },
        };

        /// <summary>
        /// Relics that work a set number of times per battle; ResetBattleRelics refills them.
        /// </summary>
        private static readonly Dictionary<RelicEffect, int> BATTLE_CHARGES = new Dictionary<RelicEffect, int>
        {
            { RelicEffect.PREVENT_FIRST_DAMAGE, 1 },
        };

        /// <summary>
        /// Relics that work a set number of times per run; what is left is saved with the run.
        /// </summary>
        private static readonly Dictionary<RelicEffect, int> RUN_CHARGES = new Dictionary<RelicEffect, int>
        {
            { RelicEffect.PREVENT_LETHAL_DAMAGE, 1 },
        };

        /// <summary>
        /// Heal percentage that ADDITIONAL_END_BATTLE_HEAL adds: one percent per orb in the deck.
        /// </summary>
        public static int GetDeckSizeHealValue()
        {
            return DeckManager.DeckSize;
        }

        #endregion

        #region Unlocks

        /// <summary>
        /// Holding the key relic when the game is beaten unlocks the value relic: each numbered
        /// relic unlocks the next step of its line.
        /// </summary>
        public static readonly Dictionary<RelicEffect, RelicEffect> unlockableRelicsOnBeatingTheGame = new Dictionary<RelicEffect, RelicEffect>
        {
            { RelicEffect.ADDITIONAL_CRIT1, RelicEffect.ADDITIONAL_CRIT2 },
            { RelicEffect.ADDITIONAL_CRIT2, RelicEffect.ADDITIONAL_CRIT3 },
            { RelicEffect.ADDITIONAL_REFRESH1, RelicEffect.ADDITIONAL_REFRESH2 },
            { RelicEffect.ADDITIONAL_REFRESH2, RelicEffect.ADDITIONAL_REFRESH3 },
            { RelicEffect.ADDITIONAL_BOMB_DAMAGE, RelicEffect.ADDITIONAL_BOMB_DAMAGE2 },
            { RelicEffect.MAX_HEALTH_SMALL, RelicEffect.MAX_HEALTH_MEDIUM },
            { RelicEffect.MAX_HEALTH_MEDIUM, RelicEffect.MAX_HEALTH_LARGE },
        };

        /// <summary>
        /// Like the list above, but unlocked even when achievements are off: winning while going
        /// all in unlocks hedging the bets, and rolling random damage unlocks random enemy health.
        /// </summary>
        public static readonly Dictionary<RelicEffect, RelicEffect> unlockableJokeRelics = new Dictionary<RelicEffect, RelicEffect>
        {
            { RelicEffect.ALL_IN_RELIC, RelicEffect.HEDGE_BETS },
            { RelicEffect.RANDOMLY_ROLL_DAMAGE, RelicEffect.RANDOM_ENEMY_HEALTH },
        };

        #endregion

        #region Events

        public delegate void RelicAdded(Relic relic);
        public static RelicAdded OnRelicAdded = relic => { };

        public delegate void RelicUsed(Relic relic);
        public static RelicUsed OnRelicUsed = relic => { };

        /// <summary>
        /// A held relic whose condition stopped or started holding (low health, a negative status,
        /// its charges used up or refilled), so its icon can be shown dimmed or lit.
        /// </summary>
        public delegate void RelicReadyChanged(Relic relic, bool ready);
        public static RelicReadyChanged OnRelicReadyChanged = (relic, ready) => { };

        #endregion

        [Header("References")]
        [SerializeField] private RelicSet _globalRelics;
        [SerializeField] private DeckManager _deckManager;
        [SerializeField] private FloatVariable _playerHealth;
        [SerializeField] private FloatVariable _maxPlayerHealth;

        /// <summary>
        /// The class's pools, filled on the character select screen; SetupInternalRelicPools copies
        /// them for the run.
        /// </summary>
        public List<Relic> CommonRelicPool { get; private set; } = new List<Relic>();
        public List<Relic> RareRelicPool { get; private set; } = new List<Relic>();
        public List<Relic> BossRelicPool { get; private set; } = new List<Relic>();
        public List<Relic> RareScenarioRelicPool { get; private set; } = new List<Relic>();
        public List<Relic> UnavailableRelicPool { get; private set; } = new List<Relic>();

        [NonSerialized] private List<Relic> _ownedRelics = new List<Relic>();
        [NonSerialized] private Dictionary<RelicEffect, int> _chargesLeft = new Dictionary<RelicEffect, int>();
        [NonSerialized] private HashSet<RelicEffect> _unreadyRelics = new HashSet<RelicEffect>();

        // The run's pools: what can still be offered. Null until set up or loaded.
        [NonSerialized] private List<Relic> _commonPool;
        [NonSerialized] private List<Relic> _rarePool;
        [NonSerialized] private List<Relic> _bossPool;
        [NonSerialized] private List<Relic> _rareScenarioPool;

        [NonSerialized] private AudioSource _audioSource;

        #region Held relics

        /// <summary>
        /// A relic already held is not added again.
        /// </summary>
        public void AddRelic(Relic relic)
        {
            if (relic == null || _ownedRelics.Contains(relic))
            {
                return;
            }

            _ownedRelics.Add(relic);
            RemoveFromRunPools(relic);
            FillCharges(relic.effect, true);
            GainMaxHealth(relic.effect);

            OnRelicAdded?.Invoke(relic);
            if (_deckManager != null)
            {
                _deckManager.RelicModifyDeck(relic);
            }
        }

        /// <summary>
        /// Whether a held relic can work now (a relic with charges has some left). Nothing is shown
        /// or played.
        /// </summary>
        public bool RelicEffectActive(RelicEffect effect)
        {
            if (GetOwnedRelic(effect) == null)
            {
                return false;
            }
            return !_chargesLeft.TryGetValue(effect, out int charges) || charges > 0;
        }

        /// <summary>
        /// Uses a held relic: takes one of its charges if it has any, tells the relic's listeners and
        /// plays its sound. False when the relic is not held or its charges are used up.
        /// </summary>
        public bool AttemptUseRelic(RelicEffect effect)
        {
            Relic relic = GetOwnedRelic(effect);
            if (relic == null)
            {
                return false;
            }

            if (_chargesLeft.TryGetValue(effect, out int charges))
            {
                if (charges <= 0)
                {
                    return false;
                }
                _chargesLeft[effect] = charges - 1;
                if (charges == 1)
                {
                    SetReady(relic, false);
                }
            }

            OnRelicUsed?.Invoke(relic);
            PlayUseSound(relic);
            return true;
        }

        /// <summary>
        /// The relic assets for the effects given, in their order; unknown effects are skipped.
        /// </summary>
        public List<Relic> GetRelicsForEffects(List<RelicEffect> effects)
        {
            List<Relic> relics = new List<Relic>();
            if (effects == null)
            {
                return relics;
            }
            foreach (RelicEffect effect in effects)
            {
                Relic relic = FindRelic(effect);
                if (relic != null)
                {
                    relics.Add(relic);
                }
            }
            return relics;
        }

        /// <summary>
        /// Forgets the held relics and the run's pools, for a new or a loaded run.
        /// </summary>
        public void Reset()
        {
            _ownedRelics.Clear();
            _chargesLeft.Clear();
            _unreadyRelics.Clear();
            _commonPool = null;
            _rarePool = null;
            _bossPool = null;
            _rareScenarioPool = null;
        }

        /// <summary>
        /// Called as a battle starts: relics with charges per battle get them back.
        /// </summary>
        public void ResetBattleRelics()
        {
            foreach (Relic relic in _ownedRelics)
            {
                if (BATTLE_CHARGES.ContainsKey(relic.effect))
                {
                    FillCharges(relic.effect, false);
                    SetReady(relic, true);
                }
            }
        }

        public void UpdateHealthDependentRelics()
        {
            if (_playerHealth == null || _maxPlayerHealth == null || _maxPlayerHealth.Value <= 0)
            {
                return;
            }
            float healthPercent = _playerHealth.Value / _maxPlayerHealth.Value;
            UpdateConditionalRelic(RelicEffect.LOW_HEALTH_INCREASED_DAMAGE, healthPercent <= LOW_HEALTH_DOUBLE_DAMAGE);
            UpdateConditionalRelic(RelicEffect.LOW_HEALTH_GUARANTEED_CRIT, healthPercent <= GUARANTEED_CRIT_HEALTH_PERCENT);
            UpdateConditionalRelic(RelicEffect.INC_MAX_HP_IF_FULL_HP, healthPercent >= 1f);
        }

        public void UpdateStatusDependentRelics(bool hasNegativeStatus)
        {
            UpdateConditionalRelic(RelicEffect.CONFUSION_RELIC, hasNegativeStatus);
        }

        private Relic GetOwnedRelic(RelicEffect effect)
        {
            for (int i = 0; i < _ownedRelics.Count; i++)
            {
                if (_ownedRelics[i].effect == effect)
                {
                    return _ownedRelics[i];
                }
            }
            return null;
        }

        private void FillCharges(RelicEffect effect, bool includeRunCharges)
        {
            if (BATTLE_CHARGES.TryGetValue(effect, out int charges) || (includeRunCharges && RUN_CHARGES.TryGetValue(effect, out charges)))
            {
                _chargesLeft[effect] = charges;
            }
        }

        private void GainMaxHealth(RelicEffect effect)
        {
            if (_playerHealth == null || _maxPlayerHealth == null || !MAX_HEALTH_GAINS.TryGetValue(effect, out int gain))
            {
                return;
            }
            if (AttemptUseRelic(RelicEffect.INCREASE_MAX_HP_GAIN))
            {
                gain++;
            }
            _maxPlayerHealth.Add(gain);
            _playerHealth.Add(gain);
        }

        private void UpdateConditionalRelic(RelicEffect effect, bool conditionMet)
        {
            Relic relic = GetOwnedRelic(effect);
            if (relic != null)
            {
                SetReady(relic, conditionMet);
            }
        }

        private void SetReady(Relic relic, bool ready)
        {
            bool changed = ready ? _unreadyRelics.Remove(relic.effect) : _unreadyRelics.Add(relic.effect);
            if (changed)
            {
                OnRelicReadyChanged?.Invoke(relic, ready);
            }
        }

        private void PlayUseSound(Relic relic)
        {
            if (relic.useSfx == null)
            {
                return;
            }
            if (_audioSource == null)
            {
                // The asset has no scene of its own, so it keeps one source that outlives scene
                // loads.
                GameObject sfxObject = new GameObject("RelicSfx");
                DontDestroyOnLoad(sfxObject);
                _audioSource = sfxObject.AddComponent<AudioSource>();
            }
            _audioSource.PlayOneShot(relic.useSfx);
        }

        #endregion

        #region Pools

        public void ResetRelicPools()
        {
            CommonRelicPool.Clear();
            RareRelicPool.Clear();
            BossRelicPool.Clear();
            RareScenarioRelicPool.Clear();
            UnavailableRelicPool.Clear();
        }

        /// <summary>
        /// Sorts every relic of the global set into the class's pools. The class loadout's override
        /// sets are checked in order (common, rare, boss, rare scenario, unavailable) and the first
        /// that lists a relic decides its pool; otherwise its global rarity does.
        /// </summary>
        public void PopulateRelicPools(Class cl)
        {
            ResetRelicPools();
            if (_globalRelics == null)
            {
                return;
            }

            ClassLoadoutData loadout = GetLoadout(cl);
            foreach (Relic relic in _globalRelics.relics)
            {
                if (relic == null)
                {
                    continue;
                }
                List<Relic> pool = GetClassPool(GetFinalRarity(relic, loadout));
                if (!pool.Contains(relic))
                {
                    pool.Add(relic);
                }
            }
        }

        /// <summary>
        /// Copies the class's pools into the run's pools, leaving out relics already held.
        /// </summary>
        public void SetupInternalRelicPools()
        {
            _commonPool = CopyPool(CommonRelicPool);
            _rarePool = CopyPool(RareRelicPool);
            _bossPool = CopyPool(BossRelicPool);
            _rareScenarioPool = CopyPool(RareScenarioRelicPool);
        }

        /// <summary>
        /// Up to count relics of the rarity, never one already held; fewer when the pool runs out.
        /// With unique the relics all differ, otherwise each is drawn on its own and may repeat.
        /// NONE draws from the rare scenario pool.
        /// </summary>
        public Relic[] GetMultipleRelicsOfRarity(int count, RelicRarity rarity, bool unique)
        {
            List<Relic> candidates = GetCandidates(rarity, null);
            List<Relic> picks = new List<Relic>();
            while (picks.Count < count && candidates.Count > 0)
            {
                int index = UnityEngine.Random.Range(0, candidates.Count);
                picks.Add(candidates[index]);
                if (unique)
                {
                    candidates.RemoveAt(index);
                }
            }
            return picks.ToArray();
        }

        /// <summary>
        /// count different relics, each rare with the chance given (0.05 is five percent) and
        /// common otherwise. When the drawn rarity has nothing left the other is used; a slot for
        /// which neither has anything left stays null.
        /// </summary>
        public Relic[] GetMultipleCommonRelicsWithRareChance(int count, float rareChance)
        {
            Relic[] offers = new Relic[Mathf.Max(0, count)];
            for (int i = 0; i < offers.Length; i++)
            {
                bool rare = UnityEngine.Random.value < rareChance;
                offers[i] = PickOne(rare ? RelicRarity.RARE : RelicRarity.COMMON, offers)
                    ?? PickOne(rare ? RelicRarity.COMMON : RelicRarity.RARE, offers);
            }
            return offers;
        }

        private Relic PickOne(RelicRarity rarity, Relic[] alreadyPicked)
        {
            List<Relic> candidates = GetCandidates(rarity, alreadyPicked);
            return candidates.Count > 0 ? candidates[UnityEngine.Random.Range(0, candidates.Count)] : null;
        }

        private List<Relic> GetCandidates(RelicRarity rarity, Relic[] exclude)
        {
            List<Relic> candidates = new List<Relic>();
            List<Relic> pool = GetRunPool(rarity);
            if (pool == null)
            {
                return candidates;
            }
            foreach (Relic relic in pool)
            {
                if (relic != null && !_ownedRelics.Contains(relic) && !candidates.Contains(relic)
                    && (exclude == null || Array.IndexOf(exclude, relic) < 0))
                {
                    candidates.Add(relic);
                }
            }
            return candidates;
        }

        private List<Relic> GetRunPool(RelicRarity rarity)
        {
            EnsureRunPools();
            switch (rarity)
            {
                case RelicRarity.COMMON:
                    return _commonPool;
                case RelicRarity.RARE:
                    return _rarePool;
                case RelicRarity.BOSS:
                    return _bossPool;
                case RelicRarity.NONE:
                    return _rareScenarioPool;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A scene started on its own (without the new-game setup) draws from the class's pools as
        /// they are.
        /// </summary>
        private void EnsureRunPools()
        {
            if (_commonPool == null)
            {
                SetupInternalRelicPools();
            }
        }

        private List<Relic> GetClassPool(RelicRarity rarity)
        {
            switch (rarity)
            {
                case RelicRarity.COMMON:
                    return CommonRelicPool;
                case RelicRarity.RARE:
                    return RareRelicPool;
                case RelicRarity.BOSS:
                    return BossRelicPool;
                case RelicRarity.NONE:
                    return RareScenarioRelicPool;
                default:
                    return UnavailableRelicPool;
            }
        }

        private void RemoveFromRunPools(Relic relic)
        {
            _commonPool?.RemoveAll(r => r == relic);
            _rarePool?.RemoveAll(r => r == relic);
            _bossPool?.RemoveAll(r => r == relic);
            _rareScenarioPool?.RemoveAll(r => r == relic);
        }

        private List<Relic> CopyPool(List<Relic> source)
        {
            List<Relic> pool = new List<Relic>();
            foreach (Relic relic in source)
            {
                if (relic != null && !pool.Contains(relic) && !_ownedRelics.Contains(relic))
                {
                    pool.Add(relic);
                }
            }
            return pool;
        }

        private static ClassLoadoutData GetLoadout(Class cl)
        {
            if (StaticGameData.classLoadouts == null)
            {
                return null;
            }
            foreach (ClassLoadoutPairs pair in StaticGameData.classLoadouts)
            {
                if (pair.Class == cl)
                {
                    return pair.Loadout;
                }
            }
            return null;
        }

        private static RelicRarity GetFinalRarity(Relic relic, ClassLoadoutData loadout)
        {
            if (loadout != null)
            {
                if (Lists(loadout.CommonRelicOverrides, relic)) return RelicRarity.COMMON;
                if (Lists(loadout.RareRelicOverrides, relic)) return RelicRarity.RARE;
                if (Lists(loadout.BossRelicOverrides, relic)) return RelicRarity.BOSS;
                if (Lists(loadout.RareScenarioRelicOverrides, relic)) return RelicRarity.NONE;
                if (Lists(loadout.UnavailableRelicOverrides, relic)) return RelicRarity.UNAVAILABLE;
            }
            return relic.globalRarity;
        }

        private static bool Lists(RelicSet set, Relic relic)
        {
            return set != null && set.relics != null && set.relics.Contains(relic);
        }

        /// <summary>
        /// The asset for an effect: from the global set, else from the classes' starting relics.
        /// </summary>
        private Relic FindRelic(RelicEffect effect)
        {
            if (_globalRelics != null)
            {
                foreach (Relic relic in _globalRelics.relics)
                {
                    if (relic != null && relic.effect == effect)
                    {
                        return relic;
                    }
                }
            }
            if (StaticGameData.classLoadouts != null)
            {
                foreach (ClassLoadoutPairs pair in StaticGameData.classLoadouts)
                {
                    if (pair.Loadout == null || pair.Loadout.StartingRelics == null)
                    {
                        continue;
                    }
                    foreach (Relic relic in pair.Loadout.StartingRelics)
                    {
                        if (relic != null && relic.effect == effect)
                        {
                            return relic;
                        }
                    }
                }
            }
            return null;
        }

        #endregion

        #region Save/Load

        private class RelicManagerSaveData : SaveObjectData
        {
            public static readonly string KEY = "RelicManager";

            // Relics are stored by their effect as an int, so RelicEffect values must keep their
            // numbers.
            [SerializeField] private int[] _ownedRelics;
            [SerializeField] private int[] _commonPool;
            [SerializeField] private int[] _rarePool;
            [SerializeField] private int[] _bossPool;
            [SerializeField] private int[] _rareScenarioPool;
            // Run charges left, one entry per held relic that has them.
            [SerializeField] private int[] _chargedRelics;
            [SerializeField] private int[] _charges;

            public override string Name => KEY;
            public int[] OwnedRelics => _ownedRelics;
            public int[] CommonPool => _commonPool;
            public int[] RarePool => _rarePool;
            public int[] BossPool => _bossPool;
            public int[] RareScenarioPool => _rareScenarioPool;
            public int[] ChargedRelics => _chargedRelics;
            public int[] Charges => _charges;

            public RelicManagerSaveData(int[] owned, int[] common, int[] rare, int[] boss, int[] rareScenario, int[] chargedRelics, int[] charges)
                : base(true, DataSerializer.SaveType.RUN)
            {
                _ownedRelics = owned;
                _commonPool = common;
                _rarePool = rare;
                _bossPool = boss;
                _rareScenarioPool = rareScenario;
                _chargedRelics = chargedRelics;
                _charges = charges;
            }
        }

        public void SaveRelicData()
        {
            List<int> chargedRelics = new List<int>();
            List<int> charges = new List<int>();
            foreach (KeyValuePair<RelicEffect, int> pair in _chargesLeft)
            {
                if (RUN_CHARGES.ContainsKey(pair.Key))
                {
                    chargedRelics.Add((int)pair.Key);
                    charges.Add(pair.Value);
                }
            }

            EnsureRunPools();
            new RelicManagerSaveData(ToEffects(_ownedRelics), ToEffects(_commonPool), ToEffects(_rarePool),
                ToEffects(_bossPool), ToEffects(_rareScenarioPool), chargedRelics.ToArray(), charges.ToArray()).Save();
        }

        /// <summary>
        /// Restores the held relics and the run's pools as saved. The relics are not taken again:
        /// their effects on health and the deck are in the other parts' saves.
        /// </summary>
        public void LoadRelicData()
        {
            var data = (RelicManagerSaveData)DataSerializer.Load<SaveObjectData>(RelicManagerSaveData.KEY, DataSerializer.SaveType.RUN);
            if (data == null)
            {
                Debug.LogWarning("RelicManager::LoadRelicData(): no relic data in the run save.");
                return;
            }

            Reset();
            foreach (Relic relic in ToRelics(data.OwnedRelics))
            {
                if (!_ownedRelics.Contains(relic))
                {
                    _ownedRelics.Add(relic);
                    FillCharges(relic.effect, true);
                }
            }
            if (data.ChargedRelics != null && data.Charges != null)
            {
                for (int i = 0; i < data.ChargedRelics.Length && i < data.Charges.Length; i++)
                {
                    RelicEffect effect = (RelicEffect)data.ChargedRelics[i];
                    if (_chargesLeft.ContainsKey(effect))
                    {
                        _chargesLeft[effect] = data.Charges[i];
                        if (data.Charges[i] <= 0)
                        {
                            _unreadyRelics.Add(effect);
                        }
                    }
                }
            }
            _commonPool = ToRelics(data.CommonPool);
            _rarePool = ToRelics(data.RarePool);
            _bossPool = ToRelics(data.BossPool);
            _rareScenarioPool = ToRelics(data.RareScenarioPool);
        }

        private static int[] ToEffects(List<Relic> relics)
        {
            if (relics == null)
            {
                return Array.Empty<int>();
            }
            int[] effects = new int[relics.Count];
            for (int i = 0; i < relics.Count; i++)
            {
                effects[i] = (int)relics[i].effect;
            }
            return effects;
        }

        private List<Relic> ToRelics(int[] effects)
        {
            List<Relic> relics = new List<Relic>();
            if (effects == null)
            {
                return relics;
            }
            foreach (int effect in effects)
            {
                Relic relic = FindRelic((RelicEffect)effect);
                if (relic == null)
                {
                    Debug.LogWarning("RelicManager::LoadRelicData(): no relic found for effect " + (RelicEffect)effect);
                    continue;
                }
                relics.Add(relic);
            }
            return relics;
        }

        #endregion
    }
}
