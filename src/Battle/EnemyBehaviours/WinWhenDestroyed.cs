using UnityEngine;

namespace Battle.EnemyBehaviours
{
    /// <summary>
    /// Killing this enemy wins the battle, whatever other enemies remain or are still to come.
    /// </summary>
    public class WinWhenDestroyed : MonoBehaviour
    {
    }
}
