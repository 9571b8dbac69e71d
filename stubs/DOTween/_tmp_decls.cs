// TEMPORARY local compile-check declarations; delete before the final commit.
using System;
namespace UnityEngine
{
    public partial class AnimationCurve { public float Evaluate(float t) { return t; } }
    public partial class RectTransform : Transform { public Vector2 anchoredPosition, sizeDelta; }
    public partial class Camera : Component { }
    public partial class SpriteRenderer : Component { public Color color; }
    public partial class Material : Object { public Color color; }
    public partial class CanvasGroup : Component { public float alpha; }
}
namespace UnityEngine.UI { public partial class Image : Component { public Color color; } }
namespace TMPro { public partial class TMP_Text : UnityEngine.Component { public UnityEngine.Color color; public string text; } }
