/*
 * Base component for every orb attack. It builds localized names and bullet-point descriptions,
 * and holds references to battle managers passed in through Initialize or SoftInit. Its core job
 * is per-peg damage. GetModifiedDamagePerPeg adds flat bonuses from active relics, player status
 * effects and attached modifier components to DamagePerPeg or CritDamagePerPeg. GetDamage then
 * sums those per-peg values over the pegs hit, applies echo, crit scaling, flat bonus and
 * multiplier, and floors the result. Subclasses override Fire to actually launch the attack.
 * Initialize snapshots the crit pegs on the board, which several relic bonuses read later.
 */
using UnityEngine;
using Battle.Enemies;
using System.Collections.Generic;
using Cruciball;
using Relics;
using Battle.StatusEffects;
using Battle.Attacks.DamageModifiers;
using Battle.Pachinko.BallBehaviours;

namespace Battle.Attacks
{
    public class Attack : MonoBehaviour
    {
        /// <summary>
        /// Callback shapes for hit, start and whiff events. They are plain delegate fields, so
        /// callers assign or combine handlers directly.
        /// </summary>
        public delegate void AttackHit(Enemy enemy, float damage);
        public delegate void AttackStart(float force);
        public delegate void AttackWhiff();
        public AttackHit OnAttackHit;
        public AttackWhiff OnAttackWhiff;
        public AttackStart OnAttackStart;
        
        public TargetingType targetingType;
        public GameObject NextLevelPrefab;
        /// <summary>
        /// Static key root for the description shown when an orb is locked.
        /// </summary>
        public static string LOCKED_ORB_DESC_BASE_KEY = "Menu/locked_orb_description";

        [Header("Attack Attributes")]
        public string locNameString;
        public string[] locDescStrings;
        public string PeglinAttackAnimationTrigger = "attack";
        [Tooltip("Alternate locstring to use for 'damage' field - 'healing', for example.")]
        public string AttackLabelOverride = "";

        [Tooltip("Readonly, this is populated from the loc text onValidate")]
        [TextArea]
        public string locDescription;
        [Tooltip("Remove from the deck for the rest of battle after firing.")]
        public bool ExhaustOnFire = false;
        [Tooltip("Remove from the deck permanently after firing.")]
        public bool DestroyOnFire = false;

        [NaughtyAttributes.Button]
        protected void CalcLoc()
        {
            ClearBattleParameters();
            locName = Name;
            locDescription = Description;
        }

        [NaughtyAttributes.ReadOnlyAttribute] public string locName;
        /// <summary>
        /// -1 means no level has been set. LevelAsRomanNumeral and GetNameWithLevel show a level
        /// only when it is above zero.
        /// </summary>
        public int Level = -1;
        public float DamagePerPeg = 5;
        public float CritDamagePerPeg = 8;

        protected Vector2 _playerPosition;
        protected AttackManager _attackManager;
        protected CruciballManager _cruciballManager;
        protected DeckManager _deckManager;
        protected PlayerStatusEffectController _playerStatusEffectController;
        protected PlayerHealthController _playerHealthController;
        protected RelicManager _relicManager;

        [NaughtyAttributes.ReadOnlyAttribute]
        public string id;
        /// <summary>
        /// Snapshot taken in UpdateBoardDetails, so HEDGE_BETS and ALL_IN_RELIC use the crit count
        /// from the start of the shot, not the live board.
        /// </summary>
        private int _critPegsOnBoardAtShotStart;

        public string Name => I2.Loc.LocalizationManager.GetTranslation($"Orbs/{locNameString}_name");
        public string LockedName => I2.Loc.LocalizationManager.GetTranslation($"Orbs/{locNameString}_desc_locked");

        /// <summary>
        /// Joins each key in locDescStrings into a bulleted, indented line. Parameters are resolved
        /// against this GameObject, so the params components of sibling components fill in the
        /// numbers. An empty array yields an empty string.
        /// </summary>
        public string Description
        {
            get
            {
                string desc = "";
                foreach (string str in locDescStrings)
                {
                    desc += "<sprite name=\"BULLET\"><indent=8%>" + I2.Loc.LocalizationManager.GetTranslation($"Orbs/{str}", applyParameters: true, localParametersRoot: base.gameObject) + "</indent>\n";
                }

                return desc;
            }
        }

