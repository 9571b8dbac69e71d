/*
 * Resets the board as a real ball hits regular pegs: optionally on the first such hit, then every
 * hitsUntilRefresh-th hit, up to refreshLimit resets. Hits arrive through the ball's peg-hit
 * event, and resets do nothing without a BattleController.
 */
using Audio;
using I2.Loc;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	public class RefreshBoardOnPegHits : MonoBehaviour
	{
		public int hitsUntilRefresh = 7;
		public int refreshLimit = 10;
		public bool refreshesOnFirstHit;

		private BattleController _battleController;
		private PachinkoBall _pachinkoBall;

		private int _currentHits;
		private int _refreshCount;
		private bool _hasHitFirstPeg;
		

		private void OnValidate()
		{
			LocalizationParamsManager locParamManager = GetComponent<LocalizationParamsManager>();
			locParamManager.SetParameterValue("REFRESH_PEG_COUNT", hitsUntilRefresh.ToString());
			locParamManager.SetParameterValue("REFRESH_LIMIT", refreshLimit.ToString());
		}
		
		private void Awake()
		{
			// Found by the GameController tag; null when missing.
			_battleController = GameObject.FindWithTag("GameController")?.GetComponent<BattleController>(); 
			_pachinkoBall = GetComponent<PachinkoBall>();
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
			if(_pachinkoBall.IsDummy || peg.pegType != Peg.PegType.REGULAR) return;

			// The first-hit reset counts toward neither the hit counter nor refreshLimit.
			if (refreshesOnFirstHit && !_hasHitFirstPeg)
			{
				ResetBoard();
				_hasHitFirstPeg = true;
				return;
			}

			_currentHits++;
			// With 7 and 10, resets come on the 7th, 14th… hits until ten have happened; after
			// that hits still count but nothing resets.
			if (_currentHits >= hitsUntilRefresh && _refreshCount < refreshLimit)
			{
				ResetBoard();
				_currentHits = 0;
				_refreshCount++;
			}
		}

		private void ResetBoard()
		{
			if (_battleController != null)
			{
				_battleController.ResetField(false);
			}
		}
	}
}
