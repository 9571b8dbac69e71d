/*
 * Keeps the player's status effects as one entry per effect type and turns each incoming effect
 * into either an immediate board change or a stored intensity. Effects arrive through the static
 * OnStatusEffectsAdded delegate, through direct calls, and from relic triggers on potion refresh,
 * on shield-peg breaks and at Start. Peg-altering types act through PegManager and are never
 * stored. Ballwark also adds armour, and Ballwark and Strength can gain +1 from relics. After each
 * change the icon manager is refreshed and the relic manager is told whether a negative effect is
 * active. Init creates the list and stores the managers, so it must run before effects are
 * applied.
 */
using System.Collections.Generic;
using System.Linq;
using Data;
using UnityEngine;

namespace Battle.StatusEffects
{
    [RequireComponent(typeof(PlayerHealthController))]
    public class PlayerStatusEffectController : MonoBehaviour
    {
        public delegate void AddStatusEffects(StatusEffect[] statusEffects);

        public static AddStatusEffects OnStatusEffectsAdded;
        /// <summary>
        /// Only these three types count toward HasNegativeStatusEffect.
        /// </summary>
        private StatusEffectType[] _negativeStatusEffects =
        {
            StatusEffectType.Blind,
            StatusEffectType.Confusion,
            StatusEffectType.Stunned
        };
        
        private BattleController _battleController;
        private PegManager _pegManager;
        private Relics.RelicManager _relicManager;
        private StatusEffectIconManager _statusEffectUI;
        private List<StatusEffect> _statusEffects;
        private PlayerHealthController _playerHealthController;
        /// <summary>
        /// Handed to the FlashWithArmorHit that is added to each Ballwark icon.
        /// </summary>
        public Sprite statusEffectFlash;

        #region Events

        private void OnEnable()
        {
            // The icon manager is looked up both here and in Init, so either can run first.
            if (_statusEffectUI == null)
            {
                _statusEffectUI = GetComponentInChildren<StatusEffectIconManager>();
            }

            if (_statusEffectUI != null)
            {
                _statusEffectUI.OnStatusEffectCreated += OnStatusEffectCreated;
            }

            // These are static delegates, so unsubscribing in OnDisable stops a disabled
            // controller from still receiving them.
            OnStatusEffectsAdded += ApplyStatusEffects;
            BattleController.onRefreshPotionActivated += CheckRefreshEffects;
            PegBehaviour.PegShieldOverlay.OnShieldPegDestroyed += CheckShieldBreakEffects;
        }

        private void OnDisable()
        {
            OnStatusEffectsAdded -= ApplyStatusEffects;
            if (_statusEffectUI != null)
            {
                _statusEffectUI.OnStatusEffectCreated -= OnStatusEffectCreated;
            }
            BattleController.onRefreshPotionActivated -= CheckRefreshEffects;
            PegBehaviour.PegShieldOverlay.OnShieldPegDestroyed -= CheckShieldBreakEffects;
        }

        #endregion

        public void Init(BattleController battleController, Relics.RelicManager relicManager, StatusEffectData statusEffectData, PegManager pegManager)
        {
            // Init replaces the list, so calling it again drops every tracked effect.
            _statusEffects = new List<StatusEffect>();
            if (_statusEffectUI == null)
            {
                _statusEffectUI = GetComponentInChildren<StatusEffectIconManager>();
            }
            if (_statusEffectUI != null)
            {
                _statusEffectUI.EffectData = statusEffectData;
            }
            _battleController = battleController;
            _pegManager = pegManager;
            _relicManager = relicManager;
            _playerHealthController = GetComponent<PlayerHealthController>();
        }

