using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    /// <summary>
    /// When this enemy dies, every enemy gains buffAmount Strength; with 0 they gain the Strength
    /// the dying enemy had.
    /// </summary>
    public class BuffAlliesOnDeath : MonoBehaviour
    {
        public int buffAmount;
    }
}
