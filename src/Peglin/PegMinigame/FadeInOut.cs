using DG.Tweening;
using UnityEngine;

namespace Peglin.PegMinigame
{
    /// <summary>
    /// Fades the object's sprites out, and removes the object once faded when asked to.
    /// </summary>
    public class FadeInOut : MonoBehaviour
    {
        [SerializeField] private float _fadeTime = 0.5f;

        public void FadeOut(bool destroyWhenFaded)
        {
            var renderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (var spriteRenderer in renderers)
            {
                spriteRenderer.DOFade(0f, _fadeTime);
            }
            if (destroyWhenFaded)
            {
                Destroy(gameObject, _fadeTime);
            }
        }
    }
}
