// Stand-in for the engine's sprite (UnityEngine.Sprite): the texture area, pivot and pixels per unit
// that give its size in world units; nothing is drawn.
using System;

namespace UnityEngine
{
    public partial class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>The area of the texture, in pixels.</summary>
        public Rect rect { get; private set; }
        /// <summary>The pivot, in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }
        public Vector2[] vertices { get; private set; }
        public ushort[] triangles { get; private set; }

        /// <summary>pivot is relative to the rect: (0.5, 0.5) is its centre.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            var sprite = new Sprite();
            sprite.texture = texture;
            sprite.rect = rect;
            sprite.pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height);
            sprite.pixelsPerUnit = pixelsPerUnit;
            sprite.name = texture != null ? texture.name : "";
            return sprite;
        }

        /// <summary>The sprite's box in its own units, around its pivot.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }

        /// <summary>Replaces the outline with the given vertices (in pixels from the rect's corner) and triangles.</summary>
        public void OverrideGeometry(Vector2[] vertices, ushort[] triangles)
        {
            this.vertices = (Vector2[])vertices.Clone();
            this.triangles = (ushort[])triangles.Clone();
        }
    }
}
