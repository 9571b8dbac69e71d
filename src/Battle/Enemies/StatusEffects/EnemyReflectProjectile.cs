using UnityEngine;

namespace Battle.Enemies.StatusEffects
{
    /// <summary>
    /// At the start of each of its turns this enemy gains reflectIncrease Reflect, which sends part
    /// of each shot that hits it back at the player.
    /// </summary>
    public class EnemyReflectProjectile : MonoBehaviour
    {
        public int reflectIncrease = 10;
    }
}
