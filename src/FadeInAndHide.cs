/*
 * When Start runs, fades this Image from opaque to transparent over `fadeTime`, then disables it
 * so it stops drawing.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class FadeInAndHide : MonoBehaviour
{
    public float fadeTime = 0.5f;
    private Image _image;
    // Start is called before the first frame update
    void Start()
    {
        _image = GetComponent<Image>();
        _image.enabled = true;
        // From(1) sets alpha to 1 before tweening, so the fade starts opaque whatever the Image's
        // own alpha is.
        _image.DOFade(0, fadeTime).From(1).onComplete += HideSelf;
    }

    private void HideSelf()
    {
        _image.enabled = false;
    }
}
