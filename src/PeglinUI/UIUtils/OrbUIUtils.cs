using UnityEngine;

namespace PeglinUI.UIUtils
{
    /// <summary>
    /// Turns an orb prefab's sprite into what a UI image needs to show it like the orb on the board.
    /// </summary>
    public static class OrbUIUtils
    {
        public struct OrbVisuals
        {
            public Sprite sprite;
            /// <summary>
            /// The sprite child's scale on the orb (orb sprites are scaled evenly, so its x).
            /// </summary>
            public float scale;
            /// <summary>
            /// The sprite's pivot as a fraction of its size, as a RectTransform pivot takes it.
            /// </summary>
            public Vector2 pivot;
            public Color color;
        }

        /// <summary>
        /// Reads the orb's sprite renderer (a prefab may be inactive, so inactive children count).
        /// An orb without one gives no sprite, scale 1 and a centred pivot.
        /// </summary>
        public static OrbVisuals GetOrbVisuals(GameObject orb)
        {
            OrbVisuals visuals = new OrbVisuals
            {
                sprite = null,
                scale = 1f,
                pivot = new Vector2(0.5f, 0.5f),
                color = Color.white
            };
            SpriteRenderer spriteRenderer = orb != null ? orb.GetComponentInChildren<SpriteRenderer>(true) : null;
            if (spriteRenderer == null)
            {
                return visuals;
            }

            visuals.sprite = spriteRenderer.sprite;
            visuals.scale = spriteRenderer.transform.localScale.x;
            visuals.pivot = GetSpritePivotPointRelative(spriteRenderer.sprite);
            visuals.color = spriteRenderer.color;
            return visuals;
        }

        /// <summary>
        /// The sprite's pivot (in pixels) over its rect size: (0.5, 0.5) for a centred pivot, and
        /// (0.5, 0.25) for a 32 by 64 sprite pivoted 16 pixels up. No sprite gives the centre.
        /// </summary>
        public static Vector2 GetSpritePivotPointRelative(Sprite sprite)
        {
            if (sprite == null || sprite.rect.width <= 0f || sprite.rect.height <= 0f)
            {
                return new Vector2(0.5f, 0.5f);
            }
            return new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
        }
    }
}
