/*
 * Grants the player a status effect after a set number of refresh-potion activations while this
 * orb is in flight. The counter lives on the component, and the effect is broadcast through the
 * player controller's static event.
 */
using Battle.StatusEffects;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class GainStatusEffectOnRefresh : MonoBehaviour
	{
		public StatusEffectType statusEffect;
		public int intensity;
		public int numberOfRefreshToTrigger;

		private int _currentRefreshCounter;
		private PachinkoBall _pBall;
		
		private void OnValidate()
		{
			LocalizationParamsManager locManager = GetComponent<LocalizationParamsManager>();
			locManager.SetParameterValue("NUMBER_OF_REFRESH", numberOfRefreshToTrigger.ToString());
		}

		private void OnEnable()
		{
			// The ball is fetched here, which CheckAndApplyEffect needs because it reads the ball
			// state.
			_pBall = GetComponent<PachinkoBall>();
			BattleController.onRefreshPotionActivated += CheckAndApplyEffect;
		}

		private void OnDisable()
		{
			BattleController.onRefreshPotionActivated -= CheckAndApplyEffect;
		}

		private void CheckAndApplyEffect()
		{
			// Refreshes count only while a real ball is firing.
			if(_pBall.CurrentState != PachinkoBall.FireballState.FIRING || _pBall.IsDummy) return;
			_currentRefreshCounter++;
			// With 2, every second counted refresh grants the effect; 0 or 1 triggers on each one.
			if (_currentRefreshCounter >= numberOfRefreshToTrigger)
			{
				_currentRefreshCounter = 0;
				PlayerStatusEffectController.OnStatusEffectsAdded?.Invoke(new [] { new StatusEffect(statusEffect, intensity) });
			}
		}
	}
}
