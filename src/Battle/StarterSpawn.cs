using UnityEngine;

namespace Battle
{
    /// <summary>
    /// An enemy already on the field when the battle starts: in a slot of the ground or flying row,
    /// or, for a STATIONARY one, where the battle places it (position), outside the rows.
    /// </summary>
    [System.Serializable]
    public class StarterSpawn
    {
        public GameObject enemyPrefab;
        public EnemyManager.SlotType slotType = EnemyManager.SlotType.GROUND;
        [Tooltip("Slot of the row, 0 being next to the player.")]
        public int slotIndex;
        [Tooltip("World position of a STATIONARY enemy.")]
        public Vector3 position;
    }
}
