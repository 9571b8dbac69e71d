/*
 * Declares an empty component that adds no behaviour to its GameObject.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegSpawnPosition : MonoBehaviour
    {
    }
}
