using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// The running damage of the shot in flight, shown by the peg last hit: the damage (or heal) the
/// attack would deal now, and a crit notice when a crit peg is hit. Each shows for a while after
/// its last update.
/// </summary>
public class DamageCountDisplay : MonoBehaviour
{
    [SerializeField] private TMP_Text _damageText;
    [SerializeField] private TMP_Text _critText;
    [SerializeField] private Color _damageColor = Color.white;
    [SerializeField] private Color _negativeDamageColor = Color.red;
    [SerializeField] private Color _healColor = Color.green;
    [Tooltip("Seconds a number stays after its last update.")]
    [SerializeField] private float _displayTime = 1.5f;

    private Coroutine _hideDamage;
    private Coroutine _hideCrit;

    public void DisplayDamage(float damage, Vector3 position)
    {
        Show(_damageText, Mathf.RoundToInt(damage).ToString(), damage < 0f ? _negativeDamageColor : _damageColor, position, ref _hideDamage);
    }

    public void DisplayHeal(float heal, Vector3 position)
    {
        Show(_damageText, "+" + Mathf.RoundToInt(heal), _healColor, position, ref _hideDamage);
    }

    /// <param name="critCount">Crits active this shot.</param>
    /// <param name="critsStack">Whether the crits add up, which the notice then counts.</param>
    public void DisplayCritText(int critCount, Vector3 position, bool critsStack)
    {
        string text = critsStack && critCount > 1 ? "CRIT x" + critCount : "CRIT!";
        Show(_critText, text, _damageColor, position, ref _hideCrit);
    }

    private void Show(TMP_Text label, string text, Color color, Vector3 position, ref Coroutine hide)
    {
        if (label == null) return;
        label.text = text;
        label.color = color;
        label.transform.position = position;
        label.gameObject.SetActive(true);
        if (hide != null) StopCoroutine(hide);
        hide = StartCoroutine(HideAfterDelay(label));
    }

    private IEnumerator HideAfterDelay(TMP_Text label)
    {
        yield return new WaitForSeconds(_displayTime);
        label.gameObject.SetActive(false);
    }
}
