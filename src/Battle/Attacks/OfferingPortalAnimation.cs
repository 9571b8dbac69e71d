/*
 * Spawns a new instance of the portal prefab each time this object is enabled.
 */
using Audio;
using UnityEngine;

namespace Battle.Attacks
{
    public class OfferingPortalAnimation : MonoBehaviour
    {
        public GameObject offeringPortalPrefab;
        void OnEnable()
        {
            GameObject.Instantiate(offeringPortalPrefab);
        }        
    } // class
} // namespace
