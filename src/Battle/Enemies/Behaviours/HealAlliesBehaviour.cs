using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    /// <summary>
    /// A support enemy's heal: instead of shooting, it heals every enemy by healAmount plus
    /// damageBuffHealMod for each point of its Strength, every healEveryXTurns-th time it acts and
    /// only while more than numDamagedAlliesRequired enemies are hurt.
    /// </summary>
    public class HealAlliesBehaviour : MonoBehaviour
    {
        public float healAmount = 10f;
        public float damageBuffHealMod = 1f;
        public int numDamagedAlliesRequired = 0;
        [Tooltip("The heal comes on every Xth ranged action; 1 heals every time.")]
        [SerializeField] private int _healEveryXTurns = 1;

        private int _actionCount;

        /// <summary>Counts one ranged action and says whether this one is a heal.</summary>
        public bool CheckForHeal()
        {
            _actionCount++;
            return _actionCount % Mathf.Max(_healEveryXTurns, 1) == 0;
        }
    }
}
