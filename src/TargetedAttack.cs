/*
 * Fires a lightning-style spell at one enemy, and optionally at the enemies in its column. Fire
 * computes the damage once, instantiates the critical or normal prefab inactive, and hands it to
 * SpawnSpell. SpawnSpell positions the spell, activates it and subscribes to its hit and end
 * events. On hit, damage, on-hit components and status effects are applied to each struck enemy.
 * The end event, or an immediate call when no active target exists, reports the animation's end to
 * the attack manager.
 */
using Battle;
using Battle.Attacks;
using Battle.Attacks.AttackBehaviours;
using Battle.Enemies;
using Battle.StatusEffects;
using Cruciball;
using Relics;
using UnityEngine;

public class TargetedAttack : Attack
{
	public override void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, CruciballManager cruciballManager, PlayerHealthController healthController, PlayerStatusEffectController playerStatusEffectController)
	{
		base.Initialize(playerPosition, attackManager, relicManager, deckManager, cruciballManager, healthController, playerStatusEffectController);
	}

	public override void Fire(AttackManager attackManager, Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0)
	{
		_target = target;
		// Computed once and reused for every enemy struck by this cast, including column
		// neighbours.
		_hitDamage = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount, false);
		SpellBehavior spellBehavior;
		// A crit that deals no damage uses the normal prefab, but _lastAttackCrit below still
		// records the crit.
		if (critCount > 0 && _hitDamage > 0f)
		{
			spellBehavior = UnityEngine.Object.Instantiate<GameObject>(_criticalThunderPrefab).GetComponent<SpellBehavior>();
			spellBehavior.Initialize(attackManager.SfxAudioSource);
			// Kept inactive until SpawnSpell has placed it.
			spellBehavior.gameObject.SetActive(false);
		}
		else
		{
			spellBehavior = UnityEngine.Object.Instantiate<GameObject>(_thunderPrefab).GetComponent<SpellBehavior>();
			spellBehavior.Initialize(attackManager.SfxAudioSource);
			spellBehavior.gameObject.SetActive(false);
		}
		_lastAttackCrit = critCount > 0;
		SpawnSpell(spellBehavior, target, critCount);
	}

	protected virtual void SpawnSpell(SpellBehavior spell, Enemy target, int critCount)
	{
		if (_target != null && !_target.gameObject.activeSelf && target != null && !target.gameObject.activeSelf)
		{
			_target = target;
		}
		// With no active target the spell is never activated or subscribed, so the animation end
		// is reported here to keep the attack sequence moving.
		if (_target != null && _target.gameObject.activeSelf)
		{
			if (targetColumn || (targetColumnOnCrit && critCount > 0))
			{
				TargetingUI targetingUI = target.GetComponentInChildren<TargetingUI>();
				if (targetingUI != null)
				{
					Vector2 position = targetingUI.transform.position;
					// Casts up to 5 units straight down onto the Obstacles layer so the spell
					// lands on an obstacle surface, otherwise at the enemy's own height.
					RaycastHit2D obstacleHit = Physics2D.Raycast(position, Vector2.down, 5f, LayerMask.GetMask(new string[] { "Obstacles" }));
					position.y = ((obstacleHit.collider == null) ? target.transform.position.y : obstacleHit.point.y);
					spell.gameObject.transform.position = position;
				}
				else
				{
					Debug.LogWarning("Targeting UI null for enemy: " + target.name);
				}
			}
			else if (verticalAttack)
			{
				TargetingUI targetingUI = target.GetComponentInChildren<TargetingUI>();
				if (targetingUI != null)
				{
					Vector2 position = targetingUI.transform.position;
					// X comes from the targeting UI, height from the enemy's base.
					position.y = target.transform.position.y;
					spell.gameObject.transform.position = position;
				}
				else
				{
					Debug.LogWarning("Targeting UI null for enemy: " + target.name);
				}
			}
			else
			{
				// Passing true finds the targeting UI even when it is inactive.
				spell.gameObject.transform.position = target.GetComponentInChildren<TargetingUI>(true).transform.position;
			}
			// Applied after whichever placement branch ran.
			spell.gameObject.transform.position += this.offset;
			spell.gameObject.SetActive(true);
			spell.OnSpellHit += this.HandleSpellHit;
			spell.OnSpellEnded += this.HandleSpellEnded;
			return;
		}
		_attackManager.AttackAnimationEnded();
	}

	private void HandleSpellHit()
	{
		if (_target == null || !_target.gameObject.activeSelf)
		{
			return;
		}
		// The hit event carries no crit count, so the flag stored in Fire decides column-on-crit.
		if (targetColumn || (targetColumnOnCrit && _lastAttackCrit))
		{
			foreach (Enemy enemy in _attackManager.enemyManager.Enemies)
			{
				// Example: with the target at x 2.0, an enemy at 2.3 is hit and one at 2.5 is not;
				// the target is skipped here and damaged once below.
				if (enemy != _target && Mathf.Abs(enemy.transform.position.x - _target.transform.position.x) < 0.4f)
				{
					DealHitDamageToEnemy(enemy);
				}
			}
		}
		DealHitDamageToEnemy(_target);
	}

	private void DealHitDamageToEnemy(Enemy enemy)
	{
		enemy.DamageWithTypeMods(_hitDamage, GetDamageMod(enemy.spellAttackDamageMod));
		// On-hit behaviours are components on this attack's own GameObject.
		IAffectEnemyOnHit[] onHitEffects = base.GetComponents<IAffectEnemyOnHit>();
		if (onHitEffects != null && onHitEffects.Length != 0)
		{
			foreach (IAffectEnemyOnHit affectEnemyOnHit in onHitEffects)
			{
				affectEnemyOnHit.AffectEnemy(enemy, _relicManager);
			}
		}
		foreach (StatusEffect statusEffect in GetStatusEffects())
		{
			// Effects of type None are not applied.
			if (statusEffect.EffectType != StatusEffectType.None)
			{
				enemy.ApplyStatusEffect(statusEffect, true);
			}
		}
		// Runs once per damaged enemy, so a column hit registers several waits.
		_attackManager.WaitForEnemyDamageAnimationToEnd(enemy);
	}

	private void HandleSpellEnded()
	{
		_attackManager.AttackAnimationEnded();
	}

	[SerializeField]
	private GameObject _thunderPrefab;

	[SerializeField]
	private GameObject _criticalThunderPrefab;

	[Tooltip("Should we aim at the bottom of the enemy, instead of its center?")]
	public bool verticalAttack;

	[Tooltip("Does this attack hit all enemies in a column?")]
	public bool targetColumn;

	/// <summary>
	/// Hits the whole column only when the attack crits.
	/// </summary>
	public bool targetColumnOnCrit;

	protected float _hitDamage;

	protected Enemy _target;

	protected SpellBehavior _spell;

	protected SpellBehavior _critSpell;

	public Vector3 offset = Vector3.zero;

	/// <summary>
	/// Set in Fire and read in HandleSpellHit.
	/// </summary>
	private bool _lastAttackCrit;
}
