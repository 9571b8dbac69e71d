/*
 * Staggers enemy attack timing: each Awake resets a shared static counter, and each Start then
 * charges its enemy by 0, 1, 2… in Start order.
 */
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class DelayShotByEnemyCount : MonoBehaviour
    {
        private static int _currentDelay;

        private void Awake()
        {
            _currentDelay = 0;
        }

        private void Start()
        {
            GetComponent<Enemies.Enemy>()?.IncrementAttackCharge(_currentDelay++);
        }
    }
}
