/*
 * Every numberOfPegs regular pegs a real ball hits, the player takes selfDamage and then gains the
 * chosen status effect. Controllers are looked up on the first enable and kept for later ones.
 */
using Battle.StatusEffects;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class SelfDamageAndBuffOnPegsHit : MonoBehaviour
	{
		public float selfDamage = 3.0f;
		public float numberOfPegs = 20.0f;
		public StatusEffectType effectType = StatusEffectType.Strength;
		public int intensity = 1;

		private BattleController _battleController;
		private PachinkoBall _pachinkoBall;
		private PlayerHealthController _playerHealthController;
		private PlayerStatusEffectController _playerStatusEffectController;

		private int _currentHits;

		private void OnEnable()
		{
			if (_battleController == null)
			{
				// Found by the GameController tag; this reference is not read again in this class.
				_battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>();
			}

			if (_pachinkoBall == null)
			{
				_pachinkoBall = GetComponent<PachinkoBall>();
			}

			if (_playerHealthController == null)
			{
				_playerHealthController = FindObjectOfType<PlayerHealthController>();
			}

			if (_playerStatusEffectController == null)
			{
				_playerStatusEffectController = FindObjectOfType<PlayerStatusEffectController>();
			}

			_pachinkoBall.OnPachinkoBallPegHit += PegHit;
		}

		private void OnDisable()
		{
			_pachinkoBall.OnPachinkoBallPegHit -= PegHit;
		}

		private void OnValidate()
		{
			LocalizationParamsManager locParamManager = GetComponent<LocalizationParamsManager>();
			locParamManager.SetParameterValue("SELF_DAMAGE_AMOUNT", selfDamage.ToString());
			locParamManager.SetParameterValue("NUMBER_OF_PEGS", numberOfPegs.ToString());
		}

		private void PegHit(Peg peg)
		{
			if(_pachinkoBall.IsDummy || peg.pegType != Peg.PegType.REGULAR) return;

			_currentHits++;
			// The int counter is compared with a float: with 20, every 20th regular hit deals 3
			// damage and applies Strength 1, while 20.5 would trigger on the 21st.
			if (_currentHits >= numberOfPegs)
			{
				_currentHits = 0;
				_playerHealthController.Damage(selfDamage, null, PlayerHealthController.DamageSource.UNSPECIFIED);
				_playerStatusEffectController.ApplyStatusEffect(new StatusEffect(effectType, intensity));
			}
		}
	}
}
