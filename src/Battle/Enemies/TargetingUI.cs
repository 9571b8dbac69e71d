using UnityEngine;

namespace Battle.Enemies
{
    /// <summary>
    /// The marker over an enemy's body that shows it is the player's target. Spells are placed on
    /// it and shots aim at its height, so it stays in place when hidden.
    /// </summary>
    public class TargetingUI : MonoBehaviour
    {
        [Tooltip("What is shown while targeted; this object's own renderer when empty.")]
        [SerializeField] private GameObject _indicator;

        public bool IsTargeted { get; private set; }

        public void SetTargeting(bool on)
        {
            IsTargeted = on;
            if (_indicator != null)
            {
                _indicator.SetActive(on);
                return;
            }
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = on;
            }
        }
    }
}
