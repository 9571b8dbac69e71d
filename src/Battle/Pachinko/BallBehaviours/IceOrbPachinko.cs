using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// Marks an ice orb. Split copies of an ice orb have it turned off and show the parent's
    /// current sprite.
    /// </summary>
    public class IceOrbPachinko : MonoBehaviour
    {
    }
}
