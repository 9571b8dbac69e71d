/*
 * Abstract base that gives derived behaviours a public isDummy flag, which is false unless set.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public abstract class NonDummyPegboardBehaviour : MonoBehaviour
    {
        public bool isDummy = false;
    }
}
