using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// On the main camera. Shakes it for damage dealt to many enemies at once (bombs), scaled by the
/// damage against a reference amount and by the screenshake setting. While blocked, nothing
/// shakes the camera (enemy and player hits check it too).
/// </summary>
[RequireComponent(typeof(Camera))]
public class ScreenShaker : MonoBehaviour
{
    public bool blocked;

    [SerializeField] private float _durationMin = 0.5f;
    [SerializeField] private float _durationMax = 1.2f;
    [SerializeField] private float _intensityBase = 1f;
    [SerializeField] private float _intensityMax = 3f;
    [Tooltip("Damage that gives a full-length shake of the base intensity.")]
    [SerializeField] private float _intensityReference = 400f;

    private Camera _camera;

    private void Awake()
    {
        _camera = GetComponent<Camera>();
    }

    /// <summary>
    /// For example, 200 damage against the reference 400 at a setting of 1 shakes for 0.85s at
    /// intensity 0.5. A shake already running is not stacked on.
    /// </summary>
    public void BulkDamageScreenShake(float damage)
    {
        if (blocked || damage <= 0f || DOTween.TweensByTarget(_camera) != null) return;

        float setting = SettingsManager.Instance != null ? SettingsManager.Instance.ScreenshakeInstensity : 1f;
        float ratio = damage / _intensityReference * setting;
        float duration = Mathf.Lerp(_durationMin, _durationMax, ratio);
        _camera.DOShakePosition(duration, Mathf.Min(_intensityBase * ratio, _intensityMax), 10, 90, true).onComplete += ShakeComplete;
    }

    private void ShakeComplete()
    {
        List<Tween> tweens = DOTween.TweensByTarget(_camera);
        if (tweens == null || tweens.Count == 0)
        {
            ReturnCameraToDefaultPos returner = GetComponent<ReturnCameraToDefaultPos>();
            if (returner != null) returner.ReturnToDefault();
        }
    }
}
