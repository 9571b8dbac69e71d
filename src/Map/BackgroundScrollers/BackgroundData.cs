using UnityEngine;

namespace Map.BackgroundScrollers
{
    /// <summary>
    /// One stretch of the map's backgrounds: the background used by that many rooms, and the
    /// bouncer that peg minigames place over it.
    /// </summary>
    [System.Serializable]
    public class BackgroundData
    {
        [Tooltip("Rooms that use this background before the next one; 0 or less keeps it.")]
        public int lengthOfRooms = 3;
        public GameObject Background;
        public GameObject BouncerPrefab;
    }
}
