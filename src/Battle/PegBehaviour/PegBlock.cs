/*
 * Holds a single width value, set in the Inspector, for other code to read.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegBlock : MonoBehaviour
    {
        public float width;
    }
}
