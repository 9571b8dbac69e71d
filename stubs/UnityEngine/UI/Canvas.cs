// Stand-in for the engine's Canvas and CanvasGroup (UnityEngine): held values; a canvas group's
// interactable and blocksRaycasts gate the Selectables and pointer events below it.
namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public int sortingOrder;

        /// <summary>The engine runs its layout pass here; the stand-in lays nothing out.</summary>
        public static void ForceUpdateCanvases() { }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;

        public bool interactable = true;
        public bool blocksRaycasts = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
    }
}
