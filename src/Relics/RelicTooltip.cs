using UnityEngine;

namespace Relics
{
    /// <summary>
    /// The info widget that a relic reward can place beside itself. Relic rewards keep a slot for
    /// one but show their relic through the shared tooltip instead, so it holds nothing of its own.
    /// </summary>
    public class RelicTooltip : MonoBehaviour
    {
    }
}
