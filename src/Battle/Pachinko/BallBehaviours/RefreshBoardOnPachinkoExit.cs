/*
 * Caches the BattleController on Awake; RequestRefresh resets the field when called, and does
 * nothing if no controller was found.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class RefreshBoardOnPachinkoExit : MonoBehaviour
    {
        private BattleController _battleController;
        private PachinkoBall _pachinkoBall;
        private void Awake()
        {
            _battleController = FindObjectOfType<BattleController>();
        }
		
        public void RequestRefresh()
        {
            if (_battleController != null)
            {
                _battleController.ResetField(false);
            }
        }
    }
}
