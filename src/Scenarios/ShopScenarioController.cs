/*
 * Fades the shop scene in: the shop UI is hidden and the pause menu blocked while the curtain
 * fades from opaque to clear over introFadeTime, then the curtain is disabled and pausing is
 * allowed again. The shop UI is not shown again in this class.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Scenarios
{
    public class ShopScenarioController : MonoBehaviour
    {
        public float introFadeTime = 0.6f;

        public Image curtain;
        public GameObject shopUI;

        private void Awake()
        {
            shopUI.SetActive(false);
            curtain.enabled = true;
            PauseMenu.PauseBlock = true;
            curtain.DOFade(0, introFadeTime).From(1, true).onComplete += () =>
            {
                curtain.enabled = false;
                PauseMenu.PauseBlock = false;
            };
            
        }

    }
}
