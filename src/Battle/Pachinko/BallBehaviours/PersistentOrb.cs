using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// An orb that is drawn again after it is fired: the deck keeps it on top while
    /// remainingPersistence is zero or more, lowering it by one on each draw, so a level of n is
    /// drawn n + 1 times. Pushing the orb into a shuffled deck restores the full level.
    /// </summary>
    public class PersistentOrb : MonoBehaviour
    {
        [SerializeField] private int _persistLevel = 1;

        public int remainingPersistence = 1;

        public int modifiedPersistLevel => _persistLevel;

        public void ResetPersistenceLevel()
        {
            remainingPersistence = modifiedPersistLevel;
        }

        public void DecreasePersistenceLevel()
        {
            remainingPersistence--;
        }
    }
}
