using UnityEngine;

/// <summary>
/// A health bar: the fill is scaled along x to the health left. The self-damage preview marks the
/// part of the fill an orb would take, in a warning colour when it would be lethal.
/// </summary>
public class UpdateSlider : MonoBehaviour
{
    [SerializeField] private Transform _fill;
    [SerializeField] private Transform _selfDamagePreview;
    [SerializeField] private SpriteRenderer _selfDamagePreviewRenderer;
    [SerializeField] private Color _previewColor = new Color(1f, 0.6f, 0.6f);
    [SerializeField] private Color _lethalPreviewColor = Color.red;

    /// <summary>The share of the bar filled, 0 to 1.</summary>
    public float FillAmount { get; private set; } = 1f;
    /// <summary>The share of the bar marked by the self-damage preview, 0 when hidden.</summary>
    public float PreviewAmount { get; private set; }

    public void UpdateSize(float fillAmount)
    {
        FillAmount = Mathf.Clamp01(fillAmount);
        if (_fill != null)
        {
            Vector3 scale = _fill.localScale;
            scale.x = FillAmount;
            _fill.localScale = scale;
        }
        if (PreviewAmount > 0f) PlacePreview();
    }

    public void ShowSelfDamagePreview(float selfDamage, float maxHealth, bool lethal)
    {
        PreviewAmount = maxHealth > 0f ? Mathf.Min(selfDamage / maxHealth, FillAmount) : 0f;
        if (_selfDamagePreview == null) return;
        _selfDamagePreview.gameObject.SetActive(PreviewAmount > 0f);
        if (_selfDamagePreviewRenderer != null)
        {
            _selfDamagePreviewRenderer.color = lethal ? _lethalPreviewColor : _previewColor;
        }
        PlacePreview();
    }

    public void HideSelfDamagePreview()
    {
        PreviewAmount = 0f;
        if (_selfDamagePreview != null) _selfDamagePreview.gameObject.SetActive(false);
    }

    /// <summary>The preview covers the end of the fill: from FillAmount - PreviewAmount to FillAmount.</summary>
    private void PlacePreview()
    {
        if (_selfDamagePreview == null) return;
        Vector3 scale = _selfDamagePreview.localScale;
        scale.x = PreviewAmount;
        _selfDamagePreview.localScale = scale;
        Vector3 position = _selfDamagePreview.localPosition;
        position.x = FillAmount - PreviewAmount;
        _selfDamagePreview.localPosition = position;
    }
}
