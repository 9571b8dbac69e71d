using UnityEngine;

namespace Battle.Enemies.Attacks
{
    /// <summary>
    /// How one kind of enemy attacks: the animator triggers of its melee and ranged attacks, and
    /// how many slots away its ranged attack reaches.
    /// </summary>
    [CreateAssetMenu(menuName = "Battle/Enemy Attack")]
    public class EnemyAttack : ScriptableObject
    {
        public string MeleeAttackTrigger = "attack";
        public string RangedAttackAnimation = "ranged_attack";
        [Tooltip("Slots away from the player the ranged attack reaches; 1 is next to the player.")]
        public int AttackRange = 1;
    }
}