        /// <summary>
        /// Same as Description, but always translated into English regardless of the current
        /// language.
        /// </summary>
        public string EnglishDescription
        {
            get
            {
                string desc = "";
                foreach (string str in locDescStrings)
                {
                    desc += "<sprite name=\"BULLET\"><indent=8%>" + I2.Loc.LocalizationManager.GetTranslation($"Orbs/{str}", applyParameters: true, localParametersRoot: base.gameObject, overrideLanguage: "English") + "</indent>\n";
                }

                return desc;
            }
        }

        /// <summary>
        /// Repeats "I" once per level, so level 3 gives "III". Zero or negative levels give an
        /// empty string.
        /// </summary>
        public string LevelAsRomanNumeral
        {
            get
            {
                if (Level <= 0)
                {
                    return "";
                }

                string output = "";
                for (int i = 0; i < Level; i++)
                {
                    output += "I";
                }
                return output;

            }
        }

        /// <summary>
        /// Level 1 or below costs nothing extra. Level 3 gives (3 - 1) × 10 = 20.
        /// </summary>
        public int PostBattleAddLevelCostMod
        {
            get
            {
                // f(x)=(x-1)*10
                if (Level <= 1)
                {
                    return 0;
                }
                return (Level - 1)*10;
            }
        }

        /// <summary>
        /// Orb kinds are recognised by their localization key. IsEgg matches any key containing
        /// "egg".
        /// </summary>
        public bool IsStone => locNameString == "stone" || locNameString == "oreb";
        public bool IsBoulder => locNameString == "boulder";
        public bool IsOrbelisk => locNameString == "orbelisk";
        public bool IsEgg => locNameString.Contains("egg");

        private int _randomDmgMod;
        private int _randomCritMod;
        public int randomDmgMod => _randomDmgMod;
        public int randomCritMod => _randomCritMod;
        private void OnEnable()
        {
            CalcLoc();
        }

        /// <summary>
        /// Order matters: the attack manager must be stored before UpdateBoardDetails, which reads
        /// its peg manager. SoftInit then stores the remaining managers.
        /// </summary>
        public virtual void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, CruciballManager cruciballManager, PlayerHealthController healthController, PlayerStatusEffectController statusController)
        {
            _playerPosition = playerPosition;
            _attackManager = attackManager;
            _playerStatusEffectController = statusController;
            _playerHealthController = healthController;
            UpdateBoardDetails();
            SoftInit(deckManager, relicManager, cruciballManager);
        }

        /// <summary>
        /// Leaves the previous snapshot unchanged when there is no attack manager or peg manager
        /// yet.
        /// </summary>
        public void UpdateBoardDetails()
        {
            if (_attackManager != null && _attackManager.pegManager != null)
            {
                _critPegsOnBoardAtShotStart = _attackManager.pegManager.CountSpecialPegsOnBoard(Peg.PegType.CRIT);
            }
        }

        /// <summary>
        /// Appends a fresh GUID to name and level, so two copies of the same orb still differ. The
        /// adjacency bonus relies on this to find this exact orb in the deck.
        /// </summary>
        public void SetId()
        {
            id = locNameString + Level + System.Guid.NewGuid();
        }

        public virtual void SoftInit(DeckManager deckManager, RelicManager relicManager, CruciballManager cruciballManager)
        {
            _cruciballManager = cruciballManager;
            _deckManager = deckManager;
            _relicManager = relicManager;
        }

