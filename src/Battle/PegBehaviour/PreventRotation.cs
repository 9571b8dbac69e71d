/*
 * Resets the object's world rotation to identity every frame, discarding any rotation.
 */
using Unity.Mathematics;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PreventRotation : MonoBehaviour
    {
        void Update()
        {
            transform.rotation = quaternion.identity;
        }
    }
}
