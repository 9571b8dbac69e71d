/*
 * A post-attack step that applies every listed status effect to every enemy the scene's
 * EnemyManager holds, not just the enemies that were hit.
 */
using System.Collections.Generic;
using MoreMountains.Feedbacks;
using UnityEngine;
using Battle.Attacks.Interfaces;
using Battle.StatusEffects;

namespace Battle.Attacks
{
    public class GrantStatusToEnemiesAfterAttack : MonoBehaviour, PostAttackOperation
    {
        public StatusEffect[] effects;
        
        #region Interface Implementations

        public void HandleAttackFinished(PlayerStatusEffectController statusController)
        {
            // Looks up the EnemyManager by scene search on each call.
            List<Enemies.Enemy> enemies = FindObjectOfType<EnemyManager>().Enemies;
            foreach (Enemies.Enemy enemy in enemies)
            {
                foreach (StatusEffect effect in effects)
                {
                    enemy.ApplyStatusEffect(effect);
                }
            }
        }

        #endregion
    } // class
} // namespace
