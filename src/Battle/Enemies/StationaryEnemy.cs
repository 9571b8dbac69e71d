using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// An enemy that never leaves the slot it was placed in; it only attacks from there.
    /// </summary>
    public class StationaryEnemy : Enemy
    {
        public override bool Move(Vector3 position, int slotIndex = -1)
        {
            return false;
        }
    }
}
