using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// A barricade standing in front of a ShieldEnemy. Shots flying at the shield's owner hit it
    /// first; it never moves nor attacks, and once broken it is hidden.
    /// </summary>
    [RequireComponent(typeof(EnemySubcomponent))]
    public class BarricadeEnemy : Enemy
    {
        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }

        public override void Attack(int range, Vector3 targetPos)
        {
        }
    }
}
