using UnityEngine;

namespace Battle.Pachinko
{
    /// <summary>
    /// An orb that hits each peg more than once: every level is one more hit on the peg it
    /// touches, counted by the peg and replayed by the battle as extra activations.
    /// </summary>
    public class Multihit : MonoBehaviour
    {
        public int multihitLevel = 1;
    }
}
