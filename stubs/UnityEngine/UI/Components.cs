// Stand-in for the engine's UI helper components (UnityEngine.UI): GraphicRaycaster (its enabled flag
// lets pointer events reach its canvas), Mask (its rectangle) and HorizontalLayoutGroup (nothing is laid out).
namespace UnityEngine.UI
{
    public class GraphicRaycaster : MonoBehaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class Mask : MonoBehaviour
    {
        public RectTransform rectTransform => transform as RectTransform;
    }

    [RequireComponent(typeof(RectTransform))]
    public class HorizontalLayoutGroup : MonoBehaviour { }
}
