/*
 * Tracks the player's health and maximum health in two shared FloatVariable assets and turns
 * incoming damage and heals into changes to them, along with floating text, sound, screen shake, a
 * health bar and a pulsing damage vignette. Enemy attacks, external requests, peg hits, deck
 * shuffles, reloads and relic additions reach it through static events that are subscribed in
 * OnEnable and removed in OnDisable. Blocked damage draws on the Ballwark status effect, and
 * relics can cancel or reduce a hit. Each path that lowers health ends in
 * CheckForDeathAndUpdateBar, which either runs the game-over sequence or refreshes the bar and the
 * vignette target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using I2.Loc;
using UnityEngine;
using DG.Tweening;
using UnityEngine.Rendering.PostProcessing;
using Peglin.Achievements;
using Peglin.ClassSystem;
using Relics;
using Saving;

namespace Battle
{
	[RequireComponent(typeof(StatusEffects.PlayerStatusEffectController))]
	public class PlayerHealthController : MonoBehaviour
	{
		public delegate void PlayerHealthEvent(float amount);

		public delegate void HealthEvent();


		/// <summary>
		/// Static hooks that let other systems deal damage or heal without a reference to this
		/// component. Each starts as an empty lambda, so invoking one with no subscribers does
		/// nothing instead of throwing.
		/// </summary>
		public static PlayerHealthEvent OnExternalDamageRequested = amount => { };
		public static PlayerHealthEvent OnExternalHealRequested = healAmount => { };
		public static PlayerHealthEvent OnPlayerHealed = healAmount => { };
		public static PlayerHealthEvent OnArmourHit = amount => { };
		/// <summary>
		/// Per-instance event raised by DealSelfDamage with the health a self-inflicted hit is
		/// expected to remove.
		/// </summary>
		public PlayerHealthEvent OnPlayerSelfDamageHealthLost = amount => { };
		/// <summary>
		/// Raised once health reaches zero or below, after the run save deletion has been
		/// requested.
		/// </summary>
		public static HealthEvent OnHealthDepleted = () => { };

		public enum DamageSource
		{
			// Default value if not specified.
			UNSPECIFIED,

			// Source of damage was orb active abilities.
			ORB_SELF,

			// Source of damage was the player's own effects (status etc).
			OTHER_SELF,

			// Source of damage was enemy attack.
			ENEMY_ATTACK,
		}

		/// <summary>
		/// Spread for floating text: a random horizontal shift within plus or minus this value,
		/// then a fixed shift of this value down and along z.
		/// </summary>
		[SerializeField] private float _floatingTextOffset = 5f;

		[Header("Player Stats")]
		[SerializeField]
		private FloatVariable _playerHealth;
		public float CurrentHealth => _playerHealth.Value;

		[SerializeField]
		private FloatVariable _maxPlayerHealth;
		public float MaxHealth => _maxPlayerHealth.Value;

		[Header("Scene Obj Refs")]
		public GameObject GameOverObj;
		[SerializeField]
		private Cruciball.CruciballManager _cruciballManager;
		[SerializeField]
		private RelicManager _relicManager;
		[SerializeField]
		private GameObject _damageFloatingTextPrefab;
		[SerializeField]
		private RectTransform _damageFloatingTextStartPos;
		[SerializeField]
		private TMPro.TextMeshProUGUI _healthText;
		[SerializeField]
		private UpdateSlider _barScript;
		[SerializeField]
		private AudioSource _sfxSource;
		private Camera _camera;
		private ScreenShaker _screenShaker;
		private Canvas _playerCanvas;

		// vignette stuff
		private Vignette _vignette;
		/// <summary>
		/// The vignette pulses between _currentVignetteMin and _currentVignetteTarget.
		/// _nextVignetteTarget holds the newest health-based target until the pulse reaches a safe
		/// point to adopt it.
		/// </summary>
		private float _currentVignetteTarget;
		private float _nextVignetteTarget;
		private float _currentVignetteMin;

		[Header("ScreenShake")]
		public float screenShakeDurationMin = 0.7f;
		public float screenShakeDurationMax = 1.1f;
		public float screenShakeIntensityBase = 1f;
		public float screenShakeIntensityMax = 2.5f;
		/// <summary>
		/// Damage at which the shake ratio reaches 1 before the settings multiplier is applied. For
		/// example, 50 damage gives the full 1.1 s duration and an amplitude equal to the base.
		/// </summary>
		public float screenShakeIntensityReference = 50f;

		[Header("Damage Vignette")]
		[SerializeField]
		private float _vignetteMinOffset = 0.1f;
		[SerializeField]
		private float _vignettePulseSpeed = 0.25f;
		[SerializeField]
		private float _maxVignetteIntensity = 0.42f;

		[Header("Particles etc")]
		[SerializeField]
		private GameObject HealParticleAnim;
		[Tooltip("Don't show for heals less than this amount.")]
		[SerializeField]
		private float HealAnimThreshold = 2f;

		[Header("Misc Data")]
		[SerializeField]
		private PlayerSfx _playerSfx;
		[SerializeField]
		private Color _damageColor = Color.red;
		[SerializeField]
		private Color _neutralColor = Color.white;
		[SerializeField]
		private Color _healColor = Color.green;

		/// <summary>
		/// Local copy of the Ballwark strength. Damage reloads it from the status effect controller
		/// and writes the reduced value back, while AddArmour raises only this copy.
		/// </summary>
		private float _armour;
		private StatusEffects.PlayerStatusEffectController _statusEffectController;

		public float playerHealthPercent => _playerHealth.Value / _maxPlayerHealth.Value;
		/// <summary>
		/// Total damage (health plus armour) taken in the most recent hit, with the hit before it
		/// shifted into _nextToLastSourceOfDamage.
		/// </summary>
		private float _lastSourceOfDamage;
		public float LastSourceOfDamage {
			get => _lastSourceOfDamage;
			set => _lastSourceOfDamage = value;
		}
		private float _nextToLastSourceOfDamage;
		public float NextToLastSourceOfDamage {
			get => _nextToLastSourceOfDamage;
			set => _nextToLastSourceOfDamage = value;
		}

		private float _baseEndOfBattleHealPercent = 0.20f;
		/// <summary>
		/// Fraction of max health restored after a battle: the Cruciball-modified 20% base, plus 1%
		/// per card in the complete deck when the ADDITIONAL_END_BATTLE_HEAL relic is active.
		/// </summary>
		public float endOfBattleHealPercent {
			get {
				float endOfBattleHealPercent = _cruciballManager.GetModifiedPostBattleHeal(_baseEndOfBattleHealPercent);
				if (_relicManager.RelicEffectActive(Relics.RelicEffect.ADDITIONAL_END_BATTLE_HEAL))
				{
					endOfBattleHealPercent += DeckManager.completeDeck.Count * 0.01f;
				}
				return endOfBattleHealPercent;
			}
		}

		/// <summary>
		/// Capped by missing health so the heal never overshoots. Example: max 100, health 90,
		/// percent 0.2 gives min(10, 20) = 10.
		/// </summary>
		public int endOfBattleHealAmount => Mathf.Min(Mathf.RoundToInt(_maxPlayerHealth.Value - _playerHealth.Value), Mathf.RoundToInt(_maxPlayerHealth.Value * endOfBattleHealPercent));

		/// <summary>
		/// Set when a reload starts while NO_DAMAGE_ON_RELOAD is active and cleared by
		/// EndRelicImmunity. While set, enemy attacks in Damage try that relic to zero the hit.
		/// </summary>
		private bool _immuneFromReload;
		/// <summary>
		/// Counts deck shuffles seen by this component, so the first one does not trigger the
		/// heal-on-reload relic.
		/// </summary>
		private int _reloadCount = 0;

		/// <summary>
		/// Run-scoped save record that stores the player's current and maximum health under the key
		/// "PlayerHealthController".
		/// </summary>
		public class PlayerStatsSaveData : ToolBox.Serialization.SaveObjectData
		{
			public static readonly string KEY = "PlayerHealthController";

			[SerializeField]
			private float _playerHealth;
			[SerializeField]
			private float _playerMaxHealth;

			public override string Name => KEY;
			public float PlayerHealth
			{
				get => _playerHealth;
				protected set => _playerHealth = value;
			}
			public float PlayerMaxHealth
			{
				get => _playerMaxHealth;
				protected set => _playerMaxHealth = value;
			}

			public PlayerStatsSaveData(
				float playerHealth,
				float playerMaxHealth) : base(true, ToolBox.Serialization.DataSerializer.SaveType.RUN)
			{
				PlayerHealth = playerHealth;
				PlayerMaxHealth = playerMaxHealth;
			}
		}

		/// <summary>
		/// The canvas, vignette and status controller are looked up only when still unset. The
		/// camera and shaker are fetched again on every enable.
		/// </summary>
		private void OnEnable()
		{
			if(_playerCanvas == null)
			{
				_playerCanvas = GetComponentInChildren<Canvas>();
			}

			_camera = Camera.main;
			_screenShaker = _camera.GetComponent<ScreenShaker>();

			if(_vignette == null)
			{
				_camera.GetComponent<PostProcessVolume>().profile.TryGetSettings(out _vignette);
			}

			// When both values are zero the variables are treated as uninitialised and reset
			// before being used.
			if (_playerHealth.Value == 0 && _maxPlayerHealth.Value == 0)
			{
				_playerHealth.Reset();
				_maxPlayerHealth.Reset();
			}

			// When health is already below max, a death check runs and the bar and vignette are
			// refreshed on enable.
			if (_playerHealth.Value < _maxPlayerHealth.Value)
			{
				CheckForDeathAndUpdateBar();
			}

			if(_statusEffectController == null)
			{
				_statusEffectController = GetComponent<StatusEffects.PlayerStatusEffectController>();
			}

			// Every subscription here is removed one-for-one in OnDisable, so a disabled
			// controller reacts to none of these events.
			OnExternalDamageRequested += ExternalDamage;
			OnExternalHealRequested += ExternalHeal;
			RelicManager.OnRelicAdded += HandleRelicAdded;
			DeckManager.onDeckShuffled += CheckForRelicOnReload;
			Peg.OnPegActivated += HandlePegActivated;
			BattleController.OnReloadStarted += CheckForRelicOnReloadStart;
			BattleController.onRefreshPotionActivated += CheckForRelicOnRefreshPotion;
			BattleController.OnVictory += CheckForBallwarkAchievement;
			_playerHealth.onValueChanged += PlayerHealthChanged;
			_maxPlayerHealth.onValueChanged += MaxHealthChanged;
			Enemies.Enemy.OnEnemyAttack += Damage;
			_healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
		}
		private void OnDisable()
		{
			OnExternalDamageRequested -= ExternalDamage;
			OnExternalHealRequested -= ExternalHeal;
			RelicManager.OnRelicAdded -= HandleRelicAdded;
			DeckManager.onDeckShuffled -= CheckForRelicOnReload;
			Peg.OnPegActivated -= HandlePegActivated;
			BattleController.OnReloadStarted -= CheckForRelicOnReloadStart;
			BattleController.onRefreshPotionActivated -= CheckForRelicOnRefreshPotion;
			BattleController.OnVictory -= CheckForBallwarkAchievement;
			_playerHealth.onValueChanged -= PlayerHealthChanged;
			_maxPlayerHealth.onValueChanged -= MaxHealthChanged;
			Enemies.Enemy.OnEnemyAttack -= Damage;
		}

		private void Update()
		{
			if(_vignette != null)
			{
				// pulseAmount follows a sine wave mapped into 0..1 on unscaled time, so the pulse
				// keeps running while the game is paused or slowed.
				float pulseAmount = (Mathf.Sin(Time.unscaledTime * _vignettePulseSpeed) + 1) * 0.5f;

				// A new target is adopted only near the bottom of the pulse, where intensity sits
				// at the minimum, so the change causes no visible jump.
				if(pulseAmount < 0.005f && _currentVignetteTarget != _nextVignetteTarget)
				{
					_currentVignetteTarget = _nextVignetteTarget;
				}
				else if(pulseAmount > 0.995f)
				{
					// Near the peak, the floor is moved to the pending target minus the offset,
					// clamped at zero. For example, a target of 0.25 gives a floor of 0.15.
					_currentVignetteMin = Mathf.Max((_nextVignetteTarget - _vignetteMinOffset), 0);
				}

				float maxIntensityMult = SettingsManager.Instance != null ? SettingsManager.VignetteLevelToIntensity(SettingsManager.Instance.VignetteIntensity) : 1;

				// Intensity is lerped from the floor to the target by the pulse and then scaled by
				// the player's vignette setting, or by 1 when no SettingsManager exists.
				_vignette.intensity.value = (_currentVignetteMin + (pulseAmount * (_currentVignetteTarget - _currentVignetteMin))) * maxIntensityMult;
			}
		}

		private void DisplayFloatingDamageText(float damage)
		{
			FloatingText floatingText = Instantiate(_damageFloatingTextPrefab,
				_damageFloatingTextStartPos.position,
				Quaternion.identity,
				_playerCanvas.transform
				).GetComponent<FloatingText>();

			// Random horizontal jitter keeps overlapping hits from stacking on the same spot.
			floatingText.transform.position += new Vector3(UnityEngine.Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);

			floatingText.SetColor(_damageColor);
			floatingText.Activate(((int)damage).ToString(), true);

			if(_screenShaker == null || !_screenShaker.blocked)
			{
				float screenShakeMult = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1;
				// Example: 25 damage with a multiplier of 1 gives a ratio of 0.5, a duration of
				// lerp(0.7, 1.1, 0.5) = 0.9 s and an amplitude of min(1 × 0.5, 2.5) = 0.5. At 150
				// damage, Lerp clamps the duration to 1.1 and the amplitude is capped at 2.5.
				float damageRatio = (damage / screenShakeIntensityReference) * screenShakeMult;
				float shakeDuration = Mathf.Lerp(screenShakeDurationMin, screenShakeDurationMax, damageRatio);

				_camera.DOShakePosition(shakeDuration, Mathf.Min(screenShakeIntensityBase * damageRatio, screenShakeIntensityMax), 10, 90, true);
			}
		}

		private void DisplayFloatingMissText(float damage = 0)
		{
			FloatingText floatingText = Instantiate(_damageFloatingTextPrefab,
				_damageFloatingTextStartPos.position,
				Quaternion.identity,
				_playerCanvas.transform
				).GetComponent<FloatingText>();

			floatingText.transform.position += new Vector3(UnityEngine.Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);

			floatingText.SetColor(_neutralColor);
			// A zero amount shows the localised "Miss!". Any other amount is shown as a whole
			// number with the invariant culture.
			string damageString = Mathf.Approximately(damage, 0) ? LocalizationManager.GetTranslation("Miss!") : ((int)damage).ToString(CultureInfo.InvariantCulture);
			floatingText.Activate(damageString, true);
		}

		/// <summary>
		/// Applies a hit in a fixed order: relic immunity, Ballwark absorption, flat reduction,
		/// first-hit prevention, lethal prevention, then armour consumption, health loss and
		/// feedback. The order matters because each relic check sees the damage left by the
		/// previous step.
		/// </summary>
		public void Damage(float damage, Enemies.Enemy enemy = null, DamageSource source = DamageSource.UNSPECIFIED)
		{
			// IMMORTAL is tried on every call. The reload immunity applies only to enemy attacks,
			// and only while _immuneFromReload is set.
			if(_relicManager.AttemptUseRelic(RelicEffect.IMMORTAL)
				|| (source == DamageSource.ENEMY_ATTACK && _immuneFromReload && _relicManager.AttemptUseRelic(RelicEffect.NO_DAMAGE_ON_RELOAD)))
			{
				damage = 0;
			}

			// Armour is re-read from the Ballwark status on every hit, so any value added through
			// AddArmour alone is replaced here.
			_armour = _statusEffectController.EffectStrength(StatusEffects.StatusEffectType.Ballwark);

			float leftOverDamage = damage;
			float armourBlockedDamage = 0;

			// Example: 10 damage against Ballwark 4 blocks 4 and leaves 6. Against Ballwark 15,
			// all 10 is blocked and 0 is left.
			if(_armour > 0)
			{
				if(_armour >= damage)
				{
					armourBlockedDamage = damage;
					leftOverDamage = 0;
				}
				else
				{
					leftOverDamage = damage - _armour;
					armourBlockedDamage = _armour;
				}
			}

			// REDUCE_LOST_HEALTH removes exactly 1 point and is tried only when some damage gets
			// past the armour.
			if (leftOverDamage > 0 && _relicManager.AttemptUseRelic(RelicEffect.REDUCE_LOST_HEALTH))
			{
				leftOverDamage--;
			}

			if (leftOverDamage > 0 && _relicManager.AttemptUseRelic(RelicEffect.PREVENT_FIRST_DAMAGE))
			{
				leftOverDamage = 0;
			}

			// Lethal prevention also zeroes the blocked amount, so the armour is left unspent and
			// the hit plays as a dodge.
			if (leftOverDamage >= _playerHealth.Value && _relicManager.AttemptUseRelic(RelicEffect.PREVENT_LETHAL_DAMAGE))
			{
				leftOverDamage = 0;
				armourBlockedDamage = 0;
			}

			// Writes the reduced armour back to the Ballwark status, rounded to an int. With 4
			// armour blocking 10 damage, the status drops to 0.
			if(armourBlockedDamage > 0)
			{
				if(armourBlockedDamage >= _armour)
				{
					_armour = 0;
				}
				else
				{
					_armour -= armourBlockedDamage;
				}
				_statusEffectController.UpdateStatusEffect(new StatusEffects.StatusEffect(StatusEffects.StatusEffectType.Ballwark, Mathf.RoundToInt(_armour)));

				// The counter relic returns the remaining armour as damage to the attacking enemy,
				// so it fires only when some armour is left after the block.
				if(_armour > 0 && enemy != null && source == DamageSource.ENEMY_ATTACK
					&& _relicManager.AttemptUseRelic(RelicEffect.BALLWARK_COUNTER))
				{
					enemy.Damage(_armour, false);
				}
			}

			if(armourBlockedDamage > 0)
			{
				DisplayFloatingMissText(armourBlockedDamage);
			}

			if(leftOverDamage > 0)
			{
				// Health loss is truncated to an int here, so 5.7 leftover removes 5. Damage
				// return and the floating text still use the unrounded value.
				_playerHealth.Subtract((int)leftOverDamage);
				AttemptDamageReturn(leftOverDamage);
				DisplayFloatingDamageText(leftOverDamage);
			}

			_nextToLastSourceOfDamage = _lastSourceOfDamage;
			// Records blocked plus health damage after all reductions, not the raw incoming
			// amount.
			_lastSourceOfDamage = leftOverDamage + armourBlockedDamage;

			// The sound is chosen by outcome: a full block plays the block sound and raises
			// OnArmourHit, a partial block plays the break sound, an unblocked hit plays the hit
			// sound, and a zero-damage hit shows "Miss!" and plays the dodge sound.
			if (armourBlockedDamage > 0 && leftOverDamage <= 0)
			{
				_sfxSource.PlayOneShot(_playerSfx.ArmourBlockSfx);
				OnArmourHit?.Invoke(armourBlockedDamage);
			}
			else if(armourBlockedDamage > 0 && leftOverDamage > 0)
			{
				_sfxSource.PlayOneShot(_playerSfx.ArmourBreakSfx);
			}
			else if(leftOverDamage > 0)
			{
				_sfxSource.PlayOneShot(_playerSfx.PlayerHitSfx);
			}
			else
			{
				DisplayFloatingMissText(leftOverDamage);
				_sfxSource.PlayOneShot(_playerSfx.PlayerDodgeSfx);
			}

			if(leftOverDamage > 0)
			{
				CheckForDeathAndUpdateBar();
			}
		}

		// This method is a self-damage method, which means it's intended to bypass block (unless explictly stated otherwise).
		// No damage alterations should be made here, only additional things triggered like damage return, etc.
		public void DealSelfDamage(float damage, bool blockable = true, DamageSource source = DamageSource.UNSPECIFIED)
		{
			// Reduce orb damage by half, rounded down.
			if (source == DamageSource.ORB_SELF && _relicManager.AttemptUseRelic(RelicEffect.REDUCE_ORB_SELF_DAMAGE))
			{
				damage = Mathf.Floor(damage * 0.5f);
			}

			// This is implicitly checking for any immunity granted by/from any source! That's by design!
			if (blockable)
			{
				// Calculated from the armour cached before Damage re-reads Ballwark, so it can
				// differ from what Damage actually removes.
				float leftOverDamage = damage - _armour;
				// This is called here because this is the method that returns how much armour is left over and then sets the
				// damage value to be solely health damage.
				Damage(damage);
				if(leftOverDamage > 0)
				{
					// leftOverDamage ignores relic reductions applied inside Damage, which has
					// already tried the damage return.
					OnPlayerSelfDamageHealthLost?.Invoke(leftOverDamage);
				}
			}
			else if (!_relicManager.AttemptUseRelic(RelicEffect.IMMORTAL))
			{
				// Unblockable self-damage skips Damage entirely, so only IMMORTAL can cancel it.
				DealUnblockableDamage(damage, true);
				OnPlayerSelfDamageHealthLost?.Invoke(damage);
			}
		}

		public void AdjustMaxHealth(float amount)
		{
			// INCREASE_MAX_HP_GAIN adds 1 to gains only. Reductions pass through unchanged.
			if(amount > 0 && _relicManager.AttemptUseRelic(RelicEffect.INCREASE_MAX_HP_GAIN))
			{
				amount++;
			}

			// Current health moves by the same amount, so a gain of 5 also heals 5 and a loss of 5
			// also removes 5 health.
			_maxPlayerHealth.Add(amount);
			_playerHealth.Add(amount);

			if(amount > HealAnimThreshold)
			{
				HealParticleAnim.SetActive(true);
			}
		}

		private void AttemptDamageReturn(float damage)
		{
			// Tried only while the player is still alive after the subtraction.
			// RelicManager.DAMAGE_RETURN_MODIFIER scales the health lost into damage dealt to
			// every enemy.
			if (_playerHealth.Value > 0 && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_RETURN))
			{
				Enemies.Enemy.OnAllEnemiesDamaged?.Invoke(damage * RelicManager.DAMAGE_RETURN_MODIFIER);
			}
		}

		/// <summary>
		/// Subtracts health directly, with no armour, relic reduction or truncation. Instakill hits
		/// skip the damage return. A zero or negative amount counts as a miss and leaves the damage
		/// history unchanged.
		/// </summary>
		public void DealUnblockableDamage(float damage, bool displayFloatingDamageText = true, bool instakill = false)
		{
			if (damage > 0)
			{
				_playerHealth.Subtract(damage);

				if(!instakill)
				{
					AttemptDamageReturn(damage);
				}

				if(displayFloatingDamageText)
				{
					DisplayFloatingDamageText(damage);
					_sfxSource.PlayOneShot(_playerSfx.PlayerHitSfx);
				}
				_nextToLastSourceOfDamage = _lastSourceOfDamage;
				_lastSourceOfDamage = damage;
			}
			else
			{
				DisplayFloatingMissText(damage);
				_sfxSource.PlayOneShot(_playerSfx.PlayerDodgeSfx);
			}
			CheckForDeathAndUpdateBar();
		}

		public void CheckForDeathAndUpdateBar()
		{
			// Death sequence: empty the bar, show the game-over object, set the animator's dead
			// flag, report the death to Steam stats, request deletion of the run save, and finally
			// raise OnHealthDepleted.
			if (_playerHealth.Value <= 0)
			{
				_barScript.UpdateSize(0);
				GameOverObj.SetActive(true);

				// The boss streak preference is cleared only when the run ended before the boss
				// was reached.
				if(!StaticGameData.hasReachedBoss)
				{
					PlayerPrefs.SetInt(GameInit.BOSS_STREAK_PREF_STRING, 0);
				}

				_healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
				GetComponent<Animator>().SetBool(Dead, true);
				SteamStatsManager.Instance?.StateChanged(StateChange.DIED);

				SaveManager.RequestDelete();

				// placed after persistent saving & resetting restorations in case anything should be modified via this event
				OnHealthDepleted();
			}
			else
			{
				// The vignette target is recalculated only below max health. At full health the
				// previous target stays as it was.
				if(_playerHealth.Value < _maxPlayerHealth.Value)
				{
					UpdateNextVignetteTarget();
				}
				UpdateHealthBar();
			}
		}

		public void AddArmour(float armour)
		{
			// Amounts below 1, including zero and negatives, are ignored.
			if(armour < 1)
			{
				return;
			}
			_armour += armour;
		}

		private void UpdateNextVignetteTarget()
		{
			// Vignette strength grows as health falls below 90%. Example: 30/100 health gives a
			// ratio of 0.9 − 0.3 = 0.6 and a target of 0.42 × 0.6 = 0.252. At 90% health or above
			// the target is 0.
			float damageRatio = Mathf.Max(0, 0.9f - (_playerHealth.Value / _maxPlayerHealth.Value));
			_nextVignetteTarget = Mathf.Lerp(0, _maxVignetteIntensity, damageRatio);
		}

		void PlayerHealthChanged(float newVal, float oldVal)
		{
			// Every change in current health, including heals and max-health adjustments,
			// refreshes the relics that depend on health.
			_relicManager.UpdateHealthDependentRelics();
		}

		private void MaxHealthChanged(float newVal, float oldVal)
		{
			//Have to delay a bit so the position calcs are based off of the correct updates
			StartCoroutine(WaitAndUpdateHealthBar());
		}

		private IEnumerator WaitAndUpdateHealthBar()
		{
			// Waits until the current frame has finished rendering, then refreshes the bar once.
			yield return new WaitForEndOfFrame();
			UpdateHealthBar();
		}

		private void UpdateHealthBar()
		{
			_barScript.UpdateSize(_playerHealth.Value / _maxPlayerHealth.Value);
			_healthText.text = _playerHealth.Value + "/" + _maxPlayerHealth.Value;
		}

		public void HealEndOfBattleAmount()
		{
			// Uses the capped endOfBattleHealAmount, so the heal cannot exceed the health that is
			// missing.
			Heal(endOfBattleHealAmount);
		}

		public void HealToFull()
		{
			// Does nothing when health is already at or above max.
			if(_maxPlayerHealth.Value > _playerHealth.Value)
			{
				Heal(_maxPlayerHealth.Value - _playerHealth.Value);
			}
		}

		public void ExternalDamage(float amount)
		{
			Damage(amount);
		}

		public void ExternalHeal(float amount)
		{
			Heal(amount);
		}

		public float Heal(float amount)
		{
			// healing shouldn't be able to go over max health, so negate further healing for extra goodness if that's the case
			float trueAmount = Mathf.Min(amount, _maxPlayerHealth.Value - _playerHealth.Value);
			// Returns 0 and shows nothing when already at full health or dead, so a heal cannot
			// revive the player.
			if(trueAmount <= 0 || _playerHealth.Value <= 0)
			{
				return 0;
			}

			OnPlayerHealed?.Invoke(trueAmount);

			// The particle threshold is compared with the requested amount, so a request of 10
			// capped to 1 still plays the animation.
			if (amount > HealAnimThreshold)
			{
				HealParticleAnim.SetActive(true);
			}

			FloatingText floatingText = Instantiate(_damageFloatingTextPrefab,
				_damageFloatingTextStartPos.position,
				Quaternion.identity,
				_playerCanvas.transform
				).GetComponent<FloatingText>();

			floatingText.transform.position += new Vector3(UnityEngine.Random.Range(-_floatingTextOffset, _floatingTextOffset), -_floatingTextOffset, _floatingTextOffset);

			floatingText.SetColor(_healColor);
			floatingText.Activate(((int)trueAmount).ToString(), true);
			// Health is raised by the capped amount, which is also the value returned to the
			// caller.
			_playerHealth.Add(trueAmount);

			UpdateNextVignetteTarget();
			UpdateHealthBar();

			return trueAmount;
		}

		private void HandleRelicAdded(Relic relic)
		{
			if(relic.effect == RelicEffect.MAX_HEALTH_SMALL
				|| relic.effect == RelicEffect.MAX_HEALTH_MEDIUM
				|| relic.effect == RelicEffect.MAX_HEALTH_LARGE)
			{
				Heal(0);
			}
		}

		private void CheckForRelicOnReload(int deckSize)
		{
			// The first shuffle after this component is created is skipped. Every later shuffle
			// tries the relic for a 6-point heal.
			if(_reloadCount > 0 && _relicManager.AttemptUseRelic(RelicEffect.HEAL_ON_RELOAD))
			{
				Heal(6f);
			}

			_reloadCount++;
		}

		private void CheckForRelicOnReloadStart()
		{
			// Sets immunity at the start of a reload when the relic is active. The relic's charge
			// is spent later in Damage, and only if an enemy actually hits.
			if(_relicManager.RelicEffectActive(RelicEffect.NO_DAMAGE_ON_RELOAD))
			{
				_immuneFromReload = true;
			}
		}

		public void EndRelicImmunity()
		{
			_immuneFromReload = false;
		}
		private void HandlePegActivated(Peg.PegType pegType, Peg peg)
		{
			// Each activated peg tries both relics independently, so a single peg can both heal 1
			// and deal self-damage.
			if (_relicManager.AttemptUseRelic(RelicEffect.HEAL_ON_PEG_HITS))
			{
				Heal(1f);
			}
			if(_relicManager.AttemptUseRelic(RelicEffect.DOUBLE_DAMAGE_HURT_ON_PEG))
			{
				DealSelfDamage(RelicManager.SKULL_WAND_SELF_DMG);
			}
		}

		private void CheckForRelicOnRefreshPotion()
		{
			if(_relicManager.AttemptUseRelic(RelicEffect.HEAL_ON_REFRESH_POTION))
			{
				Heal(_relicManager.REFRESH_POTION_HEAL_AMOUNT);
			}
		}

		public void ShowSelfDamagePreview(float selfDamage)
		{
			// The third argument tells the bar whether the previewed self-damage would be lethal.
			_barScript.ShowSelfDamagePreview(selfDamage, MaxHealth, selfDamage >= CurrentHealth);
		}

		public void HideSelfDamagePreview()
		{
			_barScript.HideSelfDamagePreview();
		}

		private void CheckForBallwarkAchievement()
		{
			// Checked at victory against the cached armour. At 100 or more, if the achievement is
			// not yet unlocked and achievements are enabled, it unlocks the achievement and queues
			// the Balladin class unlock.
			if(_armour >= 100 && !AchievementData.Achievements[AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE].Unlocked && AchievementManager.AchievementsOn)
			{
				AchievementManager.Instance.UnlockAchievement(AchievementData.Achievements[AchievementData.AchievementId.SHIELD_AMOUNT_AT_END_OF_BATTLE]);

				PersistentPlayerData.Instance.QueuedClassUnlocks.Add(Class.Balladin);
			}
		}

		/// <summary>
		/// Animator parameter hash computed once and used to set the death animation flag.
		/// </summary>
		private static readonly int Dead = Animator.StringToHash("dead");
	}
}
