/*
 * Once an enemy's Ballwark reaches a threshold, this action spends it: it breaks every shield peg,
 * clears the effect and fires a projectile whose damage scales with the spent intensity.
 */
using Battle.Enemies.Attacks;
using System.Collections;
using System.Collections.Generic;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
	public class ConvertBallwarkToProjectile : AlternateEnemyAction
	{
		public Projectile ballwarkProjectile;
		public int ballwarkConversionThreshold = 300;
		public float damageModifier = 0.1f;

		private PegManager _pegManager;

		private void Start()
		{
			_pegManager = FindObjectOfType<BattleController>().pegManager;
		}

		public override bool ConditionsMet()
		{
			return _enemy.GetEffectIntensity(StatusEffectType.Ballwark) >= ballwarkConversionThreshold;
		}

		public override IEnumerator TakeAction(Vector3 target)
		{
			// Intensity is read before RemoveEffect so the damage uses the full stack; with 300
			// and modifier 0.1 the shot deals 30.
			int intensity = _enemy.GetEffectIntensity(StatusEffectType.Ballwark);
			_pegManager.BreakAllShieldPegs();
			_enemy.RemoveEffect(StatusEffectType.Ballwark);

			return _enemy.RangedAttack(target, Mathf.RoundToInt(intensity * damageModifier),
				ballwarkProjectile.gameObject, "attack_alt");
		}
	}
}
