using Battle.StatusEffects;
using Relics;
using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// An enemy that carries a barricade (a child BarricadeEnemy) in front of it. The barricade is
    /// set up with its owner and moves with it; it is not in the EnemyManager's list, so damage to
    /// all enemies reaches it through its owner.
    /// </summary>
    public class ShieldEnemy : Enemy
    {
        [Header("Shield")]
        public BarricadeEnemy shield;

        public override void Initialize(StatusEffectData statusEffectData, EnemyManager enemyManager, RelicManager relicManager)
        {
            base.Initialize(statusEffectData, enemyManager, relicManager);
            if (shield == null)
            {
                shield = GetComponentInChildren<BarricadeEnemy>(true);
            }
            if (shield != null)
            {
                shield.Initialize(statusEffectData, enemyManager, relicManager);
            }
        }
    }
}
