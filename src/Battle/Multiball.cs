using UnityEngine;

namespace Battle
{
    /// <summary>
    /// An orb that splits on peg hits: the level is handed to the ball when it is armed or
    /// dropped, and each split uses one level up.
    /// </summary>
    public class Multiball : MonoBehaviour
    {
        public int multiballLevel = 1;
    }
}
