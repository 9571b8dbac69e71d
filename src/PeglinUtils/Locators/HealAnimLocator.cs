using UnityEngine;

namespace PeglinUtils.Locators
{
    /// <summary>
    /// Marks, to be found by type, the heal effect under an enemy, shown when it is healed.
    /// </summary>
    public class HealAnimLocator : MonoBehaviour
    {
    }
}
