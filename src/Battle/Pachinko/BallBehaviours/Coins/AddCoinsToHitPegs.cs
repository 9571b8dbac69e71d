/*
 * Puts coins on pegs an orb hits: the first eligible hit can get one at once, then every
 * hitsUntilAdd-th eligible hit adds another. Hits come through the ball's peg-hit event for as
 * long as the component is enabled.
 */
using Audio;
using System.Globalization;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours.Coins
{
	public class AddCoinsToHitPegs : MonoBehaviour
	{
		public int hitsUntilAdd = 10;
		public bool addToFirstPeg;

		private PachinkoBall _pachinkoBall;
		private DontPopSpecialPegsOnHit _dontPop;
		
		private int _currentHits;
		private bool _hasHitPeg;

		/// <summary>
		/// Writes hitsUntilAdd into the HIT_COUNT text parameter, logging when no manager is
		/// present.
		/// </summary>
		private void OnValidate()
		{
			LocalizationParamsManager locParamManager = GetComponent<LocalizationParamsManager>();
			if (locParamManager != null)
			{
				locParamManager.SetParameterValue("HIT_COUNT", hitsUntilAdd.ToString(CultureInfo.InvariantCulture));
			}
			else
			{
				Debug.Log(gameObject.name + " does not have loc param manager.");
			}
		}

		private void Awake()
		{
			_pachinkoBall = GetComponent<PachinkoBall>();
			_dontPop = GetComponent<DontPopSpecialPegsOnHit>();
		}

		private void OnEnable()
		{
			_pachinkoBall.OnPachinkoBallPegHit += PegHit;
		}

		private void OnDisable()
		{
			_pachinkoBall.OnPachinkoBallPegHit -= PegHit;
		}

		private void PegHit(Peg peg)
		{
			if(_pachinkoBall.IsDummy) return;
			// Dummy balls, special pegs and bombs never count; with a DontPopSpecialPegsOnHit that
			// spares coin pegs, pegs already holding coins are skipped too.
			if (peg.IsSpecialPeg() || peg.pegType == Peg.PegType.BOMB || ( _dontPop != null && (_dontPop.ignorePegsWithCoins || _dontPop.dontPopPegsWithCoins) && peg.NumCoins() > 0)) return;

			// The first-peg coin is separate from the counter, so that hit does not advance
			// _currentHits.
			if (addToFirstPeg && !_hasHitPeg)
			{
				peg.AddCoin();
				_hasHitPeg = true;
				return;
			}

			_currentHits++;
			// With hitsUntilAdd 10, the 10th, 20th… counted hits add a coin.
			if (_currentHits >= hitsUntilAdd)
			{
				peg.AddCoin();
				_currentHits = 0;
			}
		}
	}
}
