/*
 * Hurts the player by selfDamage, with the ORB_SELF source, each time the sibling shot reports
 * hitting an enemy; a hit report with no enemy deals nothing. It subscribes on enable and
 * unsubscribes on disable, so only an active shot hurts the player.
 */
using Battle.Enemies;
using UnityEngine;

namespace Battle.Attacks
{
    public class SelfDamagePerEnemyHit : MonoBehaviour
    {
        public int selfDamage;
        private ShotBehavior _shot;
        private PlayerHealthController _healthController;

        void OnEnable()
        {
            if (_shot == null)
            {
                _shot = GetComponent<ShotBehavior>();
            }

            if (_healthController == null)
            {
                // Looked up once by scene search and cached across enables.
                _healthController = FindObjectOfType<PlayerHealthController>();
            }

            _shot.OnShotHit += DealSelfDamage;
        }

        private void OnDisable()
        {
            _shot.OnShotHit -= DealSelfDamage;
        }

        private void DealSelfDamage(Enemy enemy, ShotBehavior behavior, bool attackfinished)
        {
            if (enemy != null)
            {
                _healthController.DealSelfDamage(selfDamage, true, PlayerHealthController.DamageSource.ORB_SELF);
            }
        }
    }
}
