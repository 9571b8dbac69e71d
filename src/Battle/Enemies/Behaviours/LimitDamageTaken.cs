using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    /// <summary>
    /// Caps the damage of any single hit on this enemy, before its damage modifier.
    /// </summary>
    public class LimitDamageTaken : MonoBehaviour
    {
        public float damageLimit = 50f;
    }
}
