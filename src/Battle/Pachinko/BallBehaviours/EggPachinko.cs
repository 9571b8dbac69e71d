using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// Marks an egg orb, which breaks on its first hit that is not on a slimed peg.
    /// </summary>
    public class EggPachinko : MonoBehaviour
    {
    }
}
