using UnityEngine;

namespace Battle.Enemies.StatusEffects
{
    /// <summary>
    /// This enemy's melee attacks never miss from Blind (its ranged ones still can).
    /// </summary>
    public class MeleeAttackImmuneToBlind : MonoBehaviour
    {
    }
}
