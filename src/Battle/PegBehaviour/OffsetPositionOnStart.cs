/*
 * Moves the object once at Start by a random offset of at most 0.25 units, leaving z unchanged.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class OffsetPositionOnStart : MonoBehaviour
    {
        void Start()
        {
            transform.position += (Vector3)Random.insideUnitCircle * 0.25f;
        }
    }
}
