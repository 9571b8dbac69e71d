/*
 * Shuffles special pegs as a ball hits pegs, at most refreshPerShotLimit times. Hits of any type
 * are counted, but a shuffle fires only when the threshold is met on a regular peg. The shuffle
 * count is kept on the component and is not reset here.
 */
using System.Globalization;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class ShuffleSpecialPegsOnHit : MonoBehaviour
	{
		public int hitsUntilRefresh = 5;
		public int refreshPerShotLimit = 10;

		private BattleController _battleController;
		private PachinkoBall _pachinkoBall;

		private int _currentHits;
		private int _numShuffles;

		private void OnValidate()
		{
			LocalizationParamsManager locParamManager = GetComponent<LocalizationParamsManager>();
			locParamManager.SetParameterValue(LocParamKeys.SHUFFLE_HITS, hitsUntilRefresh.ToString(CultureInfo.InvariantCulture));
			locParamManager.SetParameterValue("SHUFFLE_LIMIT", refreshPerShotLimit.ToString(CultureInfo.InvariantCulture));
		}
		
		private void Awake()
		{
			_battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>(); 
			_pachinkoBall = GetComponent<PachinkoBall>();
		}

		private void OnEnable()
		{
			if (_pachinkoBall != null)
			{
				_pachinkoBall.OnPachinkoBallPegHit += PegHit;
			}
		}

		private void OnDisable()
		{
			if (_pachinkoBall != null)
			{
				_pachinkoBall.OnPachinkoBallPegHit -= PegHit;
			}
		}

		private void PegHit(Peg peg)
		{
			// After the limit is reached every hit is ignored.
			if(peg == null || _numShuffles >= refreshPerShotLimit) return;

			if (_battleController != null)
			{
				// Without a controller, hits are not counted at all.
				_currentHits++;
				// With 5, if the 5th hit is a bomb nothing happens and the count stays at 5, so
				// the next regular hit shuffles.
				if ( _currentHits >= hitsUntilRefresh && peg.pegType == Peg.PegType.REGULAR )
				{
					_battleController.pegManager.ShuffleSpecialPegs(true);
					_currentHits = 0;
					_numShuffles++;
				}

			}
		}
	}
}
