using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    /// <summary>
    /// A support enemy's buff: instead of shooting, it gives every enemy buffAmount Strength, every
    /// buffEveryXTurns-th time it acts and only while more than numAlliesRequired enemies (itself
    /// included) are on the field.
    /// </summary>
    public class BuffAlliesBehaviour : MonoBehaviour
    {
        public int buffAmount = 1;
        public int numAlliesRequired = 1;
        [Tooltip("Animator trigger played for the buff instead of the ranged attack; empty keeps it.")]
        public string animOverride = "";
        [Tooltip("The buff comes on every Xth ranged action; 1 buffs every time.")]
        [SerializeField] private int _buffEveryXTurns = 1;

        private int _actionCount;

        /// <summary>Counts one ranged action and says whether this one is a buff.</summary>
        public bool CheckForBuff()
        {
            _actionCount++;
            return _actionCount % Mathf.Max(_buffEveryXTurns, 1) == 0;
        }
    }
}
