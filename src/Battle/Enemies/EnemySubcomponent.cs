using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// Marks an enemy that is part of a bigger enemy (a shield's barricade): it is not in the
    /// EnemyManager's list, and its death does not count as an enemy killed.
    /// </summary>
    public class EnemySubcomponent : MonoBehaviour
    {
    }
}
