using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    /// <summary>
    /// An orb whose look follows the crit state: with startsDull it shows dullSprite until a crit
    /// is activated and its own sprite while the crit lasts; otherwise the other way round.
    /// </summary>
    public class ChangeSpriteOnCrit : MonoBehaviour
    {
        public bool startsDull;
        public Sprite dullSprite;

        // Kept serialized so that a copy made from a ball already showing dullSprite (a split
        // ball, the aim preview's dummy) still knows the orb's own sprite.
        [SerializeField] [HideInInspector] private Sprite _ownSprite;
        private SpriteRenderer _renderer;

        private void Awake()
        {
            _renderer = GetComponentInChildren<SpriteRenderer>(true);
            if (_renderer != null && _ownSprite == null)
            {
                _ownSprite = _renderer.sprite;
            }

            ShowCrit(BattleController.criticalActive);
        }

        private void OnEnable()
        {
            BattleController.onCriticalHitActivated += HandleCritActivated;
            BattleController.onCriticalHitDeactivated += HandleCritDeactivated;
        }

        private void OnDisable()
        {
            BattleController.onCriticalHitActivated -= HandleCritActivated;
            BattleController.onCriticalHitDeactivated -= HandleCritDeactivated;
        }

        private void HandleCritActivated()
        {
            ShowCrit(true);
        }

        private void HandleCritDeactivated()
        {
            ShowCrit(false);
        }

        private void ShowCrit(bool crit)
        {
            if (_renderer != null)
            {
                _renderer.sprite = crit == startsDull ? _ownSprite : dullSprite;
            }
        }
    }
}
