/*
 * When its orb is armed, resets the board and damages the player based on the pegs refreshed. With
 * no BattleController in the scene, it asks the main-menu drop for a board reset and disables
 * itself. DamageSelf is attached to OnPegsRefreshed only for one refresh and detaches itself after
 * running.
 */
using PeglinUtils;
using PeglinUI.MainMenu;
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
	[RequireComponent(typeof(PachinkoBall))]
	public class RefreshBoardOnDrawAndDamageSelf : MonoBehaviour
	{
		/// <summary>
		/// Subtracted from the refreshed-peg count before damage.
		/// </summary>
		public int minusTotal;
		private BattleController _battleController;
		private PegManager _pegManager;
		private PachinkoBall _pBall;
		private PlayerHealthController _healthController;
		private PredictionManager _predictionManager;

		private void OnEnable()
		{
			if (_battleController == null)
			{
				_battleController = FindObjectOfType<BattleController>();
			}

			if (_battleController == null)
			{
				// Outside a battle only the board reset is requested and nothing is subscribed.
				MainMenuRandomOrbDrop.RequestBoardReset?.Invoke();
				enabled = false;
				return;
			}

			_pegManager = _battleController.pegManager;
			_healthController = _battleController.PlayerHealthController;

			_pBall = GetComponent<PachinkoBall>();
			_pBall.OnPachinkoBallArmed += RefreshBoard;
		}

		private void OnDisable()
		{
			if (_pBall != null)
			{
				_pBall.OnPachinkoBallArmed -= RefreshBoard;
			}

			if (_pegManager != null)
			{
				_pegManager.OnPegsRefreshed -= DamageSelf; 
			}
		}

		private void RefreshBoard()
		{
			PersistentOrb persistentOrb = GetComponent<PersistentOrb>();
			// Acts only near full persistence: with modifiedPersistLevel 3, remaining 3 or 2
			// passes and 1 does not.
			if (persistentOrb.remainingPersistence < persistentOrb.modifiedPersistLevel - 1) return;

			// Attached before ResetField so the reset's peg count reaches DamageSelf.
			_pegManager.OnPegsRefreshed += DamageSelf;
			if (_battleController != null)
			{
				_battleController.ResetField(false);
			}
		}

		private void DamageSelf(int numpegs)
		{
			// 12 refreshed pegs with minusTotal 2 deal 10 damage.
			_healthController.DealSelfDamage(numpegs - minusTotal, true, PlayerHealthController.DamageSource.UNSPECIFIED);
			_pegManager.OnPegsRefreshed -= DamageSelf;
		}

	}
}