        public void ApplyStrengthBonus()
        {
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.START_WITH_STR))
            {
                ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 1));
            }
        }
        
        private void Start()
        {
            // Init may not have run by Start; in that case _relicManager is null and the Confusion
            // relic check is skipped.
            if (_relicManager != null)
            {
                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.CONFUSION_RELIC))
                {
                    // Confusion is perishable, so 4 means it lasts through four
                    // ResolveStatusEffects calls.
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Confusion, 4));
                }
            }
        }

        public void ApplyStatusEffects(StatusEffect[] statusEffects)
        {
            foreach (var statusEffect in statusEffects)
            {
                ApplyStatusEffect(statusEffect);
            }
        }

        public void CheckRefreshEffects()
        {
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.REFRESH_BUFF))
            {
                // Random.value falls in [0, 1], so each of Strength and Finesse comes up about
                // half the time; the relic below can add Strength on the same refresh.
                if (Random.value < 0.5f)
                {
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 1));
                }
                else
                {
                    ApplyStatusEffect(new StatusEffect(StatusEffectType.Finesse, 1));
                }
            }

            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.STRENGTH_ON_REFRESH))
            {
                ApplyStatusEffect(new StatusEffect(StatusEffectType.Strength, 1));
            }
        }

        private void CheckShieldBreakEffects()
        {
            if (_relicManager.AttemptUseRelic(Relics.RelicEffect.ADD_BALLWARK_WHEN_SHIELD_PEG_BROKEN))
            {
                ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, 5));
            }
        }
        
        public void ApplyStatusEffect(StatusEffect statusEffect)
        {
            // None is ignored entirely.
            if (statusEffect.EffectType == StatusEffectType.None)
            {
                return;
            }

            // ephemeral status effects provide on-acquire effects
            switch (statusEffect.EffectType)
            {
                case StatusEffectType.Slimed:
                    _pegManager.ApplyEnemySlimeToPegs(Peg.SlimeType.Slow, statusEffect.Intensity);
                    return;
                case StatusEffectType.Webbed:
                    _pegManager.ApplyEnemySlimeToPegs(Peg.SlimeType.Web, statusEffect.Intensity);
                    return;
                case StatusEffectType.Rigged:
                {
                    // Note: if any regular bombs were present, those are instead converted to spicy bombs
                    // we only convert half to bombs
                    int leftOver = statusEffect.Intensity -
                                   _pegManager.ConvertRegularBombsToRigged(statusEffect.Intensity);
                    // leftOver is the intensity minus what ConvertRegularBombsToRigged returns.
                    // For example, intensity 5 with a return of 2 leaves 3, and CeilToInt(1.5) = 2
                    // pegs become bombs.
                    if (leftOver > 0)
                        _pegManager.ConvertPegsToBombs(Mathf.CeilToInt(leftOver * 0.5f), true);
                    return;
                }
                case StatusEffectType.ShieldPegs:
                    _pegManager.ApplyShieldToRegularPegs(statusEffect.Intensity);
                    return;
                case StatusEffectType.FlamePegs:
                    _pegManager.ApplyEnemySlimeToPegs(Peg.SlimeType.FlameOverlay, statusEffect.Intensity);
                    return;
            }

            // other effects store their numbers for battle functionality
            if (statusEffect.EffectType == StatusEffectType.Ballwark)
            {
                // The relic bonus applies only to positive intensity. The boosted value is both
                // added as armour and stored below; StatusEffect is a class, so the caller's
                // object is changed too.
                if (statusEffect.Intensity >= 1)
                {
                    if (_relicManager.AttemptUseRelic(Relics.RelicEffect.ARMOUR_PLUS_ONE))
                    {
                        statusEffect.Intensity++;
                    }
                }
                _playerHealthController.AddArmour(statusEffect.Intensity);
            }
            // Strength is boosted the same way before it is stored.
            if (statusEffect.EffectType == StatusEffectType.Strength && statusEffect.Intensity >= 1)
            {
                if (_relicManager.AttemptUseRelic(Relics.RelicEffect.STRENGTH_PLUS_ONE))
                {
                    statusEffect.Intensity++;
                }
            }

            // If this effect already exists, simply update it
            foreach (var trackedEffect in _statusEffects)
            {
                // Effects merge by type. For example, a tracked Strength of 2 plus an incoming 1
                // that the relic boosts to 2 gives 4, and the list keeps one entry per type.
                if (trackedEffect.EffectType == statusEffect.EffectType)
                {
                    trackedEffect.Intensity += statusEffect.Intensity;
                    if (_statusEffectUI != null)
                    {
                        _statusEffectUI.UpdateStatusEffects(_statusEffects.ToArray());
                    }
                    
                    UpdateRelicManagerOnStatus();
                    return;
                }
            }
            
            // The incoming object itself is stored, so later changes to its intensity show through
            // any other reference to it.
            _statusEffects.Add(statusEffect);
            _statusEffectUI.UpdateStatusEffects(_statusEffects.ToArray());
            UpdateRelicManagerOnStatus();
        }

        /// <summary>
        /// Sets an intensity rather than adding to it. A type that isn't tracked yet goes through
        /// ApplyStatusEffect, with its relic bonuses and peg effects. An entry set to exactly 0 is
        /// removed.
        /// </summary>
        public void UpdateStatusEffect(StatusEffect effect)
        {
            var exists = false;
            StatusEffect removeEffect = null;
            foreach (var trackedEffect in _statusEffects)
            {
                if (trackedEffect.EffectType == effect.EffectType)
                {
                    removeEffect = trackedEffect;
                    exists = true;
                    trackedEffect.Intensity = effect.Intensity;
                    
                    _statusEffectUI.UpdateStatusEffect(effect);
                    break;
                }
            }

            if (!exists)
            {
                ApplyStatusEffect(effect);
                return;
            }

            if (removeEffect != null && removeEffect.Intensity == 0)
            {
                _statusEffects.Remove(removeEffect);
            }
        }

        /// <summary>
        /// True only for a positive intensity.
        /// </summary>
        public bool HasEffect(StatusEffectType type)
        {
            return EffectStrength(type) > 0;
        }

        public bool HasNegativeStatusEffect()
        {
            foreach (var trackedEffect in _statusEffects)
            {
                if (_negativeStatusEffects.Contains(trackedEffect.EffectType) && trackedEffect.Intensity > 0)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the single entry for the type, since ApplyStatusEffect never stores a second
        /// one.
        /// </summary>
        public int EffectStrength(StatusEffectType type)
        {
            foreach (var trackedEffect in _statusEffects)
            {
                if (type == trackedEffect.EffectType)
                {
                    return trackedEffect.Intensity;
                }
            }
            return 0;
        }

        /// <summary>
        /// Each perishable effect loses 1. For example, Poison 3 becomes 2, and Confusion 1 becomes
        /// 0 and is removed. Removal runs in a separate loop because changing a List during foreach
        /// throws. The UI is refreshed before that removal, so it still receives the zero entries.
        /// </summary>
        public void ResolveStatusEffects()
        {
            var toRemove = new List<StatusEffect>();

            foreach (var effect in _statusEffects)
            {
                if (StatusEffect.IsStatusEffectPerishable(effect.EffectType))
                {
                    effect.Intensity--;
                    if (effect.Intensity <= 0)
                    {
                        toRemove.Add(effect);
                    }
                }
            }

            if (_statusEffectUI != null)
            {
                _statusEffectUI.UpdateStatusEffects(_statusEffects.ToArray());
            }

            foreach (var effect in toRemove)
            {
                _statusEffects.Remove(effect);
            }
            
            UpdateRelicManagerOnStatus();
        }

        private void UpdateRelicManagerOnStatus()
        {
            // Passes whether any negative effect currently has positive intensity.
            _relicManager.UpdateStatusDependentRelics(HasNegativeStatusEffect());
        }

        
        private void OnStatusEffectCreated(StatusEffectIcon icon)
        {
            // Only Ballwark icons get an armour-hit flash.
            if (icon.effectType == StatusEffectType.Ballwark)
            {
                var flashComponent = icon.gameObject.AddComponent<FlashWithArmorHit>();
                flashComponent.statusEffectFlash = statusEffectFlash;
                icon.hitFlash = flashComponent;
            }
        }
    }
}
