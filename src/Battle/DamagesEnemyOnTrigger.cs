/*
 * Supplies a trigger damage value to read. A fixed serialized damage is used when it is zero or
 * more; otherwise the attached Projectile's damage is used. Either value is multiplied by the
 * modifier. For example, a projectile damage of 5 gives 10, and a fixed damage of 4 gives 8.
 */
using Battle.Enemies;
using Battle.Enemies.Attacks;
using UnityEngine;

namespace Battle
{
    public class DamagesEnemyOnTrigger : MonoBehaviour
    {
        [Tooltip("If < 0, will check for damage from an attached projectile.")]
        [SerializeField]
        private float _damage = -1;
        [SerializeField]
        private float _damageMod = 2;

        public float Damage
        {
            get
            {
                if (_damage < 0)
                {
                    return GetComponent<Projectile>().damage * _damageMod;
                }
                else
                {
                    return _damage * _damageMod;
                }
            }
        }
    }
}
