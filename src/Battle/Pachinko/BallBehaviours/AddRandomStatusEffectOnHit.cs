using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// Marks an orb whose hits give enemies a random status effect; the battle adds it under the
    /// relic that grants this.
    /// </summary>
    public class AddRandomStatusEffectOnHit : MonoBehaviour
    {
    }
}
