/*
 * A reward that grants a relic through the relic manager. Its sprite comes from the relic, its
 * color is white and its scale is one. Tooltips go through the shared tooltip manager. The two
 * static delegates start as empty lambdas, so they can be invoked without a null check.
 */
using Relics;
using UnityEngine;

namespace Peglin.PegMinigame
{
    public class RelicReward : Reward
    {
        public delegate void RelicTooltipWorldPos(Relic relic, Vector2 pos, Vector2 anchorPoint);
        /// <summary>
        /// Assigning replaces any earlier handler, since it is a plain static field.
        /// </summary>
        public static RelicTooltipWorldPos ShowTooltipWorldPos = (relic, pos, anchorPoint) => { };

        public delegate void HideRelicTooltip(bool onDisable);
        public static HideRelicTooltip HideTooltip = (onDisable) => { };

        private Relic _relic;
        private RelicManager _relicManager;
        private GameObject _infoWidgetPrefab;
        private RelicTooltip _infoWidgetInstance;

        public Relic Relic
        {
            get => _relic;
            set => _relic = value;
        }
        public RelicReward(Relic relic, RelicManager relicManager, GameObject relicInfoWidget)
        {
            _relic = relic;
            _relicManager = relicManager;
            _infoWidgetPrefab = relicInfoWidget;
        }

        public override Sprite GetSprite()
        {
            return _relic.sprite;
        }

        public override void Grant()
        {
            // Granting adds the relic to the manager; calling it twice adds it twice, as far as
            // this class is concerned.
            _relicManager.AddRelic(_relic);
        }

        public override Color GetSpriteColor()
        {
            return Color.white;
        }

        public override Vector3 GetSpriteLocalScale()
        {
            return Vector3.one;
        }

        public override void DrawTooltip(Canvas canvas, Vector3 position)
        {
            // The relic tooltip is drawn at the given position through the tooltip manager; the
            // canvas argument is not read here.
            TooltipManager.Instance.ShowTooltipRelic(_relic, position, new Vector3(1, 1), true);
        }

        public override void DisableTooltip()
        {
            TooltipManager.Instance.HideTooltip();
        }
    }
}
