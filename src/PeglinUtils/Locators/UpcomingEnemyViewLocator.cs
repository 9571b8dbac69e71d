using UnityEngine;

namespace PeglinUtils.Locators
{
    /// <summary>
    /// Marks, to be found by type, the view of upcoming enemies, hidden during a second boss fight.
    /// </summary>
    public class UpcomingEnemyViewLocator : MonoBehaviour
    {
    }
}
