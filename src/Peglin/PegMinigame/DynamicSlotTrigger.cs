/*
 * Turns a slot collider into a one-shot reporter of its index. Initialize must run first: it
 * stores the index, callback and optional reward, clears the triggered flag, widens the
 * BoxCollider2D, and shows the reward's sprite. The first PachinkoBall to enter calls back once.
 * Hover tooltips work only while a reward was given and DisableTooltips has not run.
 */
using System;
using UnityEngine;

namespace Peglin.PegMinigame
{
    /// <summary>
    /// A slot at the bottom of a minigame board, sized to its section. The first orb that falls in
    /// reports the slot's index. A slot holding a reward shows it and its tooltip on hover.
    /// </summary>
    public class DynamicSlotTrigger : MonoBehaviour
    {
        [SerializeField] private SpriteRenderer _iconRenderer;

        private int _index;
        private Action<int> _onTriggered;
        private Reward _reward;
        private bool _triggered;
        private bool _tooltipsEnabled;

        /// <summary>
        /// Clearing _triggered lets a reused slot report again. For example, halfWidth 0.75 makes
        /// the box 1.5 wide and keeps its height.
        /// </summary>
        public void Initialize(int index, Action<int> onTriggered, float halfWidth, Reward reward = null)
        {
            _index = index;
            _onTriggered = onTriggered;
            _reward = reward;
            _triggered = false;
            _tooltipsEnabled = reward != null;

            var box = GetComponent<BoxCollider2D>();
            if (box != null)
            {
                box.size = new Vector2(halfWidth * 2f, box.size.y);
            }

            if (reward != null)
            {
                SetSprite(reward.GetSprite(), reward.GetSpriteColor(), reward.GetSpriteLocalScale());
            }
        }

        public void SetSprite(Sprite sprite, Color color, Vector3 localScale)
        {
            if (_iconRenderer == null)
            {
                return;
            }
            _iconRenderer.sprite = sprite;
            _iconRenderer.color = color;
            _iconRenderer.transform.localScale = localScale;
        }

        public void DisableTooltips()
        {
            _tooltipsEnabled = false;
            _reward?.DisableTooltip();
        }

        /// <summary>
        /// Colliders without a PachinkoBall are ignored. After the first report, later balls are
        /// dropped until Initialize runs again.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D other)
        {
            if (_triggered || other.GetComponent<PachinkoBall>() == null)
            {
                return;
            }
            _triggered = true;
            _onTriggered?.Invoke(_index);
        }

        private void OnMouseEnter()
        {
            if (_tooltipsEnabled)
            {
                // _tooltipsEnabled is only true when a reward was passed in, so _reward is not
                // null here. FindObjectOfType takes whichever Canvas it finds first.
                _reward.DrawTooltip(FindObjectOfType<Canvas>(), transform.position);
            }
        }

        private void OnMouseExit()
        {
            if (_tooltipsEnabled)
            {
                _reward.DisableTooltip();
            }
        }
    }
}
