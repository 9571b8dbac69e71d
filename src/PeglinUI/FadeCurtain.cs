/*
 * Drives a black Image through half-second DOTween alpha fades. Enabling resets it to fully
 * transparent black. The fade-in methods raise alpha from 0, and the fade-out methods lower it to
 * 0. On completion, one fade loads a scene and another disables the Image.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    [RequireComponent(typeof(Image))]
    public class FadeCurtain : MonoBehaviour
    {
        Image _fadeImg;
        void OnEnable()
        {
            if (_fadeImg == null)
            {
                _fadeImg = GetComponent<Image>();
            }
            _fadeImg.color = new Color(0, 0, 0, 0);
        }

        public void FadeIn(float alpha)
        {
            _fadeImg.enabled = true;
            _fadeImg.DOFade(alpha, 0.5f).From(0);
        }

        public void FadeInAndLoadScene(string sceneName)
        {
            _fadeImg.DOFade(1, 0.5f).From(0).onComplete = () =>
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
            };
        }

        public void FadeOut()
        {
            _fadeImg.DOFade(0, 0.5f).From(1f);
        }

        public void FadeOutAndDisableObj()
        {
            // Kills any fade still running on the Image first, so an unfinished fade-in cannot
            // keep raising alpha against this one. This fade then starts from the current alpha
            // instead of from 1.
            _fadeImg.DOKill();
            _fadeImg.DOFade(0, 0.5f).onComplete = DisableImage;
        }

        void DisableImage()
        {
            _fadeImg.enabled = false;
        }
    }    
}
