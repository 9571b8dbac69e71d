/*
 * Gives its enemy Ballwark equal to the shield pegs on the board times pegToBallwarkMod, so 3 pegs
 * at the default 5 give 15. References are cached in Start, so the apply method must run after it.
 */
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class GainBallwarkBasedOnShieldPegs : MonoBehaviour
    {
        public int pegToBallwarkMod = 5;
        
        private Enemy _enemy;
        private PegManager _pegManager;
        

        private void Start()
        {
            _enemy = GetComponent<Enemy>();
            _pegManager = FindObjectOfType<BattleController>().pegManager;
        }

        public void ApplyBallwarkBasedOnShieldPegs()
        {
            int ShieldPegsOnBoard = _pegManager.CountShieldPegsOnBoard();
            _enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, ShieldPegsOnBoard * pegToBallwarkMod), true);
        }
    }
}
