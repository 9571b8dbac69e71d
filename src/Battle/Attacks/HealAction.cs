using System.Collections;
using UnityEngine;

namespace Battle.Attacks
{
    /// <summary>
    /// An orb that heals the player instead of damaging an enemy: its attack heals by the damage it
    /// would have dealt, and pegs hit show as heal numbers.
    /// </summary>
    public class HealAction : Attack
    {
        [Tooltip("Seconds the heal takes before the turn moves on.")]
        [SerializeField] private float _healAnimationTime = 0.5f;

        public override void Fire(AttackManager attackManager, Enemies.Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0)
        {
            float healAmount = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount);
            if (healAmount > 0f && _playerHealthController != null)
            {
                _playerHealthController.Heal(healAmount);
            }
            StartCoroutine(EndHeal());
        }

        private IEnumerator EndHeal()
        {
            yield return new WaitForSeconds(_healAnimationTime);
            _attackManager.AttackAnimationEnded();
        }
    }
}
