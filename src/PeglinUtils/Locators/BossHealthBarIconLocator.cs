using UnityEngine;

namespace PeglinUtils.Locators
{
    /// <summary>
    /// Marks, to be found by type, the icon of a boss health bar, which a boss may replace with its own.
    /// </summary>
    public class BossHealthBarIconLocator : MonoBehaviour
    {
    }
}