        /// <summary>
        /// Fallback that subclasses are expected to replace. It logs an error and raises the whiff
        /// callback instead of attacking.
        /// </summary>
        public virtual void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int bonus, int critCount = 0)
        {
            Debug.LogError("Attack::Fire(): Called base class method instead of final implementation");
            OnAttackWhiff();
        }

        /// <summary>
        /// Returns the damage each peg deals. critCount above zero selects the crit value. Rule
        /// components can pin the base value and skip every modifier. Otherwise, separate normal
        /// and crit bonuses are accumulated from relics, then status effects, then modifier
        /// components. The sums are added to the base values and clamped to 0 to 999.
        /// </summary>
        public virtual float GetModifiedDamagePerPeg(int critCount = 0)
        {
            AttackDamageModifiableRules ballRules = GetComponent<AttackDamageModifiableRules>();
            if (ballRules != null)
            {
                if (critCount > 0 && ballRules.critDamageNonMod)
                {
                    return CritDamagePerPeg;
                }
                if (critCount <= 0 && ballRules.baseDamageNonMod)
                {
                    return DamagePerPeg;
                }
            }
            float normalDamage = 0;
            float critDamage = 0;
            // Each active relic adds its own fixed pair of normal and crit bonuses. Some of the
            // pairs are negative, and several depend on board or deck state.
            if (_relicManager != null)
            {
                if (_relicManager.RelicEffectActive(RelicEffect.INCREASE_STRENGTH_SMALL))
                {
                    normalDamage += 1;
                    critDamage += 1;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.CONFUSION_RELIC) && _playerStatusEffectController != null && _playerStatusEffectController.HasNegativeStatusEffect())
                {
                    normalDamage += 2;
                    critDamage += 4;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.NO_DISCARD))
                {
                    normalDamage += 2;
                    critDamage += 2;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.AIM_LIMITER))
                {
                    normalDamage += 2;
                    critDamage += 4;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.MATRYOSHKA))
                {
                    normalDamage -= 2;
                    critDamage -= 2;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.NON_CRIT_BONUS_DMG))
                {
                    normalDamage += 1;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.CRIT_BONUS_DMG))
                {
                    critDamage += 1;
                }
                if (IsStone)
                {
                    if(_relicManager.RelicEffectActive(RelicEffect.BASIC_STONE_BONUS_DAMAGE))
                    {
                        normalDamage += 1;
                        critDamage += 2;
                    }
                    // WeakStones reads the cruciball manager, which must already be set through
                    // SoftInit whenever a stone is evaluated with a relic manager present.
                    if(_cruciballManager.WeakStones())
                    {
                        normalDamage += 0;
                        critDamage += -1;
                    }
                }
                if (_relicManager.RelicEffectActive(RelicEffect.ALL_ORBS_BUFF))
                {
                    normalDamage -= RelicManager.ALL_ORBS_BUFF_DMG_REDUCTION;
                    critDamage -= RelicManager.ALL_ORBS_BUFF_CRIT_REDUCTION;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_CRIT))
                {
                    normalDamage += 2;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.HEDGE_BETS) && _attackManager != null)
                {
                    normalDamage += _critPegsOnBoardAtShotStart;
                }
                if (_relicManager.RelicEffectActive(RelicEffect.REDUCE_REFRESH))
                {
                    critDamage += 4;
                }
                // Moves damage from normal hits to crits. With 3 crit pegs at shot start, normal
                // damage drops by 3 and crit damage rises by 3.
                if (_relicManager.RelicEffectActive(RelicEffect.ALL_IN_RELIC) && _attackManager != null)
                {
                    int critCountOnBoard = _critPegsOnBoardAtShotStart;
                    normalDamage -= critCountOnBoard;
                    critDamage += critCountOnBoard;
                }
                // Counts orbs with the same locNameString that come right after this orb in the
                // shuffled deck, stopping at the first different name. If this orb's id is not
                // found, counting starts at the front of the deck. Each match gives +1 normal and
                // +2 crit.
                if (_relicManager.RelicEffectActive(RelicEffect.ADJACENCY_BONUS) && BattleController.BattleActive)
                {
                    int numAdded = 0;
                    var orbArray = _deckManager.shuffledDeck.ToArray();
                    int startIndex = 0;
                    for (int i = 0; i < orbArray.Length; ++i)
                    {
                        if (orbArray[i].GetComponent<Attack>().id == id)
                        {
                            startIndex = i;
                            break;
                        }
                    }
                    for (int i = startIndex; i < orbArray.Length; i++)
                    {
                        var orb = orbArray[i].GetComponent<Attack>();
                        if (orb.id != id)
                        {
                            if (orb.locNameString != locNameString)
                            {
                                break;
                            }
                            numAdded++;
                        }
                    }
                    normalDamage += numAdded;
                    critDamage += numAdded * 2;
                }
                // Uses the values rolled by SetRandomRolledDamage or copied by
                // CopyValuesFromDeckAttack. These apply only while a battle is active.
                if (_relicManager.RelicEffectActive(RelicEffect.RANDOMLY_ROLL_DAMAGE) && BattleController.BattleActive)
                {
                    normalDamage += _randomDmgMod;
                    critDamage += _randomCritMod;
                }
            }

            if (_playerStatusEffectController != null)
            {
                // A booster component replaces the default 1× weight for its status type. If
                // several target the same type, the last one wins.
                StatusEffectDamageBooster[] boosters = GetComponents<StatusEffectDamageBooster>();
                float strBoost = 1f;
                float finBoost = 1f;
                float balBoost = 1f;
                if (boosters != null && boosters.Length > 0)
                {
                    foreach (var booster in boosters)
                    {
                        switch (booster.typeToBoost)
                        {
                            case StatusEffectType.Balance:
                                balBoost = booster.multiplier;
                                break;
                            case StatusEffectType.Strength:
                                strBoost = booster.multiplier;
                                break;
                            case StatusEffectType.Finesse:
                                finBoost = booster.multiplier;
                                break;
                            default:
                                break;
                        }
                    }
                }
                normalDamage += _playerStatusEffectController.EffectStrength(StatusEffectType.Strength) * strBoost;
                critDamage += _playerStatusEffectController.EffectStrength(StatusEffectType.Finesse) * finBoost;
                // Balance adds the same amount to both normal and crit damage, unlike Strength and
                // Finesse, which each feed only one of them.
                float balDmg = _playerStatusEffectController.EffectStrength(StatusEffectType.Balance) * balBoost;
                normalDamage += balDmg;
                critDamage += balDmg;
            }

            if (gameObject != null)
            {
                AttackBaseDamageModifier[] dmgModifiers = GetComponents<AttackBaseDamageModifier>();
                if (dmgModifiers != null && dmgModifiers.Length > 0)
                {
                    foreach (var booster in dmgModifiers)
                    {
                        // Each modifier is asked twice: with 0 for its normal bonus and with 1 for
                        // its crit bonus.
                        normalDamage += booster.GetDamageMod(_deckManager, _relicManager, _playerHealthController, _playerStatusEffectController, 0);
                        critDamage += booster.GetDamageMod(_deckManager, _relicManager, _playerHealthController, _playerStatusEffectController, 1);
                    }
                }
            }

            if (ballRules != null)
            {
                // oldCrit keeps the crit bonus from before the cross-over, so normal damage does
                // not get back its own share through crit.
                float oldCrit = critDamage;
                if (ballRules.regularBoostAppliesToCrit && normalDamage > 0)
                {
                    critDamage += normalDamage;
                }
                if (ballRules.critBoostAppliesToRegular && oldCrit > 0)
                {
                    normalDamage += oldCrit;
                }
            }
            // Normal damage is capped on both sides. Crit damage below is floored at 0 and capped
            // at 999 after stacking.
            float normDmg = Mathf.Clamp(DamagePerPeg + normalDamage, 0, 999);

            if (critCount > 0)
            {
                float modifiedCritDmg = Mathf.Max(CritDamagePerPeg + critDamage, 0);
                // With CRITS_STACK, each extra crit adds the crit-over-normal gap again. For
                // example, crit 8, normal 5 and 3 crits give 8 + (8 - 5) × 2 = 14.
                if (critCount > 1 && _relicManager != null && _relicManager.RelicEffectActive(RelicEffect.CRITS_STACK))
                {
                    modifiedCritDmg += Mathf.Max((modifiedCritDmg - normDmg) * (critCount - 1), 0);
                }
                
                return Mathf.Min(modifiedCritDmg, 999);
            }
            return normDmg;
        }

        /// <summary>
        /// Carries the rolled random modifiers from the deck copy of an orb onto this instance, so
        /// both report the same damage.
        /// </summary>
        public void CopyValuesFromDeckAttack(Attack attack)
        {
            _randomDmgMod = attack.randomDmgMod;
            _randomCritMod = attack.randomCritMod;
        }

        /// <summary>
        /// The lower bound depends on current modified damage, capped at 3. Range with ints
        /// excludes 4, so base 5 rolls from -3 to 3, and base 1 rolls from -1 to 3.
        /// </summary>
        public void SetRandomRolledDamage()
        {
            int dmgValForMax = Mathf.Min(Mathf.RoundToInt(GetModifiedDamagePerPeg(0)), 3);
            _randomDmgMod = UnityEngine.Random.Range(-dmgValForMax, 4);
            dmgValForMax = Mathf.Min(Mathf.RoundToInt(GetModifiedDamagePerPeg(1)), 3);
            _randomCritMod = UnityEngine.Random.Range(-dmgValForMax, 4);
        }

        /// <summary>
        /// Ratio of modified to base per-peg damage. For example, 7 modified over base 5 gives 1.4.
        /// A zero base value leads to a float division by zero.
        /// </summary>
        public float GetDamageModMultiplier(int critCount = 0)
        {
            if (critCount > 0)
            {
                return GetModifiedDamagePerPeg(critCount) / CritDamagePerPeg;
            }
            return GetModifiedDamagePerPeg(critCount) / DamagePerPeg;
        }

        public virtual void UpdateBattleParameters()
        {

        }

        public virtual void ClearBattleParameters()
        {

        }

        /// <summary>
        /// Starts with an empty list and adds 4 Blind when the relic is active. Subclasses can
        /// override to add their own effects. _relicManager must be set before this is called.
        /// </summary>
        public virtual List<StatusEffect> GetStatusEffects()
        {
            List<StatusEffect> allEffects = new List<StatusEffect>();
            if (_relicManager.RelicEffectActive(RelicEffect.ATTACKS_DEAL_BLIND))
            {
                allEffects.Add(new StatusEffect(StatusEffectType.Blind, 4));
            }
            return allEffects;
        }

        /// <summary>
        /// Adds a localized short level tag by replacing the ORB_LEVEL placeholder, for levels
        /// above zero only.
        /// </summary>
        public string GetNameWithLevel()
        {
            string n = Name;
            if (Level > 0)
            {
                n += $" ({I2.Loc.LocalizationManager.GetTranslation("Orbs/level_short").Replace("{[ORB_LEVEL]}", Level.ToString())})";
            }
            return n;
        }

        /// <summary>
        /// Two attacks match on localized name and level. Self-damage is compared only when both
        /// have AttackDamagesSelf, so a pair where just B has it still counts as equivalent.
        /// </summary>
        public static bool IsEquivalent(Attack A, Attack B)
        {
            if (A == null || B == null) return false;
            if (A.Name != B.Name) return false;
            if (A.Level != B.Level) return false;
            AttackDamagesSelf aSelfDmg = A.GetComponent<AttackDamagesSelf>();
            if (aSelfDmg != null)
            {
                AttackDamagesSelf bSelfDmg = B.GetComponent<AttackDamagesSelf>();
                if (bSelfDmg != null)
                {
                    if (bSelfDmg.selfDamage != aSelfDmg.selfDamage)
                    {
                        return false;
                    } 
                }
            }
            

            return true;
        }

        /// <summary>
        /// Example: bonus 0, three pegs of weight 1 and 5 per peg give 15. A dmgMult of 1.5 makes
        /// that 22.5, floored to 22. Each peg's product is rounded up before it is summed. The
        /// result is clamped at zero unless displayNegative is set.
        /// </summary>
        public virtual float GetDamage(AttackManager attackManager, float[] dmgValues, float dmgMult, int bonus, int critCount = 0, bool displayNegative = false)
        {
            float damage = bonus;
            
            // The echo adds a floored share of the previous attack's damage before any peg damage.
            if (_relicManager.RelicEffectActive(RelicEffect.ALL_ATTACKS_ECHO))
            {
                damage += Mathf.FloorToInt(AttackManager.PreviousAttackDamage * RelicManager.ECHO_CHAMBER_PERCENT);
            }
            for (int d = 0; d < dmgValues.Length; ++d)
            {
                damage += Mathf.Ceil(dmgValues[d] * GetModifiedDamagePerPeg(critCount));
            }
            // Multiplies everything so far by 1.3 for each crit beyond the first. Three crits give
            // 1.3² = 1.69×. This is applied before the flat bonus and the multiplier.
            if (critCount > 1 && _relicManager.RelicEffectActive(RelicEffect.ANCIENT_FLEECE))
            {
                damage *= Mathf.Pow(1.3f, critCount - 1);
            }
            damage += GetFlatDamageBonus();
            damage *= dmgMult;
            damage = Mathf.FloorToInt(damage);
            if (displayNegative)
            {
                return damage;
            }
            return Mathf.Max(damage, 0);
        }

        /// <summary>
        /// Uses only the first AttackFlatDamageModifier on the object, always asking for its
        /// non-crit value (0).
        /// </summary>
        public float GetFlatDamageBonus()
        {
            AttackFlatDamageModifier dmgModifier = GetComponent<AttackFlatDamageModifier>();
            if (dmgModifier != null)
            {
                return dmgModifier.GetFlatDamageMod(_deckManager, _relicManager, 0);
            }

            return 0;
        }

        /// <summary>
        /// When negative modifiers are ignored, enemy mods under 1 are raised to 1, so 0.5 becomes
        /// 1 while 1.5 is kept. Otherwise the enemy's mod passes through unchanged.
        /// </summary>
        protected float GetDamageMod(float enemyDamageMod)
        {
            if (GetComponent<IgnoreNegativeDamageMods>() != null || _relicManager.RelicEffectActive(RelicEffect.NO_DAMAGE_REDUCTION))
            {
                return Mathf.Max(enemyDamageMod, 1);
            }
            else
            {
                return enemyDamageMod;
            }
        }
    }
}
